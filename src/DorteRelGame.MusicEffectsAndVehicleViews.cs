/*
 * Presents the simulation through music, sound and moving models. Music paths under the score
 * prefix map to clips that are generated in chunks by a coroutine and cached in
 * proceduralScores061. Sound effects share a fixed pool of effectSources, tracked through the
 * parallel arrays effectBus, effectGain, voicePriority061 and voiceStarted061, with a per-bus
 * cooldown for each cue. Vehicle views are built gradually by a round-robin scan, kept in both
 * presentedVehicles061 and transportViews, and pruned once each full scan cycle ends. Actor poses
 * are refreshed on a timer based on distance, and dying actors are kept for a short fall before
 * they are destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn {
public partial class DorteRelGame : MonoBehaviour {
 public int SpatialVoiceCount061 { get; private set; } public int DroppedSoundCues061 { get; private set; }
 /// <summary>
 /// The clamp keeps the lookup within indices 0..3 whatever soundEra061 holds.
 /// </summary>
 public string SoundscapeName061{get{return SoundEraNames061[Mathf.Clamp(soundEra061,0,3)];}}
 public int CoastSamplesThisFrame061 { get; private set; }

 /// <summary>
 /// Returns true for any path with the score prefix, even when no clip is ready yet, so the caller
 /// gets clip == null and can ask again later. Substring(15) skips the 15-character prefix, so
 /// "Music/score061/5" gives index 5. A non-numeric or out-of-range index also returns true with a
 /// null clip.
 /// </summary>
 bool ProceduralAudioAsset061(string path,out AudioClip clip){ clip=null; if(!path.StartsWith("Music/score061/",StringComparison.Ordinal))return false;
  int index;if(!int.TryParse(path.Substring(15),out index)||index<0||index>=proceduralScores061.Length)return true;
  // Only one generation runs at a time. A request for a missing clip made while another score is
  // generating starts nothing and returns null.
  clip=proceduralScores061[index]; if(clip==null&&!generatingScore061)StartCoroutine(GenerateScore061(index)); return true; }

 IEnumerator GenerateScore061(int index){ generatingScore061=true;try{
  // The buffer holds 352800 mono samples, which is 16 seconds at 22050 Hz. It is filled 4096
  // samples per frame with a yield between chunks, which takes 87 frames; the last chunk is 352800
  // - 86*4096 = 544 samples. index%4 selects the era and index>=4 selects tension, matching the
  // layout of ScoreKeys061.
  float[] samples=new float[22050*8*2];for(int offset=0;offset<samples.Length;offset+=4096){ProceduralScore061.Fill(samples,offset,Math.Min(4096,samples.Length-offset),index%4,index>=4);yield return null;}
  // The clip is stored only after it is fully written. The finally block clears the flag even if
  // Fill or Create throws, so one failure cannot block every later generation.
  var clip=AudioClip.Create("Original "+SoundEraNames061[index%4]+(index>=4?" · tension":" · calm"),samples.Length,1,22050,false);clip.SetData(samples,0);proceduralScores061[index]=clip;
 }finally{generatingScore061=false;}}

 /// <summary>
 /// The era comes from the nation at the focus cell only when the nations rule is on; otherwise it
 /// is 0.
 /// </summary>
 string ScoreForPlace061(int heritage,bool tension,bool night){ int era=0; if(world!=null&&world.rules.nations){var nation=world.NationAt(world.GridCell(focus.x,focus.z));if(nation!=null)era=nation.era;} soundEra061=ImmersionMath061.SoundEra(heritage,era);
  // In procedural mode the key index is era + 4 for tension, so era 2 under tension reads
  // ScoreKeys061[6]. In the other mode the order of precedence is tension, then night, then
  // wilderness. Wilderness applies when heritage <= 0 and there are fewer than 4 huts.
  if(proceduralMusic061)return ScoreKeys061[soundEra061+(tension?4:0)]; if(tension)return "tension";return night?"night":heritage<=0&&world.huts.Count<4?"wilderness":"civilization";}

 /// <summary>
 /// Cues on bus 4 always rank 100, above every world cue. Unknown keys fall back to 30, which ranks
 /// them above footsteps and below building sounds.
 /// </summary>
 static int CuePriority061(string key,int bus){ if(bus==4)return 100;
  switch(key){case "thunder":case "meteor":case "quake":return 90;case "discovery":case "birth":case "death":return 80;case "hit":case "fire":case "error":return 70;
   case "human":return 60;case "build":case "wood":case "stone":case "metal":return 45;case "step":case "hoof":return 15;default:return 30;}}
 void PlaySpatialEffect061(string key,float x,float z,float gain=1f,float pitch=1f,float cooldown=.12f){ if(world==null||cam==null)return;int cell=world.GridCell(x,z);
  // World effects use bus 3 and sit 0.4 above the terrain height of the cell they occur in.
  PlayImmersionEffect061(key,3,gain,LocalPan(x,z),pitch,cooldown,new Vector3(x,world.Height(cell)+.4f,z),spatialAudio061); }
 void PlayImmersionEffect061(string key,int bus,float gain,float pan,float pitch,float cooldown,Vector3 position,bool spatial){ if(bus<1||bus>=audioVolumes.Length||AudioGain(bus)<=.001f||string.IsNullOrEmpty(key))return;
  // The cooldown id combines bus and key, so the same key on another bus is not blocked.
  gain=ImmersionMath061.Clamp(gain,0,1,0);if(gain<=.001f)return;float now=Time.unscaledTime;string id=bus+":"+key;float nextPlay;if(soundCooldowns.TryGetValue(id,out nextPlay)&&now<nextPlay)return;
  int priority=CuePriority061(key,bus);var voices=voiceState061;
  // Takes a snapshot of every source into the reused voiceState061 array so
  // SpatialVoiceRules061.Choose can compare activity, bus, priority, gain and start time.
  for(int i=0;i<effectSources.Length;i++){voices[i]=new ImmersionVoice061{active=effectSources[i]!=null&&effectSources[i].isPlaying,userInterface=effectBus[i]==4,priority=voicePriority061[i],gain=effectGain[i],started=voiceStarted061[i]};}
  // A negative result means no voice could be given up for this cue. The cue is then counted as
  // dropped and its cooldown is not set.
  int selected=SpatialVoiceRules061.Choose(voices,bus==4,priority,gain);if(selected<0){DroppedSoundCues061++;return;}
  // Picks one of three variants, key_0 to key_2. If the clip is missing the method returns without
  // counting a drop and without setting a cooldown.
  var clip=AudioAsset("SFX/"+key+"_"+audioRandom.Next(3));if(clip==null)return;var source=effectSources[selected];source.Stop();source.clip=clip;source.spatialBlend=spatial?1:0;
  // Outside free roam, the audible distances grow with the camera's distance from the focus. With
  // the camera 20 units away, minDistance is max(6, 17) = 17 and maxDistance is max(52, zoom*5).
  // Spatial voices leave panStereo at 0 because the 3D position does the panning.
  source.transform.position=position;source.rolloffMode=AudioRolloffMode.Linear;source.minDistance=freeRoam?1.5f:Mathf.Max(6,Vector3.Distance(cam.transform.position,focus)*.85f);source.maxDistance=freeRoam?40f:Mathf.Max(source.minDistance+35,zoom*5f);source.spread=spatial?25:0;source.dopplerLevel=0;source.panStereo=spatial?0:Mathf.Clamp(pan,-.85f,.85f);
  // The random factor spans 0.97 to 1.03 before the clamp to 0.65..1.45. The bookkeeping written
  // here is what the next Choose call reads, and cooldowns never fall below 0.035 s.
  source.pitch=Mathf.Clamp(pitch*(.97f+(float)audioRandom.NextDouble()*.06f),.65f,1.45f);effectBus[selected]=bus;effectGain[selected]=gain;voicePriority061[selected]=priority;voiceStarted061[selected]=now;source.volume=AudioGain(bus)*gain;source.Play();soundCooldowns[id]=now+Mathf.Max(.035f,cooldown);
 }
 void TickImmersionAudioCounters061(){int spatial=0;for(int i=0;i<effectSources.Length;i++)if(effectSources[i]!=null&&effectSources[i].isPlaying&&effectSources[i].spatialBlend>.5f)spatial++;SpatialVoiceCount061=spatial;}
 /// <summary>
 /// Plays only when at least two humans are near, the game is not paused and speed is at most 4.
 /// </summary>
 void EraTexture061(Person nearby,int nearbyHumans){if(nearby==null||nearbyHumans<2||Time.unscaledTime<nextEraTexture061||paused||speed>4f)return;
  // The next ambient cue waits 9 to 16 seconds.
  nextEraTexture061=Time.unscaledTime+9+(float)audioRandom.NextDouble()*7;string key=soundEra061==3?"future":soundEra061==2?"engine":soundEra061==1?"bell":"wood";
  PlaySpatialEffect061(key,nearby.x,nearby.z,LocalGain(nearby.x,nearby.z)*.12f,1,2);}

 /// <summary>
 /// Destroyed score slots are set to null, so ProceduralAudioAsset061 will generate them again on
 /// the next request.
 /// </summary>
 void ReleaseImmersion061(){if(immersionDirty061)PlayerPrefs.Save();
  for(int i=0;i<proceduralScores061.Length;i++){if(proceduralScores061[i]!=null)Destroy(proceduralScores061[i]);proceduralScores061[i]=null;}
  if(presentationCanvas061!=null)Destroy(presentationCanvas061.gameObject);if(coastMask!=null)Destroy(coastMask);}

 public int VisibleVehicleModels061 { get; private set; }
 public int CachedVehicleModels061 { get { return presentedVehicles061.Count; } }

 /// <summary>
 /// Resets the scan to index 0 and the cycle to 1. It also records the current world and buildings,
 /// which SyncTransportVisuals061 compares to detect a change.
 /// </summary>
 void ResetPresentedVehicles061(){foreach(var view in presentedVehicles061.Values)if(view.root!=null)DestroyRenderingResource(view.root);presentedVehicles061.Clear();transportViews.Clear();vehicleScan061=0;vehicleCycle061=1;transportWorld=world;transportBuildings061=buildings;ReleaseTrainSmoke062();}

 void SyncTransportVisuals061(){ if(world==null||buildings==null||world.vehicles==null)return;
  // A new world or building set makes every cached view stale, so all of them are discarded.
  if(transportWorld!=world||transportBuildings061!=buildings)ResetPresentedVehicles061();
  VisibleVehicleModels061=0;
  // The far view hides models and clears smoke puffs but keeps the cached views for when the
  // camera comes back close.
  if(FarLifeView){foreach(var view in presentedVehicles061.Values)if(view.root!=null)view.root.SetActive(false);if(trainSmokeObject062!=null)trainSmokeObject062.SetActive(false);if(ActiveTrainPuffs062>0){Array.Clear(trainPuffs062,0,trainPuffs062.Length);ActiveTrainPuffs062=0;}return;}
  // At most 128 vehicles are examined per frame. The view budget caps how many models exist at
  // once.
  int added=0,count=world.vehicles.Count,perCycle=Mathf.Min(128,count);int budget=economicalGraphics?96:192;
  for(int processed=0;processed<perCycle;processed++){ if(vehicleScan061>=count)vehicleScan061=0; var vehicle=world.vehicles[vehicleScan061++]; if(vehicle!=null){
   world.InitializeVehicleModel062(vehicle,true);
   bool visible=ActorInView(vehicle.x,vehicle.z); PresentedVehicle061 view;
   if(presentedVehicles061.TryGetValue(vehicle.id,out view)){view.vehicle=vehicle;view.seen=vehicleCycle061;
    // A changed model key rebuilds the view only while it is visible. Rebuilds and new views
    // together are limited to 2 per frame.
    if(view.modelKey!=WorldState.VehicleModelKey062(vehicle)&&visible&&added<2){RemoveVehicleView061(vehicle.id);AddPresentedVehicle062(vehicle);added++;}
   }
   else if(visible&&added<2&&ReserveVehicleView061(budget)){AddPresentedVehicle062(vehicle);added++;}
   }
   // Reaching the end of the list completes a cycle, and views not marked seen during it are
   // pruned. With 300 vehicles the frames cover 0-127, 128-255 and 256-299, and then the prune
   // runs.
   if(vehicleScan061>=count){PruneVehicleViews061(vehicleCycle061);vehicleCycle061++;vehicleScan061=0;break;}
  }
  // Pruning with cycle+1 removes every view, because no view can have seen at or above that value.
  if(count==0){PruneVehicleViews061(vehicleCycle061+1);TickTrainSmoke062(Time.unscaledDeltaTime);return;}
  // dt is capped at 0.1 so a long frame cannot overshoot the damped blend.
  float dt=Mathf.Min(Time.unscaledDeltaTime,.1f),blend=ImmersionMath061.Damping(14,dt),steam=0;
  // A target more than 4 units away (sqrMagnitude > 16), or any target while paused, is snapped to
  // directly. Distance is then 0, so wheels and gaits do not advance from a teleport.
  foreach(var view in presentedVehicles061.Values){var root=view.root;var vehicle=view.vehicle;if(root==null||vehicle==null)continue;bool shown=ActorInView(vehicle.x,vehicle.z);root.SetActive(shown);if(!shown)continue;view.lastVisible=Time.unscaledTime;VisibleVehicleModels061++;var target=VehiclePresentationPosition061(vehicle);bool instant=(root.transform.position-target).sqrMagnitude>16f;root.transform.position=instant||paused?target:Vector3.Lerp(root.transform.position,target,blend);float distance=instant||paused?0:Vector3.Distance(root.transform.position,view.previous);view.previous=root.transform.position;
   // An airborne vehicle banks by -1.5 times its heading gap, clamped to ±12. A 5° gap gives
   // -7.5°. Vehicles of kind 10 also pitch with a sine bob.
   float bank=vehicle.airborne?Mathf.Clamp(Mathf.DeltaAngle(view.heading,vehicle.heading)*-1.5f,-12,12):0;view.heading=Mathf.LerpAngle(view.heading,vehicle.heading,blend);float boatBob=vehicle.kind==10?Mathf.Sin(environmentClock061*1.5f+vehicle.id)*1.5f:0;root.transform.rotation=Quaternion.Slerp(root.transform.rotation,Quaternion.Euler(boatBob*MotionIntensity061,vehicle.heading,bank*MotionIntensity061),blend);
   // Rig time stops when paused or when the motion rule is off. Sim speed counts at most 2x.
   if(view.rig!=null){view.rig.Step062(distance*MotionIntensity061,paused||!world.rules.motion?0:dt*Mathf.Min(speed,2)*MotionIntensity061,vehicle.airborne);
    // Cargo is refreshed every 0.5 s rather than every frame.
    if(Time.unscaledTime>=view.nextCargo){view.nextCargo=Time.unscaledTime+.5f;view.rig.SetLoad062(world.VehiclePresentationCargo062(vehicle));}
    // No more than 8 puffs are queued per frame across all vehicles. The id-based 0.03 s offsets
    // keep trains from puffing in step.
    if(view.rig.Plan.steam&&distance>.0001f&&Time.unscaledTime>=view.nextSteam&&steam<8){view.nextSteam=Time.unscaledTime+.24f+vehicle.id%4*.03f;steam++;QueueTrainSmoke062(root.transform.TransformPoint(Native062(view.rig.Plan.exhaust)),vehicle.id);}
   }else{if(view.motion!=null)view.motion.StepDistance061(distance*MotionIntensity061,paused?0:dt*Mathf.Min(speed,2)*MotionIntensity061,vehicle.airborne);if(view.carriage!=null)view.carriage.StepDistance061(distance*MotionIntensity061);}
   // Each vehicle gets a sound every 2.4 + (id%5)*0.13 s, and only while it moves, the game runs
   // at speed 4 or lower, and it is locally audible. Kind 2 plays at 0.75 pitch.
   if(distance>.002f&&!paused&&speed<=4&&Time.unscaledTime>=view.nextSound&&LocalGain(vehicle.x,vehicle.z)>.1f){view.nextSound=Time.unscaledTime+2.4f+vehicle.id%5*.13f;string effect=vehicle.kind==4||vehicle.kind==7?"step":vehicle.kind==10?"water":vehicle.kind==5?"metal":"engine";PlaySpatialEffect061(effect,vehicle.x,vehicle.z,LocalGain(vehicle.x,vehicle.z)*.17f,vehicle.kind==2?.75f:1,.4f);}
  }TickTrainSmoke062(dt);}
 /// <summary>
 /// The view is registered in both dictionaries and placed exactly at its target, so it does not
 /// lerp in from the origin.
 /// </summary>
 void AddPresentedVehicle062(TransportVehicle vehicle){var root=MakeTransport(vehicle);var view=new PresentedVehicle061{root=root,vehicle=vehicle,motion=root.GetComponent<TransportMotion>(),carriage=root.GetComponent<CarriageAnimation>(),rig=root.GetComponent<VehicleRig062>(),seen=vehicleCycle061,lastVisible=Time.unscaledTime,heading=vehicle.heading,modelKey=WorldState.VehicleModelKey062(vehicle)};root.transform.position=VehiclePresentationPosition061(vehicle);root.transform.rotation=Quaternion.Euler(0,vehicle.heading,0);view.previous=root.transform.position;presentedVehicles061[vehicle.id]=view;transportViews[vehicle.id]=root;}
 /// <summary>
 /// The side offset applies only to road vehicles away from a junction. Empty private vehicles
 /// shift by 0.38 and others by 0.14, to the right of their heading.
 /// </summary>
 Vector3 VehiclePresentationPosition061(TransportVehicle v){float y=WorldState.AirVehicle(v.kind)?world.AircraftHeight(v):world.Height(world.GridCell(v.x,v.z))+.03f;if(v.kind==10)y+=Mathf.Sin(environmentClock061*1.4f+v.id)*.018f*MotionIntensity061;float side=WorldState.RoadVehicle(v.kind)&&v.junction<0?WorldState.PrivateVehicle(v.kind)&&v.passengers.Count==0?.38f:.14f:0;return new Vector3(v.x,y,v.z)+Quaternion.Euler(0,v.heading,0)*Vector3.right*side;}
 /// <summary>
 /// Below budget a slot is always free. At the budget, the hidden or destroyed view that has gone
 /// longest unseen is evicted. If every view is active, the reservation fails.
 /// </summary>
 bool ReserveVehicleView061(int budget){if(presentedVehicles061.Count<budget)return true;int inactive=-1;float oldest=float.PositiveInfinity;foreach(var pair in presentedVehicles061)if(pair.Value.root==null||!pair.Value.root.activeSelf){if(pair.Value.lastVisible<oldest){oldest=pair.Value.lastVisible;inactive=pair.Key;}}if(inactive<0)return false;RemoveVehicleView061(inactive);return true;}
 /// <summary>
 /// Ids are collected first because a dictionary cannot be modified while it is enumerated. Views
 /// that have been invisible for more than 12 s are also removed.
 /// </summary>
 void PruneVehicleViews061(int completedCycle){removePresentedVehicles061.Clear();foreach(var pair in presentedVehicles061)if(pair.Value.root==null||pair.Value.seen<completedCycle||Time.unscaledTime-pair.Value.lastVisible>12)removePresentedVehicles061.Add(pair.Key);foreach(int id in removePresentedVehicles061)RemoveVehicleView061(id);}
 void RemoveVehicleView061(int id){PresentedVehicle061 view;if(presentedVehicles061.TryGetValue(id,out view)&&view.root!=null)DestroyRenderingResource(view.root);presentedVehicles061.Remove(id);transportViews.Remove(id);}

 /// <summary>
 /// Poses update on a distance-based interval. dt is clamped to 0.25 so a long gap cannot jump the
 /// clocks. pose is the displacement since the last pose update, not since the last frame.
 /// </summary>
 void AnimateActor061(ActorView a,Person p,bool moving){InitializeActorPresentation061(a);a.presentedPerson061=p;float now=Time.unscaledTime;if(now<a.nextPose061)return;float distance=Vector3.Distance(freeRoam?cam.transform.position:focus,a.root.transform.position);a.nextPose061=now+ImmersionMath061.AnimationInterval(distance,p.id==selectedPerson,economicalGraphics);float dt=Mathf.Clamp(now-a.lastPose061,0,.25f);a.lastPose061=now;bool animate=world.rules.motion&&!paused;Vector3 pose=a.root.transform.position-a.lastPosePosition061;a.lastPosePosition061=a.root.transform.position;
  // The gait phase advances by distance over stride: 0.45 for humans, 0.32 for rabbits and 0.65
  // otherwise. The clock follows sim speed, capped at 3. An actor whose displacement is below the
  // tiny threshold counts as still, except while paused.
  if(animate){float stride=p.species==Species.Human?.45f:p.species==Species.Rabbit?.32f:.65f;a.gaitPhase061=ImmersionMath061.AdvanceGait(a.gaitPhase061,new Vector2(pose.x,pose.z).magnitude,stride);a.presentationClock061+=dt*Mathf.Min(Mathf.Max(speed,0),3);}moving=moving&&(pose.sqrMagnitude>.0000002f||paused);
  ClassifyPresentedAction061(a,p);AnimatedActorsThisFrame061++;
  // Clothes, tools and the axe-head material refresh every 0.5 s rather than on every pose.
  if(now>=a.appearanceAt061){HeritageClothes(a,p);StyleProceduralTools(a,p);a.appearanceAt061=now+.5f;if(a.axeHead061!=null)a.axeHead061.sharedMaterial=Mat(p.copperAxe>0?C(196,122,72):C(145,148,144));}
  int actorCell=world.GridCell(p.x,p.z);bool waterGait=world.GridValid(actorCell)&&world.tiles[actorCell].ground==Ground.Water;
  PresentedGait061 gait=PresentedGaitFor062(p,moving,waterGait);
  float strength=MotionIntensity061;var pose2=PoseRules061.Sample(gait,a.gaitPhase061,a.presentationClock061+a.phase,moving,p.hp,p.fatigue,strength);float t=a.presentationClock061*5+a.phase;
  bool resting=!moving&&a.resting061;
  bool feeding=!moving&&a.feeding061;
  // Legs 1 and 2 swing opposite the others for humans and four-legged actors; other actors
  // alternate by odd index. Hop and Gliding swing all legs together.
  for(int i=0;i<a.legs.Count;i++){bool diagonal=p.species==Species.Human?(i==1||i==2):a.legs.Count==4?(i==1||i==2):(i&1)==1;float theta=pose2.leg*(diagonal?-1:1);if(gait==PresentedGait061.Hop||gait==PresentedGait061.Gliding)theta=pose2.leg;a.legs[i].localRotation=a.legRest[i]*Quaternion.Euler(theta,0,0);}
  if(a.horseRig062!=null)a.horseRig062.PoseHorse062(a.gaitPhase061,moving,dt>.0001f?pose.magnitude/dt:0,p.fatigue,strength);
  // Samples terrain 0.3 ahead and 0.3 behind. A rise of 0.1 over the 0.6 span gives about 9.5°,
  // which is negated and clamped to ±16.
  float chainBase=0;if(moving&&gait!=PresentedGait061.Gliding&&gait!=PresentedGait061.Swimming){float hr=p.heading*Mathf.Deg2Rad,ox=Mathf.Sin(hr)*.3f,oz=Mathf.Cos(hr)*.3f,fa=world.Height(world.GridCell(p.x+ox,p.z+oz)),ra=world.Height(world.GridCell(p.x-ox,p.z-oz));chainBase=-Mathf.Clamp(Mathf.Atan2(fa-ra,.6f)*Mathf.Rad2Deg,-16,16)*strength;}
  a.body.localPosition=a.bodyRestPosition061+new Vector3(0,pose2.lift+pose2.breath+(resting?-.06f*strength:0),0);a.body.localRotation=a.bodyRestRotation061*Quaternion.Euler(pose2.bodyPitch+chainBase,0,pose2.bodyRoll);
  // Feeding birds peck through 10-50°, and other feeders nod through 15-31°. Resting holds the
  // head at 14°, and otherwise the pose sample decides.
  if(a.head!=null){float head=feeding?(WorldState.Bird(p.species)?30+Mathf.Sin(t*1.5f)*20:23+Mathf.Sin(t)*8)*strength:resting?14*strength:pose2.head;
   float scan=!moving&&!feeding&&!resting?Mathf.Sin(t*.18f)*10*strength:0;
   // A social actor faces its partner.
   if(a.social061&&p.socialTarget>=0){var other=world.FindLivingPerson(p.socialTarget);if(other!=null)scan=Mathf.Clamp(Mathf.DeltaAngle(p.heading,Mathf.Atan2(other.x-p.x,other.z-p.z)*Mathf.Rad2Deg),-40,40)*strength;}
   // Grooming overrides the feeding or resting head pitch.
   if(a.grooming061)head=(17+Mathf.Sin(t)*8)*strength;a.head.localRotation=a.headRest061*Quaternion.Euler(head,scan,0);}
  // A moving tail sways with the gait phase at 21°. An idle tail drifts slowly at 7°.
  if(a.tail!=null)a.tail.localRotation=a.tailRest061*Quaternion.Euler(0,Mathf.Sin(moving?a.gaitPhase061:t*.4f)*(moving?21:7)*strength,0);
  // Wings on even indices rotate opposite those on odd indices, so a pair mirrors.
  for(int i=0;i<a.wings.Count;i++){float wing=gait==PresentedGait061.Gliding?pose2.wing:a.grooming061?Mathf.Sin(t)*17*strength:0;a.wings[i].localRotation=a.wingRest061[i]*Quaternion.Euler(0,0,wing*((i&1)==0?-1:1));}
  // The lunge follows a sine over the attack's progress, so it peaks halfway between attackStarted
  // and attackReady and returns to 0.
  if(p.species!=Species.Human&&p.attackVictim>=0&&!moving){float lunge=Mathf.Sin(Mathf.Clamp01((world.time-p.attackStarted)/Mathf.Max(.01f,p.attackReady-p.attackStarted))*Mathf.PI)*strength;a.body.localRotation*=Quaternion.Euler(-lunge*10,0,0);a.body.localPosition+=Vector3.forward*lunge*.07f;}
  AnimateFunctionalParts061(a,moving,feeding,strength);UpdateHeldProps061(a,p,moving);AnimateEmbodied(a,p,moving);
  // Runs after AnimateEmbodied, so this idle social posture overrides whatever that call set on
  // legs 1 and 3.
  if(!moving&&p.species==Species.Human&&a.legs.Count>=4&&p.careInfant<0&&string.IsNullOrEmpty(p.workAction)&&a.social061){a.legs[3].localRotation=a.legRest[3]*Quaternion.Euler((-25+Mathf.Sin(t*.65f)*16)*strength,0,-12*strength);a.legs[1].localRotation=a.legRest[1]*Quaternion.Euler(-12*strength,0,8*strength);}
  if(!moving&&a.playing061){a.body.localPosition+=Vector3.up*Mathf.Abs(Mathf.Sin(t))*.06f*strength;a.body.localRotation*=Quaternion.Euler(0,Mathf.Sin(t*.5f)*10*strength,Mathf.Sin(t)*4*strength);}
 }
 /// <summary>
 /// Wood shows only when the axe and bucket are both hidden.
 /// </summary>
 void UpdateHeldProps061(ActorView a,Person p,bool moving){if(a.heldAxe==null)return;a.heldBucket.SetActive(ContainsAction061(a.cachedAction061,"water")&&p.bucket);bool chopping=a.cachedGesture061==WorkGesture.Chop||a.cachedGesture061==WorkGesture.Farm;a.heldAxe.SetActive(p.axe>0&&chopping);if(a.heldWood!=null)a.heldWood.SetActive((p.wood>0||p.tradeCargo>0)&&!chopping&&!a.heldBucket.activeSelf);}

 /// <summary>
 /// The actor's entry is removed only when retention succeeds. Otherwise the death is left to the
 /// normal path.
 /// </summary>
 void RetainQueuedDeaths061(){if(world.actionVisuals.Count==0)return;foreach(var visual in world.actionVisuals){ActorView actor;if(visual.kind!="Death"||visual.actorId<0||!visuals.TryGetValue(visual.actorId,out actor))continue;if(TryRetainDyingActor061(actor))RemoveActorView(visual.actorId);}}
 /// <summary>
 /// At most 12 falls run at once. Falls are skipped when motion is off or speed is above 4.
 /// Reparenting keeps the world pose.
 /// </summary>
 bool TryRetainDyingActor061(ActorView a){if(a==null||a.deathRetained061||a.root==null||!a.root.activeSelf||a.presentedPerson061==null||a.presentedPerson061.hp>0||!surface||landscape==null||world==null||retainedDeaths061>=12||MotionIntensity061<=0||speed>4)return false;
  a.deathRetained061=true;a.root.transform.SetParent(landscape,true);StartCoroutine(DyingActor061(a));return true;}
 /// <summary>
 /// The world is captured so the fall ends if the world is replaced.
 /// </summary>
 IEnumerator DyingActor061(ActorView a){retainedDeaths061++;var source=world;float started=world.time;var root=a.root;var rotation=a.body.localRotation;var position=a.body.localPosition;
  // Smoothstep over 0.7 s rolls the body to 82° and lowers it by 0.12; at raw 0.5 the roll is 41°.
  // The pose then holds until 1.2 s, when the model is destroyed.
  try{while(root!=null&&source==world&&world.time-started<1.2f){float raw=Mathf.Clamp01((world.time-started)/.7f);float eased=raw*raw*(3-2*raw);a.body.localRotation=rotation*Quaternion.Euler(0,0,eased*82);a.body.localPosition=position+new Vector3(0,-.12f*eased,0);yield return null;}}
  finally{if(root!=null)DestroyRenderingResource(root);retainedDeaths061--;}}
}
}
