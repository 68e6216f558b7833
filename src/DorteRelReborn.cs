/*
 * Decides what each simulated person pursues and supports how that is shown and heard.
 * HumanGoalPolicy scores goals from a HumanSituation and adjusts them with the HumanIntent's
 * active request, its unfinished plan and its stored experience. HumanPlanRecipes append steps to
 * that intent, and Record writes outcomes back, so past failures feed later choices through retry
 * timers and LearnedBias. HumanTaskClaims lets one owner at a time hold a task target for a
 * limited lease. The remaining types are stateless helpers for pacing scales, damped math,
 * free-roam collision stepping, voice slot choice, pose sampling and a synthesized music sample.
 */
using UnityEngine;using UnityEngine.UI;using System;using System.Collections.Generic;namespace DorteRel.Reborn{
/// <summary>
/// Per-person decision state shared by Choose, Record and the plan recipes; Choose treats the plan
/// as unfinished while step is below steps.Count.
/// </summary>
[Serializable]
public sealed class HumanIntent{public int version=1;
public HumanGoal goal,requested;public int step;public int completedPlans;public int failedPlans;public int replans;public int requestedPerson=-1;public int requestedAttempts;
/// <summary>
/// claimTarget starts at -1, and HumanTaskClaims.CanTake never grants a negative target.
/// </summary>
public int claimKind;public int claimTarget=-1;public float startedAt;public float lastProgressAt;public float lastX;public float lastZ;
/// <summary>
/// Choose adds 42 to the requested goal while now is at or before requestedUntil, and it also lifts
/// the retry penalty from that goal.
/// </summary>
public float decisionAt;public float requestedUntil;public float observeAt;public string reason="Choosing an activity";public string lastOutcome="";
public int startWork,startCraft,startLessons,startHelps,startShifts,startDevelopment;public float startHunger,startThirst,startFood,startWood,startMaterial,startSkill,startWater;
public bool executing;public string executingAction;public List<HumanPlanStep> steps=new List<HumanPlanStep>();public List<HumanExperience> experience=new List<HumanExperience>();
public float familyContactAt,learningAt,socialAt,restAt;
public int familyHelped,sharedKnowledge,routinesCompleted;
}
public static class HumanGoalPolicy{
/// <summary>
/// Choose keeps a new best only on a strictly higher score, so on a tie the goal listed earlier
/// here wins.
/// </summary>
readonly static HumanGoal[] choices={HumanGoal.Safety,HumanGoal.Drink,HumanGoal.Eat,HumanGoal.Rest,HumanGoal.Care,HumanGoal.Shelter,HumanGoal.SupplyHome,HumanGoal.Work,HumanGoal.Learn,HumanGoal.Social,HumanGoal.Explore,HumanGoal.ReturnHome};
/// <summary>
/// Record trims experience to ExperienceLimit entries, and HumanPlanRecipes.Ready keeps the step
/// list within PlanLimit.
/// </summary>
public const int ExperienceLimit=32,PlanLimit=8;
/// <summary>
/// Added to the pressing value of the urgent goal so that it sits well above ordinary scores.
/// </summary>
public const float EmergencyScore=150f;
static float Clamp(float value,float low,float high)=>Math.Max(low,Math.Min(high,value));
public static bool Finite(float value)=>!float.IsNaN(value)&&!float.IsInfinity(value);
/// <summary>
/// Checks run in priority order: danger first, then (with needs on) thirst, hunger, low health and
/// fatigue. Drink needs thirst of at least 78 and no more than 5 below hunger: thirst 80 with
/// hunger 84 gives Drink, but with hunger 90 it gives Eat. Low health still forces Safety when
/// needs are off.
/// </summary>
public static HumanGoal Urgent(HumanSituation state)
{if(state.danger)return HumanGoal.Safety;
if(state.needs)
{if(state.thirst>=78f&&state.thirst+5f>=state.hunger)return HumanGoal.Drink;
 if(state.hunger>=75f)return HumanGoal.Eat;
 if(state.health<35f)return HumanGoal.Safety;
 // By this point hunger is always under 75, because the check above has already returned Eat
 // otherwise.
 if(state.fatigue>=94f&&state.hunger<75f&&state.thirst<70f)return HumanGoal.Rest;
}
 else if(state.health<35f)return HumanGoal.Safety;
 return HumanGoal.None;
}
/// <summary>
/// The urgent goal scores EmergencyScore plus its pressure, so thirst 90 gives Drink 240. Safety
/// adds a flat 50 and any other urgent goal (Rest) adds fatigue. Night covers dayPhase above .78 or
/// below .22. Some cases can come out negative, and Choose skips those.
/// </summary>
public static float Score(HumanGoal goal,HumanSituation s)
{if(Urgent(s)==goal)return EmergencyScore+(goal==HumanGoal.Drink?s.thirst:goal==HumanGoal.Eat?s.hunger:goal==HumanGoal.Safety?50f:s.fatigue);
 bool night=s.dayPhase>.78f||s.dayPhase<.22f;
 switch(goal)
 {case HumanGoal.Safety: return s.health<60f? 85f-s.courage*.1f:(s.fear>55f?s.fear*.55f:0f);
  case HumanGoal.Drink: return s.needs&&s.thirst>=35f? s.thirst*1.08f-12f:0f;
  case HumanGoal.Eat: return s.needs&&s.hunger>=32f? s.hunger-8f:0f;
  // At night the threshold drops to 38 and 18 is added: fatigue 50 scores 60.5 at night but 0 by
  // day.
  case HumanGoal.Rest: return s.needs&&s.fatigue>=(night?38:62)? s.fatigue*.85f+(night?18:0):0f;
  case HumanGoal.Shelter: return s.towns&&s.adult&&!s.hasHome? 54f+s.ambition*.13f:0f;
  case HumanGoal.SupplyHome: return s.towns&&s.needs&&s.adult&&s.hasHome&&s.homeFood<6? 35f+(6-s.homeFood)*3f+s.generosity*.1f:0f;
  case HumanGoal.Care: return s.needs&&s.community&&s.towns&&s.adult&&s.familyNeed>0? Math.Min(115f,s.familyNeed*.65f+s.generosity*.22f+20):0;
  case HumanGoal.Work: return s.towns&&s.adult? Math.Max(0,s.workUtility)+s.ambition*.14f+(night?-12:7):0;
  case HumanGoal.Social: return s.community&&s.towns? s.loneliness*.58f+s.sociability*.22f+(night?7:0):0;
  // Explore has no gate and turns negative under high fear: boredom 20, curiosity 20 and fear 80
  // give -14.6.
  case HumanGoal.Explore: return s.boredom*.42f+s.curiosity*.25f-s.fear*.35f;
  case HumanGoal.Learn: return s.community&&s.towns&&(s.canLearn||s.canTeach)? 22+s.curiosity*.2f+(s.adult?s.generosity*.08f:15):0;
  case HumanGoal.ReturnHome: return s.hasHome&&night&&s.health<80? 32:0;
 } return 0;
}
/// <summary>
/// An urgent goal short-circuits everything. Otherwise a goal must beat the baseline of 20, or None
/// is returned. An unfinished current plan gets +18 in its first 15 seconds and +8 after that,
/// which keeps a person from flipping between goals. A general memory entry (cell and person -1)
/// that is still waiting out its retry time costs 60 unless the goal is requested. A quarter of its
/// learned bias is added, which lies between -7.5 and 4.5.
/// </summary>
public static HumanGoal Choose(HumanSituation state,HumanIntent intent,float now)
{var urgent=Urgent(state);if(urgent!=HumanGoal.None)return urgent;
 HumanGoal best=HumanGoal.None;float score=20;
 foreach(var goal in choices)
 {float value=Score(goal,state);if(value<=0)continue;
  if(intent!=null)
  {if(intent.requested==goal&&now<=intent.requestedUntil)value+=42;if(intent.goal==goal&&intent.steps!=null&&intent.step<intent.steps.Count)value+=now-intent.startedAt<15?18:8;
   var old=FindExperience(intent,goal,-1,-1);if(old!=null&&old.retryAfter>now&&intent.requested!=goal)value-=60;value+=LearnedBias(intent,goal,-1,-1,now)*.25f;
  }
  if(value>score){best=goal;score=value;}
 } return best;
}
/// <summary>
/// True only when an urgent goal exists and differs from the current one; a null intent never
/// interrupts.
/// </summary>
public static bool ShouldInterrupt(HumanSituation state,HumanIntent intent)
{var urgent=Urgent(state);return urgent!=HumanGoal.None&&intent!=null&&intent.goal!=urgent;
}
/// <summary>
/// All three keys must match exactly, so the general entries with cell and person -1 are kept apart
/// from the location- or person-specific ones.
/// </summary>
public static HumanExperience FindExperience(HumanIntent intent,HumanGoal goal,int cell,int person)
{if(intent?.experience==null)return null;
 return intent.experience.Find(item=>item!=null&&item.goal==goal&&item.cell==cell&&item.person==person);
}
public static float LearnedBias(HumanIntent intent,HumanGoal goal,int cell,int person,float now)
{var item=FindExperience(intent,goal,cell,person);if(item==null)return 0;
 // Bias fades with age as 1/(1+age/600): a value of 18 gives 9 after 600 seconds and 4.5 after
 // 1800.
 float freshness=1f/(1f+Math.Max(0,now-item.lastAt)/600f);return Clamp(item.value*freshness,-30,18);
}
public static bool Avoid(HumanIntent intent,HumanGoal goal,int cell,int person,float now)
{var item=FindExperience(intent,goal,cell,person);return item!=null&&item.retryAfter>now;
}
/// <summary>
/// Creates the entry on first use and cuts the outcome text to 140 characters. From 0, successes
/// move the value to 7, then 12.25, then 16.19, and clamp at 18; a success also sets retryAfter to
/// now, which ends avoidance. A failure waits 4 seconds, then 8, 16 and 32, and 64 from the fifth
/// failure on.
/// </summary>
public static void Record(HumanIntent intent,HumanGoal goal,int cell,int person,bool success,float now,string outcome)
{if(intent==null)return;if(intent.experience==null)intent.experience=new List<HumanExperience>();
 var item=FindExperience(intent,goal,cell,person);if(item==null){item=new HumanExperience{goal=goal,cell=cell,person=person};intent.experience.Add(item);}
 item.lastAt=now;item.outcome=string.IsNullOrEmpty(outcome)?(success?"Useful outcome":"Plan failed"):outcome.Length>140?outcome.Substring(0,140):outcome;
 if(success){item.successes=Math.Min(10000,item.successes+1);item.value=Clamp(item.value*.75f+7,-30,18);item.retryAfter=now;}
 else{item.failures=Math.Min(10000,item.failures+1);item.value=Clamp(item.value*.65f-12,-30,18);item.retryAfter=now+Math.Min(90,4f*(1<<Math.Min(4,item.failures-1)));}
 // Drops the least recently used entry (the first one on ties) until at most ExperienceLimit
 // remain.
 while(intent.experience.Count>ExperienceLimit){int oldest=0;for(int i=1;i<intent.experience.Count;i++)if(intent.experience[i].lastAt<intent.experience[oldest].lastAt)oldest=i;intent.experience.RemoveAt(oldest);}
}
/// <summary>
/// Every step needs a non-None action, an existing cell and a safe spot. Each action then checks
/// its own world flags, and an action not listed here stays valid.
/// </summary>
public static bool StepStillValid(HumanPlanStep step,bool cellExists,bool safe,bool personAlive,bool homeExists,bool needs,bool towns,bool community)
{if(step==null||step.action==HumanPlanAction.None||!cellExists||!safe)return false;
 switch(step.action)
 {case HumanPlanAction.ShareMeal:case HumanPlanAction.ShareWater:return needs&&towns&&community&&personAlive;
  case HumanPlanAction.Visit:case HumanPlanAction.Teach:case HumanPlanAction.Learn:return towns&&community&&personAlive;
  case HumanPlanAction.CollectHomeFood:case HumanPlanAction.DeliverFood:return needs&&towns&&homeExists;
  case HumanPlanAction.ShelterWork:case HumanPlanAction.UsefulWork:return towns;
  case HumanPlanAction.EatAtHome:return needs&&homeExists;
  case HumanPlanAction.ReturnHome:return homeExists;
  case HumanPlanAction.GatherFood:return towns&&needs;
  case HumanPlanAction.EatCarried:case HumanPlanAction.ForageMeal:case HumanPlanAction.DrinkCarried:case HumanPlanAction.DrinkSource:case HumanPlanAction.Sleep:case HumanPlanAction.FillWater:case HumanPlanAction.ExistingNeed:return needs;
 } return true;
}
}
public static class HumanPlanRecipes{
/// <summary>
/// A null intent or step list, or too little room below PlanLimit, makes every recipe return false
/// without adding anything.
/// </summary>
static bool Ready(HumanIntent intent,int needed)=>intent!=null&&intent.steps!=null&&intent.steps.Count+needed<=HumanGoalPolicy.PlanLimit;
/// <summary>
/// When less than 2 food is carried, this adds GatherFood for 3 before the delivery, so it needs
/// two free slots. With 7 steps already queued, 9 exceeds 8 and nothing is added.
/// </summary>
public static bool SupplyHome(HumanIntent intent,float carriedFood,int sourceCell,int homeCell,int homeId)
{bool gather=carriedFood<2;if(homeCell<0||homeId<0||(gather&&sourceCell<0)||!Ready(intent,gather?2:1))return false;
 if(gather)intent.steps.Add(new HumanPlanStep{action=HumanPlanAction.GatherFood,cell=sourceCell,amount=3,label="Gather food for the household"});
 intent.steps.Add(new HumanPlanStep{action=HumanPlanAction.DeliverFood,cell=homeCell,home=homeId,label="Carry supplies home and store them"});return true;
}
/// <summary>
/// The gather step is FillWater for water, CollectHomeFood when a source home is given, and
/// ForageMeal otherwise. It is then followed by ShareWater or ShareMeal at the dependent's cell. A
/// null name reads as "someone".
/// </summary>
public static bool Care(HumanIntent intent,bool water,float carried,int sourceCell,int sourceHome,int dependentCell,int dependentId,string dependentName)
{bool gather=carried<2;if(dependentCell<0||dependentId<0||(gather&&sourceCell<0)||!Ready(intent,gather?2:1))return false;
 if(gather)intent.steps.Add(new HumanPlanStep{action=water?HumanPlanAction.FillWater:sourceHome>=0?HumanPlanAction.CollectHomeFood:HumanPlanAction.ForageMeal,cell=sourceCell,home=water?-1:sourceHome,person=dependentId,amount=2,label=water?"Fill a vessel for someone who needs water":sourceHome>=0?"Collect a family meal":"Gather a meal for someone in need"});
 intent.steps.Add(new HumanPlanStep{action=water?HumanPlanAction.ShareWater:HumanPlanAction.ShareMeal,cell=dependentCell,person=dependentId,label="Deliver the supplies and help "+(dependentName??"someone")});return true;
}
}
public static class HumanFamilyPolicy{
/// <summary>
/// Only the closest tie counts (partner 35, then kin 25, then same house 15), and known people add
/// trust and attachment. Kin with trust 70 and attachment 40 gives 25+7+6=38; trust below 50 lowers
/// the result.
/// </summary>
public static float Affinity(bool partner,bool kin,bool sameHouse,bool known,float trust,float attachment)=>(partner?35:kin?25:sameHouse?15:0)+(known?(trust-50f)*.35f+attachment*.15f:0f);
public static bool CanAdopt(bool motherAlive,bool fatherAlive,bool eligibleGuardian)=>!motherAlive&&!fatherAlive&&eligibleGuardian;
public static bool ReadyForPartnership(int successfulMeetings,float trust)=>successfulMeetings>=3&&trust>=58f;
}
/// <summary>
/// Each lease belongs to one owner until its expiry time. The key puts kind in the high 32 bits and
/// target in the low 32 bits, and the uint cast keeps target from spreading sign bits into kind.
/// </summary>
public sealed class HumanTaskClaims{
struct Claim{public int owner;public float until;}
readonly Dictionary<long,Claim> leases=new Dictionary<long,Claim>();
public int Count=>leases.Count;
static long Key(int kind,int target)=>((long)kind<<32)|(uint)target;
/// <summary>
/// A target is free when it has no lease, when the lease is the caller's own (a renewal) or when
/// the lease has expired, counting now equal to until as expired.
/// </summary>
public bool CanTake(int kind,int target,int owner,float now)
{if(target<0)return false;Claim old;return !leases.TryGetValue(Key(kind,target),out old)||old.owner==owner||old.until<=now;
}
/// <summary>
/// Owner ids must be positive, and leases last at least 1 second. Taking at time 10 with the
/// default duration holds until 35, and at 35 another owner can take it.
/// </summary>
public bool Take(int kind,int target,int owner,float now,float duration=25)
{if(owner<=0||!CanTake(kind,target,owner,now))return false;leases[Key(kind,target)]=new Claim{owner=owner,until=now+Math.Max(1f,duration)};return true;
}
/// <summary>
/// A release by anyone other than the holder is ignored.
/// </summary>
public void Release(int kind,int target,int owner)
{long key=Key(kind,target);Claim old;if(leases.TryGetValue(key,out old)&&old.owner==owner)leases.Remove(key);
}
/// <summary>
/// Keys are gathered first because a Dictionary cannot be changed while it is being enumerated.
/// </summary>
public void Prune(float now)
{var expired=new List<long>();foreach(var item in leases)if(item.Value.until<=now)expired.Add(item.Key);foreach(var key in expired)leases.Remove(key);
}
}
[Serializable]
public sealed class BiologicalPacing
{
 public const float Minimum=.1f,Maximum=64f;
 public float ageScale=1;
 public float reproductionScale=1;
 /// <summary>
 /// NaN, infinite, zero or negative scales fall back to 1, and the rest are clamped: 100 becomes 64
 /// and .05 becomes .1.
 /// </summary>
 public static float SafeScale(float scale)=>HumanGoalPolicy.Finite(scale)&&scale>0?Math.Max(Minimum,Math.Min(Maximum,scale)):1f;
 public void Normalize()
 {
  ageScale=SafeScale(ageScale);
  reproductionScale=SafeScale(reproductionScale);
 }
 /// <summary>
 /// Non-finite or non-positive elapsed time yields 0. The accessors re-apply SafeScale, so fields
 /// that were never normalized still behave.
 /// </summary>
 public float ReproductiveElapsed(float elapsed)=>HumanGoalPolicy.Finite(elapsed)&&elapsed>0?elapsed*SafeScale(reproductionScale):0f;
 public float AgingPerSecond(float calendarYearRate)=>calendarYearRate*SafeScale(ageScale);
}
[Serializable]
public sealed class CameraBookmark061
{
 public bool valid,perspective,freeRoam,groundWalk;
 public int seed,mapSize;
 public string worldName;
 public float x,z,zoom,yaw,pitch;
 public float roamX,roamY,roamZ,roamYaw,roamPitch;
}
public class ActorView{public GameObject root;public Transform body,head;public Text label;public Vector3 last;public float phase;
 public GameObject heldAxe,heldBucket,heldWood,spear;public GameObject pick,bowl,rod,swaddle,heldHammer;
 public Transform tail;public List<GameObject> garments=new List<GameObject>();public int clothingId=-1;
 public string renderedRole;public int renderedDesign,renderedEra,axeShape,renderedMilitary,hammerShape,vesselShape;
 public List<Transform> legs=new List<Transform>(),wings=new List<Transform>();public List<Quaternion> legRest=new List<Quaternion>();public Color32 skin;
 public Person presentedPerson061;
 public float nextPose061,lastPose061,presentationClock061,gaitPhase061,appearanceAt061;
 public Vector3 lastPosePosition061,bodyRestPosition061;
 public Quaternion bodyRestRotation061,headRest061,tailRest061;
 public Quaternion[] wingRest061;
 public Renderer axeHead061;
 public Transform[] functionalParts061;
 public Quaternion[] functionalRest061;
 public Vector3[] functionalScale061;
 public LifePartFunction[] functionalRoles061;
 public string cachedAction061;
 public WorkGesture cachedGesture061;
 public bool deathRetained061,presentationRigged061;
 public bool feeding061,social061,resting061,playing061,grooming061;
 public VehicleRig062 horseRig062;
 public GameObject cradle;
 public Vector3[] actionLimbScales;
}
public static class ImmersionMath061
{
 public static bool Finite(float value)=>!float.IsNaN(value)&&!float.IsInfinity(value);
 /// <summary>
 /// A non-finite input takes the fallback, which is clamped as well: Clamp(NaN,0,1,5) returns 1.
 /// </summary>
 public static float Clamp(float value,float min,float max,float fallback=0)
 {
  if(!Finite(value))value=fallback;
  return Math.Max(min,Math.Min(max,value));
 }
 /// <summary>
 /// Gives the fraction 1-e^(-rate*seconds), which stays the same however a span of time is split
 /// into frames: rate 5 over .1 seconds gives about .393. The exponent is capped at 1000, and
 /// invalid input gives 0, which means no movement.
 /// </summary>
 public static float Damping(float rate,float seconds)
 {
  if(!Finite(rate)||!Finite(seconds)||seconds<=0||rate<=0)return 0;
  return (float)(1-Math.Exp(-Math.Min(1000.0,(double)rate*seconds)));
 }
 /// <summary>
 /// A bad target keeps the current value (or 0), and a bad current value snaps straight to the
 /// target.
 /// </summary>
 public static float Damp(float value,float target,float rate,float seconds)
 {
  if(!Finite(target))return Finite(value)?value:0;
  if(!Finite(value))return target;
  return (float)(value+((double)target-value)*Damping(rate,seconds));
 }
 /// <summary>
 /// Returns the signed turn in degrees within [-180,180]. From 350 to 10 the raw -340 becomes +20,
 /// and from 10 to 350 it becomes -20.
 /// </summary>
 public static float ShortAngle(float from,float to)
 {
  if(!Finite(from)||!Finite(to))return 0;
  double value=((double)to-from)%360.0;
  if(value>180)value-=360;
  if(value<-180)value+=360;
  return (float)value;
 }
 /// <summary>
 /// Axes are clamped and diagonals normalized, so full right plus forward gives about .707 each.
 /// Then the result is rotated by yaw in degrees: yaw 0 maps right to x and forward to z, and yaw
 /// 90 gives x=forward, z=-right. A non-finite yaw counts as 0.
 /// </summary>
 public static void RelativeMove(float right,float forward,float yaw,out float x,out float z)
 {
  right=Clamp(right,-1,1);forward=Clamp(forward,-1,1);
  double length=Math.Sqrt(right*right+forward*forward);
  if(length>1){right=(float)(right/length);forward=(float)(forward/length);}
  double radians=Clamp(yaw%360f,-360,360)*Math.PI/180.0;
  x=(float)(right*Math.Cos(radians)+forward*Math.Sin(radians));
  z=(float)(forward*Math.Cos(radians)-right*Math.Sin(radians));
 }
 public static float AnimationInterval(float distance,bool selected,bool economical)
 {
  // Nearby or selected actors update at 60 Hz (30 in economical mode), mid-range ones at 30 (15)
  // and the rest at 15 (8).
  if(selected||distance<8)return 1f/(economical?30:60);
  if(distance<22)return 1f/(economical?15:30);
  return 1f/(economical?8:15);
 }
 /// <summary>
 /// The phase advances one full cycle per stride of travel and wraps into [0,2π). A distance of .65
 /// at the default stride lands back on the same phase. Zero, negative, non-finite or over-4
 /// distances leave the phase unchanged.
 /// </summary>
 public static float AdvanceGait(float phase,float distance,float stride)
 {
  phase=Clamp(phase,0,100000);
  if(!Finite(distance)||distance<=0||distance>4)return phase;
  stride=Clamp(stride,.12f,4,.65f);
  return (float)((phase+distance/stride*Math.PI*2)%(Math.PI*2));
 }
 /// <summary>
 /// Heritage and earned eras use different thresholds, and either one is enough: heritage 5 with
 /// earned 4 gives 1.
 /// </summary>
 public static int SoundEra(int heritageEra,int earnedEra)
 {
  if(heritageEra>=13||earnedEra>=13)return 3;
  if(heritageEra>=9||earnedEra>=10)return 2;
  if(heritageEra>=6||earnedEra>=4)return 1;
  return 0;
 }
}
public struct RoamPoint061{public float x,y,z;public RoamPoint061(float x,float y,float z){this.x=x;this.y=y;this.z=z;}}
public static class RoamMotion061
{
 public const float EyeHeight=.62f,Radius=.16f,MaximumStep=.43f;
 /// <summary>
 /// The start is clamped into the map and to a height of 0 to 120, and each delta axis to ±4;
 /// walking ignores dy. Movement is split into sub-steps of at most .12 (a distance of 1 takes 9).
 /// A blocked step retries x alone and then z alone, so the viewer slides along obstacles instead
 /// of stopping. At the end the height is set to ground plus EyeHeight when walking, or raised to
 /// at least that when flying.
 /// </summary>
 public static RoamPoint061 Move(IRoamSurface061 surface,RoamPoint061 start,float dx,float dy,float dz,bool groundWalk)
 {
  if(surface==null||surface.Size<1)return start;
  float max=Math.Max(0,surface.Size-1);start.x=ImmersionMath061.Clamp(start.x,0,max);start.z=ImmersionMath061.Clamp(start.z,0,max);start.y=ImmersionMath061.Clamp(start.y,0,120,EyeHeight);
  dx=ImmersionMath061.Clamp(dx,-4,4);dz=ImmersionMath061.Clamp(dz,-4,4);dy=groundWalk?0:ImmersionMath061.Clamp(dy,-4,4);
  float distance=(float)Math.Sqrt(dx*dx+dy*dy+dz*dz);int steps=Math.Max(1,Math.Min(64,(int)Math.Ceiling(distance/.12f)));
  dx/=steps;dy/=steps;dz/=steps;
  for(int i=0;i<steps;i++)
  {
   float x=ImmersionMath061.Clamp(start.x+dx,0,max),z=ImmersionMath061.Clamp(start.z+dz,0,max),y=ImmersionMath061.Clamp(start.y+dy,EyeHeight,120,EyeHeight);
   float height;
   if(CanOccupy(surface,start,x,y,z,groundWalk,out height))start=new RoamPoint061(x,groundWalk?height+EyeHeight:Math.Max(y,height+EyeHeight),z);
   else
   {
    if(CanOccupy(surface,start,x,y,start.z,groundWalk,out height))start=new RoamPoint061(x,groundWalk?height+EyeHeight:Math.Max(y,height+EyeHeight),start.z);
    if(CanOccupy(surface,start,start.x,y,z,groundWalk,out height))start=new RoamPoint061(start.x,groundWalk?height+EyeHeight:Math.Max(y,height+EyeHeight),z);
   }
  }
  float terrain=surface.Height(start.x,start.z)+EyeHeight;start.y=groundWalk?terrain:Math.Max(start.y,terrain);return start;
 }
 /// <summary>
 /// Fails on a non-finite ground height, and when walking it also fails on a climb or drop over
 /// MaximumStep from the previous spot. The blocking test uses the same eye height that Move would
 /// assign.
 /// </summary>
 static bool CanOccupy(IRoamSurface061 surface,RoamPoint061 before,float x,float y,float z,bool walk,out float height)
 {
  height=surface.Height(x,z);if(!ImmersionMath061.Finite(height))return false;
  if(walk&&Math.Abs(height-surface.Height(before.x,before.z))>MaximumStep)return false;
  return !surface.Blocks(x,walk?height+EyeHeight:Math.Max(y,height+EyeHeight),z,Radius,walk);
 }
}
public static class SpatialVoiceRules061
{
 /// <summary>
 /// Returns a slot index, or -1 when no slot is used. Non-UI sounds may only use the first Length-2
 /// slots (at least 1), which leaves the last two for UI. A free slot in range wins at once.
 /// Otherwise the busy voice with the lowest priority*2+gain, the older one on ties, is stolen, but
 /// only by a strictly higher incoming score. Priority 2 with gain .2 (4.2) replaces priority 1
 /// with gain .5 (2.5).
 /// </summary>
 public static int Choose(ImmersionVoice061[] voices,bool ui,int priority,float gain)
 {
  if(voices==null||voices.Length==0||!ImmersionMath061.Finite(gain)||gain<=.001f)return -1;
  int reserved=ui?voices.Length:Math.Max(1,voices.Length-2);
  for(int i=0;i<reserved;i++)if(!voices[i].active)return i;
  int best=-1;double bestScore=double.MaxValue;
  for(int i=0;i<voices.Length;i++)
  {
   var voice=voices[i];if(!ui&&(voice.userInterface||i>=reserved))continue;
   double score=voice.priority*2+ImmersionMath061.Clamp(voice.gain,0,1);
   if(score<bestScore||(score==bestScore&&best>=0&&voice.started<voices[best].started)){best=i;bestScore=score;}
  }
  double incomingScore=priority*2+ImmersionMath061.Clamp(gain,0,1);
  return best>=0&&incomingScore>bestScore?best:-1;
 }
 public static float LocalGain(float distance,float radius)
 {
  if(!ImmersionMath061.Finite(distance)||!ImmersionMath061.Finite(radius)||radius<=0)return 0;
  // The linear falloff is squared: a distance of half the radius gives .25, and a distance at or
  // beyond the radius gives 0.
  float unit=ImmersionMath061.Clamp(1-Math.Max(0,distance)/radius,0,1);return unit*unit;
 }
}
public static class PoseRules061
{
 /// <summary>
 /// Inputs are clamped; a non-finite health counts as 100 and a non-finite motion amount as 1.
 /// Injury scales leg swing down, so health 60 gives a factor of .84. Hop, Gliding and Swimming
 /// then replace parts of the base pose, and Swimming applies even when standing still. Every field
 /// is finally multiplied by motion, so a motion of 0 gives a flat pose.
 /// </summary>
 public static PresentedPose061 Sample(PresentedGait061 gait,float phase,float idleTime,bool moving,float health,float fatigue,float motionAmount)
 {
  phase=ImmersionMath061.Clamp(phase,0,100000);idleTime=ImmersionMath061.Clamp(idleTime,0,1000000);health=ImmersionMath061.Clamp(health,0,100,100);fatigue=ImmersionMath061.Clamp(fatigue,0,100);
  float motion=ImmersionMath061.Clamp(motionAmount,0,1,1);float injury=1-health/100;float cycle=(float)Math.Sin(phase),bounce=(float)Math.Abs(Math.Sin(phase));
  PresentedPose061 pose=new PresentedPose061{leg=moving?cycle*(gait==PresentedGait061.Slow?15:30)*(1-injury*.4f):0,lift=moving?bounce*.025f:0,head=moving&&gait==PresentedGait061.Bird?cycle*8:0,bodyPitch=fatigue*.035f+injury*5,bodyRoll=moving?cycle*injury*5:0,breath=(float)Math.Sin(idleTime*2.2)*.004f};
  if(gait==PresentedGait061.Hop&&moving){pose.lift=bounce*.12f;pose.leg=cycle*22;}
  if(gait==PresentedGait061.Gliding&&moving){pose.lift=.16f+cycle*.025f;pose.wing=cycle*36;pose.leg=-18;pose.bodyPitch=5;}
  if(gait==PresentedGait061.Swimming){pose.lift=-.1f+cycle*.012f;pose.leg=moving?cycle*17:0;pose.bodyRoll=cycle*2;}
  pose.leg*=motion;pose.lift*=motion;pose.head*=motion;pose.wing*=motion;pose.bodyPitch*=motion;pose.bodyRoll*=motion;pose.breath*=motion;
  return pose;
 }
}
public static class ProceduralScore061
{
 /// <summary>
 /// Sample divides by the literal 22050, so changing SampleRate here does not change its timing.
 /// </summary>
 public const int SampleRate=22050,Seconds=16;
 /// <summary>
 /// Frequencies in hertz, chosen by note index modulo the table length.
 /// </summary>
 static readonly double[] Scale={130.81278265,146.83238396,164.81377846,195.99771799,220,261.6255653,293.66476792,329.62755691};
 /// <summary>
 /// The whole buffer length goes to Sample, so the edge fades land at the ends of the buffer rather
 /// than at the ends of the filled range. Chunked fills therefore match a single full fill. The
 /// bounds test is written so that offset+count cannot overflow.
 /// </summary>
 public static void Fill(float[] samples,int offset,int count,int era,bool tension)
 {
  if(samples==null||offset<0||count<0||offset>samples.Length-count)throw new ArgumentOutOfRangeException();
  era=Math.Max(0,Math.Min(3,era));
  for(int i=offset;i<offset+count;i++)samples[i]=Sample(i,samples.Length,era,tension);
 }
 public static float Sample(int sample,int length,int era,bool tension)
 {
  if(sample<0||sample>=length||length<2)return 0;era=Math.Max(0,Math.Min(3,era));
  // Beats run at 1.5 per second, or 2 with tension. The note is the whole beat (tripled in era 3)
  // plus 2 for each 4-second block. At 5 seconds in era 0 without tension: beat 7.5 gives 7, plus
  // 2 gives 9, which is index 1.
  double time=sample/22050.0,beat=time*(tension?2:1.5);int note=(int)beat*(era==3?3:1)+(int)(time/4)*2;
  double frequency=Scale[note%Scale.Length]*(tension?.94387431268:1d),phase=2*Math.PI*frequency*time;
  // Decay is minus the fractional part of the beat, so every beat starts at full level and fades
  // at a rate set by era.
  double decay=-(beat%1d),envelope=Math.Exp(decay*(era==0?6:era==1?4:7));
  double tone=Math.Sin(phase)*.075;if(era==0)tone+=Math.Sin(phase*2)*.012;if(era==1)tone+=Math.Sin(phase*3)*.023;
  if(era==2)tone+=Math.Sin(phase*2.01)*.025;if(era==3)tone+=Math.Sin(phase*.5+Math.Sin(phase*.25))*.028;
  // Integer arithmetic gives ((int)time/4*2)%5: at 9 seconds, 2*2=4, which is index 4.
  double harmony=Math.Sin(2*Math.PI*Scale[(int)time/4*2%5]*.5*time)*.035;
  double rain=Math.Sin(615.7449909577481*time)*.018*(1+Math.Sin(time*.6))*.5;
  // Fades linearly in and out over 6615 samples at each end of the buffer.
  double edge=Math.Min(1,Math.Min(sample/6615.0,(length-1-sample)/6615.0));
  return (float)((tone*envelope+harmony+rain)*Math.Max(0,edge));
 }
}
}
