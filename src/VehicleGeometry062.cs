/*
 * Turns a kind, a generation and a variant number into a VehiclePlan062: a tree of nodes, each
 * holding a list of primitive shapes placed relative to that node. Build first creates the static
 * root node 0 and then hands the plan to one builder per vehicle kind. Each builder splits the
 * variant into a style (variant % 5) and a size (variant / 5) and uses them, with the generation,
 * to scale dimensions and switch parts on or off. Moving parts such as wheels, rotors, cranks,
 * landing gear, cargo and horse limbs get their own joint nodes, so every shape added under such a
 * node moves with it. The small helpers P, Box, Mass, Link, Wheel, RoadWheels and Lamps all append
 * to the same plan they are given.
 */
namespace DorteRel.Reborn
{
/// <summary>
/// Holds no state besides the read-only colour table, so Build can be called repeatedly and each
/// call fills only the plan it creates.
/// </summary>
public static class VehicleGeometry062
{
/// <summary>
/// Shared colours reused by every builder; Lamp and Glass pass a fourth surface value, and Metal
/// passes a different one.
/// </summary>
static readonly VehicleColor062 Dark=C(43,47,47), Rubber=C(35,34,32), Glass=C(79,128,143,180), Metal=C(156,164,159,255), Cream=C(221,216,195), Wood=C(151,108,60), Leather=C(66,45,31), Lamp=C(247,220,150,180);
/// <summary>
/// The surface argument defaults to 0 when only red, green and blue are given.
/// </summary>
static VehicleColor062 C(int r,int g,int b,int surface=0){return new VehicleColor062(r,g,b,surface);}
static VehicleVector062 V(float x,float y,float z){return new VehicleVector062(x,y,z);}
/// <summary>
/// Picks one of five body colours by (variant + kind) % 5, so the same variant gets a different
/// colour on each vehicle kind; for example kind 9 with variant 3 gives 12 % 5 = 2, the third
/// entry. A negative sum gives a negative index and throws.
/// </summary>
static VehicleColor062 Paint(int kind,int variant){VehicleColor062[] p={C(153,58,45),C(50,104,114),C(202,164,69),C(71,112,86),C(113,102,133)};return p[(variant+kind)%p.Length];}
/// <summary>
/// Appends one shape to the parts of an existing node, so the node index must already come from
/// AddNode; position and rotation are relative to that node. Unless overridden, taper is .82, sweep
/// .2 and sides 10.
/// </summary>
static void P(VehiclePlan062 p,int node,string ignored,VehicleShapeKind062 shape,float x,float y,float z,float width,float height,float length,VehicleColor062 color,float rx=0,float ry=0,float rz=0,float taper=.82f,float sweep=.2f,int sides=10){p.nodes[node].parts.Add(new VehicleShape062{kind=shape,position=V(x,y,z),size=V(width,height,length),color=color,rotation=V(rx,ry,rz),taper=taper,sweep=sweep,sides=sides});}
/// <summary>
/// Always adds a Box shape with the default taper, sweep and side count, whatever shape options are
/// needed elsewhere.
/// </summary>
static void Box(VehiclePlan062 p,int n,string name,float x,float y,float z,float w,float h,float l,VehicleColor062 c,float rx=0,float ry=0,float rz=0){P(p,n,name,VehicleShapeKind062.Box,x,y,z,w,h,l,c,rx,ry,rz,.82f,.2f,10);}
/// <summary>
/// Adds a Rounded shape; its taper defaults to .78 rather than the .82 used by P and Box.
/// </summary>
static void Mass(VehiclePlan062 p,int n,string name,float x,float y,float z,float w,float h,float l,VehicleColor062 c,float rx=0,float ry=0,float rz=0,float taper=.78f){P(p,n,name,VehicleShapeKind062.Rounded,x,y,z,w,h,l,c,rx,ry,rz,taper,.2f,10);}
/// <summary>
/// Draws a rounded bar between points a and b by centring a Mass at their midpoint, with the bar's
/// height axis set to the distance plus 16% of the width so that joined bars overlap. Pitch comes
/// from asin(dz / length) and the z rotation from -atan2(dx, dy), both in degrees; a bar from
/// (0,0,0) to (0,1,0) stays upright, and one to (1,0,0) turns -90 degrees. Points closer than .0001
/// add nothing.
/// </summary>
static void Link(VehiclePlan062 p,int n,string name,VehicleVector062 a,VehicleVector062 b,float width,float depth,VehicleColor062 color){var d=b-a;var l=d.Length;if(l<.0001f)return;var m=(a+b)*.5f;float pitch=(float)(System.Math.Asin(d.z/l)*180/System.Math.PI);float yaw=(float)(-System.Math.Atan2(d.x,d.y)*180/System.Math.PI);Mass(p,n,name,m.x,m.y,m.z,width,l+width*.16f,depth,color,pitch,0,yaw,.78f);}
/// <summary>
/// Creates a Wheel joint node at (x, y, z) with the radius passed on, then adds the tyre and hub
/// turned 90 degrees about z so their axis lies along x. Spoked wheels get a Leather tyre, a small
/// Wood hub and eight spokes at 22.5 degree steps; each spoke crosses the centre, so they cover the
/// full circle. Plain wheels get four rim slots on the outer face, chosen by the sign of x (x = 0
/// counts as positive). Returns the node index so callers can attach parts to it.
/// </summary>
static int Wheel(VehiclePlan062 p,float x,float y,float z,float radius,bool spoke=false,int parent=0,float width=.07f){int w=p.AddNode(spoke?"Spoked wheel":"Wheel",parent,VehicleJoint062.Wheel,V(x,y,z),radius);P(p,w,"Tyre",spoke?VehicleShapeKind062.Ring:VehicleShapeKind062.Cylinder,0,0,0,radius*2,width,radius*2,spoke?Leather:Rubber,0,0,90,.76f,.2f,12);P(p,w,"Hub",VehicleShapeKind062.Cylinder,0,0,0,radius*(spoke?.3f:1.22f),width+.014f,radius*(spoke?.3f:1.22f),spoke?Wood:Metal,0,0,90,.82f,.2f,10);if(spoke)for(int i=0;i<8;i++)Box(p,w,"Spoke",0,0,0,width*.55f,radius*1.78f,.018f,Wood,i*22.5f,0,0);else for(int i=0;i<4;i++)Box(p,w,"Rim slot",(x<0?-1:1)*(width*.5f+.008f),0,0,.008f,radius*.86f,.012f,Dark,i*45,0,0);return w;}
/// <summary>
/// Places a wheel pair at the front and rear axle lines, one on each side at ±width. Setting y to
/// the radius puts each tyre on y = 0. With extraAxle above 0, a third pair goes .28 forward of the
/// rear axle; only the front and rear get axle bars.
/// </summary>
static void RoadWheels(VehiclePlan062 p,float width,float radius,float front,float rear,int extraAxle=0){foreach(int s in new[]{-1,1}){Wheel(p,s*width,radius,front,radius,false,0,.07f);Wheel(p,s*width,radius,rear,radius,false,0,.07f);if(extraAxle>0)Wheel(p,s*width,radius,rear+.28f,radius,false,0,.07f);}Box(p,0,"Front axle",0,radius,front,width*2+.04f,.055f,.065f,Metal);Box(p,0,"Rear axle",0,radius,rear,width*2+.04f,.055f,.065f,Metal);}
/// <summary>
/// Mirrors one headlamp and one tail lamp to ±halfWidth. From generation 2 the headlamps become
/// wider and flatter (.17 by .035 instead of .105 by .075).
/// </summary>
static void Lamps(VehiclePlan062 p,float halfWidth,float y,float front,float rear,int generation){foreach(int s in new[]{-1,1}){Box(p,0,"Headlamp",s*halfWidth,y,front,generation>=2?.17f:.105f,generation>=2?.035f:.075f,.02f,Lamp);Box(p,0,"Tail lamp",s*halfWidth,y,rear,.09f,.065f,.02f,C(175,48,38,180));}}
/// <summary>
/// The root "Body" node with parent -1 must be added before any builder runs, because every builder
/// attaches its fixed parts to node 0.
/// </summary>
public static VehiclePlan062 Build(int kind,int generation,int variant){var p=new VehiclePlan062{kind=kind,generation=generation,variant=variant,name=VehicleCatalog062.ModelName(kind,generation,variant)};p.AddNode("Body",-1,VehicleJoint062.Static,V(0,0,0));
// Kinds 5 and 6 share Cycle, which reads p.kind to choose the powered form. Kind 7 is a saddled
// horse with no harness and no offset, and any kind not listed, including values above 10 or below
// 0, falls through to Ferry.
if(kind==0)Car(p);else if(kind==1)Bus(p);else if(kind==2)Train(p);else if(kind==3)Aircraft(p);else if(kind==4)Cart(p);else if(kind==5||kind==6)Cycle(p);else if(kind==7)Horse(p,0,false,true);else if(kind==8)FlyingCar(p);else if(kind==9)Truck(p);else Ferry(p);
return p;}
/// <summary>
/// Body length grows 0.105 per scale step and shifts by style; for variant 7 (style 2, scale 1) len
/// = 1.04 + .105 + .16 = 1.305. The glazing fills the space from y .4 up to the roof, centred at
/// (roof + .4) / 2, and each generation lowers the roof by .018 and reduces the body and glazing
/// taper.
/// </summary>
static void Car(VehiclePlan062 p){int style=p.variant%5,scale=p.variant/5,gen=p.generation;var paint=Paint(0,p.variant);float len=1.04f+scale*.105f+(style==3?-.06f:style==2?.16f:0);float width=.51f+scale*.018f;float roof=.68f+(scale==3?.035f:scale==2?.14f:0)+(style==4?.07f:0)-gen*.018f;float cabinLength=len*(style==3?.4f:style==2?.72f:style==1?.61f:style==0?.47f:.39f);float offset=style==4?len*.18f:(style==1||style==2?-len*.08f:-.015f);Mass(p,0,"Lower body",0,.32f,0,width,.25f,len,paint,0,0,0,.84f-gen*.04f);Mass(p,0,"Cabin glazing",0,(roof+.4f)*.5f,offset,width*.84f,roof-.4f,cabinLength,Glass,0,0,0,.72f-gen*.07f);Mass(p,0,"Roof",0,roof,offset-.02f,width*.8f,.055f,cabinLength*(gen>=2?.72f:.82f),paint);
// The hood sits lower and tilts 2 degrees further down with each generation.
Box(p,0,"Hood",0,.455f-gen*.014f,len*.32f,width*.91f,.035f,len*.29f,paint,-gen*2,0,0);
// Each side part is mirrored by multiplying its x by s, so both sides share the same placement.
foreach(int s in new[]{-1,1}){Box(p,0,"Door sill",s*width*.48f,.35f,offset,.025f,.07f,cabinLength*.91f,Metal);Box(p,0,"Cabin pillar",s*width*.415f,(roof+.44f)*.5f,offset+cabinLength*.06f,.028f,roof-.44f,.036f,paint);Mass(p,0,"Mirror",s*width*.57f,.53f,offset+cabinLength*.38f,.1f,.055f,.085f,paint);}
if(style==4){Box(p,0,"Open utility bed",0,.47f,-len*.28f,width*.81f,.045f,len*.34f,Dark);foreach(int s in new[]{-1,1})Box(p,0,"Bed rail",s*width*.44f,.52f,-len*.28f,.045f,.17f,len*.38f,paint);}else if(scale==3){Box(p,0,"Roof rails",0,roof+.055f,offset,width*.66f,.025f,.05f,Metal);Box(p,0,"Rear equipment rail",0,roof+.055f,offset-cabinLength*.32f,width*.66f,.025f,.05f,Metal);}if(style==3)Box(p,0,"Tail spoiler",0,.51f,-len*.43f,width*.9f,.035f,.1f,paint);if(gen==3){Box(p,0,"Roof sensor",0,roof+.07f,offset+.12f,.13f,.08f,.16f,Dark);Box(p,0,"Enclosed undertray",0,.16f,0,width*.85f,.045f,len*.75f,Metal);}RoadWheels(p,width*.5f,.15f+(scale==2?.025f:0),len*.31f,-len*.32f);Lamps(p,width*.3f,.38f,len*.505f,-len*.505f,gen);}
/// <summary>
/// The double-deck style 3 fixes the height at 1.18, ignoring size and generation, because the
/// conditional operator covers the whole expression. The saloon spans from y .23 up to that height.
/// Windows number 5 + size per side, spread from -.36 len to +.36 len in steps of .72 len / (4 +
/// size); at size 1, six windows sit .144 len apart.
/// </summary>
static void Bus(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;var c=Paint(1,p.variant);float len=1.48f+size*.15f+(style==4?.5f:style==2?-.3f:0);float width=.6f+size*.012f;float height=style==3?1.18f:.83f+(style==1?.12f:0)+(size==2?.12f:0)-gen*.015f;Mass(p,0,"Passenger saloon",0,(height+.23f)*.5f,0,width,height-.23f,len,c,0,0,0,.94f-gen*.05f);float windowY=style==3?.96f:height-.2f;foreach(int side in new[]{-1,1})for(int i=0;i<5+size;i++){float z=-len*.36f+i*len*.72f/(4+size);Box(p,0,"Passenger window",side*width*.502f,windowY,z,.012f,.2f,len/(8+size),Glass);if(style==3)Box(p,0,"Lower deck window",side*width*.502f,.58f,z,.012f,.2f,len/(8+size),Glass);}
// The windshield leans back 4 degrees more each generation; the single boarding door is only on
// the +x side.
Mass(p,0,"Driver windshield",0,height-.24f,len*.494f,width*.86f,.32f,.027f,Glass,-gen*4,0,0,.78f);Box(p,0,"Boarding door",width*.508f,.45f,len*.3f,.014f,.47f,.23f,Glass);
// Five dark strips spaced .045 apart from -.05 len form the bellows of the longest style.
if(style==4)for(int i=0;i<5;i++)Box(p,0,"Articulation bellows",0,.52f,-len*.05f+i*.045f,width*1.01f,.57f,.022f,Dark);
// Roof equipment starts at generation 1 and changes from Cream to Metal from generation 2; only
// size 3 gets the luggage rack.
if(gen>=1)Mass(p,0,"Roof equipment",0,height+.055f,-len*.15f,width*.72f,.11f,len*.42f,gen>=2?Metal:Cream);if(size==3)Box(p,0,"Luggage rack",0,height+.14f,-len*.2f,width*.8f,.05f,len*.4f,Dark);
// Styles 1 and 4 get the extra wheel set through RoadWheels' extraAxle.
RoadWheels(p,width*.49f,.18f,len*.33f,-len*.33f,style==4||style==1?1:0);Lamps(p,width*.32f,.35f,len*.51f,-len*.51f,gen);}
/// <summary>
/// Generation 0 builds a steam locomotive; later generations build a traction body with cab,
/// windshield and louvres, and add a pantograph from generation 2.
/// </summary>
static void Train(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;var paint=Paint(2,p.variant);float len=1.3f+size*.13f+(style==3?.28f:style==0?-.12f:0);float width=.59f+size*.012f;Box(p,0,"Locomotive frame",0,.24f,0,width,.12f,len,Dark);
// The boiler cylinder is turned 90 degrees about x so it lies along the track. Setting steam and
// an exhaust point just above the chimney top marks this plan as a steam engine.
if(gen==0){P(p,0,"Boiler",VehicleShapeKind062.Cylinder,0,.62f,.18f,width*.73f,len*.66f,width*.73f,Dark,90,0,0,.82f,.2f,12);Box(p,0,"Cab",0,.61f,-len*.33f,width,.61f,len*.3f,paint);Box(p,0,"Cab roof",0,.95f,-len*.33f,width*1.13f,.065f,len*.37f,Dark);Box(p,0,"Cab window",0,.76f,-len*.16f,width*.67f,.22f,.022f,Glass);P(p,0,"Chimney",VehicleShapeKind062.Cylinder,0,.97f,len*.34f,.14f+size*.014f,.31f,.14f+size*.014f,Dark,0,0,0,.82f,.2f,10);P(p,0,"Steam dome",VehicleShapeKind062.Cylinder,0,.9f,.04f,.18f,.15f,.18f,Metal);Box(p,0,"Cowcatcher",0,.21f,len*.57f,width*1.11f,.12f,.18f,Metal,16,0,0);p.steam=true;p.exhaust=V(0,1.14f,len*.34f);}
else{Mass(p,0,"Traction body",0,.55f,0,width,.57f,len,paint,0,0,0,gen==2?.8f:gen==1?.95f:.56f);Mass(p,0,"Driving cab",0,.82f,len*.25f,width*.88f,.25f,len*(gen==1?.3f:.43f),paint,0,0,0,.71f);Mass(p,0,"Windshield",0,.83f,len*.4f,width*.7f,.19f,.045f,Glass,-gen*6,0,0,.78f);foreach(int side in new[]{-1,1})for(int i=0;i<4;i++)Box(p,0,"Cooling louvre",side*width*.505f,.59f,-len*.27f+i*.12f,.014f,.22f,.045f,Dark);if(gen>=2){Link(p,0,"Pantograph lower",V(0,.87f,-.3f),V(0,1.1f,-.1f),.027f,.035f,Metal);Link(p,0,"Pantograph upper",V(0,1.1f,-.1f),V(0,.99f,.1f),.027f,.035f,Metal);Box(p,0,"Contact strip",0,1.12f,-.1f,.46f,.025f,.055f,Metal);}}
// Styles 2 and 4 get four axles, the others three, spread evenly from -.33 len to +.33 len in
// steps of .66 len / (axles - 1). Only generation 0 uses the larger spoked wheels. Two SteamRod
// nodes, one per side, carry the drive rods and receive the side sign as their last argument.
int axles=style==2||style==4?4:3;for(int i=0;i<axles;i++)for(int side=-1;side<=1;side+=2)Wheel(p,side*width*.51f,.19f,-len*.33f+i*len*.66f/(axles-1),gen==0?.19f:.15f,gen==0);if(gen==0)for(int side=-1;side<=1;side+=2){int rod=p.AddNode("Coupling rod",0,VehicleJoint062.SteamRod,V(side*width*.62f,.19f,0),.19f,side);Box(p,rod,"Drive rod",0,0,0,.035f,.045f,len*.72f,Metal);}
// Style 2 pulls two coaches, style 0 none, the others one. Each coach node sits at -z behind the
// locomotive: with len 1.3 and size 0, z is .65 + .13 + .49 = 1.27 for the first and 1.27 + 1.13 =
// 2.40 for the second. Only style 2 creates a Cargo child for its load bundles; the other styles
// put windows on the coach node itself.
int coaches=style==2?2:style==0?0:1;for(int i=0;i<coaches;i++){float coachLength=.98f+size*.08f;float z=len*.5f+.13f+coachLength*.5f+i*(coachLength+.15f);int node=p.AddNode("Articulated coach",0,VehicleJoint062.Coach,V(0,0,-z),z);Box(p,node,"Coupler",0,.22f,coachLength*.5f+.07f,.08f,.07f,.19f,Metal);Mass(p,node,"Coach body",0,style==2?.47f:.6f,0,width*.96f,style==2?.39f:.67f,coachLength,style==2?Wood:Cream,0,0,0,gen>=2?.83f:.95f);int cargo=style==2?p.AddNode("Coach load",node,VehicleJoint062.Cargo,V(0,0,0)):node;foreach(int side in new[]{-1,1}){Wheel(p,side*width*.5f,.15f,-coachLength*.3f,.15f,false,node);Wheel(p,side*width*.5f,.15f,coachLength*.3f,.15f,false,node);if(style!=2)for(int w=0;w<4;w++)Box(p,node,"Coach window",side*width*.486f,.71f,-coachLength*.31f+w*coachLength*.205f,.013f,.24f,.14f+size*.012f,Glass);else for(int cb=0;cb<3;cb++)Box(p,cargo,"Load bundle",side*width*.2f,.76f,-.25f+cb*.24f,.23f,.23f,.2f,Metal);}}
// The tail lamps sit at -.51 len, slightly closer than the .52 len of the headlamps.
Lamps(p,width*.25f,.48f,len*.52f,-len*.51f,gen);}
/// <summary>
/// Here span sets the fuselage length along z, while fuselageLength sets the x extent of the main
/// wing. The main wing is a Wing shape at every generation.
/// Style 1 raises the wing by .18 and adds struts. Style 2, and style 3 at generation 3, get two
/// engines per side at .23 and .36 of fuselageLength. Only generation 0 adds propeller nodes, whose
/// three blade boxes cross the hub 60 degrees apart.
/// </summary>
static void Aircraft(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;var paint=Paint(3,p.variant);float span=1.8f+size*.18f+(style==4?-.25f:style==1?-.14f:style==2?.25f:0);float width=.36f+(style==2?.12f:0)+size*.015f;float fuselageLength=1.85f+size*.2f+(style==3?.65f:0);float altitude=.43f+(size==2?.08f:0);Mass(p,0,"Fuselage",0,altitude,0,width,width*.96f,span,Cream,0,0,0,gen==3?.46f:.62f);Mass(p,0,"Cockpit",0,altitude+width*.3f,span*.33f,width*.78f,width*.35f,span*.18f,Glass,-8,0,0,.78f);P(p,0,"Main wing",VehicleShapeKind062.Wing,0,altitude+(style==1?.18f:-.02f),-.03f,fuselageLength,.065f,.44f+gen*.09f,Cream,0,0,0,.36f,.1f+gen*.14f,10);P(p,0,"Horizontal stabilizer",VehicleShapeKind062.Wing,0,altitude+.1f,-span*.39f,fuselageLength*.37f,.045f,.28f,paint,0,0,0,.35f,.3f,10);P(p,0,"Vertical tail",VehicleShapeKind062.Wedge,0,altitude+.3f,-span*.38f,.065f,.43f+size*.025f,.36f,paint,0,0,0,.45f,.2f,10);foreach(int side in new[]{-1,1}){if(style==1)Link(p,0,"High wing strut",V(side*width*.4f,altitude-.08f,-.03f),V(side*fuselageLength*.31f,altitude+.15f,-.03f),.024f,.035f,Metal);int engines=style==2||(gen==3&&style==3)?2:1;for(int engine=0;engine<engines;engine++){float x=side*fuselageLength*(.23f+engine*.13f);float nose=gen==0?.1f:-.02f;P(p,0,"Engine nacelle",VehicleShapeKind062.Cylinder,x,altitude-.14f,nose,.18f+gen*.015f,.39f+gen*.05f,.18f+gen*.015f,Metal,90,0,0);P(p,0,"Intake",VehicleShapeKind062.Cylinder,x,altitude-.14f,nose+.23f+gen*.025f,.13f,.015f,.13f,Dark,90,0,0);if(gen==0){int rotor=p.AddNode("Propeller",0,VehicleJoint062.Propeller,V(x,altitude-.14f,nose+.25f));for(int i=0;i<3;i++)Box(p,rotor,"Propeller blade",0,0,0,.055f,.6f,.022f,Dark,0,0,i*60);}}
// The cargo style 2 has no cabin windows; the others get 5 + size per side across .48 span.
if(style!=2)for(int w=0;w<5+size;w++)Box(p,0,"Cabin window",side*width*.495f,altitude+.055f,-span*.22f+w*span*.48f/(4+size),.015f,.065f,.07f,Glass);
// The z tilt uses side * -13, so the two winglets lean as mirror images.
if(gen>=2)Box(p,0,"Winglet",side*fuselageLength*.48f,altitude+.08f,-.17f,.035f,.27f,.18f,paint,0,0,side*-13);}
// The cargo hatch is only on the +x side; generation 3 adds a foreplane ahead of the wing.
if(style==2)Box(p,0,"Cargo hatch",width*.505f,altitude,-.2f,.012f,width*.65f,.42f,paint);if(gen==3)P(p,0,"Foreplane",VehicleShapeKind062.Wing,0,altitude+.05f,span*.28f,fuselageLength*.47f,.045f,.23f,paint,0,0,0,.82f,.5f,10);
// All gear wheels and struts hang from one LandingGear node, so animating that node moves the
// whole undercarriage together. Each wheel's y equals its radius, which puts it on the ground.
int gear=p.AddNode("Landing gear",0,VehicleJoint062.LandingGear,V(0,0,0));Wheel(p,0,.11f,span*.3f,.11f,false,gear);foreach(int side in new[]{-1,1}){Wheel(p,side*width*.65f,.115f,-span*.12f,.115f,false,gear);Link(p,gear,"Gear strut",V(side*width*.65f,.12f,-span*.12f),V(side*width*.48f,altitude-.12f,-span*.12f),.025f,.035f,Metal);}}
/// <summary>
/// Kind 6 is the powered form: it uses solid, wider wheels and a heavier tube, and it has no
/// pedals. The frame tubes are Links between four points: the wheel hubs, the crank point (0, wheel
/// + .02, -.02), the seat cluster at rear * .35 and the head just behind the front wheel. Style 1
/// swaps the top tube for a low step frame. The crank arms and pedals sit on opposite sides because
/// both x and y are multiplied by side.
/// </summary>
static void Cycle(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;bool motorcycle=p.kind==6;var paint=Paint(p.kind,p.variant);float wheelbase=.76f+size*.085f+(style==2?.24f:0);float wheel=motorcycle?.22f:.2f+(size==2?.025f:0),top=.58f+(style==3?.07f:style==2?-.04f:0),front=wheelbase*.5f,rear=-wheelbase*.5f;Wheel(p,0,wheel,front,wheel,!motorcycle,0,motorcycle?.12f:.045f);Wheel(p,0,wheel,rear,wheel,!motorcycle,0,motorcycle?.14f:.045f);float tube=motorcycle?.065f:.035f;Link(p,0,"Front fork",V(0,wheel,front),V(0,top+.08f,front-.12f),tube,tube,Metal);Link(p,0,"Down tube",V(0,wheel+.02f,-.02f),V(0,top+.07f,front-.12f),tube,tube,paint);Link(p,0,"Seat tube",V(0,wheel+.02f,-.02f),V(0,top,rear*.35f),tube,tube,paint);Link(p,0,"Rear stay",V(0,wheel,rear),V(0,top,rear*.35f),tube,tube,paint);Link(p,0,"Chain stay",V(0,wheel,rear),V(0,wheel+.02f,-.02f),tube,tube,Metal);if(style!=1)Link(p,0,"Top tube",V(0,top,rear*.35f),V(0,top+.07f,front-.12f),tube,tube,paint);else Link(p,0,"Low step frame",V(0,wheel+.13f,rear*.22f),V(0,wheel+.15f,front*.55f),tube*1.3f,tube,paint);Mass(p,0,"Saddle",0,top+.035f,rear*.35f,motorcycle?.23f:.16f,.065f,motorcycle?.31f:.18f,Leather);Box(p,0,"Handlebar",0,top+.19f+(style==0?-.06f:0),front-.1f,.36f+size*.03f,.035f,.045f,Metal);int crank=p.AddNode("Pedal crank",0,VehicleJoint062.Crank,V(0,wheel+.035f,-.02f),.11f);if(!motorcycle)for(int side=-1;side<=1;side+=2){Box(p,crank,"Crank arm",side*.06f,side*.055f,0,.025f,.14f,.025f,Metal);Box(p,crank,"Pedal",side*.12f,side*.12f,0,.1f,.025f,.07f,Dark);}
// Only the powered form gets the tank, engine casing and an exhaust, which runs along +x and is
// dropped at generation 3. Style 3 or generation 3 adds a front fairing.
if(motorcycle){Mass(p,0,"Tank or power housing",0,top-.06f,.07f,.29f,.23f,.36f,paint,0,0,0,.85f-gen*.08f);Mass(p,0,"Engine casing",0,wheel+.13f,-.01f,.26f,.24f,.27f,Metal);if(style==3||gen==3)Mass(p,0,"Front fairing",0,top+.03f,front-.13f,.32f,.3f,.25f,paint,-18,0,0,.78f);if(gen<3)Link(p,0,"Exhaust",V(.16f,.22f,.05f),V(.16f,.22f,rear-.05f),.055f,.055f,Metal);}
else if(gen>=2)Box(p,0,"Frame equipment case",0,wheel+.2f,.03f,.085f,.2f,.22f,Dark);if(!motorcycle&&gen==3){Mass(p,0,"Enclosed touring frame",0,wheel+.19f,.02f,.1f,.23f,wheelbase*.48f,paint,-17,0,0,.56f);Box(p,0,"Handlebar console",0,top+.21f,front-.1f,.13f,.035f,.09f,Glass,12);}
// Panniers appear for style 2, style 4 or size 3, spaced wider on the powered form.
if(style==2||style==4||size==3)foreach(int s in new[]{-1,1})Mass(p,0,"Pannier",s*(motorcycle?.2f:.15f),wheel+.2f,rear*.65f,.16f,.26f,.28f+size*.025f,Leather,0,0,0,.78f);
// The front lamp appears from generation 1 on both forms.
if(style==2)Box(p,0,"Cargo platform",0,wheel+.21f,front*.56f,.4f,.09f,.36f,Wood);if(gen>=1)Mass(p,0,"Front lamp",0,top+.1f,front-.04f,.1f,.075f,.06f,Lamp,0,0,0,.78f);}
/// <summary>
/// Each side gets 3 fans for style 3, 1 for style 2 and 2 otherwise, spaced along z over ±.34 span;
/// a single fan is placed at z = 0, which avoids dividing by fans - 1. The fans sit outboard at
/// width * .5 + .25, plus .13 for style 1, and each has its own Rotor node whose blades cross the
/// centre in 60 degree steps, with one extra blade at generation 3.
/// </summary>
static void FlyingCar(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;var paint=Paint(8,p.variant);float span=1.03f+size*.12f;float width=.54f+size*.025f;Mass(p,0,"VTOL fuselage",0,.42f,0,width,.39f,span,paint,0,0,0,.79f-gen*.06f);Mass(p,0,"Cabin canopy",0,.59f,.1f,width*.82f,.25f,span*.61f,Glass,0,0,0,.63f);int fans=style==3?3:style==2?1:2;for(int side=-1;side<=1;side+=2)for(int i=0;i<fans;i++){float x=side*(width*.5f+.25f+(style==1?.13f:0));float z=fans==1?0:-span*.34f+i*span*.68f/(fans-1);float radius=style==2?.34f:.23f;Link(p,0,"Fan support",V(side*width*.35f,.4f,z),V(x,.4f,z),.055f,.1f,Metal);P(p,0,"Fan duct",VehicleShapeKind062.Ring,x,.4f,z,radius*2,.1f,radius*2,Dark,0,0,0,.82f,.2f,12);int rotor=p.AddNode("Lift rotor",0,VehicleJoint062.Rotor,V(x,.41f,z),radius);for(int blade=0;blade<3+(gen==3?1:0);blade++)Box(p,rotor,"Rotor blade",0,0,0,radius*1.74f,.018f,.035f,Metal,0,blade*60,0);}
// The cruise wing appears for style 1, style 4 or generation 3; only style 4 adds the pusher
// propeller node behind the tail.
if(style==1||style==4||gen==3)P(p,0,"Cruise wing",VehicleShapeKind062.Wing,0,.44f,-.18f,width+.96f,.045f,.38f,Cream,0,0,0,.82f,.42f,10);if(style==4){int prop=p.AddNode("Cruise propeller",0,VehicleJoint062.Propeller,V(0,.47f,-span*.59f));for(int i=0;i<3;i++)Box(p,prop,"Pusher blade",0,0,0,.045f,.53f,.02f,Dark,0,0,i*60);}
// The skids and their supports share one LandingGear node so they retract together.
P(p,0,"Tail fin",VehicleShapeKind062.Wedge,0,.68f,-span*.41f,.045f,.32f,.26f,paint,0,0,0,.45f,.2f,10);int gear=p.AddNode("Landing gear",0,VehicleJoint062.LandingGear,V(0,0,0));foreach(int side in new[]{-1,1}){Box(p,gear,"Landing skid",side*width*.37f,.07f,0,.055f,.08f,span*.7f,Dark);Link(p,gear,"Skid support",V(side*width*.3f,.28f,0),V(side*width*.37f,.1f,0),.045f,.05f,Metal);}Lamps(p,width*.28f,.39f,span*.505f,-span*.505f,gen);}
/// <summary>
/// cabZ puts the cab centre at len * .5 - cab * .5, so the cab front meets the chassis front.
/// With len 1.48 and cab .51, the cab spans .23 to .74, and the cargo length 1.48 - .51 - .1 = .87,
/// centred at -.255, spans -.69 to .18, which leaves a .05 gap behind the cab. Style 0 carries a
/// box, 4 a container, 2 a tank, and 1 and 3 open sides, with style 3 taller and style 1 adding
/// timber on a Cargo node.
/// </summary>
static void Truck(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;var c=Paint(9,p.variant);float len=1.48f+size*.17f,width=.64f+size*.014f,cab=.51f+(gen==0?.12f:0),cabZ=len*.5f-cab*.5f;Box(p,0,"Ladder chassis",0,.23f,0,width*.75f,.13f,len,Dark);Mass(p,0,"Truck cab",0,.6f,cabZ,width,.66f,cab,c,0,0,0,.93f-gen*.07f);Mass(p,0,"Windscreen",0,.74f,len*.49f,width*.82f,.24f,.03f,Glass,-gen*4,0,0,.78f);float cargoLen=len-cab-.1f;float cargoZ=-cab*.5f;Box(p,0,"Cargo floor",0,.38f,cargoZ,width*.98f,.09f,cargoLen,Metal);if(style==0||style==4)Mass(p,0,style==4?"Container":"Box body",0,.73f,cargoZ,width*1.02f,.66f+(size==2?.17f:0),cargoLen,style==4?c:Cream,0,0,0,.99f);else if(style==2)P(p,0,"Tank",VehicleShapeKind062.Cylinder,0,.71f,cargoZ,width*.95f,cargoLen*.95f,width*.95f,Metal,90,0,0,.82f,.2f,12);else{foreach(int s in new[]{-1,1})Box(p,0,"Cargo side",s*width*.48f,style==3?.64f:.47f,cargoZ,.045f,style==3?.46f:.15f,cargoLen,c);Box(p,0,"Tailgate",0,style==3?.64f:.47f,-len*.49f,width,style==3?.46f:.15f,.045f,c);if(style==1){int logs=p.AddNode("Truck load",0,VehicleJoint062.Cargo,V(0,0,0));for(int i=0;i<3;i++)Mass(p,logs,"Secured timber bundle",0,.58f,cargoZ-cargoLen*.28f+i*cargoLen*.28f,width*.72f,.27f,cargoLen*.23f,Wood);}}
// Seven ribs per side, .143 cargoLen apart starting at -.43 cargoLen, cover the container length.
if(style==4)for(int i=0;i<7;i++)foreach(int s in new[]{-1,1})Box(p,0,"Container rib",s*width*.522f,.73f,cargoZ-cargoLen*.43f+i*cargoLen*.143f,.015f,.61f,.027f,Metal);
// The roof fairing appears from generation 1 and the cab sensor only at generation 3.
if(gen>=1)P(p,0,"Roof fairing",VehicleShapeKind062.Wedge,0,1.01f,cabZ-.08f,width*.92f,.18f,cab*.7f,c,0,0,0,.6f,.2f,10);if(gen==3)Box(p,0,"Cab sensor",0,1.12f,cabZ+.05f,.13f,.08f,.14f,Dark);
// A third axle is added for every size above 0 and for the tank style.
RoadWheels(p,width*.5f,.2f,len*.32f,-len*.34f,size>0||style==2?1:0);Lamps(p,width*.33f,.4f,len*.51f,-len*.51f,gen);}
/// <summary>
/// Style 2 uses two narrow hulls at ±.34 beam; the others use one hull whose taper tightens to .1
/// at generation 3. Style sets the cabin length and position, and size 2 raises the cabin, bridge
/// and windshield by .12. Windows number 4 + size per side, spaced .66 cabinLen / (3 + size) apart,
/// and five railing posts stand .18 len apart. Styles 1 and 4 carry lifeboats.
/// </summary>
static void Ferry(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;var paint=Paint(10,p.variant);float len=1.71f+size*.2f+(style==3?.3f:0),beam=.77f+size*.035f+(style==2?.22f:0);if(style==2)foreach(int side in new[]{-1,1})P(p,0,"Catamaran hull",VehicleShapeKind062.Hull,side*beam*.34f,.14f,0,beam*.3f,.3f,len,paint,0,0,0,.15f,.2f,10);else P(p,0,"Displacement hull",VehicleShapeKind062.Hull,0,.15f,0,beam,.34f,len,paint,0,0,0,gen==3?.1f:.19f,.2f,10);Box(p,0,"Main deck",0,.34f,-.06f,beam*.88f,.07f,len*.82f,Cream);float cabinLen=len*(style==3?.28f:style==4?.47f:style==0?.57f:.62f),cabinZ=style==3?len*.22f:style==4?len*.09f:-.08f;Mass(p,0,"Passenger cabin",0,.6f,cabinZ,beam*.66f,.47f+(size==2?.12f:0),cabinLen,Cream,0,0,0,.94f-gen*.07f);Mass(p,0,"Bridge",0,.94f+(size==2?.12f:0),cabinZ+cabinLen*.2f,beam*.49f,.26f,cabinLen*.34f,paint,0,0,0,.78f);Box(p,0,"Bridge windshield",0,.97f+(size==2?.12f:0),cabinZ+cabinLen*.38f,beam*.4f,.15f,.018f,Glass);foreach(int side in new[]{-1,1}){for(int i=0;i<4+size;i++)Box(p,0,"Cabin window",side*beam*.335f,.66f,cabinZ-cabinLen*.33f+i*cabinLen*.66f/(3+size),.015f,.16f,.14f,Glass);Box(p,0,"Handrail",side*beam*.43f,.53f,-.08f,.024f,.025f,len*.75f,Metal);for(int i=0;i<5;i++)Box(p,0,"Railing post",side*beam*.43f,.43f,-len*.36f+i*len*.18f,.025f,.21f,.025f,Metal);if(style==1||style==4)P(p,0,"Lifeboat",VehicleShapeKind062.Hull,side*beam*.48f,.7f,-.25f,.17f,.17f,.48f,Wood,0,0,0,.18f,.2f,10);}
// Generations 0 and 1 get a funnel and later ones a roof array. Style 3 adds a ramp tilted 8
// degrees at the stern, and generation 3 adds a foil low under the bow.
if(gen<2)P(p,0,"Funnel",VehicleShapeKind062.Cylinder,0,1,cabinZ-cabinLen*.2f,.18f,.33f,.18f,Dark,0,0,0,.82f,.2f,10);else Box(p,0,"Roof array",0,.9f+(size==2?.12f:0),cabinZ-cabinLen*.18f,beam*.56f,.035f,cabinLen*.38f,C(48,73,94,255),-5);if(style==3)Box(p,0,"Loading ramp",0,.36f,-len*.45f,beam*.69f,.08f,.42f,Metal,8);if(gen==3)P(p,0,"Forward foil",VehicleShapeKind062.Wing,0,.04f,len*.2f,beam*1.19f,.04f,.22f,Metal,0,0,0,.82f,.25f,10);}
/// <summary>
/// offset moves the whole horse along z, so Cart can place it ahead of the bed. Breed is variant %
/// 5 and colour is variant / 5; for variant 7 (breed 2, colour 1), heightScale = 1.01, bodyWidth =
/// .394, lengthScale = .946, and the coat is entry (2 + 1) % 5 = 3. The mane takes a lighter colour
/// only when that index is 4.
/// </summary>
static void Horse(VehiclePlan062 p,float offset,bool harness,bool saddle){int breed=p.variant%5,colour=p.variant/5;float heightScale=.9f+breed*.055f+(colour==2?.09f:colour==3?.025f:0);float bodyWidth=.34f+breed*.027f+(colour==2?.035f:0);float lengthScale=.77f+breed*.023f+(colour==1?.13f:colour==3?.07f:0);VehicleColor062[] coats={C(142,91,53),C(91,62,44),C(177,143,93),C(75,74,69),C(204,199,179)};var coat=coats[(breed+colour)%coats.Length];var hoof=C(55,48,40);var mane=(breed+colour)%5==4?C(142,137,122):Leather;float barrelY=.84f*heightScale,hip=.69f*heightScale,neckTop=offset+lengthScale*.32f;
// The barrel, shoulder, hindquarter and withers overlap along z around offset to form one torso.
Mass(p,0,"Horse barrel",0,barrelY,offset,bodyWidth,.39f*heightScale,lengthScale,coat,0,0,0,.86f);Mass(p,0,"Horse shoulder",0,barrelY+.015f,neckTop,bodyWidth*1.05f,.45f*heightScale,lengthScale*.37f,coat,0,0,0,.78f);Mass(p,0,"Horse hindquarter",0,barrelY+.005f,offset-lengthScale*.3f,bodyWidth*1.08f,.4f*heightScale,lengthScale*.4f,coat,0,0,0,.78f);Mass(p,0,"Withers",0,barrelY+.2f*heightScale,offset+.16f,bodyWidth*.59f,.13f*heightScale,.33f,coat,0,0,0,.78f);
// The neck and throat run from the shoulder to the muzzle point. Six mane crests are placed at m =
// 0, .2, … 1 along that same line.
float muzzleY=1.24f*heightScale,muzzleZ=offset+lengthScale*.49f+(colour==3?.06f:0);Link(p,0,"Neck muscle",V(0,barrelY+.02f,neckTop),V(0,muzzleY-.05f,muzzleZ-.1f),bodyWidth*.65f,.27f,coat);Link(p,0,"Throat",V(0,barrelY-.04f,neckTop+.1f),V(0,muzzleY-.13f,muzzleZ+.025f),bodyWidth*.4f,.18f,coat);for(int i=0;i<6;i++){float m=i/5f;Mass(p,0,"Mane crest",0,barrelY+.18f+m*(muzzleY-barrelY-.12f),neckTop-.07f+m*(muzzleZ-neckTop-.035f),.075f,.13f,.095f,mane,-23,0,0,.78f);}
// Head parts are placed relative to the HorseHead node at the muzzle point, so they turn with it.
// The muzzle colour is the coat darkened per channel, held at or above 35, 30 and 25.
int head=p.AddNode("Horse head joint",0,VehicleJoint062.HorseHead,V(0,muzzleY,muzzleZ));Mass(p,head,"Forehead",0,0,.045f,bodyWidth*.54f,.27f*heightScale,.31f,coat,19,0,0,.72f);Mass(p,head,"Cheek",0,-.07f,-.005f,bodyWidth*.56f,.2f,.2f,coat,0,0,0,.78f);Mass(p,head,"Long muzzle",0,-.15f,.23f,bodyWidth*.45f,.14f,.21f,C(System.Math.Max(35,coat.r-38),System.Math.Max(30,coat.g-27),System.Math.Max(25,coat.b-16)),11,0,0,.78f);Box(p,head,"Mouth line",0,-.188f,.319f,bodyWidth*.35f,.012f,.012f,Leather);
// Ears, eyes and nostrils are mirrored by side; the ears also tilt by side * -9 degrees.
foreach(int side in new[]{-1,1}){P(p,head,"Ear",VehicleShapeKind062.Wedge,side*bodyWidth*.19f,.16f*heightScale,-.055f,.065f,.14f*heightScale,.085f,coat,-8,0,side*-9,.35f,.2f,10);P(p,head,"Inner ear",VehicleShapeKind062.Wedge,side*bodyWidth*.19f,.16f*heightScale,-.008f,.034f,.085f*heightScale,.009f,C(113,83,69),-8,0,side*-9,.35f,.2f,10);Mass(p,head,"Eye",side*bodyWidth*.273f,.015f,.105f,.021f,.04f,.05f,C(23,25,22),0,0,0,.78f);Mass(p,head,"Eye glint",side*bodyWidth*.284f,.024f,.118f,.009f,.012f,.013f,Cream);Mass(p,head,"Nostril",side*bodyWidth*.209f,-.136f,.286f,.016f,.028f,.043f,Leather);}
// A blaze is added for colour 1 or breed 4.
if(colour==1||breed==4)Mass(p,head,"Forehead blaze",0,.035f,.193f,.045f,.16f,.012f,Cream,19,0,0,.78f);
// The legs are made in the order left fore, left hind, right fore, right hind, and limb 0 to 3 is
// passed to both the hip node and the knee node. Each knee node is a child of its hip at (0,
// -upperLen, lean). Because lower = hip - upperLen - .065, the hoof centre ends at y .065 when the
// joints are at rest, whatever the height. A leg is Cream when (colour + limb) % 3 is 0.
int limb=0;foreach(int side in new[]{-1,1})foreach(int row in new[]{1,-1}){float z=offset+(row>0?lengthScale*.32f:-lengthScale*.32f),x=side*bodyWidth*.34f;int leg=p.AddNode(row>0?"Foreleg shoulder":"Hindleg hip",0,VehicleJoint062.HorseHip,V(x,hip,z),0,limb);float upperLen=.29f*heightScale,lower=hip-upperLen-.065f,lean=row>0?-.015f:-.085f;VehicleVector062 kneePos=V(0,-upperLen,lean);Link(p,leg,"Upper leg",V(0,.055f,0),kneePos,bodyWidth*(row>0?.24f:.31f),bodyWidth*.27f,coat);Mass(p,leg,"Upper muscle",0,-.045f,row>0?-.015f:-.035f,bodyWidth*(row>0?.28f:.39f),.22f*heightScale,bodyWidth*.35f,coat,0,0,0,.78f);int knee=p.AddNode(row>0?"Foreleg knee":"Hindleg hock",leg,VehicleJoint062.HorseKnee,kneePos,0,limb);var legCoat=(colour+limb)%3==0?Cream:coat;Link(p,knee,"Cannon bone",V(0,0,0),V(0,-lower+.06f,.035f),bodyWidth*.15f,bodyWidth*.17f,legCoat);Mass(p,knee,"Fetlock",0,-lower+.045f,.035f,bodyWidth*.21f,.085f,.085f,legCoat,0,0,0,.78f);Mass(p,knee,"Hoof",0,-lower,.056f,bodyWidth*.27f,.12f,.16f,hoof,0,0,0,.92f);limb++;}
// The tail has its own joint, and there are two Tack nodes: body tack on the root and head tack on
// the head, so straps on the head follow it.
int tail=p.AddNode("Horse tail joint",0,VehicleJoint062.HorseTail,V(0,barrelY+.13f,offset-lengthScale*.47f));Link(p,tail,"Tail dock",V(0,0,0),V(0,-.15f,-.09f),.07f,.085f,coat);Link(p,tail,"Tail hair",V(0,-.1f,-.065f),V(0,-.47f*heightScale,-.16f),.11f,.1f,mane);int body=p.AddNode("Body tack",0,VehicleJoint062.Tack,V(0,0,0)),headTack=p.AddNode("Head tack",head,VehicleJoint062.Tack,V(0,0,0));
// The saddle pad is smaller at generation 2 and takes the paint colour from generation 2. Stirrups
// are mirrored rings; generation 1 adds panniers and generation 3 padded side panels.
if(saddle){Mass(p,body,"Saddle pad",0,barrelY+.195f,offset-.06f,bodyWidth*(p.generation==2?.97f:1.06f),.065f,lengthScale*(p.generation==2?.36f:.45f),p.generation>=2?Paint(7,p.variant):Cream,0,0,0,.78f);Mass(p,body,"Saddle seat",0,barrelY+.235f,offset-.06f,bodyWidth*.76f,.09f,lengthScale*.3f,Leather,0,0,0,.78f);foreach(int side in new[]{-1,1}){Link(p,body,"Stirrup leather",V(side*bodyWidth*.41f,barrelY+.15f,offset-.03f),V(side*bodyWidth*.54f,barrelY-.12f,offset-.03f),.026f,.035f,Leather);P(p,body,"Stirrup",VehicleShapeKind062.Ring,side*bodyWidth*.54f,barrelY-.16f,offset-.03f,.1f,.025f,.14f,Metal,0,0,90,.72f,.2f,8);if(p.generation==1)Mass(p,body,"Travel pannier",side*bodyWidth*.52f,barrelY+.01f,offset-.26f,.14f,.23f,.23f,Leather,0,0,0,.78f);if(p.generation==3)Mass(p,body,"Padded safety panel",side*bodyWidth*.53f,barrelY+.01f,offset+.13f,.045f,.25f,.18f,Paint(7,p.variant),0,0,0,.78f);}}
// The reins hang from body tack, running from near the muzzle to the withers, while the cheek
// straps and noseband use head tack. Only a harnessed horse gets the collar, and generation 2 and
// later get a reflective strip.
if(harness||saddle){foreach(int side in new[]{-1,1}){Link(p,headTack,"Cheek strap",V(side*bodyWidth*.28f,.1f,-.04f),V(side*bodyWidth*.23f,-.15f,.23f),.018f,.022f,Leather);Link(p,body,"Rein",V(side*bodyWidth*.23f,muzzleY-.15f,muzzleZ+.23f),V(side*bodyWidth*.43f,barrelY+.13f,offset-.17f),.012f,.015f,Leather);if(harness)Link(p,body,"Collar side",V(side*bodyWidth*.35f,barrelY-.04f,neckTop+.14f),V(side*bodyWidth*.25f,barrelY+.3f,neckTop+.04f),.06f,.075f,Leather);Box(p,body,"Girth strap",side*bodyWidth*.51f,barrelY,offset+.02f,.022f,.36f*heightScale,.045f,Leather);}Box(p,headTack,"Noseband",0,-.12f,.278f,bodyWidth*.48f,.027f,.025f,Leather);if(p.generation>=2)Box(p,body,"Reflective tack strip",0,barrelY+.22f,offset+.03f,bodyWidth*.95f,.018f,.045f,Cream);}}
/// <summary>
/// The horse stands at offset .66 with harness and no saddle, and the bed sits behind it at the
/// negative animalZ. In this builder length runs across x and width along z: six floor planks .164
/// length apart cover the bed, and the shafts reach from the bed front to the horse's sides at z
/// .95. Style 0 has no side boards, style 3 three rows and the others two.
/// </summary>
static void Cart(VehiclePlan062 p){int style=p.variant%5,size=p.variant/5,gen=p.generation;float width=.84f+size*.12f+(style==3?.17f:0),length=.61f+size*.025f,animalZ=-.69f-size*.045f,bedY=.36f+(size==2?.08f:0);var wood=gen==0?Wood:Paint(4,p.variant);Horse(p,.66f,true,false);for(int i=0;i<6;i++)Box(p,0,"Floor plank",-length*.41f+i*length*.164f,bedY,animalZ,length*.15f,.07f,width,Wood);foreach(int side in new[]{-1,1}){Box(p,0,"Side sill",side*length*.48f,bedY-.06f,animalZ,.075f,.08f,width*1.03f,Leather);Link(p,0,"Shaft",V(side*length*.43f,bedY,animalZ+width*.5f),V(side*.28f,.55f,.95f),.032f,.042f,Wood);Link(p,0,"Trace strap",V(side*.26f,.7f,.89f),V(side*length*.44f,bedY+.04f,animalZ+width*.25f),.018f,.025f,Leather);if(style!=0){for(int i=0;i<(style==3?3:2);i++)Box(p,0,"Side board",side*length*.48f,bedY+.1f+i*.12f,animalZ,.045f,.1f,width,wood);for(int i=-1;i<=1;i++)Box(p,0,"Side post",side*length*.49f,bedY+.19f,animalZ+i*width*.43f,.055f,.43f,.045f,Leather);}}
// The rear gate is low for style 0. Styles 2 and 3 get four posts and a canopy, and style 3 also
// gets upper sides that turn to Glass from generation 2.
Box(p,0,"Front bench",0,bedY+.21f,animalZ+width*.32f,length*.83f,.075f,.18f,Leather);Box(p,0,"Rear gate",0,bedY+(style==0?.065f:.18f),animalZ-width*.48f,length,style==0?.11f:.31f,.045f,wood);if(style==2||style==3){float roofY=bedY+(style==2?.68f:.84f);foreach(int side in new[]{-1,1})for(int z=-1;z<=1;z+=2)Box(p,0,"Canopy post",side*length*.42f,(bedY+roofY)*.5f,animalZ+z*width*.41f,.035f,roofY-bedY,.035f,Leather);Mass(p,0,"Canopy",0,roofY,animalZ,length*1.12f,.13f,width*1.06f,style==2?Cream:wood,0,0,0,.78f);if(style==3)foreach(int side in new[]{-1,1})Box(p,0,"Coach upper side",side*length*.48f,bedY+.54f,animalZ,.035f,.3f,width*.75f,gen>=2?Glass:Cream);}
// Styles 0 and 4 use one axle near the bed centre; the others use two at ±width * .31. Wheel
// radius equals axleY so the tyres touch the ground, and generations 0 and 1 use spoked wheels.
// From generation 1 each wheel gets three stacked leaf springs, each .05 shorter than the one
// above.
float axleY=.22f+(size==2?.035f:0),suspensionLength=width*.31f;int axles=style==0||style==4?1:2;for(int i=0;i<axles;i++){float z=animalZ+(axles==1?-.03f:i==0?suspensionLength:-suspensionLength);Box(p,0,"Cart axle",0,axleY,z,length+.22f,.065f,.07f,Metal);foreach(int side in new[]{-1,1}){Wheel(p,side*(length*.5f+.07f),axleY,z,axleY,gen<2,0,.065f);if(gen>0)for(int spring=0;spring<3;spring++)Box(p,0,"Leaf spring",side*length*.37f,bedY-.08f-spring*.018f,z,.055f,.012f,.33f-spring*.05f,Metal);}}
// The load hangs on one Cargo node. In style 0 the four logs form two rows of two: (i % 2 - .5) *
// .18 gives x of ±.09, and integer i / 2 gives heights of .09 and .23.
int load=p.AddNode("Carried load",0,VehicleJoint062.Cargo,V(0,bedY+.05f,animalZ-.11f));if(style==0)for(int i=0;i<4;i++)P(p,load,"Secured timber",VehicleShapeKind062.Cylinder,(i%2-.5f)*.18f,.09f+i/2*.14f,0,.15f,width*.71f,.15f,Wood,90,0,0,.82f,.2f,8);
else if(style==1||style==2)for(int i=0;i<3;i++)Mass(p,load,"Produce sack",(i-1)*length*.21f,.13f,0,length*.23f,.27f,width*.36f,Cream);
else if(style==4)for(int i=0;i<2;i++)Box(p,load,"Market crate",(i-.5f)*length*.35f,.13f,0,length*.31f,.24f,width*.42f,Wood);
else Box(p,load,"Travel trunk",0,.13f,-width*.15f,length*.57f,.25f,.27f,Leather);
// Generation 3 adds a reflector at each rear corner, just behind the rear gate.
if(gen==3)foreach(int side in new[]{-1,1})Box(p,0,"Rear reflector",side*length*.35f,bedY+.2f,animalZ-width*.51f,.065f,.075f,.014f,C(182,56,40,180));}
}
}
