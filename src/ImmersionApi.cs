/*
 * Holds small rule sets and helpers for the sandbox. LifePart.Normalize pulls an edited creature
 * part back into fixed ranges. The mobility and crop classes answer table lookups and formulas,
 * and CustomIconBytes063 checks a base64 icon before returning its bytes. TransportMotion turns
 * each frame's movement into wheel and rotor spin, or hands all of that work to a VehicleRig062
 * when one is attached. CareerCatalog builds its action lookup once, when the type loads, while
 * DockCategories sorts species and building tools into palette groups and slices the lists into
 * pages of nine.
 */
namespace DorteRel.Reborn {
using System;
using UnityEngine;

/// <summary>
/// Serializable so Unity can store and edit a part; the fields accept any value until Normalize
/// pulls them back into range.
/// </summary>
[Serializable]
public class LifePart {
 /// <summary>
 /// uid is filled in by Normalize when empty; mirrorUid, sourceTarget, hidden and paintOnly are
 /// never touched by Normalize and keep whatever they were given.
 /// </summary>
 public string uid=""; public string mirrorUid=""; public string sourceTarget=""; public string name="New part",target="",parent=""; public LifePartFunction function=LifePartFunction.Decorative; public int shape; public bool hidden,paintOnly;
 public Vector3 position=new Vector3(0,1,0),rotation,scale=new Vector3(.25f,.25f,.25f); public Color color=new Color(.6f,.7f,.4f,1);
 /// <summary>
 /// Repairs a part in place. The function is clamped to enum values 0..10, and an empty uid gets a
 /// fresh 32-hex-digit GUID so every part ends up with an identity. Shape, position, rotation,
 /// scale and colour are then clamped, alpha is forced to 1, and null strings become non-null. For
 /// example, a scale of (0, NaN, 9) becomes (.02, .02, 4).
 /// </summary>
 public void Normalize(){function=(LifePartFunction)Mathf.Clamp((int)function,0,10);if(string.IsNullOrEmpty(uid))uid=System.Guid.NewGuid().ToString("N");
 shape=Mathf.Clamp(shape,0,4);position=Clamp(position,-4,4);rotation=Clamp(rotation,-360,360); scale=Clamp(scale,.02f,4);
 color=new Color(Safe(color.r,0,1),Safe(color.g,0,1),Safe(color.b,0,1),1); if(name==null)name="Part"; if(target==null)target=""; if(parent==null)parent="";}
 /// <summary>
 /// A non-finite input falls to lo rather than to the nearest bound, so a NaN position axis becomes
 /// -4 and an infinite colour channel becomes 0.
 /// </summary>
 static float Safe(float x,float lo,float hi){return float.IsNaN(x)||float.IsInfinity(x)?lo:Mathf.Clamp(x,lo,hi);}
 /// <summary>
 /// Applies Safe to each axis on its own, so one bad axis does not disturb the others.
 /// </summary>
 static Vector3 Clamp(Vector3 v,float lo,float hi){return new Vector3(Safe(v.x,lo,hi),Safe(v.y,lo,hi),Safe(v.z,lo,hi));}
}
/// <summary>
/// Pure species lookups with no state; any species not listed answers false.
/// </summary>
public static class CreatureMobilityRules062 {
 public static bool FlyingSpecies(Species species) { switch(species){ case Species.Duck:case Species.Goose:case Species.Eagle:case Species.Owl:case Species.Raven:case Species.Parrot:case Species.Archaeopteryx:case Species.Flamingo:case Species.Falcon:case Species.Pelican:case Species.Woodpecker:return true; default:return false; } }
 /// <summary>
 /// Duck, Goose and Pelican are in both this list and the flying list, so a species can both fly
 /// and swim.
 /// </summary>
 public static bool SwimmingSpecies(Species species) { switch(species){ case Species.Turtle:case Species.Duck:case Species.Goose:case Species.Hippopotamus:case Species.Penguin:case Species.Pelican:case Species.Spinosaurus:return true; default:return false; } }
 /// <summary>
 /// Builds a stepped line between two cells of a side-by-side square grid, with cells numbered
 /// y*side+x. Bad input gives an empty list, and so does from equal to to. The start cell is left
 /// out and the target is the last entry, and one step may change x and y together. For example,
 /// with side 10, a route from 0 to 23 is [11, 12, 23]. The cap of 2000 keeps side*side at most
 /// 4,000,000, within int range.
 /// </summary>
 public static System.Collections.Generic.List<int> DirectRoute(int from,int to,int side){var route=new System.Collections.Generic.List<int>(); if(side<1||side>2000||from<0||to<0||from>=side*side||to>=side*side)return route; int x=from%side,y=from/side,tx=to%side,ty=to/side,dx=Math.Abs(tx-x),dy=Math.Abs(ty-y),sx=x<tx?1:-1,sy=y<ty?1:-1,error=dx-dy; while(x!=tx||y!=ty){var doubled=2*error; if(doubled>-dy){error-=dy;x+=sx;} if(doubled<dx){error+=dx;y+=sy;} route.Add(y*side+x);} return route;}
}
/// <summary>
/// The public arrays run in parallel and are indexed by crop kind 0..2 in Names order; the methods
/// reject any other kind.
/// </summary>
public static class CropRules059 {
 public static readonly string[] Names={"Grain","Legume","Root vegetable"};
 public static readonly float[] WaterUse={1f,.7f,.85f};
 public static readonly float[] Yield={4f,3.3f,4.6f};
 /// <summary>
 /// Index 1 is the only negative entry here.
 /// </summary>
 public static readonly float[] SoilCost={.15f,-.035f,.11f};
 public static readonly float[] GrowthSeconds={28f,32f,38f};
 /// <summary>
 /// Rows are crop kinds and the four columns are the season numbers Growth accepts; in the last
 /// column, only the third kind has a growth value above zero.
 /// </summary>
 static readonly float[,] SeasonalGrowth={{1.25f,1f,.65f,0f},{1.1f,.8f,1f,0f},{.8f,.9f,1.2f,.2f}};
 /// <summary>
 /// An out-of-range kind or season gives 0 rather than throwing, so callers can pass unchecked
 /// values.
 /// </summary>
 public static float Growth(int kind,int season){if(kind<0||kind>=3||season<0||season>=4)return 0f;return SeasonalGrowth[kind,season];}
 /// <summary>
 /// Without rotation, the crop is a fixed pick from the cell and farmer numbers. For example, cell
 /// 2 and farmer 1 give 34+31=65, and 65 mod 3 = 2. The uint cast turns negative sums into a value
 /// 0..2 as well. With rotation, the kinds cycle 0, 1, 2, 0, and a negative previous kind counts as
 /// 0, so the next crop is 1.
 /// </summary>
 public static int NextCrop(int previous,bool rotate,int cell,int farmer){if(!rotate)return (int)((uint)(cell*17+farmer*31)%3u);return (Math.Max(0,previous)+1)%3;}
 /// <summary>
 /// Multiplies base yield by fertility clamped to 0..1, skill clamped to .5..1.5, and 1.15 when
 /// mechanized. For example, kind 2 with fertility .5, skill 1.2 and machines gives 4.6*.5*1.2*1.15
 /// = 3.174.
 /// </summary>
 public static float HarvestYield(int kind,float fertility,float skill,bool mechanized){if(kind<0||kind>=3)return 0f;return Math.Max(0f,Yield[kind]*Math.Max(0f,Math.Min(1f,fertility))*Math.Max(.5f,Math.Min(1.5f,skill))*(mechanized?1.15f:1f));}
}
/// <summary>
/// Checks a base64 icon string and returns the decoded bytes only when every check passes.
/// </summary>
public static class CustomIconBytes063 {
 /// <summary>
 /// The string length is checked before decoding, so an oversized string is rejected without
 /// decoding it.
 /// </summary>
 public const int MaximumEncodedLength=524288;
 public const int MaximumDimension=2048;
 static readonly byte[] Header={137,80,78,71,13,10,26,10,0,0,0,13,73,72,68,82};
 /// <summary>
 /// png stays null on every false return, and callers must look at the bool before using it.
 /// </summary>
 public static bool TryDecode(string encoded,out byte[] png){png=null;if(string.IsNullOrWhiteSpace(encoded)||encoded.Length>MaximumEncodedLength)return false;
  // Bad base64 is caught and turned into a false return, so this method does not throw on
  // malformed text.
  byte[] bytes;try{bytes=Convert.FromBase64String(encoded);}catch(FormatException){return false;}
  // At least 33 bytes are required, which covers the 16 header bytes compared here and the eight
  // size bytes read after them.
  if(bytes.Length<33)return false;for(int i=0;i<Header.Length;i++)if(bytes[i]!=Header[i])return false;
  // Width and height are read big-endian from bytes 16..19 and 20..23, straight after the header
  // bytes.
  uint width=(uint)bytes[16]<<24|(uint)bytes[17]<<16|(uint)bytes[18]<<8|bytes[19],height=(uint)bytes[20]<<24|(uint)bytes[21]<<16|(uint)bytes[22]<<8|bytes[23];
  // Each side must be 1..2048. The returned array is the decoded buffer itself, with no further
  // check of the bytes past offset 23.
  if(width==0u||height==0u||width>MaximumDimension||height>MaximumDimension)return false;png=bytes;return true;}
}
/// <summary>
/// Moves a vehicle's visual parts each frame, using a VehicleRig062 in place of its own fields when
/// one is set.
/// </summary>
public sealed class TransportMotion : MonoBehaviour {
 public Transform gear; public VehicleRig062 rig062; public Transform[] wheels = Array.Empty<Transform>(), rotors = Array.Empty<Transform>();
 /// <summary>
 /// The kind argument is ignored; this only caches a VehicleRig062 from the same GameObject when
 /// none has been assigned.
 /// </summary>
 public void Configure061(int kind) { if (rig062 == null) rig062 = GetComponent<VehicleRig062>(); }
 /// <summary>
 /// The distance per call is at most .09, because dt is capped at .1 before the .9 factor; for
 /// example, dt .016 gives .0144. A stopped vehicle passes distance 0, so wheels stay still, but
 /// rotors still spin while airborne.
 /// </summary>
 public void Step(bool moving, bool airborne, float dt) { StepDistance061(moving ? Mathf.Min(dt, .1f) * .9f : 0, dt, airborne); }
 public void StepDistance061(float distance, float dt, bool airborne) {
  // With a rig, this returns at once, so gear, wheels and rotors on this component are left
  // untouched.
  if (rig062 != null) { rig062.Step062(distance,dt,airborne); return; }
  // Landing gear is shown only while on the ground.
  if(gear)gear.gameObject.SetActive(!airborne);
  // Clamping caps one call at distance 2 and dt .2, which limits how far a frame hitch can spin
  // parts.
  distance=ImmersionMath061.Clamp(distance,0,2,0);dt=ImmersionMath061.Clamp(dt,0,.2f,0);
  // Each wheel turns about its local up axis. The radius passed is half its local x scale, but
  // never below .08, so tiny or zero-scaled wheels still get a usable radius.
  foreach(var w in wheels)if(w!=null&&distance>0){w.Rotate(Vector3.up, VehicleMotion062.WheelDegrees(distance, Mathf.Max(.08f,w.localScale.x*.5f)),Space.Self);}
  // Rotors turn at 1300 degrees per second regardless of distance, so dt .02 gives 26 degrees.
  // They spin when airborne or when the vehicle has moved even slightly.
  if(airborne||distance>.0001f)foreach(var r in rotors)if(r!=null)r.Rotate(Vector3.up, dt*1300f,Space.Self);
 }
}
[Serializable]public class PlaceMemory{public string kind;public int cell;public float seen;}
/// <summary>
/// The constructor takes its arguments in the order title, family, era, facility, work, which is
/// not the field order; task is stored in work.
/// </summary>
public sealed class CareerDefinition { public string title,family,work; public int era; public Tool facility; public CareerDefinition(string title,string family,int era,Tool facility,string work){this.title=title;this.family=family;this.era=era;this.facility=facility;this.work=work;} }
public static class CareerCatalog {
 /// <summary>
 /// Every career's era, family, facility and work label are fixed here. Titles are the lookup keys
 /// for ForAction, so they must stay distinct. Entries are grouped by family rather than sorted by
 /// era, and the Laboratory serves two families.
 /// </summary>
 public static readonly CareerDefinition[] All={
 new CareerDefinition("Crop farmer","Farmer",3,Tool.StructureGranary,"Farming"),new CareerDefinition("Seed keeper","Farmer",3,Tool.StructureGranary,"Farming"),new CareerDefinition("Orchard grower","Farmer",3,Tool.StructureGranary,"Farming"),new CareerDefinition("Livestock keeper","Farmer",3,Tool.StructureGranary,"Farming"),new CareerDefinition("Shepherd","Farmer",3,Tool.StructureGranary,"Farming"),new CareerDefinition("Beekeeper","Farmer",3,Tool.StructureGranary,"Farming"),new CareerDefinition("Irrigation keeper","Farmer",3,Tool.StructureGranary,"Farming"),new CareerDefinition("Grain miller","Farmer",3,Tool.StructureGranary,"Farming"),
 new CareerDefinition("Carpenter","Artisan",3,Tool.StructureCarpenterShop,"Craft"),new CareerDefinition("Potter","Artisan",3,Tool.StructureCarpenterShop,"Craft"),new CareerDefinition("Weaver","Artisan",3,Tool.StructureCarpenterShop,"Craft"),new CareerDefinition("Basket maker","Artisan",3,Tool.StructureCarpenterShop,"Craft"),new CareerDefinition("Leatherworker","Artisan",3,Tool.StructureCarpenterShop,"Craft"),new CareerDefinition("Cooper","Artisan",3,Tool.StructureCarpenterShop,"Craft"),new CareerDefinition("Furniture maker","Artisan",3,Tool.StructureCarpenterShop,"Craft"),new CareerDefinition("Toolmaker","Artisan",3,Tool.StructureCarpenterShop,"Craft"),
 new CareerDefinition("Market trader","Trader",3,Tool.StructureMarketHall,"Trade"),new CareerDefinition("Caravan merchant","Trader",3,Tool.StructureMarketHall,"Trade"),new CareerDefinition("Food merchant","Trader",3,Tool.StructureMarketHall,"Trade"),new CareerDefinition("Timber broker","Trader",3,Tool.StructureMarketHall,"Trade"),new CareerDefinition("Wool trader","Trader",3,Tool.StructureMarketHall,"Trade"),new CareerDefinition("Market steward","Trader",3,Tool.StructureMarketHall,"Trade"),new CareerDefinition("Warehouse keeper","Trader",3,Tool.StructureMarketHall,"Trade"),new CareerDefinition("Cargo hauler","Trader",3,Tool.StructureMarketHall,"Trade"),
 new CareerDefinition("Mason","Builder",3,Tool.StructureStoneMasonry,"Build"),new CareerDefinition("House builder","Builder",3,Tool.StructureStoneMasonry,"Build"),new CareerDefinition("Road worker","Builder",3,Tool.StructureStoneMasonry,"Build"),new CareerDefinition("Well digger","Builder",3,Tool.StructureStoneMasonry,"Build"),new CareerDefinition("Roof builder","Builder",3,Tool.StructureStoneMasonry,"Build"),new CareerDefinition("Surveyor","Builder",3,Tool.StructureStoneMasonry,"Build"),new CareerDefinition("Bridge builder","Builder",3,Tool.StructureStoneMasonry,"Build"),new CareerDefinition("Quarry worker","Builder",3,Tool.StructureStoneMasonry,"Build"),
 new CareerDefinition("Healer","Doctor",3,Tool.StructureClinic,"Care"),new CareerDefinition("Herbalist","Doctor",3,Tool.StructureClinic,"Care"),new CareerDefinition("Midwife","Doctor",3,Tool.StructureClinic,"Care"),new CareerDefinition("Caregiver","Doctor",3,Tool.StructureClinic,"Care"),new CareerDefinition("Medical apprentice","Doctor",3,Tool.StructureClinic,"Care"),new CareerDefinition("Sanitation keeper","Doctor",3,Tool.StructureClinic,"Care"),new CareerDefinition("Community nurse","Doctor",3,Tool.StructureClinic,"Care"),new CareerDefinition("Apothecary","Doctor",3,Tool.StructureClinic,"Care"),
 new CareerDefinition("Scribe","Teacher",3,Tool.StructureArchiveHouse,"Teach"),new CareerDefinition("Tutor","Teacher",3,Tool.StructureArchiveHouse,"Teach"),new CareerDefinition("Story keeper","Teacher",3,Tool.StructureArchiveHouse,"Teach"),new CareerDefinition("Archivist","Teacher",3,Tool.StructureArchiveHouse,"Teach"),new CareerDefinition("Language teacher","Teacher",3,Tool.StructureArchiveHouse,"Teach"),new CareerDefinition("Craft instructor","Teacher",3,Tool.StructureArchiveHouse,"Teach"),new CareerDefinition("Librarian","Teacher",3,Tool.StructureArchiveHouse,"Teach"),new CareerDefinition("School teacher","Teacher",3,Tool.StructureArchiveHouse,"Teach"),
 new CareerDefinition("Guard","Soldier",4,Tool.StructureGuardhouse,"Guard"),new CareerDefinition("Scout","Soldier",4,Tool.StructureGuardhouse,"Guard"),new CareerDefinition("Spearman","Soldier",4,Tool.StructureGuardhouse,"Guard"),new CareerDefinition("Archer","Soldier",4,Tool.StructureGuardhouse,"Guard"),new CareerDefinition("Shield bearer","Soldier",4,Tool.StructureGuardhouse,"Guard"),new CareerDefinition("Cavalry keeper","Soldier",4,Tool.StructureGuardhouse,"Guard"),new CareerDefinition("Garrison officer","Soldier",4,Tool.StructureGuardhouse,"Guard"),new CareerDefinition("Quartermaster","Soldier",4,Tool.StructureGuardhouse,"Guard"),
 new CareerDefinition("Boat builder","Sailor",4,Tool.StructureDockHouse,"Craft"),new CareerDefinition("Sail maker","Sailor",4,Tool.StructureDockHouse,"Craft"),new CareerDefinition("Dock worker","Sailor",4,Tool.StructureDockHouse,"Craft"),new CareerDefinition("Navigator","Sailor",4,Tool.StructureDockHouse,"Craft"),new CareerDefinition("Harbour master","Sailor",4,Tool.StructureDockHouse,"Craft"),new CareerDefinition("Coastal fisher","Sailor",4,Tool.StructureDockHouse,"Craft"),new CareerDefinition("Shipwright","Sailor",4,Tool.StructureDockHouse,"Craft"),new CareerDefinition("Maritime trader","Sailor",4,Tool.StructureDockHouse,"Craft"),
 new CareerDefinition("Smith","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),new CareerDefinition("Bronze caster","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),new CareerDefinition("Metal refiner","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),new CareerDefinition("Armourer","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),new CareerDefinition("Foundry worker","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),new CareerDefinition("Furnace keeper","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),new CareerDefinition("Ore sorter","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),new CareerDefinition("Metals inspector","Metalworker",4,Tool.StructureBlacksmithShop,"Metal"),
 new CareerDefinition("Factory worker","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),new CareerDefinition("Machinist","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),new CareerDefinition("Mechanical engineer","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),new CareerDefinition("Boiler operator","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),new CareerDefinition("Steelworker","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),new CareerDefinition("Assembly worker","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),new CareerDefinition("Maintenance fitter","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),new CareerDefinition("Quality inspector","Industrial worker",9,Tool.StructureFactoryHall,"Industry"),
 new CareerDefinition("Electrical engineer","Electrician",10,Tool.StructurePowerHouse,"Build"),new CareerDefinition("Power plant operator","Electrician",10,Tool.StructurePowerHouse,"Build"),new CareerDefinition("Grid technician","Electrician",10,Tool.StructurePowerHouse,"Build"),new CareerDefinition("Lighting technician","Electrician",10,Tool.StructurePowerHouse,"Build"),new CareerDefinition("Cable installer","Electrician",10,Tool.StructurePowerHouse,"Build"),new CareerDefinition("Generator mechanic","Electrician",10,Tool.StructurePowerHouse,"Build"),new CareerDefinition("Energy planner","Electrician",10,Tool.StructurePowerHouse,"Build"),new CareerDefinition("Electrical safety inspector","Electrician",10,Tool.StructurePowerHouse,"Build"),
 new CareerDefinition("Train driver","Rail worker",9,Tool.StructureRailStation,"Transport"),new CareerDefinition("Station master","Rail worker",9,Tool.StructureRailStation,"Transport"),new CareerDefinition("Rail signal operator","Rail worker",9,Tool.StructureRailStation,"Transport"),new CareerDefinition("Track inspector","Rail worker",9,Tool.StructureRailStation,"Transport"),new CareerDefinition("Locomotive mechanic","Rail worker",9,Tool.StructureRailStation,"Transport"),new CareerDefinition("Rail freight clerk","Rail worker",9,Tool.StructureRailStation,"Transport"),new CareerDefinition("Railway dispatcher","Rail worker",9,Tool.StructureRailStation,"Transport"),new CareerDefinition("Train conductor","Rail worker",9,Tool.StructureRailStation,"Transport"),
 new CareerDefinition("Pilot","Aviation worker",11,Tool.StructureAirport,"Transport"),new CareerDefinition("Air traffic controller","Aviation worker",11,Tool.StructureAirport,"Transport"),new CareerDefinition("Flight engineer","Aviation worker",11,Tool.StructureAirport,"Transport"),new CareerDefinition("Aircraft mechanic","Aviation worker",11,Tool.StructureAirport,"Transport"),new CareerDefinition("Airport planner","Aviation worker",11,Tool.StructureAirport,"Transport"),new CareerDefinition("Ground crew","Aviation worker",11,Tool.StructureAirport,"Transport"),new CareerDefinition("Flight dispatcher","Aviation worker",11,Tool.StructureAirport,"Transport"),new CareerDefinition("Airport operations manager","Aviation worker",11,Tool.StructureAirport,"Transport"),
 new CareerDefinition("AI scientist","Computing specialist",12,Tool.StructureLaboratory,"Research"),new CareerDefinition("Data analyst","Computing specialist",12,Tool.StructureLaboratory,"Research"),new CareerDefinition("Software engineer","Computing specialist",12,Tool.StructureLaboratory,"Research"),new CareerDefinition("Machine learning engineer","Computing specialist",12,Tool.StructureLaboratory,"Research"),new CareerDefinition("Cybersecurity analyst","Computing specialist",12,Tool.StructureLaboratory,"Research"),new CareerDefinition("Network engineer","Computing specialist",12,Tool.StructureLaboratory,"Research"),new CareerDefinition("Database administrator","Computing specialist",12,Tool.StructureLaboratory,"Research"),new CareerDefinition("Robotics programmer","Computing specialist",12,Tool.StructureLaboratory,"Research"),
 new CareerDefinition("Research scientist","Scientist",8,Tool.StructureLaboratory,"Research"),new CareerDefinition("Mathematician","Scientist",8,Tool.StructureLaboratory,"Research"),new CareerDefinition("Astronomer","Scientist",8,Tool.StructureLaboratory,"Research"),new CareerDefinition("Chemist","Scientist",8,Tool.StructureLaboratory,"Research"),new CareerDefinition("Materials researcher","Scientist",8,Tool.StructureLaboratory,"Research"),new CareerDefinition("Experimental physicist","Scientist",8,Tool.StructureLaboratory,"Research"),new CareerDefinition("Biologist","Scientist",8,Tool.StructureLaboratory,"Research"),new CareerDefinition("Research assistant","Scientist",8,Tool.StructureLaboratory,"Research"),
 new CareerDefinition("Ecologist","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),new CareerDefinition("Conservation scientist","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),new CareerDefinition("Water quality analyst","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),new CareerDefinition("Environmental engineer","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),new CareerDefinition("Urban gardener","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),new CareerDefinition("Recycling planner","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),new CareerDefinition("Habitat restorer","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),new CareerDefinition("Renewable energy researcher","Environmental worker",10,Tool.StructureGreenhouse,"Nature"),
 new CareerDefinition("Surgeon","Medical specialist",12,Tool.StructureHospitalHall,"Care"),new CareerDefinition("Radiologist","Medical specialist",12,Tool.StructureHospitalHall,"Care"),new CareerDefinition("Clinical researcher","Medical specialist",12,Tool.StructureHospitalHall,"Care"),new CareerDefinition("Pharmacologist","Medical specialist",12,Tool.StructureHospitalHall,"Care"),new CareerDefinition("Public health analyst","Medical specialist",12,Tool.StructureHospitalHall,"Care"),new CareerDefinition("Emergency physician","Medical specialist",12,Tool.StructureHospitalHall,"Care"),new CareerDefinition("Biomedical engineer","Medical specialist",12,Tool.StructureHospitalHall,"Care"),new CareerDefinition("Laboratory diagnostician","Medical specialist",12,Tool.StructureHospitalHall,"Care"),
 new CareerDefinition("Urban planner","Civic professional",10,Tool.StructureTownHall,"Teach"),new CareerDefinition("Civil engineer","Civic professional",10,Tool.StructureTownHall,"Teach"),new CareerDefinition("Public administrator","Civic professional",10,Tool.StructureTownHall,"Teach"),new CareerDefinition("Transport planner","Civic professional",10,Tool.StructureTownHall,"Teach"),new CareerDefinition("Housing coordinator","Civic professional",10,Tool.StructureTownHall,"Teach"),new CareerDefinition("Social worker","Civic professional",10,Tool.StructureTownHall,"Teach"),new CareerDefinition("Census analyst","Civic professional",10,Tool.StructureTownHall,"Teach"),new CareerDefinition("Public services coordinator","Civic professional",10,Tool.StructureTownHall,"Teach")};
 /// <summary>
 /// Keys are "Career: " plus the title, compared ordinally, so case and spacing must match exactly.
 /// A repeated title would silently replace the earlier entry rather than throw.
 /// </summary>
 static System.Collections.Generic.Dictionary<string,CareerDefinition> BuildActions(){var d=new System.Collections.Generic.Dictionary<string,CareerDefinition>(StringComparer.Ordinal);foreach(var c in All)d["Career: "+c.title]=c;return d;}
 /// <summary>
 /// Static initializers run in text order, so this must stay below All; placed above it,
 /// BuildActions would read a null array and the type would fail to load.
 /// </summary>
 static readonly System.Collections.Generic.Dictionary<string,CareerDefinition> actions=BuildActions();
 /// <summary>
 /// Null or unknown actions give null, so callers must check the result.
 /// </summary>
 public static CareerDefinition ForAction(string action){CareerDefinition c;return action!=null&&actions.TryGetValue(action,out c)?c:null;}
}
/// <summary>
/// Draws a flat-coloured triangle that fills the rect, with its base along the top edge and its
/// point at the bottom centre. All UVs are zero, so any texture shows a single sample.
/// </summary>
[RequireComponent(typeof(RectTransform),typeof(CanvasRenderer))]public class DockArrowGraphic:UnityEngine.UI.Graphic{protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper mesh){mesh.Clear();var r=rectTransform.rect;mesh.AddVert(new Vector3(r.xMin,r.yMax),color,Vector2.zero);mesh.AddVert(new Vector3(r.xMax,r.yMax),color,Vector2.zero);mesh.AddVert(new Vector3(r.center.x,r.yMin),color,Vector2.zero);mesh.AddTriangle(0,1,2);}}
public static class DockCategories {
 /// <summary>
 /// Index order matches the numbers LifeGroup returns.
 /// </summary>
 public static readonly string[] LifeNames={"People / custom","Domestic mammals","Wild herbivores","Predators / wild","Birds","Reptiles","Prehistoric"};
 /// <summary>
 /// Index order matches the group numbers BuildingTools switches on and that it compares with
 /// catalog entries.
 /// </summary>
 public static readonly string[] BuildNames={"Bedding","Shelters","Homes","Work / trade","Utilities","Food / farms","Civic / culture","Defence","Water / transport","Industry","Public spaces","Roads & vehicles"};
 public const int PageSize=9;
 /// <summary>
 /// Any species not listed falls to group 3, so new species land in the predators/wild tab until
 /// they are added here.
 /// </summary>
 public static int LifeGroup(Species s){switch(s){case Species.Human:return 0;case Species.Sheep:case Species.Rabbit:case Species.Cow:case Species.Horse:case Species.Goat:return 1;case Species.Deer:case Species.Elephant:case Species.Giraffe:case Species.Zebra:case Species.Bison:case Species.Rhinoceros:case Species.Hippopotamus:case Species.Camel:case Species.Moose:case Species.Antelope:return 2;case Species.Chicken:case Species.Ostrich:case Species.Duck:case Species.Goose:case Species.Eagle:case Species.Owl:case Species.Raven:case Species.Parrot:case Species.Penguin:case Species.Flamingo:case Species.Peacock:case Species.Falcon:case Species.Pelican:case Species.Woodpecker:return 4;case Species.Turtle:return 5;case Species.Dinosaur:case Species.Mammoth:case Species.Smilodon:case Species.Triceratops:case Species.Stegosaurus:case Species.Brachiosaurus:case Species.Velociraptor:case Species.Allosaurus:case Species.Ankylosaurus:case Species.Tyrannosaurus:case Species.Archaeopteryx:case Species.Diplodocus:case Species.Parasaurolophus:case Species.Pachycephalosaurus:case Species.Carnotaurus:case Species.Spinosaurus:case Species.Iguanodon:return 6;default:return 3;}}
 /// <summary>
 /// Walks species values 0..58 and maps each one through WorldState.SpeciesTool. A negative group
 /// collects every species, and both negative and zero groups add CustomLife as the last entry.
 /// </summary>
 public static Tool[] LifeTools(int group){var result=new System.Collections.Generic.List<Tool>();for(int item=0;item<59;item++)if(group<0||LifeGroup((Species)item)==group)result.Add(WorldState.SpeciesTool((Species)item));if(group<=0)result.Add(Tool.CustomLife);return result.ToArray();}
 /// <summary>
 /// A negative group returns all twelve groups joined in BuildNames order, by calling this method
 /// for each one.
 /// </summary>
 public static Tool[] BuildingTools(int group){var result=new System.Collections.Generic.List<Tool>();if(group<0){for(int item=0;item<BuildNames.Length;item++)result.AddRange(BuildingTools(item));return result.ToArray();}
  // Groups 0..4 and 11 begin with fixed tools; the other groups get only catalog entries.
  switch(group){case 0:result.AddRange(new[]{Tool.GrassMat,Tool.ReedBed});break;case 1:result.AddRange(new[]{Tool.Windbreak,Tool.LeanTo,Tool.BrushShelter,Tool.RockAlcove,Tool.HideTent,Tool.HideDome});break;case 2:result.AddRange(new[]{Tool.Hut,Tool.ReedHut,Tool.Roundhouse,Tool.TimberCabin,Tool.StoneCottage});break;case 3:result.AddRange(new[]{Tool.ClayKiln,Tool.TradingPost});break;case 4:result.Add(Tool.Erase);break;case 11:result.AddRange(new[]{Tool.DirtRoad,Tool.StoneRoad,Tool.GravelRoad,Tool.HorseCarriage,Tool.RidingHorse,Tool.Bicycle,Tool.Motorcycle,Tool.FlyingCar,Tool.FreightTruck,Tool.Ferry,Tool.Road,Tool.RailTrack,Tool.Runway,Tool.Car,Tool.Bus,Tool.Train,Tool.Plane,Tool.TransportFuel,Tool.RemoveTransport});break;}
  // Catalog tools are appended after the fixed ones in catalog order. A group number with no
  // switch case returns only catalog entries with that group.
  foreach(var definition in StructureCatalog.Entries) if(definition.group==group)result.Add(definition.tool);return result.ToArray();}
 /// <summary>
 /// Rounds up with at least one page, so 19 tools give (19+8)/9 = 3 pages and an empty list still
 /// has one page.
 /// </summary>
 public static int PageCount(int count){return Math.Max(1,(count+PageSize-1)/PageSize);}
 /// <summary>
 /// The page number is clamped, so an out-of-range page shows the nearest real one. For example, 19
 /// tools and page 5 give page 2, which starts at 18 and holds 1 tool. An empty source gives an
 /// empty array.
 /// </summary>
 public static Tool[] Page(Tool[] source,int page){int first=Mathf.Clamp(page,0,PageCount(source.Length)-1)*PageSize,count=Math.Min(PageSize,source.Length-first);var result=new Tool[count];Array.Copy(source,first,result,0,count);return result;}
}
}
