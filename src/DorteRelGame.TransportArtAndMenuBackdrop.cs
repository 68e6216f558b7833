/*
 * Draws each transport tile's ground art into a shared SurfaceMesh, using one bit of
 * tile.transport per layer and world.TransportConnections side masks to orient pieces. Vehicle
 * models are built once per kind, generation and variant, kept in a reference-counted cache with
 * least-recently-used eviction, and turned into node hierarchies for previews, moving vehicles and
 * wild horses. Steam puffs live in a fixed ring of slots and are rebuilt each tick as
 * camera-facing quads in one dynamic mesh. The menu code builds a drifting starfield and a framed
 * page that ResetMenuBody tears down and recreates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn {
  public partial class DorteRelGame:MonoBehaviour {
    /// <summary>
    /// Approximates a circle with 24 straight segments of 15 degrees each, so a thick width gives a
    /// filled disc.
    /// </summary>
    void RoadRing(SurfaceMesh mesh,Vector3 center,float radius,float width,Color32 color){for(int a=0;a<24;a++){float b=a*Mathf.PI/12,c=(a+1)*Mathf.PI/12;RoadLine(mesh,center+new Vector3(Mathf.Cos(b)*radius,0,Mathf.Sin(b)*radius),center+new Vector3(Mathf.Cos(c)*radius,0,Mathf.Sin(c)*radius),width,color);}}
    /// <summary>
    /// Side masks use bit 0 for +z, bit 1 for +x, bit 2 for -z and bit 3 for -x, so mask 5 is a
    /// straight run along z and mask 10 a straight run along x.
    /// </summary>
    void TransportGround(SurfaceMesh mesh,int x,int z,float y,Tile tile){if(tile.transport==0)return;int g=world.GridId(x,z);Vector3 c=new Vector3(x,y+0.045f,z);Color32 paint=C(235,228,191);
      // A pad adds a ring of radius 0.38 and a short bar across x above the base slab.
      if(tile.flyingPad){RoadRing(mesh,c+Vector3.up*0.035f,0.38f,0.055f,C(105,204,190));RoadLine(mesh,c+new Vector3(-0.16f,0.04f,0),c+new Vector3(0.16f,0.04f,0),0.05f,C(227,238,208));}
      // A road surface of 0 means the plain painted road style; other values get a textured base.
      bool roadBase=(tile.transport&1)!=0&&tile.roadSurface!=0;
      // The base slab color comes from the first match: bridge, then surfaced road by surface
      // value, then a tile with bit 2 but no bit 1, then the default.
      Color32 baseColor=tile.transportBridge?C(133,102,66):roadBase?(tile.roadSurface==1?C(155,123,80):tile.roadSurface==2?C(151,143,122):C(143,137,122)):((tile.transport&1)==0&&(tile.transport&2)!=0?C(125,117,105):C(65,72,76));TerrainBox(mesh,c,new Vector3(.99f,.035f,.99f),baseColor);
      // Uses rail links when that query returns any, otherwise road links; the bridge runs along z
      // when side 0 or 2 is linked.
      if(tile.transportBridge){bool bridgeNorthSouth=world.TransportConnections(g,tile.transport&2)!=0?(world.TransportConnections(g,2)&5)!=0:(world.TransportConnections(g,1)&5)!=0;
        // Nine planks at 0.11 spacing from -0.44 to 0.44 are laid across the travel direction,
        // each 0.94 wide.
        for(int p=-4;p<=4;p++){Vector3 direction=bridgeNorthSouth?Vector3.forward:Vector3.right,side=Vector3.Cross(Vector3.up,direction);RoadLine(mesh,c+Vector3.up*0.025f+direction*p*0.11f-side*0.47f,c+Vector3.up*0.025f+direction*p*0.11f+side*0.47f,0.025f,C(94,72,47));}
      }else if(roadBase){if(tile.roadSurface==2){for(int dx=-2;dx<=2;dx++)for(int dz=-2;dz<=2;dz++){float bond=(dx&1)*0.08f;Vector3 stone=c+new Vector3(dz*0.19f+bond,0.025f,dx*0.19f);mesh.Quad(stone+new Vector3(-.08f,0,-.075f),stone+new Vector3(-.08f,0,.075f),stone+new Vector3(.08f,0,.075f),stone+new Vector3(.08f,0,-.075f),((dx+dz)&1)==0?C(174,164,140):C(135,130,114));}}else{int roadConnections=world.TransportConnections(g,1);for(int side=0;side<4;side++)if((roadConnections&(1<<side))!=0){Vector3 direction=new Vector3(side==3?-1:side==1?1:0,0,side==2?-1:side==0?1:0),lateral=Vector3.Cross(Vector3.up,direction)*0.2f;for(int lane=-1;lane<=1;lane+=2)RoadLine(mesh,c+Vector3.up*0.024f+lateral*lane,c+Vector3.up*0.024f+direction*0.5f+lateral*lane,0.035f,C(125,105,76));}}}
      if((tile.transport&1)!=0&&!roadBase&&!tile.transportBridge){int links=world.TransportConnections(g,1);if(links==15&&(tile.transport&2)==0){RoadRing(mesh,c+Vector3.up*0.024f,0.17f,0.05f,C(185,180,158));RoadRing(mesh,c+Vector3.up*0.026f,0.12f,0.2f,C(95,137,76));}for(int side=0;side<4;side++)if((links&(1<<side))!=0){Vector3 direction=new Vector3(side==3?-1:side==1?1:0,0,side==2?-1:side==0?1:0);RoadLine(mesh,c+Vector3.up*0.024f+direction*0.28f,c+Vector3.up*0.024f+direction*0.46f,0.025f,paint);Vector3 across=Vector3.Cross(Vector3.up,direction)*0.44f;RoadLine(mesh,c+Vector3.up*0.024f+direction*0.25f+across,c+Vector3.up*0.024f+direction*0.5f+across,0.025f,paint);RoadLine(mesh,c+Vector3.up*0.024f+direction*0.25f-across,c+Vector3.up*0.024f+direction*0.5f-across,0.025f,paint);}}
      // With no links the track defaults to mask 5 (straight along z). A single link is mirrored
      // so the track runs through the tile instead of stopping at the centre.
      if((tile.transport&2)!=0){int links=world.TransportConnections(g,2);if(links==0)links=5;System.Collections.Generic.List<Vector3> directions=new System.Collections.Generic.List<Vector3>();for(int side=0;side<4;side++)if((links&(1<<side))!=0)directions.Add(new Vector3(side==3?-1:side==1?1:0,0,side==2?-1:side==0?1:0));if(directions.Count==1)directions.Add(-directions[0]);
        // Every pair of edge midpoints is joined by the curve (1-p)^2*start + p^2*end over 8
        // steps. For opposite sides this passes through the centre, and for +z to +x the midpoint
        // is (0.125,0,0.125), which bends toward the centre. Each step draws a 0.48-wide sleeper
        // across the local tangent and two rails 0.18 either side.
        for(int from=0;from<directions.Count;from++)for(int to=from+1;to<directions.Count;to++){Vector3 start=directions[from]*0.5f,end=directions[to]*0.5f,previous=start;for(int s=1;s<=8;s++){float p=s/8f;Vector3 point=(1-p)*(1-p)*start+p*p*end,tangent=(point-previous).normalized,side=Vector3.Cross(Vector3.up,tangent);RoadLine(mesh,c+Vector3.up*0.04f+point-side*0.24f,c+Vector3.up*0.04f+point+side*0.24f,0.045f,C(124,92,62));for(int rail=-1;rail<=1;rail+=2)RoadLine(mesh,c+Vector3.up*0.065f+previous+side*0.18f*rail,c+Vector3.up*0.065f+point+side*0.18f*rail,0.025f,C(185,192,194));previous=point;}}
      }
      // The lane runs along x when side 1 or 3 is linked, otherwise along z. A mask with exactly
      // one bit set also gets seven short marks across the lane near its back end.
      if((tile.transport&4)!=0){int axis=world.TransportConnections(g,4);Vector3 along=(axis&10)!=0?Vector3.right:Vector3.forward,across=Vector3.Cross(Vector3.up,along);RoadLine(mesh,c+Vector3.up*0.025f-along*0.16f,c+Vector3.up*0.025f+along*0.16f,0.045f,C(242,242,227));for(int rail=-1;rail<=1;rail+=2){RoadLine(mesh,c+Vector3.up*0.025f-along*0.5f+across*0.44f*rail,c+Vector3.up*0.025f+along*0.5f+across*0.44f*rail,0.025f,paint);if(axis==1||axis==2||axis==4||axis==8)for(int tie=-3;tie<=3;tie++)RoadLine(mesh,c+Vector3.up*0.026f+across*tie*0.1f-along*0.34f,c+Vector3.up*0.026f+across*tie*0.1f-along*0.15f,0.045f,paint);}}
    }


    /// <summary>
    /// Entries currently held in the vehicle cache, leased or idle.
    /// </summary>
    public int CachedVehicleMeshSets062 => vehicleMeshCache062.Count;
    public int VehicleMeshCacheCapacity062 => VehicleMeshCacheLimit062;
    /// <summary>
    /// Running triangle total of cached models, added on build and subtracted on release.
    /// </summary>
    public int RetainedVehicleTriangles062 { get; private set; }
    static Vector3 Native062(VehicleVector062 v) => new Vector3(v.x,v.y,v.z);
    /// <summary>
    /// Keys stay distinct while generation is below 4 and variant below 20; kind 7, generation 0,
    /// variant 3 gives (28+0)*20+3 = 563.
    /// </summary>
    static int ModelKey062(int kind,int generation,int variant) => (kind*VehicleCatalog062.GenerationCount+generation)*VehicleCatalog062.VariantsPerGeneration+variant;
    /// <summary>
    /// Creates the shared instanced material on first use and throws if the shader cannot be found.
    /// </summary>
    Material VehicleMaterial062(){if(vehicleMaterial062!=null)return vehicleMaterial062;Shader shader=Shader.Find("DorteRel/Transport062");if(shader==null)throw new InvalidOperationException("The bundled Transport062 shader has not been imported.");vehicleMaterial062=new Material(shader){name="Shared transport vertex colors 0.62",enableInstancing=true};return vehicleMaterial062;}
    /// <summary>
    /// A cache hit adds a lease and stamps the entry with the next clock tick for recency.
    /// </summary>
    CachedVehicleModel062 AcquireVehicleModel062(int kind,int generation,int variant){int key=ModelKey062(kind,generation,variant);if(vehicleMeshCache062.TryGetValue(key,out CachedVehicleModel062 cached)){cached.references++;cached.used=++vehicleCacheClock062;return cached;}
      // When the cache is full, only entries with zero leases can be evicted, oldest stamp first.
      // If every entry is leased, the limit acts as a hard cap and the call throws.
      if(vehicleMeshCache062.Count>=VehicleMeshCacheLimit062){int victim=-1;long oldest=long.MaxValue;foreach(System.Collections.Generic.KeyValuePair<int,CachedVehicleModel062> item in vehicleMeshCache062)if(item.Value.references==0&&item.Value.used<oldest){victim=item.Key;oldest=item.Value.used;}if(victim<0)throw new InvalidOperationException("The transport mesh preview budget is full. Close an existing preview first.");ReleaseCachedVehicleModel062(victim);}
      // A new entry starts with one lease for the caller.
      VehiclePlan062 plan=VehicleCatalog062.Build(kind,generation,variant);CachedVehicleModel062 model=new CachedVehicleModel062{plan=plan,meshes=new Mesh[plan.nodes.Count],references=1,used=++vehicleCacheClock062};
      // Builds one mesh per plan node, leaving a null slot for nodes without geometry so they stay
      // transform-only. The color alpha carries the node's surface value. The entry joins the
      // cache only after every node has built.
      try{for(int i=0;i<plan.nodes.Count;i++){VehicleMeshData062 data=VehicleMesh062.BuildNode(plan.nodes[i]);if(data.vertices.Count==0)continue;var vertices=new Vector3[data.vertices.Count];var normals=new Vector3[vertices.Length];var colors=new Color32[vertices.Length];for(int v=0;v<vertices.Length;v++){vertices[v]=Native062(data.vertices[v]);normals[v]=Native062(data.normals[v]);VehicleColor062 c=data.colors[v];colors[v]=new Color32(c.r,c.g,c.b,c.surface);}Mesh mesh=new Mesh{name=plan.name+" / "+plan.nodes[i].name};model.meshes[i]=mesh;mesh.vertices=vertices;mesh.normals=normals;mesh.colors32=colors;mesh.SetTriangles(data.triangles,0);mesh.RecalculateBounds();model.triangles+=data.triangles.Count/3;}vehicleMeshCache062.Add(key,model);RetainedVehicleTriangles062+=model.triangles;return model;}
      catch{foreach(Mesh mesh in model.meshes)if(mesh!=null)DestroyRenderingResource(mesh);throw;}}
    /// <summary>
    /// Destroys the meshes whatever their lease count, so it must only run for entries nothing
    /// still renders.
    /// </summary>
    void ReleaseCachedVehicleModel062(int key){if(!vehicleMeshCache062.TryGetValue(key,out CachedVehicleModel062 model))return;foreach(Mesh mesh in model.meshes)if(mesh!=null)DestroyRenderingResource(mesh);RetainedVehicleTriangles062-=model.triangles;vehicleMeshCache062.Remove(key);}
    /// <summary>
    /// Returning a lease never frees meshes; the entry stays for reuse until eviction. The count is
    /// clamped at zero and unknown keys are ignored.
    /// </summary>
    internal void ReleaseVehicleModelLease062(int key){if(vehicleMeshCache062.TryGetValue(key,out CachedVehicleModel062 model)){model.references=Math.Max(0,model.references-1);model.used=++vehicleCacheClock062;}}
    /// <summary>
    /// Frees every cached mesh, the shared material and the smoke resources, and resets the
    /// triangle counter.
    /// </summary>
    public void ReleaseVehicleModels062(){foreach(CachedVehicleModel062 model in vehicleMeshCache062.Values)foreach(Mesh mesh in model.meshes)if(mesh!=null)DestroyRenderingResource(mesh);vehicleMeshCache062.Clear();RetainedVehicleTriangles062=0;if(vehicleMaterial062!=null)DestroyRenderingResource(vehicleMaterial062);vehicleMaterial062=null;ReleaseTrainSmoke062();}
    public GameObject CreateVehiclePreview062(int kind,int generation,int variant,Transform parent)=>CreateVehicleModel062(kind,generation,variant,parent,true);
    /// <summary>
    /// Builds a GameObject tree from the plan, with renderers on nodes that have a mesh.
    /// </summary>
    GameObject CreateVehicleModel062(int kind,int generation,int variant,Transform parent,bool preview){
      // Validation runs before acquiring, so an invalid request never takes a lease.
      if(!VehicleCatalog062.Valid(kind,generation,variant))throw new ArgumentOutOfRangeException("Invalid vehicle model.");CachedVehicleModel062 model=AcquireVehicleModel062(kind,generation,variant);int key=ModelKey062(kind,generation,variant);GameObject root=null;bool ownedBySceneObject=false;
      // A node's parent index must refer to an earlier node, because nodes[planNode.parent] must
      // already exist. Rotations are Euler angles.
      try{root=new GameObject(model.plan.name);root.transform.SetParent(parent,false);Transform[] nodes=new Transform[model.plan.nodes.Count];Material material=VehicleMaterial062();for(int i=0;i<nodes.Length;i++){VehicleNode062 planNode=model.plan.nodes[i];var node=new GameObject(planNode.name);nodes[i]=node.transform;nodes[i].SetParent(planNode.parent<0?root.transform:nodes[planNode.parent],false);nodes[i].localPosition=Native062(planNode.position);nodes[i].localRotation=Quaternion.Euler(Native062(planNode.rotation));if(model.meshes[i]!=null){node.AddComponent<MeshFilter>().sharedMesh=model.meshes[i];var renderer=node.AddComponent<MeshRenderer>();renderer.sharedMaterial=material;renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.On;renderer.receiveShadows=true;}}
        // Once the rig is attached, the catch below still destroys root but no longer returns the
        // lease itself.
        var rig=root.AddComponent<VehicleRig062>();ownedBySceneObject=true;rig.Configure(this,key,model.plan,nodes,preview);
        // Kind 4 gets CarriageAnimation; every other kind gets TransportMotion.
        if(kind==4)root.AddComponent<CarriageAnimation>().rig062=rig;else root.AddComponent<TransportMotion>().rig062=rig;return root;
      }catch{if(root!=null)DestroyRenderingResource(root);if(!ownedBySceneObject)ReleaseVehicleModelLease062(key);throw;}
    }
    /// <summary>
    /// Lets the world set up the vehicle's generation and variant before the model is built under
    /// the buildings root as a non-preview.
    /// </summary>
    GameObject MakeTransport062(TransportVehicle vehicle){world.InitializeVehicleModel062(vehicle,true);return CreateVehicleModel062(vehicle.kind,vehicle.visualGeneration062,vehicle.visualVariant062,buildings,false);}
    /// <summary>
    /// Old body parts are deactivated and detached before destruction so they vanish immediately.
    /// The limb lists are cleared before refilling. The variant comes from the world seed (0 with
    /// no world) and the person id, so a given horse keeps its look. Hip nodes become legs with
    /// their rest rotations captured, alongside the head and tail.
    /// </summary>
    void BuildNaturalHorse062(ActorView actor,Person person){var oldParts=new System.Collections.Generic.List<GameObject>();foreach(Transform child in actor.body)oldParts.Add(child.gameObject);foreach(GameObject old in oldParts){old.SetActive(false);old.transform.SetParent(null,false);DestroyRenderingResource(old);}actor.legs.Clear();actor.legRest.Clear();actor.wings.Clear();actor.head=actor.tail=null;int variant=VehicleCatalog062.Variant(world?.seed??0,person.id,7,0);var rig=CreateVehicleModel062(7,0,variant,actor.body,false).GetComponent<VehicleRig062>();actor.horseRig062=rig;rig.SetWild062();for(int i=0;i<rig.Plan.nodes.Count;i++){VehicleNode062 planNode=rig.Plan.nodes[i];if(planNode.joint==VehicleJoint062.HorseHip){actor.legs.Add(rig.Nodes[i]);actor.legRest.Add(rig.Nodes[i].localRotation);}else if(planNode.joint==VehicleJoint062.HorseHead)actor.head=rig.Nodes[i];else if(planNode.joint==VehicleJoint062.HorseTail)actor.tail=rig.Nodes[i];}}
    public int ActiveTrainPuffs062 {get;private set;}
    /// <summary>
    /// The slot counter wraps, so once all slots are used the oldest puff is overwritten. For id 7,
    /// life is 2.2+2*0.12 = 2.44 and size is 0.09+1*0.012 = 0.102. The age starts above zero.
    /// </summary>
    void QueueTrainSmoke062(Vector3 position,int id){if(!SmokeEnabled062||paused||MotionIntensity061<=0||!world.rules.motion)return;int slot=nextTrainPuff062++%TrainPuffLimit062;trainPuffs062[slot]=new TrainPuff062{position=position,age=0.001f,life=2.2f+(id%5)*0.12f,size=0.09f+(id%3)*0.012f};}
    /// <summary>
    /// When smoke cannot be shown, the pool is wiped so stale puffs do not reappear later.
    /// </summary>
    void TickTrainSmoke062(float dt){ActiveTrainPuffs062=0;if(!SmokeEnabled062||world==null||buildings==null||cam==null||MotionIntensity061<=0){if(trainSmokeObject062!=null)trainSmokeObject062.SetActive(false);Array.Clear(trainPuffs062,0,trainPuffs062.Length);return;}
      // The renderer is created lazily, only once some slot holds a live puff.
      if(trainSmokeObject062==null){bool hasWork=false;for(int i=0;i<TrainPuffLimit062;i++)if(trainPuffs062[i].life>0&&trainPuffs062[i].age<trainPuffs062[i].life){hasWork=true;break;}if(!hasWork)return;trainSmokeObject062=new GameObject("Bounded steam exhaust");trainSmokeObject062.transform.SetParent(buildings,false);trainSmokeMesh062=new Mesh{name="Steam exhaust pool 64"};trainSmokeMesh062.MarkDynamic();trainSmokeObject062.AddComponent<MeshFilter>().sharedMesh=trainSmokeMesh062;trainSmokeMaterial062=new Material(Shader.Find("DorteRel/TransportSmoke062")){name="Shared steam exhaust"};var renderer=trainSmokeObject062.AddComponent<MeshRenderer>();renderer.sharedMaterial=trainSmokeMaterial062;renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;renderer.receiveShadows=false;
        // Index and UV data are fixed: each slot owns four vertices and two triangles (v,v+1,v+2)
        // and (v,v+2,v+3).
        var uvs=new Vector2[TrainPuffLimit062*4];var indices=new int[TrainPuffLimit062*6];for(int p=0;p<TrainPuffLimit062;p++){int v=p*4,t=p*6;uvs[v]=Vector2.zero;uvs[v+1]=Vector2.right;uvs[v+2]=Vector2.one;uvs[v+3]=Vector2.up;indices[t]=v;indices[t+1]=v+1;indices[t+2]=v+2;indices[t+3]=v;indices[t+4]=v+2;indices[t+5]=v+3;}trainSmokeMesh062.vertices=trainPuffVertices062;trainSmokeMesh062.colors32=trainPuffColors062;trainSmokeMesh062.uv=uvs;trainSmokeMesh062.triangles=indices;}
      // The step is capped at 0.1 s and game speed at 2, then scaled by motion intensity; pausing
      // makes it zero so puffs freeze. Puffs drift at 0.28 of the wind plus 0.2 upward.
      float puffDt=paused?0:Mathf.Min(dt,0.1f)*Mathf.Min(speed,2f)*MotionIntensity061;Vector3 cameraRight=cam.transform.right,cameraUp=cam.transform.up,gentle=SharedWind062*0.28f+Vector3.up*0.2f;
      // Dead slots collapse to transparent zero-size quads. Live puffs face the camera, with
      // half-extent growing from size to four times size. Alpha follows sin(life*pi)*94: 0 at
      // birth, 94 at mid-life and about 66 at a quarter.
      for(int p=0;p<TrainPuffLimit062;p++){var puff=trainPuffs062[p];int v=p*4;if(puff.life<=0||puff.age>=puff.life){for(int i=0;i<4;i++){trainPuffVertices062[v+i]=Vector3.zero;trainPuffColors062[v+i]=new Color32(0,0,0,0);}continue;}puff.age+=puffDt;puff.position+=gentle*puffDt;trainPuffs062[p]=puff;ActiveTrainPuffs062++;float life=Mathf.Clamp01(puff.age/puff.life),diameter=puff.size*(1+life*3);Vector3 local=trainSmokeObject062.transform.InverseTransformPoint(puff.position),tangentA=trainSmokeObject062.transform.InverseTransformVector(cameraRight*diameter),tangentB=trainSmokeObject062.transform.InverseTransformVector(cameraUp*diameter);trainPuffVertices062[v]=local-tangentA-tangentB;trainPuffVertices062[v+1]=local+tangentA-tangentB;trainPuffVertices062[v+2]=local+tangentA+tangentB;trainPuffVertices062[v+3]=local-tangentA+tangentB;byte alpha=(byte)(Mathf.Sin(life*Mathf.PI)*94);for(int i=0;i<4;i++)trainPuffColors062[v+i]=new Color32(158,156,146,alpha);}
      // Vertex data is uploaded only while puffs are alive; otherwise the object is just hidden.
      trainSmokeObject062.SetActive(ActiveTrainPuffs062>0);if(ActiveTrainPuffs062>0){trainSmokeMesh062.vertices=trainPuffVertices062;trainSmokeMesh062.colors32=trainPuffColors062;trainSmokeMesh062.RecalculateBounds();}
    }
    /// <summary>
    /// Also clears the pool and resets the write slot so a later rebuild starts empty.
    /// </summary>
    void ReleaseTrainSmoke062(){if(trainSmokeObject062!=null)DestroyRenderingResource(trainSmokeObject062);if(trainSmokeMesh062!=null)DestroyRenderingResource(trainSmokeMesh062);if(trainSmokeMaterial062!=null)DestroyRenderingResource(trainSmokeMaterial062);trainSmokeObject062=null;trainSmokeMesh062=null;trainSmokeMaterial062=null;Array.Clear(trainPuffs062,0,trainPuffs062.Length);ActiveTrainPuffs062=nextTrainPuff062=0;}

    void BuildMainMenu(RectTransform bg){
      AtlasSkin(bg.GetComponent<Image>(),"T01_Dark_Wood");
      starBackdrop=Rect(bg,"Stars",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);
      // The fixed seed gives the same star layout every time. Every eighth star uses 3 instead of
      // 1.5 and alpha .65 instead of .25.
      var random=new System.Random(83);for(int i=0;i<64;i++){float x=(float)random.NextDouble(),y=(float)random.NextDouble();var star=Rect(starBackdrop,"Star",new Vector2(x,y),new Vector2(x,y),Vector2.zero,new Vector2(i%8==0?3:1.5f,i%8==0?3:1.5f));Fill(star,new Color(.65f,.76f,.86f,i%8==0?.65f:.25f));menuStars.Add(star);} 
      menuFrame=Rect(bg,"Menu frame",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-660,-410),new Vector2(660,410));
      AtlasArt(menuFrame,"P04_Decorative_Parchment_Panel",true);
      MainMenu();
    }
    void AnimateMenu(){
      // Runs at most every 0.35 s of unscaled time, and only while a status widget exists;
      // ResetMenuBody clears that widget to stop these updates.
      if(planetStatus!=null&&Time.unscaledTime>=nextWizardStatus){nextWizardStatus=Time.unscaledTime+0.35f;UpdatePlanetStatus();foreach(var update in atlasCompositionUpdates)update();}
      for(int i=0;i<menuStars.Count;i++){
        var star=menuStars[i];var position=star.anchorMin;
        // Stars drift along x and wrap at 1, in five speed tiers from .001 to .0034 anchor units
        // per second.
        position.x=Mathf.Repeat(position.x+Time.unscaledDeltaTime*(.001f+(i%5)*.0006f),1);
        star.anchorMin=star.anchorMax=position;
      }
    }
    void ResetMenuBody(){
      // Textures created for the old page are freed before it is replaced.
      foreach(Texture2D texture in menuTextures)if(texture!=null)UnityEngine.Object.Destroy(texture);
      menuTextures.Clear();
      // The old page is deactivated first because Destroy only takes effect later in the frame.
      if(menuBody!=null){menuBody.gameObject.SetActive(false);UnityEngine.Object.Destroy(menuBody.gameObject);}
      // The new page has its pivot at the bottom-left, sits at (40,26) inside the frame and is
      // scaled to 94 percent.
      menuBody=At(menuFrame,"Page",40,26,1320,820);
      menuBody.pivot=Vector2.zero;menuBody.anchoredPosition=new Vector2(40,26);
      menuBody.localScale=new Vector3(.94f,.94f,1);
      // Clears references to the old page's widgets and its update callbacks so AnimateMenu does
      // not touch destroyed objects.
      wizardNotice=null;
      planetStatus=null;
      menuToast=null;
      atlasCompositionUpdates.Clear();
    }
    void MainMenu()=>BuildVillageHome();
  }
}
