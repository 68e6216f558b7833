/*
 * Drives the per-frame visuals of a world simulation and its edit history. Orbits are placed
 * around stars laid out in a row. Fog and wind shader globals are set every call, while the
 * billboard cloud mesh is rebuilt on a timer. Disaster views are kept in step with the world's
 * disaster list. Terrain strokes are recorded tile by tile and whole-world edits as JSON
 * snapshots, both within one byte budget shared by the undo and redo stacks, and restores refuse
 * to run when they would displace vehicles, inhabitants or buildings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn {
public partial class DorteRelGame : MonoBehaviour {
    /// <summary>
    /// Stars sit on the x axis 6 units apart, centred on the origin: with 3 stars, indices 0, 1 and
    /// 2 land at x = -6, 0 and 6.
    /// </summary>
    Vector3 StarPosition(int i){return new Vector3((i-(universe.stars-1)*.5f)*6,0,0);}

    /// <summary>
    /// orbitalBodies is indexed in step with universe.planets. Angular speed falls with
    /// (orbitTenths/10)^1.5, so a planet at orbitTenths 40 turns at one eighth the rate of one at
    /// 10. Example radius: index 0 with orbitTenths 10 gives 3.5 + 1.7 = 5.2.
    /// </summary>
    void AnimateCosmos(float dt){
        if(universe==null)return;
        for(int i=0;i<orbitalBodies.Count;i++){
            var setup=universe.planets[i].setup;
            float radius=3.5f+setup.orbitTenths*.17f+i*.45f;
            float angle=i*2.39996f+universe.orbitalClock*.13f/Mathf.Pow(setup.orbitTenths/10f,1.5f);
            Vector3 center=universe.stars>0?StarPosition(Mathf.Clamp(setup.star,0,universe.stars-1)):Vector3.zero;
            // With no stars the planets are centred on the origin and held at fixed angles instead
            // of orbiting.
            if(universe.stars==0)angle=i*2.39996f;
            Transform t=orbitalBodies[i];
            t.position=center+new Vector3(Mathf.Cos(angle)*radius,0,Mathf.Sin(angle)*radius);
            // The spin period is never under 20 seconds, however small daySeconds is.
            t.rotation=Quaternion.Euler(0,universe.orbitalClock*360f/Mathf.Max(20,setup.daySeconds),0);
            // Child m circles at radius 1.1 + 0.55m, and higher indices move more slowly.
            for(int m=0;m<t.childCount;m++){float moon=universe.orbitalClock*.7f/(m+1)+m*2.1f;t.GetChild(m).localPosition=new Vector3(Mathf.Cos(moon),0,Mathf.Sin(moon))*(1.1f+m*.55f);}
        }
AnimateSpacePresentation061();
    }
    /// <summary>
    /// The ring has its collider removed so it cannot block physics. FadePulse widens it from 0.8
    /// by 2 units per second of unscaled time, so it still plays while the simulation is paused,
    /// and destroys it after 0.28 s.
    /// </summary>
    void Pulse(int c){
        GameObject o=GameObject.CreatePrimitive(PrimitiveType.Cylinder);o.transform.position=new Vector3(world.GridX(c),world.Height(c)+.11f,world.GridZ(c));
        o.transform.localScale=new Vector3(.8f,.015f,.8f);o.GetComponent<Renderer>().sharedMaterial=Mat(C(255,221,139));Destroy(o.GetComponent<Collider>());StartCoroutine(FadePulse(o));
    }
    IEnumerator FadePulse(GameObject o){float t=0;while(t<.28f&&o!=null){t+=Time.unscaledDeltaTime;o.transform.localScale=new Vector3(.8f+t*2,.015f,.8f+t*2);yield return null;}if(o!=null)Destroy(o);}






    /// <summary>
    /// Number of puffs in the last built cloud mesh. It is zero while clouds are hidden.
    /// </summary>
    public int VisibleCloudPuffs062 { get; private set; }
    /// <summary>
    /// Destroys the cloud object, mesh and material and forgets the world they belonged to.
    /// Clearing cloudWorld and nextCloudFrame062 makes the next UpdateAtmosphere build a fresh
    /// layer immediately. The material is taken out of materials before it is destroyed.
    /// </summary>
    void ResetSoftClouds062(){
        if(atmosphereClouds!=null){atmosphereClouds.gameObject.SetActive(false);DestroyRenderingResource(atmosphereClouds.gameObject);}
        if(softCloudMesh062!=null)DestroyRenderingResource(softCloudMesh062);
        if(cloudMaterial061!=null){materials.Remove(cloudMaterial061);DestroyRenderingResource(cloudMaterial061);}
        atmosphereClouds=null;softCloudMesh062=null;cloudMaterial061=null;cloudWorld=null;nextCloudFrame062=0;cloudPuffs062.Clear();cloudBatch062.Clear();VisibleCloudPuffs062=0;
    }
    /// <summary>
    /// The shader globals are written before any early return, so fog and wind stay correct even
    /// when clouds are off.
    /// </summary>
    void UpdateAtmosphere(){
        if(world==null||cam==null)return;var wind=SharedWind062;
        // A near-zero wind falls back to +x to avoid normalizing a zero vector. Example: a wind
        // magnitude of 0.5 gives _SVWind = 0.7.
        var windDirection=wind.sqrMagnitude>.001f?wind.normalized:Vector3.right;
        Shader.SetGlobalVector("_SVWindDirection062",new Vector4(windDirection.x,0,windDirection.z,0));Shader.SetGlobalFloat("_SVWind",graphicsWind?Mathf.Clamp01(wind.magnitude*1.4f):0);
        UpdateLivingWeather();UpdateLivingPresentation062();
        if(worldSun!=null)worldSun.shadows=graphicsShadows==0?LightShadows.None:graphicsShadows==1?LightShadows.Hard:LightShadows.Soft;
        // Fog and clouds only show on the surface view with no menu open and no load in progress.
        bool active=surface&&(menuRoot==null||!menuRoot.activeSelf)&&!loadingActive;Shader.SetGlobalFloat("_SVDetail",graphicsDetail==0?.35f:graphicsDetail==1?.65f:1);
        // The fog range follows the orbit zoom: zoom 100 gives 55 to 185, never below 10 to 40.
        // Free roam uses a fixed 14 to 80 measured from the camera.
        float start=freeRoam?14:Mathf.Max(10,zoom*.55f),end=freeRoam?80:Mathf.Max(40,zoom*1.85f);
        // The w component is the fog strength, and it is zero whenever fog is inactive or
        // disabled.
        Shader.SetGlobalVector("_SVFogOrigin",freeRoam?(Vector4)cam.transform.position:(Vector4)focus);Shader.SetGlobalVector("_SVFogParams",new Vector4(start,end,freeRoam?1:0,active&&graphicsFog?(economicalGraphics?.26f:.52f):0));
        Shader.SetGlobalColor("_SVFogColor",Color.Lerp(cam.backgroundColor,new Color(.64f,.73f,.78f),.1f));
        if(!active||!graphicsClouds||landscape==null){if(atmosphereClouds!=null)atmosphereClouds.gameObject.SetActive(false);VisibleCloudPuffs062=0;return;}
        // A world switch tears down and rebuilds the layer. If the shader is missing,
        // atmosphereClouds stays null and the next call retries.
        if(atmosphereClouds==null||cloudWorld!=world){ResetSoftClouds062();cloudWorld=world;
            var shader=Resources.Load<Shader>("SoftAtmosphere062");if(shader==null)return;atmosphereClouds=new GameObject("Soft drifting cloud layer").transform;atmosphereClouds.SetParent(landscape,false);
            softCloudMesh062=new Mesh{name="Bounded transparent cloud billboards"};softCloudMesh062.MarkDynamic();atmosphereClouds.gameObject.AddComponent<MeshFilter>().sharedMesh=softCloudMesh062;
            cloudMaterial061=new Material(shader);cloudMaterial061.SetFloat("_Cloud",1);materials.Add(cloudMaterial061);var renderer=atmosphereClouds.gameObject.AddComponent<MeshRenderer>();renderer.sharedMaterial=cloudMaterial061;
            renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;renderer.receiveShadows=false;
        }
        // Rebuilds are throttled to every 0.075 s, about 13 per second, or every 0.15 s in
        // economical mode.
        atmosphereClouds.gameObject.SetActive(true);if(Time.unscaledTime<nextCloudFrame062)return;nextCloudFrame062=Time.unscaledTime+(economicalGraphics?.15f:.075f);BuildSoftCloudLayer062();
    }
    /// <summary>
    /// Clouds live on an 18-unit grid shifted by accumulated wind travel. Ring 0 is the anchor
    /// cell, and each later ring visits only its border cells, so nearer cells fill the budget
    /// first. Example: zoom 60 gives a radius of ceil(3.33) + 1 = 5.
    /// </summary>
    void BuildSoftCloudLayer062(){
        cloudPuffs062.Clear();cloudBatch062.Clear();Vector3 anchor=freeRoam?cam.transform.position:focus;var travel=windTravel062*.21f;
        int gridX=Mathf.FloorToInt((anchor.x-travel.x)/18f),gridZ=Mathf.FloorToInt((anchor.z-travel.z)/18f),budget=LivingNightRules062.CloudBudget(graphicsDetail),radius=freeRoam?3:Mathf.Clamp(Mathf.CeilToInt(zoom/18f)+1,3,6);
        float night=LivingNightRules062.NightAmount(world.DayPhase);
        for(int ring=0;ring<=radius&&cloudPuffs062.Count<budget;ring++)for(int dz=-ring;dz<=ring&&cloudPuffs062.Count<budget;dz++)for(int dx=-ring;dx<=ring&&cloudPuffs062.Count<budget;dx++)if(ring<=0||Math.Abs(dx)==ring||Math.Abs(dz)==ring){
            // The hash of cell and seed is deterministic, so a cell keeps the same puff across
            // rebuilds. In clear weather the cells with noise%4 == 0 (about a quarter) stay empty.
            int gx=gridX+dx,gz=gridZ+dz;uint noise=LivingNightRules062.Hash(gx*11939+gz*7187,world.seed);if(world.weather==WeatherKind.Clear&&noise%4==0)continue;
            // Each puff sits between 0.1 and 0.8 of the way across its cell on each axis, because
            // noise%701 / 1000 spans 0 to 0.7.
            float wx=(gx+.1f+(noise%701)/1000f)*18+travel.x,wz=(gz+.1f+(noise/701%701)/1000f)*18+travel.z;
            // Puffs beyond the grid plus a margin are skipped. A puff floats 13.5 to 17.04 units
            // above the local terrain.
            if(wx<-24||wz<-24||wx>world.GridSize+24||wz>world.GridSize+24)continue;int cell=world.GridCell(wx,wz);float humidity=world.LocalPrecipitation061(cell);float baseY=world.Height(cell)+13.5f+(noise/29%60)*.06f;
            // Width ranges from 3.8 to 6.5 and height from 1.1 to 1.94.
            Vector3 position=new Vector3(wx,baseY,wz);float width=3.8f+(noise%61)*.045f,height=1.1f+(noise/61%25)*.035f,distance;Color color;
            {
                // The distance is kept squared because it is only used for sorting. Humidity
                // darkens the colour, and opacity fades from 0.24 by day to 0.12 at night before
                // the humidity boost.
                Vector3 toCamera=position-cam.transform.position;distance=toCamera.sqrMagnitude;color=Color.Lerp(new Color(.9f,.94f,.96f),new Color(.6f,.67f,.72f),humidity*.55f);color.a=Mathf.Lerp(.24f,.12f,night)*(1+humidity*.35f);
            }
            cloudPuffs062.Add(new CloudPuff062{position=position,width=width,height=height,distance=distance,color=color});
        }
        // The puffs are drawn far to near so the transparent quads blend correctly.
        cloudPuffs062.Sort((a,b)=>b.distance.CompareTo(a.distance));
        foreach(var puff in cloudPuffs062){
            // The quad edges follow the camera's right and up axes, so each puff faces the viewer.
            cloudBatch062.Quad(
                puff.position,
                cam.transform.right*puff.width,
                cam.transform.up*puff.height,
                puff.color
            );
        }
        cloudBatch062.Upload(softCloudMesh062);VisibleCloudPuffs062=cloudPuffs062.Count;
    }
    /// <summary>
    /// Views are keyed by disaster id. When the world changes, every view is destroyed.
    /// </summary>
    void SyncDisasterVisuals(){
        if(disasterWorld!=world){foreach(var old in disasterViews.Values)if(old!=null)Destroy(old.gameObject);disasterViews.Clear();disasterWorld=world;}
        if(world.disasters==null||landscape==null)return;
        // Stale ids are collected first and removed afterwards, because the dictionary cannot be
        // changed while it is being enumerated.
        var remove=new List<int>();foreach(var pair in disasterViews)if(pair.Value==null||!world.disasters.Exists(d=>d.id==pair.Key)){if(pair.Value!=null)Destroy(pair.Value.gameObject);remove.Add(pair.Key);}foreach(var id in remove)disasterViews.Remove(id);
        foreach(var d in world.disasters){
            if(!disasterViews.TryGetValue(d.id,out var root)){root=new GameObject("Living disaster").transform;root.SetParent(landscape,false);disasterViews[d.id]=root;
                // Kind 3 gets 8 parts and the other kinds get 48. Kinds 0 and 2 also get one mesh
                // child, which the animation loop skips by name.
                int count=d.kind==3?8:48;for(int i=0;i<count;i++){var part=d.kind==0?(i%3==0?C(222,242,223):C(69,164,183)):d.kind==1?C(168,185,178):d.kind==2?(i%3==0?C(91,85,79):C(244,125,45)):(i==1?C(91,196,184):C(130,148,159));AnimalMass(root,"Disaster form "+i,Vector3.zero,Vector3.one,part);}
                if(d.kind==0)DisasterShape(root,true);
                else if(d.kind==2)DisasterShape(root,false);
            }
            // The disaster's 2D centre (x, y) maps to world (x, z) on the terrain. Scale shrinks
            // over the last 3 seconds: with 1.5 s left it is 0.5, and it never drops below 0.01.
            var center=world.DisasterCenter(d);root.position=new Vector3(center.x,world.Height(world.GridCell(center.x,center.y)),center.y);float age=d.age,scale=Mathf.Clamp01((d.duration-age)/3);root.localScale=Vector3.one*Mathf.Max(.01f,scale);root.rotation=Quaternion.Euler(0,-d.angle*Mathf.Rad2Deg,0);
            for(int i=0;i<root.childCount;i++){
                var p=root.GetChild(i);string kind=p.name;if(kind=="Wave sheet"||kind=="Volcanic vent")continue;
                // Kind 0 spreads its 48 parts across lanes from -5.875 to 5.875 in z.
                if(d.kind==0){float lane=(i-23.5f)*.25f;p.localPosition=new Vector3(.4f+Mathf.Sin(age*3+i*.4f)*.1f,2.15f+Mathf.Sin(age*2+i*.7f)*.08f,lane);p.localScale=new Vector3(.28f,.2f,.33f);}
                else if(d.kind==1){float t=i/47f,h=.4f+t*4,a=age*2+i*.7f,rr=1.1f+t*3.4f;p.localPosition=new Vector3(Mathf.Cos(a)*rr,h,Mathf.Sin(a)*rr);p.localScale=new Vector3(.7f+t,.25f+t*.3f,.75f+t);}
                else if(d.kind==2){float lift=Mathf.Repeat(age*.35f+i*.17f,1),a=i*2.399f;p.localPosition=new Vector3(Mathf.Cos(a)*lift*5,Mathf.Sin(lift*Mathf.PI)*6+.3f,Mathf.Sin(a)*lift*5);p.localScale=Vector3.one*(i%3==0?.9f:.22f)*(1-lift*.5f);}
                else if(i==0){p.localPosition=new Vector3(0,5,0);p.localScale=new Vector3(4,.55f,4);}else if(i==1){p.localPosition=new Vector3(0,5.5f,0);p.localScale=new Vector3(1.7f,.8f,1.7f);}else{float a=age+i*3.1415927f/3;p.localPosition=new Vector3(Mathf.Cos(a)*1.5f,4.85f,Mathf.Sin(a)*1.5f);p.localScale=Vector3.one*.28f;}
            }
        }
    }
    /// <summary>
    /// The wave is a curled profile of 18 steps swept across z from -6 to 6 in 32 strips, with the
    /// top rows in a lighter colour. The vent is a 32-segment cone from radius 2.4 at the ground to
    /// 0.8 at height 1.7, with an inner lip down to radius 0.45 at height 1.25.
    /// </summary>
    void DisasterShape(Transform root,bool wave){
        Vector3 Point(float t,float z){float angle=t*Mathf.PI*1.15f;return new Vector3(-.7f+Mathf.Sin(angle)*1.1f,.05f+(1-Mathf.Cos(angle))*1.12f,z);}
        Vector3 P(float angle,float radius,float height)=>new Vector3(Mathf.Cos(angle)*radius,height,Mathf.Sin(angle)*radius);SurfaceMesh s=new SurfaceMesh();
        if(wave){
            for(int x=0;x<32;x++)for(int z=0;z<18;z++){float a=-6+x*12f/32,b=z/18f,bz=(z+1)/18f;s.Quad(Point(b,a),Point(b,(a+12f/32)),Point(bz,(a+12f/32)),Point(bz,a),z>14?C(193,226,218):C(56,142,165));}
        }else for(int i=0;i<32;i++){float a=i*Mathf.PI/16,b=(i+1)*Mathf.PI/16;s.Quad(P(a,2.4f,0),P(a,.8f,1.7f),P(b,.8f,1.7f),P(b,2.4f,0),i%3==0?C(120,100,79):C(90,90,81));s.Quad(P(a,.8f,1.7f),P(a,.45f,1.25f),P(b,.45f,1.25f),P(b,.8f,1.7f),C(218,107,45));}
        // The terrain material is created on first use. The baked mesh is handed to
        // GardenMeshLifetime.
        var g=new GameObject(wave?"Wave sheet":"Volcanic vent");g.transform.SetParent(root,false);var m=s.Bake();g.AddComponent<MeshFilter>().sharedMesh=m;g.AddComponent<MeshRenderer>().sharedMaterial=terrainMat??(terrainMat=LandscapeMaterial(false));g.AddComponent<GardenMeshLifetime>().mesh=m;
    }
    /// <summary>
    /// The budget is kept in long to avoid overflow: 512 MiB is 536,870,912 bytes.
    /// </summary>
    long UndoBudgetBytes=>undoMemoryMiB*1024L*1024L;
    /// <summary>
    /// Strokes from these tools are recorded tile by tile. Every other tool goes through a
    /// full-world checkpoint.
    /// </summary>
    public static bool UsesTerrainCommand(Tool tool)=>tool==Tool.Grass||tool==Tool.Forest||tool==Tool.Sand||tool==Tool.Stone||tool==Tool.Snow||tool==Tool.Raise||tool==Tool.Lower||tool==Tool.Smooth||tool==Tool.Food||tool==Tool.Bloom||tool==Tool.Road||tool==Tool.DirtRoad||tool==Tool.StoneRoad||tool==Tool.GravelRoad||tool==Tool.RailTrack||tool==Tool.Runway;
    /// <summary>
    /// Any open stroke is committed first. A new stroke clears redo and is tagged with the grid
    /// size and seed so a restore can reject another world.
    /// </summary>
    void BeginToolEdit(){FinishTerrainEdit();if(!UsesTerrainCommand(selected)){CaptureEdit();return;}redo.Clear();terrainUndoOverflow=false;activeTerrainEdit=new WorldEditCheckpoint{side=world.GridSize,seed=world.seed};}
    /// <summary>
    /// The first touch in a stroke stores the tile's prior state, and later touches only call
    /// BeginPaint on that record. If a new record plus 64 bytes of overhead would exceed the
    /// budget, the stroke and all history are dropped, and the flag is reported when the stroke
    /// finishes.
    /// </summary>
    void RememberTerrainTile(int cell){if(activeTerrainEdit==null)return;
        if(activeTerrainEdit.tiles.TryGetValue(cell,out var existing)){existing.BeginPaint(world.tiles[cell]);return;}
        var change=new TileEditChange(cell,world.tiles[cell]);
        if(activeTerrainEdit.MemoryBytes+change.MemoryBytes+64>UndoBudgetBytes){activeTerrainEdit=null;terrainUndoOverflow=true;undo.Clear();redo.Clear();return;}
        activeTerrainEdit.tiles.Add(cell,change);
    }
    /// <summary>
    /// Stores the tile's new state, but only for tiles already remembered in this stroke.
    /// </summary>
    void RecordTerrainTile(int cell){if(activeTerrainEdit!=null&&activeTerrainEdit.tiles.TryGetValue(cell,out var change))change.Record(world.tiles[cell]);}
    void FinishTerrainEdit(){
        // A stroke whose world changed mid-edit is discarded.
        if(activeTerrainEdit!=null&&(world==null||activeTerrainEdit.seed!=world.seed||activeTerrainEdit.side!=world.GridSize))activeTerrainEdit=null;
        if(activeTerrainEdit!=null){
            // Tiles that ended unchanged are dropped, and an empty stroke adds no undo step.
            var unchanged=new List<int>();foreach(var pair in activeTerrainEdit.tiles)if(!pair.Value.HasChanges)unchanged.Add(pair.Key);foreach(var cell in unchanged)activeTerrainEdit.tiles.Remove(cell);
            if(activeTerrainEdit.tiles.Count>0)undo.Add(activeTerrainEdit);
            activeTerrainEdit=null;TrimEditHistory();
        }
        if(terrainUndoOverflow){terrainUndoOverflow=false;Say("This stroke exceeded the undo memory limit. Earlier history was cleared.");}
    }
    /// <summary>
    /// The open stroke counts toward the budget.
    /// </summary>
    long EditHistoryBytes(){long total=activeTerrainEdit?.MemoryBytes??0;foreach(var c in undo)total+=c.MemoryBytes;foreach(var c in redo)total+=c.MemoryBytes;return total;}
    void TrimEditHistory(){
        // The oldest undo entries go first, then the oldest redo entries. The break stops the loop
        // when both stacks are empty but the open stroke alone is over budget.
        while(undo.Count+redo.Count>64||EditHistoryBytes()>UndoBudgetBytes){
            if(undo.Count>0)undo.RemoveAt(0);else if(redo.Count>0)redo.RemoveAt(0);else break;
        }
        RefreshLargeUndoButton();
    }
    WorldEditCheckpoint CaptureFullCheckpoint(){
        // A rough estimate of 900 bytes per tile plus 14,000 per life entry rejects oversized
        // worlds before the costly drain. Example: 10,000 tiles and 100 lives come to 10.4 MB.
        if((long)(world.tiles?.Length??0)*900+world.life.Count*14000L>UndoBudgetBytes)return null;
        bool wasRequested=simulationSnapshotRequested;
        try{
            simulationSnapshotRequested=true;
            while(SimulationWorkPending)TickSimulationScheduler(0,false);
            if(simulationError!=null||world.IsStepping){Say("The simulation could not complete this edit checkpoint. Check the player log.");throw new InvalidOperationException("A full edit checkpoint requires a complete simulation tick.");}
        }
        finally{simulationSnapshotRequested=wasRequested;}
        // Each JSON character is counted as 2 bytes, plus 512 bytes of overhead.
        string json=JsonUtility.ToJson(world);if(json.Length*2L+512>UndoBudgetBytes)return null;
        return new WorldEditCheckpoint{snapshot=json,side=world.GridSize,seed=world.seed,spaceRevision061=universe?.space061?.assetRevision??0};
    }
    /// <summary>
    /// Live expeditions, full-world undo being disabled, or an over-budget checkpoint each clear
    /// the history instead of recording a step.
    /// </summary>
    void CaptureBudgetedEdit(){
        FinishTerrainEdit();if(universe?.space061?.missions.Exists(SpaceRules061.Live)==true){undo.Clear();redo.Clear();Say("Expeditions are moving assets between worlds. Save a slot before complex edits; terrain brush undo remains available.");return;}
        if(!AutomaticUndo(world.GridSize,largeUndoOptIn)){undo.Clear();redo.Clear();Say("This action needs full-world undo. Enable it in Menu; terrain brush undo remains available.");return;}
        var checkpoint=CaptureFullCheckpoint();redo.Clear();
        if(checkpoint==null){undo.Clear();Say("This action is too large for the undo budget. Save a slot before making complex edits.");return;}
        undo.Add(checkpoint);TrimEditHistory();
    }

    /// <summary>
    /// Refuses while a save or load is running. The current stroke is ended first so it reaches the
    /// undo stack before the restore.
    /// </summary>
    void RequestEditRestore(bool forward){if(SaveBusy||loadingActive){Say("Wait for the current operation to finish.");return;}EndStroke();if((forward?redo:undo).Count==0){Say(forward?"Nothing to redo.":"Nothing to undo.");return;}StartCoroutine(RestoreEdit(forward));}
    /// <summary>
    /// The last entry moves between stacks only after it has been applied.
    /// </summary>
    void ApplyEditRestore(bool forward){
        var from=forward?redo:undo;var to=forward?undo:redo;if(from.Count==0)return;var checkpoint=from[from.Count-1];
        if(checkpoint.side!=world.GridSize||checkpoint.seed!=world.seed)throw new InvalidOperationException("This edit belongs to a different world.");
        if(checkpoint.IsTerrain){
            HashSet<int> occupiedWater=null;
            // Everything is validated before any tile changes, so a throw leaves the world
            // untouched. remove holds the transport bits the restore would clear: a grounded
            // vehicle of kind 2 needs bit 2, kinds 3 and 8 need bit 4, and the rest need bit 1.
            // The cells of living inhabitants are gathered once, only if some tile would become
            // water.
            foreach(var change in checkpoint.tiles.Values){if(!world.GridValid(change.cell))throw new InvalidOperationException("A tile no longer exists.");int remove=world.tiles[change.cell].transport&~change.DestinationTransport(world.tiles[change.cell],forward);if(remove!=0)foreach(var v in world.vehicles)if(!v.airborne&&world.GridCell(v.x,v.z)==change.cell&&(remove&(v.kind==2?2:v.kind==3||v.kind==8?4:1))!=0)throw new InvalidOperationException("A vehicle occupies this transport tile. Move it before restoring the road, track or runway.");if(change.DestinationGround(world.tiles[change.cell],forward)==Ground.Water){if(occupiedWater==null){occupiedWater=new HashSet<int>();foreach(var person in world.life)if(person.hp>0)occupiedWater.Add(world.GridCell(person.x,person.z));}if(world.BuildingAt(change.cell)!=null||occupiedWater.Contains(change.cell))throw new InvalidOperationException("Restoring water would strand an inhabitant or building. Clear that tile first.");}}
            foreach(var change in checkpoint.tiles.Values){change.Apply(world.tiles[change.cell],forward);MarkEditedChunk(change.cell);}world.RefreshTileEditCaches(checkpoint.tiles.Keys);
            // terrainRevision -1 forces the terrain to refresh.
            to.Add(checkpoint);from.RemoveAt(from.Count-1);terrainRevision=-1;RequestPlacementRefresh();
        }else{
            // A snapshot cannot be restored once expedition assets have moved, because the other
            // world would no longer match.
            if(checkpoint.spaceRevision061!=(universe?.space061?.assetRevision??0)||universe?.space061?.missions.Exists(SpaceRules061.Live)==true)throw new InvalidOperationException("An expedition moved people or supplies after this edit. Load a universe backup to restore both worlds together.");
            // The current state is captured first so it can be pushed onto the opposite stack.
            var current=CaptureFullCheckpoint();if(current==null)throw new InvalidOperationException("The current world no longer fits the undo budget.");
            var restored=JsonUtility.FromJson<WorldState>(checkpoint.snapshot);if(restored==null)throw new InvalidOperationException("The stored edit is invalid.");restored.UpgradeStories();ResetSimulationScheduler();world=restored;CapturePlanet();from.RemoveAt(from.Count-1);to.Add(current);
            // The seen counters follow the restored world so old events are not re-announced.
            // Selections are cleared, and focus and zoom survive the call to Enter.
            seenBirths=world.born;seenHomes=world.built;selectedPerson=selectedHut=selectedCell=-1;var f=focus;float z=zoom;Enter(world.hasPlanet);focus=f;zoom=z;UpdateCamera();
        }
        // The step accumulator is reset, and the message tells the player that time is paused.
        accumulator=0;TrimEditHistory();UpdateHUD();Say((forward?"Edit redone.":"Edit undone.")+" Time paused.");
    }
    /// <summary>
    /// The children are copied to a list first because reparenting changes the child list. Head,
    /// tail and wing parts are moved under pivots at their own positions, keeping world placement,
    /// so they can rotate in place.
    /// </summary>
    void RigMotionParts(ActorView a){
        var parts=new List<Transform>();foreach(Transform t in a.body)parts.Add(t);Transform headPart=parts.Find(t=>t.name=="Head");
        if(headPart!=null){a.head=new GameObject("Head pivot").transform;a.head.SetParent(a.body,false);a.head.localPosition=headPart.localPosition;foreach(var t in parts)if(HeadPart(t.name))t.SetParent(a.head,true);}
        foreach(var t in parts)if(t.name=="Tail"||t.name=="Wing"){var pivot=new GameObject(t.name+" pivot").transform;pivot.SetParent(a.body,false);pivot.localPosition=t.localPosition;t.SetParent(pivot,true);if(t.name=="Tail")a.tail=pivot;else a.wings.Add(pivot);}
    }
    void AnimateActor(ActorView a,Person p,bool moving) => AnimateActor061(a,p,moving);
    void UpdateWorldLighting() => UpdateWorldLighting061();
    /// <summary>
    /// Sets the flash to full and starts the bolt coroutine for the cell.
    /// </summary>
    void LightningEffect(int cell){flash=1f;StartCoroutine(Bolt(cell));}
}
}
