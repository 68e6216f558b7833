/*
 * Builds the founding-people setup screen, shows expedition craft and orbital stations between
 * planets, reshapes animal bodies by species, and builds building roofs. SocietyMenu redraws the
 * whole screen on every change by calling itself again with the same settings and back callback.
 * The fields societyGroup, societyPerks and societyTraitPage keep the selected group, tab and page
 * between redraws. The space code keeps dictionaries of views keyed by mission id and planet
 * index: InitializeSpacePresentation061 empties them, and AnimateSpacePresentation061 creates
 * missing views on demand, destroys views of missions no longer live and moves the rest.
 * RefineSpeciesShape edits an already built actor by finding its body parts by name, then scaling,
 * hiding or adding parts.
 */
namespace DorteRel.Reborn {
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class DorteRelGame : MonoBehaviour {
 /// <summary>
 /// Each button changes settings or a menu field, then calls SocietyMenu again so ResetMenuBody
 /// rebuilds everything from the new state. back is only called by Done.
 /// </summary>
 private void SocietyMenu(SocietySetup settings, Action back) {
  // Keeps the viewed group index valid after the group count drops, e.g. viewing index 4 when
  // groups falls to 3 gives index 2. With automatic groups (0) the index is always 0, and that
  // profile edits all founding people.
  settings.Normalize(); societyGroup=Mathf.Clamp(societyGroup,0,Mathf.Max(0,settings.groups-1));
  ResetMenuBody(); TextAt(menuBody,"SHAPE YOUR PEOPLE",36,ink,20,748,1120,56,TextAnchor.MiddleLeft);
  B(menuBody,"Help","i",1238,753,55,46,(Action)delegate {
   RectTransform d=StudioModal("Founding people",700,390);
   TextAt(d,"Population limit covers all living creatures, births and creator placement. Unlimited keeps natural population pressure.\n\nGroups become founding communities with homes. Percentage rules apply to their founding human population, rounded to whole people. Newborn traits follow normal inheritance. Conflicting size traits use the last selection.\n\nAutomatic groups preserve the scenario layout; its trait rules apply to all founding humans.",19,ink,28,44,644,270,TextAnchor.MiddleLeft);
  },card,23);
  RectTransform rules=At(menuBody,"World rules",20,112,360,612); AtlasArt(rules,"P05_Inner_Recessed_Box");
  SetupIcon(rules,"Human",24,514,60); TextAt(rules,"LIVING WORLD",23,ink,98,529,240,40,TextAnchor.MiddleLeft);
  TextAt(rules,"Maximum living population",18,dim,22,466,320,32,TextAnchor.MiddleLeft);
  // A cap of 0 means unlimited. The four presets form a 2x2 grid: i%2 picks the column (163 apart)
  // and i/2 the row (51 down), so i=3 lands at x=185, y=353.
  int[] caps={0,250,1000,5000};
  // c is copied inside each iteration so every button's delegate keeps its own cap. The button
  // matching maxLife is drawn in the accent colour.
  for(int i=0;i<4;i++){int c=caps[i]; B(rules,"Population cap",c==0?"Unlimited":c.ToString(),22+i%2*163,404-i/2*51,155,43,(Action)delegate{settings.maxLife=c;SocietyMenu(settings,back);},settings.maxLife==c?accent:card,18);}
  // Typing a custom value only stores it and does not redraw, so the preset highlight updates on
  // the next rebuild.
  Number(rules,"Custom maximum (0 = unlimited)",settings.maxLife,0,1000000,22,277,316,(Action<int>)delegate(int v){settings.maxLife=v;});
  TextAt(rules,"Founding communities",20,ink,22,217,320,35,TextAnchor.MiddleLeft);
  // Group count stays within 0 to 12 through these two buttons, and 0 is shown as Automatic.
  B(rules,"Fewer groups","−",22,164,55,45,(Action)delegate{settings.groups=Mathf.Max(0,settings.groups-1);SocietyMenu(settings,back);},card,24);
  TextAt(rules,settings.groups==0?"Automatic":settings.groups+" groups",21,ink,84,164,188,45,TextAnchor.MiddleCenter);
  B(rules,"More groups","+",282,164,55,45,(Action)delegate{settings.groups=Mathf.Min(12,settings.groups+1);SocietyMenu(settings,back);},card,24);
  // Cycles three states: scenario diplomacy, then override with peace, then override with
  // conflict, then back to scenario diplomacy.
  B(rules,"Conflict",!settings.overrideDiplomacy?"Scenario diplomacy":settings.conflict?"Conflict enabled":"Peaceful beginning",22,95,316,48,(Action)delegate{if(!settings.overrideDiplomacy){settings.overrideDiplomacy=true;settings.conflict=false;}else if(!settings.conflict){settings.conflict=true;}else{settings.overrideDiplomacy=false;}SocietyMenu(settings,back);},settings.conflict?card:accent,19);
  TextAt(rules,"Traits affect the simulation.\nUse i for setup guidance.",16,dim,22,16,316,63,TextAnchor.MiddleLeft);
  // people is indexed directly, so it must hold an entry at societyGroup. The clamp above limits
  // that index to groups-1, or 0 when automatic.
  StartingGroup group=settings.people[societyGroup]; RectTransform profile=At(menuBody,"Founding profile",404,112,890,612); AtlasArt(profile,"P05_Inner_Recessed_Box");
  Fill(At(profile,"Group colour",22,538,18,42),WorldState.NationColor(societyGroup));
  Edit(profile,settings.groups==0?"All founding people":group.name,52,538,490,43,(Action<string>)delegate(string v){group.name=v;},32);
  // Wraps to the first group after the last. Max(1,...) prevents a modulo by zero when groups is
  // 0.
  B(profile,"Group","Group "+(societyGroup+1)+" / "+Mathf.Max(1,settings.groups)+"  >",559,538,309,43,(Action)delegate{societyGroup=(societyGroup+1)%Mathf.Max(1,settings.groups);SocietyMenu(settings,back);},card,18);
  B(profile,"Traits","Traits & blessings",22,469,414,48,(Action)delegate{societyPerks=false;societyTraitPage=0;SocietyMenu(settings,back);},societyPerks?card:accent,20);
  B(profile,"Perks","Personal perks",454,469,414,48,(Action)delegate{societyPerks=true;societyTraitPage=0;SocietyMenu(settings,back);},societyPerks?accent:card,20);
  // Perks and traits are paged six per tile page, e.g. 22 choices give ceil(22/6)=4 pages with
  // four tiles on the last. The page is clamped here because switching tabs can shorten the list.
  int traitChoices=societyPerks?WorldState.PersonalPerks.Length:WorldState.Traits.Length;
  int pages=Mathf.CeilToInt(traitChoices/6f);
  societyTraitPage=Mathf.Clamp(societyTraitPage,0,pages-1);
  for(int slot=0;slot<6;slot++){
   int t=societyTraitPage*6+slot; if(t>=traitChoices) break;
   // Two columns 432 apart and three rows 111 apart. Slot 5 sits at x=454, y=101.
   float x=22+slot%2*432,y=323-slot/2*111; RectTransform tile=At(profile,"Distribution",x,y,414,101); AtlasArt(tile,"P05_Inner_Recessed_Box");
   // Trait icons are named by the zero-padded index, e.g. t=7 gives "Trait007". Perks take their
   // icon from their stat through PerkIcon.
   LifeTrait trait=societyPerks?WorldState.PersonalPerks[t]:WorldState.Traits[t]; SetupIcon(tile,societyPerks?PerkIcon(trait.stat):"Trait"+t.ToString("D3"),10,51,38);
   TextAt(tile,trait.name,18,ink,58,57,340,32,TextAnchor.MiddleLeft);
   TextAt(tile,societyPerks?trait.stat+" "+Mathf.RoundToInt(trait.modifier*100)+"%":WorldState.TraitDescription(t),14,dim,10,31,394,29,TextAnchor.MiddleLeft);
   // A group has one perk (perk plus perkPercent) but a list of trait rules with at most one per
   // trait. A trait with no rule shows 0%.
   TraitDistribution rule=group.traits.Find(v=>v.trait==t); int percent=societyPerks?(group.perk==t?group.perkPercent:0):(rule==null?0:rule.percent);
   TextAt(tile,percent+"% of people",16,ink,92,1,230,30,TextAnchor.MiddleCenter);
   // Each click steps the shown percent by 10, clamped to 0..100. In perk mode, clicking any perk
   // makes it the group's single perk, e.g. perk 2 at 30% and + on perk 5 gives perk 5 at 10%. A
   // trait rule is created on its first click.
   foreach(int delta in new[]{-10,10}) { int change=delta; B(tile,"Change share",delta<0?"−":"+",delta<0?10:354,1,49,29,(Action)delegate{ if(societyPerks){group.perk=t;group.perkPercent=Mathf.Clamp(percent+change,0,100);} else { if(rule==null){rule=new TraitDistribution{trait=t};group.traits.Add(rule);} rule.percent=Mathf.Clamp(percent+change,0,100);} SocietyMenu(settings,back); },card,18); }
  }
  // Adding pages-1 before the modulo wraps from the first page to the last without a negative
  // index.
  B(profile,"Previous traits","<",22,31,65,43,(Action)delegate{ societyTraitPage=(societyTraitPage+pages-1)%pages; SocietyMenu(settings,back); },card,21);
  TextAt(profile,(societyTraitPage+1)+" / "+pages,18,ink,95,31,180,43,TextAnchor.MiddleCenter);
  B(profile,"Next traits",">",280,31,65,43,(Action)delegate{ societyTraitPage=(societyTraitPage+1)%pages; SocietyMenu(settings,back); },card,21);
  // perk -1 marks no perk. perkPercent is left as it was.
  B(profile,"Clear profile","Clear profile",518,31,350,43,(Action)delegate{group.traits.Clear();group.perk=-1;SocietyMenu(settings,back);},card,18);
  // Normalizes again before handing control back, so edits made here are tidied before leaving.
  B(menuBody,"Done","Done",1050,24,244,59,(Action)delegate{settings.Normalize();back();},accent,22);
  TextAt(menuBody,"Saved with this world's creation settings",18,dim,22,27,1000,50,TextAnchor.MiddleLeft);
 }
 /// <summary>
 /// Maps a perk stat name to a shared trait icon. Learning and Research share one icon, and any
 /// unlisted stat gets the fallback icon.
 /// </summary>
 private string PerkIcon(string stat) {
  switch(stat) {
   case "Speed": return "Trait000";
   case "Hunger": return "Trait002";
   case "Attack": return "Trait004";
   case "Damage": return "Trait006";
   case "Lifespan": return "Trait008";
   case "Birth interval": return "Trait010";
   case "Learning":
   case "Research": return "Trait012";
   case "Fire damage": return "Trait014";
   default: return "Trait021";
  }
 }

 void InitializeSpacePresentation061() {
  missionViews061.Clear(); stationViews061.Clear(); DecorateCosmos061();
  // Camera distance is at least 10 and grows with each planet's orbit, its index and the star
  // count. E.g. index 2, orbitTenths 30 and one star give 7+5.1+0.9+3=16. The largest value over
  // all planets is used.
  float distance=10f; if (universe!=null) for(int i=0;i<universe.planets.Count;i++) distance=Mathf.Max(distance,7f+universe.planets[i].setup.orbitTenths*0.17f+i*0.45f+universe.stars*3);
  // Places the camera above and behind the origin, at 0.8 and 1.5 times that distance.
  SetSpaceCamera061(new Vector3(0,distance*0.8f,-distance*1.5f),Vector3.zero,distance);
  UpdateImmersionCamera061(true);
 }
 Transform MakeMissionView061(int id){
  // Parented with worldPositionStays false, so the block offsets below are local to the craft.
  Transform t=new GameObject("Expedition "+id).transform; t.SetParent(cosmos,false);
  Block(t,"Hull",Vector3.zero,new Vector3(.13f,.11f,.35f),C(217,214,191));
  Block(t,"Cabin",new Vector3(0,.06f,.08f),new Vector3(.10f,.06f,.12f),C(89,169,181));
  Block(t,"Solar wings",new Vector3(0,0,-.06f),new Vector3(.5f,.025f,.13f),C(60,104,137));
  Block(t,"Engine",new Vector3(0,0,-.20f),new Vector3(.08f,.08f,.08f),C(241,177,94));
  return t;
 }
 /// <summary>
 /// Stations are named by 1-based planet number. Their dictionary is keyed by planet index, so each
 /// planet has at most one station view.
 /// </summary>
 Transform MakeStationView061(int planetId){
  Transform t=new GameObject("Orbital station "+(planetId+1)).transform; t.SetParent(cosmos,false);
  Block(t,"Habitat",Vector3.zero,new Vector3(.36f,.15f,.18f),C(214,219,205));
  Block(t,"Connector",Vector3.zero,new Vector3(.09f,.09f,.56f),C(164,175,181));
  Block(t,"Solar array",Vector3.zero,new Vector3(.85f,.025f,.20f),C(57,103,143));
  Block(t,"Dock",new Vector3(0,.12f,.18f),new Vector3(.09f,.14f,.12f),C(188,176,138));
  return t;
 }
 void AnimateSpacePresentation061(){
  if(cosmos==null || universe?.space061==null) return;
  oldSpaceViews061.Clear();
  // Stale ids are collected first and removed in a second loop, because removing from a Dictionary
  // while enumerating it throws.
  foreach(KeyValuePair<int,Transform> pair in missionViews061) if(!universe.space061.missions.Exists(m=>m.id==pair.Key && SpaceRules061.Live(m))) oldSpaceViews061.Add(pair.Key);
  foreach(int id in oldSpaceViews061){ if(missionViews061[id]!=null)UnityEngine.Object.Destroy(missionViews061[id].gameObject); missionViews061.Remove(id); }
  // Missions with an origin or destination outside orbitalBodies get no view this call.
  foreach(SpaceMission061 mission in universe.space061.missions) if(SpaceRules061.Live(mission) && mission.origin>=0 && mission.destination>=0 && mission.origin<orbitalBodies.Count && mission.destination<orbitalBodies.Count){
   Transform view; if(!missionViews061.TryGetValue(mission.id,out view)){view=MakeMissionView061(mission.id);missionViews061.Add(mission.id,view);}
   // A returning mission swaps its endpoints, and Holding while not landed counts as returning.
   // Progress is 0 when Boarding, 1 when Holding, otherwise elapsed/duration with duration at
   // least 1, e.g. 30/120 gives 0.25.
   bool returning=mission.stage==SpaceMissionStage061.Returning || (mission.stage==SpaceMissionStage061.Holding && !mission.landed); Vector3 a=orbitalBodies[returning?mission.destination:mission.origin].position+Vector3.up*1.1f,b=orbitalBodies[returning?mission.origin:mission.destination].position+Vector3.up*1.1f;float t=mission.stage==SpaceMissionStage061.Boarding?0:mission.stage==SpaceMissionStage061.Holding?1:Mathf.Clamp01(mission.elapsed/Mathf.Max(1,mission.duration));
   // The arc peaks mid-flight at 20% of the distance, capped at 4, e.g. a 10-unit hop rises 2
   // units at t=0.5. The rotation is only set when the endpoints differ, avoiding a zero look
   // direction.
   Vector3 arc=Vector3.up*Mathf.Sin(t*Mathf.PI)*Mathf.Min(4,Vector3.Distance(a,b)*0.2f); view.position=Vector3.Lerp(a,b,t)+arc; if((b-a).sqrMagnitude>.001f) view.rotation=Quaternion.LookRotation(b-a);
  }
  foreach(OrbitalStation061 station in universe.space061.stations) if(station.planet>=0 && station.planet<orbitalBodies.Count){
   Transform view; if(!stationViews061.TryGetValue(station.planet,out view)){view=MakeStationView061(station.planet);stationViews061.Add(station.planet,view);}
   // The orbit angle grows 0.08 radians per unit of age and is offset by the planet index. The
   // radius is 1.35 plus radiusPercent/100. The yaw follows the negative angle in degrees.
   float a=station.age*0.08f+station.planet,radius=1.35f+universe.planets[station.planet].setup.radiusPercent/100f; view.position=orbitalBodies[station.planet].position+new Vector3(Mathf.Cos(a)*radius,.5f,Mathf.Sin(a)*radius);view.rotation=Quaternion.Euler(0,-a*Mathf.Rad2Deg,0);
  }
  UpdateCamera();
 }

 /// <summary>
 /// Transform.Find returns the first matching direct child, so SetPart changes only one part of a
 /// name. The loops over a.body reach every same-named child, such as both ears.
 /// </summary>
 void RefineSpeciesShape(ActorView a, Person p) {
  Species s=p.species;

  void SetPart(string name, Vector3 size) {
   Transform t=a.body.Find(name);
   if(t!=null) t.localScale=size;
  }

  void Hide(string name) {
   foreach(Transform child in a.body)
    if(child.name==name)
     child.gameObject.SetActive(false);
  }

  Transform body=a.body.Find("Body");
  Transform head=a.body.Find("Head");
  // Without Body and Head there is nothing to anchor the other parts to, so the actor is left
  // unchanged.
  if(body==null||head==null)
   return;

  // Positions are captured before any edits. The horse branch refreshes headPosition after
  // StretchHead moves the head.
  Vector3 bodyPosition=body.localPosition;
  Vector3 headPosition=head.localPosition;
  Color32 mainColour=body.GetComponent<Renderer>().sharedMaterial.color;
  bool bird=WorldState.Bird(s);

  // Big cats get the FaunaVolume mesh on the mane. Their ears are placed from the head position,
  // mirrored to each side by the sign of their x.
  if(s==Species.Lion||s==Species.Tiger||s==Species.Leopard||s==Species.Jaguar||s==Species.Cheetah||s==Species.Smilodon) {
   Transform mane=a.body.Find("Lion mane");
   if(mane!=null)
    mane.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
   SetPart("Muzzle",new Vector3(0.24f,0.15f,0.15f));
   SetPart("Head",new Vector3(0.36f,0.32f,0.32f));
   foreach(Transform child in a.body)
    if(child.name=="Ear") {
     child.localScale=new Vector3(.12f,.12f,.09f);
     child.localPosition=headPosition+new Vector3(Mathf.Sign(child.localPosition.x)*.13f,.14f,-.02f);
    }
   Transform tail=a.body.Find("Tail");
   if(tail!=null) {
    tail.localScale=new Vector3(0.075f,0.075f,0.65f);
    tail.localPosition=bodyPosition+new Vector3(0,.04f,-.65f);
   }
  }

  if(s==Species.Horse || s==Species.Zebra) {
   StretchHead(a,0.16f,1f);
   headPosition=head.localPosition;
   head.localScale=new Vector3(.24f,.36f,.37f);
   Transform muzzle=a.body.Find("Muzzle");
   if(muzzle!=null)
    muzzle.localPosition=headPosition+new Vector3(0,-.14f,.17f);
  }

  if(s==Species.Rabbit) {
   // This reaches only the first ear. The loop below sizes both ears and tilts them outward.
   SetPart("Ear",new Vector3(0.11f,0.33f,0.075f));
   foreach(Transform child in a.body)
    if(child.name=="Ear") {
     child.localScale=new Vector3(.11f,.33f,.075f);
     child.localRotation=Quaternion.Euler(-8,0,Mathf.Sign(child.localPosition.x)*-10);
    }
   body.localScale=new Vector3(0.43f,0.4f,0.5f);
  }

  if(s==Species.Elephant || s==Species.Mammoth) {
   Hide("Horn");
   foreach(Transform child in a.body)
    if(child.name=="Ear") {
     Transform inset=child.Find("Ear inset");
     if(inset!=null)
      inset.gameObject.SetActive(false);
    }
   // Draws one tusk on each side (side -1 and 1), from near the head forward to the front.
   for(int side=-1; side<=1; side+=2) AnimalLink(a.body,"Tusk",headPosition+new Vector3(side*.18f,-.1f,.14f),headPosition+new Vector3(side*.22f,-.08f,.43f),.07f,.07f,C(231,220,186));
   head.localScale=new Vector3(.45f,.49f,.40f);
   foreach(Transform child in a.body)
    if(child.name=="Ear") {
     child.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
     // Elephant ears are taller than mammoth ears (.62 against .36).
     child.localScale=new Vector3(.14f,s==Species.Elephant?.62f:.36f,.42f);
    }
   body.localScale=new Vector3(.68f,.66f,1.1f);
  }

  if(s==Species.Hippopotamus) {
   Hide("Horn");
   body.localScale=new Vector3(.75f,.63f,1.08f);
   head.localScale=new Vector3(.55f,.39f,.46f);
   SetPart("Muzzle",new Vector3(.57f,.28f,.43f));
  }

  if(s==Species.Rhinoceros) {
   Hide("Ear");
   body.localScale=new Vector3(.67f,.61f,1.13f);
   head.localScale=new Vector3(.37f,.36f,.52f);
  }

  if(s==Species.Turtle||s==Species.Ankylosaurus) {
   Hide("Chest bib");
   // Legs are spread 1.7 times sideways and splayed 25 degrees outward, with the side taken from
   // x.
   foreach(Transform child in a.legs) {
    child.localPosition=new Vector3(child.localPosition.x*1.7f,child.localPosition.y,child.localPosition.z);
    child.localRotation=Quaternion.Euler(0,0,Mathf.Sign(child.localPosition.x)*25);
   }
   head.localScale=new Vector3(.23f,.18f,.3f);
   body.localScale=new Vector3(.61f,.28f,.85f);
   SetPart("Shell",new Vector3(.66f,.38f,.79f));
  }

  if(bird) {
   Hide("Bill");
   Hide("Horn");
   // seenBeak becomes true only after the first Beak, so that one stays visible and every later Beak
   // is hidden.
   bool seenBeak=false;
   foreach(Transform child in a.body)
    if(child.name=="Beak") {
     if(seenBeak)
      child.gameObject.SetActive(false);
     seenBeak=true;
    }
   Transform beak=a.body.Find("Beak");
   if(beak!=null) {
    beak.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
    bool waterBill=s==Species.Duck||s==Species.Goose||s==Species.Pelican;
    beak.localScale=new Vector3(waterBill?.17f:.1f,waterBill?.07f:.1f,s==Species.Pelican?.42f:waterBill?.26f:.15f);
    // The beak is pushed forward from the head's depth, e.g. head depth .3 with a duck beak of .26
    // gives .135+.078=.213. This runs before the owl resizes its head.
    beak.localPosition=headPosition+new Vector3(0,-.04f,head.localScale.z*.45f+beak.localScale.z*.30f);
   }
   foreach(Transform child in a.body)
    if(child.name=="Bill" || child.name=="Crown" || child.name=="Crest")
     child.gameObject.SetActive(false);
   if(s==Species.Owl) {
    Hide("Facial disk");
    Hide("Eye");
    head.localScale=new Vector3(.43f,.39f,.33f);
    // The owl's existing disks and eyes were hidden above, and a fresh pair is added here at ±.09.
    for(int side=-1; side<=1; side+=2) {
     AnimalMass(a.body,"Facial disk",headPosition+new Vector3(side*.09f,.01f,.14f),new Vector3(.19f,.23f,.08f),C(220,204,169));
     AnimalMass(a.body,"Owl eye",headPosition+new Vector3(side*.09f,.025f,.18f),new Vector3(.075f,.09f,.035f),C(38,34,28));
    }
    body.localScale=new Vector3(.40f,.48f,.38f);
   }
   if(s==Species.Penguin) {
    Hide("White bib");
    Hide("Bill");
    body.localScale=new Vector3(.39f,.66f,.34f);
    AnimalMass(a.body,"White bib",bodyPosition+new Vector3(0,-.02f,.13f),new Vector3(.30f,.54f,.13f),C(238,233,213));
    foreach(Transform child in a.body) if(child.name=="Wing") {
     child.localScale=new Vector3(0.08f,0.45f,0.13f);
     child.localRotation=Quaternion.Euler(0,0,Mathf.Sign(child.localPosition.x)*18);
    }
   }
   if(s==Species.Duck) body.localScale=new Vector3(.42f,.33f,.65f);
   if(s==Species.Peacock) {
    Hide("Fan");
    // Seven feathers from i=-3 to 3, each shorter further out: .45 at the edges, .63 in the
    // middle. Each is tilted -13 degrees per step.
    for(int i=-3;i<=3;i++) {
     GameObject feather=AnimalMass(a.body,"Fan feather",bodyPosition+new Vector3(i*.11f,.24f,-.35f),new Vector3(.14f,.63f-Mathf.Abs(i)*.06f,.055f),C(47,125+i*3,107));
     feather.transform.localRotation=Quaternion.Euler(-15,0,-i*13);
     AnimalMass(a.body,"Feather eye",bodyPosition+new Vector3(i*.11f,.46f-Mathf.Abs(i)*.035f,-.31f),new Vector3(.07f,.1f,.035f),C(57,81,145));
    }
   }
   if(s==Species.Woodpecker) AnimalMass(a.body,"Crest",headPosition+new Vector3(0,.18f,-.02f),new Vector3(.12f,.15f,.2f),C(176,55,43));
  }

  // Every dinosaur-based species loses its horns except Carnotaurus, whose horns are resized
  // below.
  if(WorldState.BodyBasis(s)==Species.Dinosaur) {
   if(s!=Species.Carnotaurus) Hide("Horn");
   head.localScale=new Vector3(.30f,.26f,s==Species.Tyrannosaurus?.62f:.45f);
   Transform muzzle=a.body.Find("Muzzle");
   if(muzzle!=null) {
    muzzle.localScale=new Vector3(.25f,.13f,.34f);
    muzzle.localPosition=headPosition+new Vector3(0,-.08f,.21f);
   }
   Hide("Crest");
   if(s==Species.Carnotaurus) foreach(Transform child in a.body) if(child.name=="Horn") child.localScale=new Vector3(.08f,.13f,.08f);
   if(s==Species.Pachycephalosaurus) {
    Hide("Crown");
    AnimalMass(a.body,"Crown",headPosition+Vector3.up*.13f,new Vector3(.35f,.29f,.34f),Dark(mainColour,1.08f));
   }
  }
  // Runs after the dinosaur block, so these sauropod scales replace the ones set there.
  if(s==Species.Brachiosaurus || s==Species.Diplodocus) {
   Hide("Ear");
   Hide("Horn");
   body.localScale=new Vector3(.65f,.61f,1.25f);
   Transform tail=a.body.Find("Tail");
   if(tail!=null) {
    tail.localScale=new Vector3(0.18f,0.18f,1.28f);
    tail.localPosition=bodyPosition+new Vector3(0,0,-1.08f);
   }
  }
  if(s==Species.Triceratops) {
   Hide("Ear");
   head.localScale=new Vector3(.39f,.38f,.5f);
   foreach(Transform child in a.body) if(child.name=="Frill") {
    child.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
    child.localScale=new Vector3(.66f,.65f,.12f);
   }
  }
  if(s==Species.Stegosaurus) {
   Hide("Ear");
   Hide("Horn");
   // Any child whose name contains Plate is reshaped. Its current scale is multiplied, not
   // replaced.
   foreach(Transform child in a.body) if(child.name.Contains("Plate")) {
    child.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
    child.localScale=Vector3.Scale(child.localScale,new Vector3(.6f,1.3f,1));
   }
  }
 }

 /// <summary>
 /// Forwards all arguments to HeritageBlock.
 /// </summary>
 void StructurePart(Transform t, string n, float x, float y, float z, float w, float h, float l, Color32 c, float angle=0) {
  HeritageBlock(t,n,x,y,z,w,h,l,c,angle);
 }
 /// <summary>
 /// Form 0 is a flat slab with 12% overhang. Form 2 is three tiers, each 23% narrower and .11
 /// higher, e.g. w=4 gives widths 4.48, 3.56 and 2.64. Any other form is a gable of two panels
 /// offset .27w and tilted ±30 degrees.
 /// </summary>
 void StructureRoof(Transform t, float w, float d, float y, Color32 col, int form = 1) {
  if(form==0) { StructurePart(t,"Flat roof",0,y,0,w*1.12f,.12f,d*1.12f,col); return; }
  if(form==2) for(int i=0;i<3;i++) StructurePart(t,"Terraced roof",0,y+i*.11f,0,w*(1.12f-i*.23f),.14f,d*(1.12f-i*.23f),col);
  else for(int i=-1;i<=1;i+=2) StructurePart(t,"Roof panel",i*w*.27f,y+.12f,0,w*.66f,.11f,d*1.12f,col,i*-30);
 }
}
}
