/*
 * Gathers what the inspector shows for a selected home (Hut) or map cell and builds the terrain
 * mesh in chunks. InspectorStocks063 and InspectorVehicles063 collect the data, and
 * ObjectResources063 and InspectorVehiclesCards063 turn it into paged cards; the vehicle cards
 * keep refreshing through closures added to liveInspectorUpdates. The terrain side starts at
 * RebuildTerrain, which builds every chunk on the first call and later revisits a few chunks per
 * tick. ChunkStamp hashes tile state so BuildTerrainChunk only rebuilds chunks whose stamp
 * changed. The chunks dictionary and generatedMeshes hold the built objects, and
 * ClearLandscapeVisuals resets them.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
public partial class DorteRelGame:MonoBehaviour{

/// <summary>
/// A non-null hut lists its own stores plus its business inventory, otherwise the tile at cell is
/// listed. Each amount is a closure, so cards read current values rather than a snapshot.
/// </summary>
List<OwnedItem> InspectorStocks063(Hut h,int cell){
var result=new List<OwnedItem>();
if(h!=null){
Add("Food",()=>h.food);Add("Preserved food",()=>h.preserved);
Add("Timber",()=>h.wood);Add("Stone",()=>h.marketStone);Add("Sticks",()=>h.marketSticks);
Add("Wool",()=>h.marketWool);Add("Water",()=>h.facilityWater);Add("Axes",()=>h.marketAxes.Count);
Add("Transport fuel",()=>h.transportFuel);
// business may be null, and the amount closure below then returns 0, as it also does for a slot
// past the inventory length.
var business=world.businesses059?.Find(field=>field.buildingId==h.id);
// Covers MarketGood values from Timber up to, but not including, Seeds, and skips Axe. slot is
// copied so that each closure keeps its own index instead of the shared loop variable.
for(int g=(int)MarketGood.Timber;g<(int)MarketGood.Seeds;g++){
int slot=g;if(g==(int)MarketGood.Axe)continue;
// The label comes from the enum name, with only the three ore names split into two words.
string label=((MarketGood)g).ToString()
.Replace("CopperOre","Copper ore").Replace("TinOre","Tin ore").Replace("IronOre","Iron ore");
Add(label,()=>business?.inventory==null||slot>=business.inventory.Length?0:business.inventory[slot]);
}
}else{
var tile=world.tiles[cell];
Add("Food",()=>tile.food);Add("Timber",()=>tile.wood);Add("Stone",()=>tile.stones);
Add("Sticks",()=>tile.sticks);Add("Fibre",()=>tile.fibre);Add("Seeds",()=>tile.seedStock);
Add("Raw meat",()=>tile.meat);Add("Hide",()=>tile.hideStock);Add("Fish",()=>tile.fishStock);
Add("Clay",()=>tile.clayStock);Add("Copper ore",()=>tile.oreStock);Add("Iron ore",()=>tile.ironStock);Add("Tin ore",()=>tile.tinStock);
}
// Visibility is decided from each amount at this moment. Items that are kept still read live
// values later.
return result.Where(item=>InspectorPresentation063.VisibleStock(item.amount())).ToList();

void Add(string label,Func<float>amount){result.Add(new OwnedItem{name=label,amount=amount});}
}

void ObjectResources063(Hut h,int cell){
var items=InspectorStocks063(h,cell);
Heading("AVAILABLE RESOURCES  ·  "+items.Count);
if(items.Count==0){InspectorEmpty063(UISymbolKind063.Grid,"No stock here","Resources appear when they are stored or found.");return;}
// Twelve items per page, two cards per 84-high row. If visible is 5, rows start at first, first+2
// and first+4, and the last row holds one card.
objectResourcePage063=InspectorPresentation063.ClampPage(objectResourcePage063,items.Count,InspectorPresentation063.ItemsPerPage);
int first=InspectorPresentation063.PageStart(objectResourcePage063,items.Count,InspectorPresentation063.ItemsPerPage);
int visible=InspectorPresentation063.PageLength(objectResourcePage063,items.Count,InspectorPresentation063.ItemsPerPage);
for(int i=first;i<first+visible;i+=2){
var row=Section(84,"Resource pair",null);
InventoryCard063(row,items[i],0);
if(i+1<first+visible)InventoryCard063(row,items[i+1],191);
}
// Changing page stores the index and rebuilds the whole inspector, which calls this method again.
InspectorPager063(objectResourcePage063,items.Count,InspectorPresentation063.ItemsPerPage,page=>{objectResourcePage063=page;RebuildInspector063();});
}

List<TransportVehicle> InspectorVehicles063(Hut h,int cell){
// A hut matches vehicles it owns. A cell matches vehicles whose position lies in that grid cell.
// Only the first four in list order are kept.
return world.vehicles==null?new List<TransportVehicle>():
world.vehicles.Where(v=>v!=null&&(h!=null?v.ownerHome==h.id:world.GridCell(v.x,v.z)==cell)).Take(4).ToList();
}

void InspectorVehiclesCards063(Hut h,int cell){
var vehicles=InspectorVehicles063(h,cell);
if(vehicles.Count==0)return;
Heading(h!=null?"ASSIGNED TRANSPORT":"TRANSPORT HERE");
foreach(var item in vehicles){
var vehicle=item;
var box=Section(112,"Vehicle "+vehicle.id,card);
// vehicle.kind indexes this array, so kinds 4, 5 and 7 are HorseCarriage, Bicycle and RidingHorse.
// Kinds outside the array fall back to a fixed tool value for the icon path.
Tool[]vehicleTools={Tool.Car,Tool.Bus,Tool.Train,Tool.Plane,Tool.HorseCarriage,
Tool.Bicycle,Tool.Motorcycle,Tool.RidingHorse,Tool.FlyingCar,Tool.FreightTruck,Tool.Ferry};
InspectorIcon(box,"ToolIcons/"+((Tool)(vehicle.kind>=0&&vehicle.kind<vehicleTools.Length?(int)vehicleTools[vehicle.kind]:280)),10,54,44);
var family=TextAt(box,VehicleCatalog062.FamilyName(vehicle.kind),17,ink,66,77,295,27);
family.fontStyle=FontStyle.Bold;FitLine(family,12,17);
FitLine(TextAt(box,VehicleCatalog062.ModelName(vehicle.kind,vehicle.visualGeneration062,vehicle.visualVariant062),12,dim,66,48,295,31),10,12);
var state=TextAt(box,"",14,ink,12,25,350,25);
FitLine(state,11,14);
var fuel=TextAt(box,"",12,dim,12,5,170,20);
FitLine(fuel,10,12);
var crew=TextAt(box,"",12,dim,191,5,171,20,TextAnchor.MiddleRight);
FitLine(crew,10,12);
// The closure captures the text objects. It runs once now and is registered in
// liveInspectorUpdates, so status, fuel and passenger count stay current while the card exists.
Action update=()=>{
state.text=InspectorPresentation063.SingleLine(vehicle.status,58);
// The bicycle shows no percentage. Horse kinds show "Feed" and every other kind shows "Fuel", with
// the percent rounded to an integer.
fuel.text=vehicle.kind==5?"Pedal powered":((vehicle.kind==4||vehicle.kind==7)?"Feed ":"Fuel ")+Mathf.RoundToInt(InspectorPresentation063.Percent(vehicle.fuel))+"%";
crew.text=(vehicle.passengers==null?0:vehicle.passengers.Count)+" aboard";
};
update();liveInspectorUpdates.Add(update);
}
InspectorAction063("Manage fleet",UISymbolKind063.Grid,OpenFleetDepot062);
}

bool OverlayBlocksPointer063(Vector2 position){
return Blocking(faithLegend062,position)
||Blocking(eventAlertRoot063!=null?eventAlertRoot063.gameObject:null,position);
}

/// <summary>
/// raycastTarget is off so the icon never intercepts clicks meant for the element under it.
/// </summary>
UISymbol063 Icon063(Transform parent,string name,UISymbolKind063 kind,float x,float y,float w,float h,Color tint){
var symbol=NativeUIRenderer063.Add<UISymbol063>(At(parent,name,x,y,w,h));
symbol.Kind=kind;symbol.color=tint;symbol.raycastTarget=false;
return symbol;
}

void Hint063(RectTransform target,string text){
// Reuses an existing hint component, so a second call replaces the enter and exit actions instead
// of stacking them. The key is built from the entity id so tooltips of different targets do not
// clash.
var hint=target.GetComponent<AtlasHoverHint>();if(hint==null)hint=target.gameObject.AddComponent<AtlasHoverHint>();
string key="ui063:"+target.GetEntityId();
hint.enter=()=>AtlasTooltip(key,text);hint.exit=()=>AtlasHideTooltip(key);
}

/// <summary>
/// A caption of one arrow, plus, minus or check becomes a centred 24x24 symbol and the text is
/// cleared. Captions like "&lt; Back" or "Next &gt;" get a 20x20 symbol at that side and keep the
/// rest as localized text. Any other caption leaves the button untouched.
/// </summary>
void NavigationButton063(Button button,string caption){
UISymbolKind063 kind;bool placeLeft=false,placeRight=false;
switch(caption){case"<": case"‹": case"←":kind=UISymbolKind063.Left;break;
case">":case"›":case"→":kind=UISymbolKind063.Right;break;
case"+":kind=UISymbolKind063.Plus;break;case"-":case"−":kind=UISymbolKind063.Minus;break;
case"✓":kind=UISymbolKind063.Check;break;
default:
placeLeft=caption!=null&&caption.StartsWith("< ",StringComparison.Ordinal);
placeRight=caption!=null&&caption.EndsWith(" >",StringComparison.Ordinal);
if(!placeLeft&&!placeRight)return;
kind=placeLeft?UISymbolKind063.Left:UISymbolKind063.Right;break;}
var label=button.GetComponentInChildren<Text>();
var target=(RectTransform)button.transform;
var anchor=new Vector2(placeLeft?0:placeRight?1:.5f,.5f);
var sym=NativeUIRenderer063.Add<UISymbol063>(Rect(target,"Navigation symbol",anchor,anchor,
placeLeft?new Vector2(9,-10):placeRight?new Vector2(-29,-10):new Vector2(-12,-12),
placeLeft?new Vector2(29,10):placeRight?new Vector2(-9,10):new Vector2(12,12)));
sym.Kind=kind;sym.color=label!=null?label.color:ink;sym.raycastTarget=false;
// Substring(2) drops the leading "< " and the other branch drops the trailing " >". The 34-unit
// offset keeps the text clear of the symbol, which spans 9 to 29 units from the edge.
if(label!=null){label.text=placeLeft?L061(caption.Substring(2).Trim()):placeRight?L061(caption.Substring(0,caption.Length-2).Trim()):"";
if(placeLeft)label.rectTransform.offsetMin=new Vector2(34,3);
if(placeRight)label.rectTransform.offsetMax=new Vector2(-34,-3);}
Hint063(target,target.name);
}

void BuildToolTray0631(RectTransform dock){
// Anchored along the bottom of the dock with 8 units of inset at each side and spanning 4 to 108
// units up. toolRow then sits inside it with a smaller margin.
var tray=Rect(dock,"Parchment tool tray",Vector2.zero,new Vector2(1,0),new Vector2(8,4),new Vector2(-8,108));
AtlasArt(tray,"P02_Plain_Parchment_Panel",true);
toolRow=Rect(tray,"Tools",Vector2.zero,Vector2.one,new Vector2(10,8),new Vector2(-10,-7));
}

void LayoutSidePanels063(){
// The panels start 158 units down when the experience bar is shown and 88 otherwise. The log is
// 332 units tall and the faith legend 306.
float topInset=experienceBar!=null&&experienceBar.activeSelf?158f:88f;
if(logRoot!=null){var lr=(RectTransform)logRoot.transform;lr.offsetMin=new Vector2(12,-topInset-332);lr.offsetMax=new Vector2(360,-topInset);}
if(faithLegend062!=null){var fr=(RectTransform)faithLegend062.transform;fr.offsetMin=new Vector2(12,-topInset-306);fr.offsetMax=new Vector2(352,-topInset);}
}

/// <summary>
/// Grids of 40 or less use 8-tile chunks, grids up to 240 use 16, and larger grids use 32.
/// </summary>
int Chunk=>world.GridSize<=240?(world.GridSize<=40?8:16):32;

/// <summary>
/// Emptying chunks and nulling the materials makes the next RebuildTerrain build everything fresh.
/// The brush fields are set to -1 so the brush mesh is rebuilt.
/// </summary>
void ClearLandscapeVisuals(){
if(coastMask!=null)Destroy(coastMask);coastMask=null;coastWorld=null;
coastBuildWorld061=null;
coastBuildCursor061=0;
chunks.Clear();ResetLargeTerrain();
if(brushMesh!=null)Destroy(brushMesh);brushMesh=null;brushCell=brushSize=brushRevision=-1;
terrainMat=waterMat=weatherMat=null;
if(weatherMesh!=null)Destroy(weatherMesh);weatherMesh=null;
if(weatherObject!=null)Destroy(weatherObject);weatherObject=null;
}

Material LandscapeMaterial(bool water){
var mat=new Material(Resources.Load<Shader>("LandscapeSurface"));
mat.SetFloat("_Water",water?1:0);materials.Add(mat);return mat;
}

int ChunkStamp(int bx,int bz){
// The seed changes when border display, low-detail scenery or graphicsDetail changes, so those
// settings force a rebuild. The scan covers one extra tile on each side because walls and borders
// depend on neighbouring tiles.
int hash=(showBorders&&world.rules.nations?19:17)+(SceneryLowDetail(bx+Chunk*.5f,bz+Chunk*.5f)?70001:0)+graphicsDetail*301;
for(int z=Mathf.Max(0,bz-1);z<Mathf.Min(world.GridSize,bz+Chunk+1);z++)
for(int x=Mathf.Max(0,bx-1);x<Mathf.Min(world.GridSize,bx+Chunk+1);x++){
var t=world.tiles[world.GridId(x,z)];
hash=hash*31+(t.climateReady061?(t.biome061+1)*607:0)+t.transport*7919+t.roadSurface*15401+(t.transportBridge?40507:0)+(int)t.ground+8*t.elevation
 +(t.clayStock>=1?1<<28:0)+(t.oreStock>=1?1<<27:0)+(t.ironStock>=1?1<<30:0)+(t.tinStock>=1?1<<15:0)
 +(t.burn>0?1<<6:0)+(t.ash>0?1<<7:0)+(t.meat>.1f?1<<8:0)+(t.hideStock>=1?1<<29:0)+(t.stones>=1?1<<9:0)
 +(t.sticks>=1?1<<16:0)+(t.fibre>=1?1<<17:0)+(t.stump>0?1<<18:0)+(t.wood>0?1<<14:0)+(t.channel?1<<19:0)+(t.wet>0?1<<20:0)
 +(t.farm?(1<<21)+Mathf.FloorToInt(t.crop*4)*(1<<22)+(t.crop>0?1<<25:0):0)
 +(showBorders&&world.rules.nations&&world.territory!=null?world.territory[world.GridId(x,z)]*1024:0);
}
return hash;
}

void ChunkMesh(Transform parent,string title,Mesh mesh,Material mat){
var go=new GameObject(title);go.transform.SetParent(parent,false);go.AddComponent<MeshFilter>().sharedMesh=mesh;go.AddComponent<MeshRenderer>().sharedMaterial=mat;
// Meshes are tracked in generatedMeshes, and BuildTerrainChunk removes them from it when a chunk
// is replaced.
generatedMeshes.Add(mesh);
}

void RebuildTerrain(){
if(terrainMat==null){terrainMat=LandscapeMaterial(false);waterMat=LandscapeMaterial(true);}
// Maps larger than 240 never use the chunk dictionary and go through the streaming path instead.
if(world.GridSize>240){StreamLargeTerrain();terrainRevision=world.revision;return;}
if(chunks.Count==0){
  for(int z=0;z<world.GridSize;z+=Chunk)for(int x=0;x<world.GridSize;x+=Chunk)BuildTerrainChunk(x,z);
  terrainRevision=world.revision;smallTerrainCursor=0;return;}
// Afterwards advance at most four owners every 25 ms.
if(Time.unscaledTime<smallTerrainNext)return;smallTerrainNext=Time.unscaledTime+.025f;
// Chunks are visited in row-major order. For example, GridSize 40 with Chunk 8 gives 5 across and
// 25 in total.
int across=Mathf.CeilToInt((float)world.GridSize/Chunk),total=across*across;
// The revision is taken when a pass starts and only copied to terrainRevision once the pass wraps.
// Edits made during a pass therefore still count as pending.
if(smallTerrainCursor==0)smallTerrainRevision=world.revision;
for(int n=0;n<4;n++){
  int i=smallTerrainCursor++;bool rebuilt=BuildTerrainChunk((i%across)*Chunk,(i/across)*Chunk);
  // The loop stops after the first real rebuild, so one tick does at most one rebuild and up to
  // four stamp checks.
  if(smallTerrainCursor>=total){smallTerrainCursor=0;terrainRevision=smallTerrainRevision;break;}if(rebuilt)break;
}
}

// Returns whether mesh work was actually performed so one visual tick cannot scan an
// unbounded map looking for changed chunks.
bool BuildTerrainChunk(int bx,int bz){
// The key is the grid id of the chunk's corner tile, which matches the loop in RebuildTerrain.
int key=world.GridId(bx,bz);int stamp=ChunkStamp(bx,bz);TerrainChunk old;
if(chunks.TryGetValue(key,out old)){
if(old.stamp==stamp)return false;
// The old root is deactivated first because Destroy only takes effect at the end of the frame.
old.root.SetActive(false);Destroy(old.root);generatedMeshes.Remove(old.land);generatedMeshes.Remove(old.water);
Destroy(old.land);Destroy(old.water);}
var chunk=new TerrainChunk{stamp=stamp,lowDetail=SceneryLowDetail(bx+Chunk*.5f,bz+Chunk*.5f),root=new GameObject("Terrain chunk "+bx+", "+bz)};
chunk.root.transform.SetParent(landscape,false);
var land=new SurfaceMesh();var water=new SurfaceMesh();
for(int z=bz;z<Mathf.Min(bz+Chunk,world.GridSize);z++)for(int x=bx;x<Mathf.Min(bx+Chunk,world.GridSize);x++){
var i=world.GridId(x,z);var t=world.tiles[i];var h=world.Height(i);
float left=x-.5f,right=x+.5f,bottom=z-.5f,top=z+.5f;
Color32 c=BiomeColor(x,z,t);if(t.ash>0)c=C(80,71,63);else if(t.farm)c=C(128,91,58);
Nation owner=showBorders&&world.rules.nations?world.NationAt(i):null;
if(owner!=null)c=(Color32)Color.Lerp(c,WorldState.NationColor(owner.color),.47f);
c=Dark(c,.91f+((x*37+z*73+world.seed)&7)*.012f);
var p1=new Vector3(left,h,bottom);var p2=new Vector3(left,h,top);var p3=new Vector3(right,h,top);var p4=new Vector3(right,h,bottom);
BlendGroundQuad(t.ground==Ground.Water?water:land,x,z,t,p1,p2,p3,p4,c);
// Water tiles get no side walls. Land tiles try all four sides, and Wall skips any side whose
// neighbour is not lower.
if(t.ground!=Ground.Water){var side=Dark(t.ground==Ground.Stone?c:C(151,116,82),.85f);Wall(land,p1,p2,x-1,z,side);Wall(land,p2,p3,x,z+1,side);Wall(land,p3,p4,x+1,z,side);Wall(land,p4,p1,x,z-1,side);}
TransportGround(land,x,z,h,t);
if(t.transport==0){
// Tiles on small maps and busy tiles get their own objects through Decorate. All other tiles are
// batched into the land mesh.
if(world.GridSize<=40||t.farm||t.channel||t.burn>0||t.meat>.1f||t.hideStock>=1)Decorate(chunk.root.transform,x,z,h,t);else LargeDecoration(land,x,z,h,t);
}
if(owner!=null){
TerritoryOutline(land,x,z,h,owner);
// A banner is placed only on the anchor tile of the owning nation's village.
foreach(var v in world.villages)if(v.id==owner.village&&v.anchor==i){
Block(chunk.root.transform,"Banner pole",new Vector3(x+.44f,h+1.1f,z+.44f),new Vector3(.07f,2.2f,.07f),C(96,79,58));
Block(chunk.root.transform,"Banner",new Vector3(x+.72f,h+1.95f,z+.44f),new Vector3(.55f,.35f,.06f),WorldState.NationColor(owner.color));
}}
}
chunk.land=land.Bake();chunk.water=water.Bake();
ChunkMesh(chunk.root.transform,"Land",chunk.land,terrainMat);ChunkMesh(chunk.root.transform,"Water",chunk.water,waterMat);
chunks[key]=chunk;return true;
}

void TerrainBox(SurfaceMesh m,Vector3 center,Vector3 size,Color32 color){
// Builds a top face and four sides around center. The bottom is left open.
var e=size*.5f;var p0=center+new Vector3(-e.x,-e.y,-e.z);var p1=center+new Vector3(-e.x,-e.y,e.z);var p2=center+new Vector3(e.x,-e.y,e.z);var p3=center+new Vector3(e.x,-e.y,-e.z);var up=Vector3.up*size.y;
m.Quad(p0+up,p1+up,p2+up,p3+up,color);m.Quad(p1,p0,p0+up,p1+up,color);m.Quad(p2,p1,p1+up,p2+up,color);m.Quad(p3,p2,p2+up,p3+up,color);m.Quad(p0,p3,p3+up,p0+up,color);
}

void LargeDecoration(SurfaceMesh m,int x,int z,float y,Tile t){
if(t.ash>0||t.ground==Ground.Water)return;
var pos=new Vector3(x,y,z);
HabitatDetails(x,z,y,t,(p,s,c,n)=>SceneryPart(m,p,s,c,n));
if(t.ground==Ground.Forest&&t.wood>0)
TreeParts(x,z,(p,s,c,n)=>SceneryPart(m,pos+p,s,c,n));
if(t.sticks>=1)SceneryPart(m,pos+new Vector3(-.24f,.065f,.23f),new Vector3(.34f,.13f,.14f),C(135,96,55),"Asset FallenLog");
}

void TerritoryOutline(SurfaceMesh mesh,int x,int z,float y,Nation n){
for(int edge=0;edge<4;edge++){
if(!world.BorderEdge(world.GridId(x,z),edge))continue;
float l=x-.5f,r=x+.5f,b=z-.5f,f=z+.5f,t=.14f;
// Edges 0 to 3 give a 0.14-wide strip along the left, right, bottom and top sides of the tile.
if(edge==0)r=l+t;else if(edge==1)l=r-t;else if(edge==2)f=b+t;else b=f-t;
BorderQuad(mesh,l,b,r,f,y+.025f,C(24,30,34));
// A narrower nation-coloured strip is laid slightly above the dark one, so the dark strip shows as
// a rim on both sides.
float inset=.025f;l+=edge<2?inset:0;r-=edge<2?inset:0;b+=edge>=2?inset:0;f-=edge>=2?inset:0;
BorderQuad(mesh,l,b,r,f,y+.037f,(Color32)Color.Lerp(WorldState.NationColor(n.color),Color.white,.45f));
}
}

void BorderQuad(SurfaceMesh m,float l,float b,float r,float f,float y,Color32 col){m.Quad(new Vector3(l,y,b),new Vector3(l,y,f),new Vector3(r,y,f),new Vector3(r,y,b),col);}

void Wall(SurfaceMesh mesh,Vector3 a,Vector3 b,int x,int z,Color32 col){
// Cells outside the grid drop to -0.22. A wall is only drawn when the neighbour sits more than
// 0.01 below the tile top.
float drop=x<0||z<0||x>=world.GridSize||z>=world.GridSize?-.22f:world.Height(world.GridId(x,z));
if(drop>=a.y-.01f)return;
mesh.Quad(b,a,new Vector3(a.x,drop,a.z),new Vector3(b.x,drop,b.z),col);
}
}
}
