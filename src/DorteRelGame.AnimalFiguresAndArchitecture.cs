/*
 * Two jobs live here: rebuilding non-human animal figures so neck, chest, rump and legs read as
 * joined solids, and dressing a building with generated trim. DecorateArchitecture062 picks the
 * body and entrance renderers by name and measures them in building space with
 * LocalRendererBounds062. It then adds boxes and beams from the ArchitectureBox062/Beam062 helpers
 * into one SurfaceMesh, which ArchitectureMesh062 bakes into a child object. Faith buildings hide
 * their own roof renderers and draw roofs and symbols into that same mesh through
 * AddFaithArchitecture062, FaithTaper062 and FaithDome062. Cracks go into a second mesh that is
 * shown only while the building's hp is below 65.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Humans are left untouched, and a non-custom horse is handed to BuildNaturalHorse062.
        /// Everything else needs direct children named "Body" and "Head", or nothing changes. When
        /// custom is false, the torso is also reshaped, tails and similar parts get the fauna mesh,
        /// and the eyes and jaw are rebuilt.
        /// </summary>
        void ConnectAnimalAnatomy(ActorView a,Person p,bool custom)
        {
            if(p.species==Species.Human) return;
            if(!custom&&p.species==Species.Horse){BuildNaturalHorse062(a,p);return;}
            var torso=a.body.Find("Body");
            var head=a.body.Find("Head");
            if(torso==null||head==null) return;
            Color32 coat=torso.GetComponent<Renderer>().sharedMaterial.color;
            var bird=WorldState.Bird(p.species);
            var hoofed=p.species==Species.Deer||p.species==Species.Moose||p.species==Species.Antelope||
                p.species==Species.Horse||p.species==Species.Zebra||p.species==Species.Giraffe||
                p.species==Species.Cow||p.species==Species.Goat||p.species==Species.Sheep;
            if(!custom){
                var scale=torso.localScale;
                // Makes the torso at least 1.1 times its width tall for birds and 0.94 times for
                // others. For example, a non-bird torso 0.5 wide and 0.4 tall becomes 0.47 tall.
                scale.y=Mathf.Max(scale.y,scale.x*(bird ? 1.1f : 0.94f));
                torso.localScale=scale;
            }
            var torsoPos=torso.localPosition;
            var headPos=head.localPosition;
            var torsoWidth=torso.localScale.x;
            // Birds use 0.14 and hoofed species 0.23; the rest use 70% of torso width, capped at
            // 0.34. A 0.4-wide torso gives 0.28, and a 0.6-wide one is capped to 0.34.
            var neckWidth=bird ? 0.14f : hoofed ? 0.23f : Mathf.Min(torsoWidth*0.7f,0.34f);
            // Only direct children are visited. The old neck pieces are hidden so they don't
            // overlap the connected neck built below.
            foreach(Transform part in a.body){
                if(part.name=="Neck"||part.name=="Neck extension") part.gameObject.SetActive(false);
                if(!custom&&(part.name=="Tail"||part.name=="Wool tuft"||part.name=="Ear"||part.name=="Forearm"||
                    part.name=="Trunk lower"||part.name=="Trunk tip")){
                    var filter=part.GetComponent<MeshFilter>();
                    if(filter!=null) filter.sharedMesh=FaunaVolume();
                }
            }
            // The neck starts 0.04 above the torso centre and 28% of the torso depth forward, and
            // ends at the head. Its second width is 15% larger than the first.
            AnimalLink(a.body,"Connected neck",torsoPos+new Vector3(0,0.04f,torso.localScale.z*0.28f),headPos,
                neckWidth,neckWidth*1.15f,coat);
            // Birds get no chest or rump. Others get two masses centred 22% forward and 27% back
            // along the torso depth.
            if(!bird){
                AnimalMass(a.body,"Chest",torsoPos+new Vector3(0,-0.015f,torso.localScale.z*0.22f),
                    new Vector3(torsoWidth*0.91f,torso.localScale.y*1.08f,torso.localScale.z*0.47f),coat);
                AnimalMass(a.body,"Rump",torsoPos+new Vector3(0,0,-torso.localScale.z*0.27f),
                    new Vector3(torsoWidth*0.96f,torso.localScale.y*0.98f,torso.localScale.z*0.43f),coat);
            }
            // Legs missing a "Limb" or "Foot" child are skipped. Otherwise the single limb is
            // hidden and replaced by two segments that meet at a knee placed 52% of the limb
            // length down.
            foreach(Transform leg in a.legs){
                var limb=leg.Find("Limb");
                var foot=leg.Find("Foot");
                if(limb==null||foot==null) continue;
                var length=limb.localScale.y;
                var thickness=limb.localScale.x;
                Color32 limbColor=limb.GetComponent<Renderer>().sharedMaterial.color;
                limb.gameObject.SetActive(false);
                // The knee's z depends on which end the leg sits: legs at negative z bend back by
                // 0.07, the rest forward by 0.035.
                var knee=new Vector3(0,-length*0.52f,leg.localPosition.z<0 ? -0.07f : 0.035f);
                AnimalLink(leg,"Upper limb",new Vector3(0,0.025f,0),knee,thickness*(bird ? 0.8f : 1.45f),thickness*1.45f,coat);
                AnimalLink(leg,"Lower limb",knee,new Vector3(0,-length+0.035f,0.025f),
                    thickness*(bird ? 0.55f : 0.8f),thickness*0.85f,limbColor);
                // The shoulder joint is parented to the body, not the leg, so the leg's origin is
                // carried through world space into body space.
                var hip=a.body.InverseTransformPoint(leg.TransformPoint(Vector3.zero));
                AnimalLink(a.body,"Shoulder joint",new Vector3(hip.x*0.75f,torsoPos.y-0.04f,hip.z),hip,
                    torsoWidth*(bird ? 0.16f : 0.33f),torsoWidth*0.39f,coat);
                // Foot height is 23% of leg length, capped at 0.09; a 0.3-long leg gives 0.069.
                // Hoofed feet are narrower and shorter than paws, and bird feet are the longest.
                foot.localScale=new Vector3(thickness*(bird ? 0.9f : hoofed ? 1.05f : 1.6f),Mathf.Min(0.09f,length*0.23f),
                    thickness*(bird ? 1.9f : hoofed ? 1.35f : 1.8f));
                foot.localPosition=new Vector3(0,-length+0.035f,0.035f);
                foot.GetComponent<MeshFilter>().sharedMesh=hoofed ? SharedBevel() : FaunaVolume();
            }
            if(!custom){
                foreach(Transform part in a.body){
                    // Only active eyes are moved. The sign of the current x decides the side, and
                    // x of exactly 0 counts as the right side.
                    if(part.name!="Eye"||!part.gameObject.activeSelf) continue;
                    var side=part.localPosition.x<0 ? -1f : 1f;
                    // Eyes sit 39% of the head width out from the head centre, 13% of its height
                    // up and 23% of its depth forward.
                    part.localPosition=headPos+new Vector3(side*head.localScale.x*0.39f,head.localScale.y*0.13f,head.localScale.z*0.23f);
                    part.localScale=new Vector3(0.026f,0.04f,0.042f);
                    part.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
                }
                var muzzle=a.body.Find("Muzzle");
                if(muzzle!=null)
                    AnimalLink(a.body,"Jaw bridge",headPos,muzzle.localPosition,head.localScale.x*0.65f,
                        head.localScale.y*0.55f,Dark(coat,0.88f));
            }
        }
        /// <summary>
        /// The block is created on first use and kept in the cached field, so every caller shares
        /// one instance.
        /// </summary>
        MaterialPropertyBlock livingWindowProperties062
            => cachedLivingWindowProperties062 ?? (cachedLivingWindowProperties062=new MaterialPropertyBlock());
        /// <summary>
        /// Returns an axis-aligned box in root's local space that encloses the renderer's mesh
        /// bounds, rotation included. With no mesh, it falls back to a 0.2 cube at the world-bounds
        /// centre.
        /// </summary>
        static Bounds LocalRendererBounds062(Transform root,Renderer renderer)
        {
            var filter=renderer.GetComponent<MeshFilter>();
            if(filter==null||filter.sharedMesh==null) return new Bounds(root.InverseTransformPoint(renderer.bounds.center),Vector3.one*0.2f);
            var box=filter.sharedMesh.bounds;
            var first=true;
            var bounds=default(Bounds);
            // The three loops take -1 and 1 on each axis, reaching all eight corners. The first
            // corner seeds a zero-size box, so the default origin never gets included.
            for(var x=-1;x<=1;x+=2)for(var y=-1;y<=1;y+=2)for(var z=-1;z<=1;z+=2){
                var local=root.InverseTransformPoint(renderer.transform.TransformPoint(box.center+Vector3.Scale(box.extents,new Vector3(x,y,z))));
                if(first){bounds=new Bounds(local,Vector3.zero);first=false;}else bounds.Encapsulate(local);
            }
            return bounds;
        }
        /// <summary>
        /// Matching ignores case and treats null as empty. "Window glass" matches, while "Roof
        /// window" and "Glassworks" are excluded.
        /// </summary>
        static bool WindowName062(string name)
        {
            var lower=(name??"").ToLowerInvariant();
            return(lower.Contains("window")||lower.Contains("glazing")||lower.Contains("glass"))&&
                !lower.Contains("pillar")&&!lower.Contains("enclosure")&&!lower.Contains("roof")&&
                !lower.Contains("works");
        }
        /// <summary>
        /// The box is centred at p with full size s. a is its minimum corner and b its maximum, and
        /// each of the six faces is one quad.
        /// </summary>
        static void ArchitectureBox062(SurfaceMesh m,Vector3 p,Vector3 s,Color32 c)
        {
            var a=p-s*0.5f;var b=p+s*0.5f;
            m.Quad(new Vector3(a.x,a.y,a.z),new Vector3(a.x,b.y,a.z),new Vector3(b.x,b.y,a.z),new Vector3(b.x,a.y,a.z),c);
            m.Quad(new Vector3(b.x,a.y,b.z),new Vector3(b.x,b.y,b.z),new Vector3(a.x,b.y,b.z),new Vector3(a.x,a.y,b.z),c);
            m.Quad(new Vector3(a.x,a.y,b.z),new Vector3(a.x,b.y,b.z),new Vector3(a.x,b.y,a.z),new Vector3(a.x,a.y,a.z),c);
            m.Quad(new Vector3(b.x,a.y,a.z),new Vector3(b.x,b.y,a.z),new Vector3(b.x,b.y,b.z),new Vector3(b.x,a.y,b.z),c);
            m.Quad(new Vector3(a.x,b.y,a.z),new Vector3(a.x,b.y,b.z),new Vector3(b.x,b.y,b.z),new Vector3(b.x,b.y,a.z),c);
            m.Quad(new Vector3(a.x,a.y,b.z),new Vector3(a.x,a.y,a.z),new Vector3(b.x,a.y,a.z),new Vector3(b.x,a.y,b.z),c);
        }
        /// <summary>
        /// Builds a square-section bar of the given width from a to b, with four sides and a cap at
        /// b. When the direction is mostly along z, the side vector is crossed with up instead of
        /// forward, so the cross product doesn't shrink towards zero.
        /// </summary>
        static void ArchitectureBeam062(SurfaceMesh m,Vector3 a,Vector3 b,float width,Color32 c)
        {
            var along=(b-a).normalized;
            var side=Vector3.Cross(along,Mathf.Abs(along.z)>0.9f ? Vector3.up : Vector3.forward).normalized*width*0.5f;
            var up=Vector3.Cross(along,side).normalized*width*0.5f;
            m.Quad(a-side-up,b-side-up,b+side-up,a+side-up,c);
            m.Quad(a+side+up,b+side+up,b-side+up,a-side+up,c);
            m.Quad(a-side+up,b-side+up,b-side-up,a-side-up,c);
            m.Quad(a+side-up,b+side-up,b+side+up,a+side+up,c);
            m.Quad(b-side-up,b-side+up,b+side+up,b+side-up,c);
        }
        /// <summary>
        /// Lays beams around a circle in the XY plane, where angle 0 points to +y. The
        /// (360-sweep)/2 offset centres a partial arc on the bottom: a 180 sweep runs from +x (90°)
        /// through -y to -x (270°).
        /// </summary>
        static void ArchitectureRing062(SurfaceMesh m,Vector3 center,float radius,float width,Color32 c,float sweep=360,int segments=16)
        {
            for(var index=0;index<segments;index++){
                var a=(index/(float)segments*sweep+(360-sweep)*0.5f)*Mathf.Deg2Rad;
                var b=((index+1)/(float)segments*sweep+(360-sweep)*0.5f)*Mathf.Deg2Rad;
                ArchitectureBeam062(m,center+new Vector3(Mathf.Sin(a),Mathf.Cos(a),0)*radius,
                    center+new Vector3(Mathf.Sin(b),Mathf.Cos(b),0)*radius,width,c);
            }
        }
        /// <summary>
        /// Bakes data into a new child object. It uses terrainMat when set, otherwise
        /// LandscapeMaterial(false), and gives the baked mesh to an ArchitectureMeshLifetime062
        /// component.
        /// </summary>
        GameObject ArchitectureMesh062(Transform parent,string name,SurfaceMesh data)
        {
            var go=new GameObject(name);go.transform.SetParent(parent,false);
            var mesh=data.Bake();mesh.name=name;
            go.AddComponent<MeshFilter>().sharedMesh=mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial=terrainMat!=null ? terrainMat : LandscapeMaterial(false);
            go.AddComponent<ArchitectureMeshLifetime062>().mesh=mesh;
            return go;
        }
        /// <summary>
        /// Returns without change if the building, hut or world is null, or if there is no renderer
        /// or no recognised wall body. In each role, the first renderer in hierarchy order that
        /// matches wins.
        /// </summary>
        public void DecorateArchitecture062(GameObject building,Hut h)
        {
            if(building==null||h==null||world==null) return;
            var renderers=building.GetComponentsInChildren<Renderer>(true);
            if(renderers.Length==0) return;
            Renderer body=null,entrance=null,roof=null;
            foreach(var renderer in renderers){
                var nm=renderer.name.ToLowerInvariant();
                if(body==null&&(nm=="walls"||nm=="wall"||nm.Contains("main hall")||nm.Contains("tower")))body=renderer;
                if(entrance==null&&(nm=="entry"||nm=="door"||nm.Contains("loading bay")))entrance=renderer;
                if(roof==null&&nm.Contains("roof"))roof=renderer;
            }
            if(body==null) return;
            var bounds=LocalRendererBounds062(building.transform,body);
            // Trim sizes are clamped to 0.3–1.3, but positions still come from the real bounds. A
            // 2.0-wide body therefore gets a plinth 1.3 plus 0.025 wide, centred on it.
            var width=Mathf.Clamp(bounds.size.x,0.3f,1.3f);
            var depth=Mathf.Clamp(bounds.size.z,0.3f,1.3f);
            var top=bounds.max.y;
            // The plinth never sits lower than 0.02.
            var zoneBottom=Mathf.Max(0.02f,bounds.min.y);
            var trim=new SurfaceMesh();
            var hash=LivingNightRules062.Hash(h.id,world.seed);
            // Buildings of era 9 and later use a grey-green palette, and reinforced ones a fixed
            // red. Others vary the red channel from 105 to 122 with hash % 18, so colours differ
            // per hut but repeat for the same seed.
            var brick=h.themeEra>=9 ? C(159,172,166) :h.brickReinforced ? C(181,126,90) :C(105+(int)(hash%18),84,62);
            var mortar=h.themeEra>=9 ? C(175,178,165) : C(145,137,115);
            // Plinth and raised cornice give every facade a clear base and roofline.
            ArchitectureBox062(trim,new Vector3(bounds.center.x,zoneBottom+0.015f,bounds.center.z),
                new Vector3(width+0.025f,0.05f,depth+0.025f),mortar);
            // The cornice sits just in front of the minimum-z face. The whole method treats that
            // face as the facade.
            ArchitectureBox062(trim,new Vector3(bounds.center.x,top-0.025f,bounds.min.z-0.012f),
                new Vector3(width+0.035f,0.045f,0.035f),brick);
            // This default stands in when there is no entrance renderer. The entrance centre is
            // used only to choose which side gets the trade sign.
            var entranceCenter=new Vector3(bounds.center.x,zoneBottom+0.2f,bounds.min.z-0.025f);
            if(entrance!=null){
                var eb=LocalRendererBounds062(building.transform,entrance);
                entranceCenter=eb.center;
                // Adds a jamb 0.025 wide on each side of the door, a lintel 0.08 wider than the
                // opening, and a step 0.16 deep pushed 0.07 forward. The step is at least 0.03
                // high.
                var jamb=0.025f;
                ArchitectureBox062(trim,new Vector3(eb.min.x-jamb*0.6f,eb.center.y,eb.min.z-0.012f),
                    new Vector3(jamb,eb.size.y+0.035f,0.04f),brick);
                ArchitectureBox062(trim,new Vector3(eb.max.x+jamb*0.6f,eb.center.y,eb.min.z-0.012f),
                    new Vector3(jamb,eb.size.y+0.035f,0.04f),brick);
                ArchitectureBox062(trim,new Vector3(eb.center.x,eb.max.y+0.02f,eb.min.z-0.018f),
                    new Vector3(eb.size.x+0.08f,0.035f,0.05f),brick);
                ArchitectureBox062(trim,new Vector3(eb.center.x,Mathf.Max(0.03f,eb.min.y-0.005f),eb.min.z-0.07f),
                    new Vector3(eb.size.x+0.1f,0.05f,0.16f),mortar);
            }
            var windowIndex=0;
            foreach(var renderer in renderers){
                if(!WindowName062(renderer.name)) continue;
                // The counter rises before the check, so at most 12 windows are trimmed and the
                // 13th stops the loop.
                windowIndex++;if(windowIndex>12) break;
                var wb=LocalRendererBounds062(building.transform,renderer);
                // A window thinner in z than in x is treated as sitting on the front or back wall.
                // Its sill runs along x and is nudged towards -z; other windows get a sill along
                // z, nudged towards +x.
                var horizontal=wb.size.z<wb.size.x;
                var sill=horizontal ? new Vector3(wb.size.x+0.045f,0.025f,0.045f):
                    new Vector3(0.045f,0.025f,wb.size.z+0.045f);
                var sillCenter=wb.center;sillCenter.y=wb.min.y-0.015f;
                if(horizontal)sillCenter.z-=0.015f;else sillCenter.x+=0.015f;
                ArchitectureBox062(trim,sillCenter,sill,mortar);
                // Only horizontal windows on residential buildings before era 9 get brick side
                // jambs.
                if(WorldState.IsResidential(h) && h.themeEra<9 && horizontal)
                    for(var jambSide=-1;jambSide<=1;jambSide+=2)
                        ArchitectureBox062(trim,new Vector3(wb.center.x+jambSide*(wb.size.x*0.5f+0.025f),
                            wb.center.y,wb.min.z-0.01f),new Vector3(0.035f,wb.size.y+0.02f,0.025f),brick);
            }
            // The sign goes on the opposite half from the entrance. An entrance right of centre
            // gives -1, which places the sign 34% of the width to the left.
            var facadeSide=entranceCenter.x>bounds.center.x ? -1f : 1f;
            var role=WorldState.Role(h);
            // Workshops and markets get a board at 72% of the roof height with a lighter strip
            // 0.023 in front of it. Industry gets a pipe on the +x wall plus three slats spaced
            // 0.045 apart. Storage gets one crate near the front corner.
            if(role==FacilityRole.Workshop||role==FacilityRole.Market){
                ArchitectureBox062(trim,new Vector3(bounds.center.x+facadeSide*width*0.34f,top*0.72f,bounds.min.z-0.045f),
                    new Vector3(0.14f,0.1f,0.035f),C(69,107,91));
                ArchitectureBox062(trim,new Vector3(bounds.center.x+facadeSide*width*0.34f,top*0.72f,bounds.min.z-0.068f),
                    new Vector3(0.075f,0.018f,0.008f),C(222,188,119));
            } else if(role==FacilityRole.Industry){
                ArchitectureBox062(trim,new Vector3(bounds.max.x+0.018f,bounds.center.y,bounds.center.z),
                    new Vector3(0.035f,bounds.size.y*0.7f,0.04f),C(113,123,120));
                for(var slat=0;slat<3;slat++)
                    ArchitectureBox062(trim,new Vector3(bounds.max.x+0.04f,top*0.55f+slat*0.045f,bounds.center.z),
                        new Vector3(0.025f,0.022f,0.14f),C(71,81,81));
            } else if(role==FacilityRole.Storage){
                ArchitectureBox062(trim,new Vector3(bounds.max.x-0.06f,zoneBottom+0.1f,bounds.min.z-0.065f),
                    new Vector3(0.11f,0.16f,0.1f),C(153,111,66));
            }
            var faith=world.FaithBuildingVisual062(h);
            // Hides every renderer named roof, crown or spire, then adds faith geometry to trim.
            // That geometry must be added before trim is baked below.
            if(faith!=null&&faith.active){
                foreach(var renderer in renderers){
                    var lower=renderer.name.ToLowerInvariant();
                    if(lower.Contains("roof")||lower.Contains("crown")||lower.Contains("spire")) renderer.enabled=false;
                }
                AddFaithArchitecture062(trim,bounds,faith);
            }
            ArchitectureMesh062(building.transform,"Batched architectural details",trim);
            var wearMesh=new SurfaceMesh();
            // The cracks are drawn in a plane 0.035 in front of the minimum-z face.
            var wearZ=bounds.min.z-0.035f;
            for(var crack=0;crack<3;crack++){
                // Places three cracks at -0.5, 0 and +0.5 times 72% of the width; a width of 1
                // gives x offsets -0.36, 0 and 0.36.
                var bx=bounds.center.x+(crack/2f-0.5f)*width*0.72f;
                ArchitectureBeam062(wearMesh,new Vector3(bx,top*0.52f,wearZ),
                    new Vector3(bx+0.035f,top*0.36f,wearZ),0.013f,C(67,67,61));
                ArchitectureBeam062(wearMesh,new Vector3(bx+0.035f,top*0.36f,wearZ),
                    new Vector3(bx+0.01f,top*0.24f,wearZ),0.012f,C(67,67,61));
            }
            // The wear mesh is always built but casts no shadow. This method sets its visibility
            // once, from hp below 65.
            var wearObject=ArchitectureMesh062(building.transform,"Visible building wear",wearMesh);
            wearObject.GetComponent<Renderer>().shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
            wearObject.SetActive(h.hp<65);
        }
        /// <summary>
        /// Lays a roof slab 4% larger than the clamped body footprint, then adds a shape chosen by
        /// faith.architecture and the faith's symbol in front. The palette index is clamped to the
        /// range 0–7.
        /// </summary>
        static void AddFaithArchitecture062(SurfaceMesh m,Bounds body,FaithRenderMetadata062 faith)
        {
            var palette=faithMapColors062;
            var roofColor=palette[Mathf.Clamp(faith.palette,0,palette.Length-1)];
            var roofColor2=C(217,207,176);
            var accent=C(218,181,94);
            var topY=body.max.y+0.025f;
            var width=Mathf.Clamp(body.size.x,0.4f,1.15f);
            var depth=Mathf.Clamp(body.size.z,0.4f,1.15f);
            var roofCenter=new Vector3(body.center.x,topY,body.center.z);
            ArchitectureBox062(m,roofCenter,new Vector3(width*1.04f,0.07f,depth*1.04f),roofColor);
            switch(faith.architecture){
                case FaithArchitecture062.Spire:
                    // The tower is 0.42 tall and centred 0.21 up, so it rises from the roof slab,
                    // and the taper caps it at 0.42.
                    ArchitectureBox062(m,roofCenter+Vector3.up*0.21f,new Vector3(width*0.25f,0.42f,depth*0.25f),roofColor2);
                    FaithTaper062(m,roofCenter+Vector3.up*0.42f,width*0.2f,0.5f,4,roofColor);
                    break;
                case FaithArchitecture062.Dome:
                case FaithArchitecture062.Gurdwara:
                    FaithDome062(m,roofCenter+Vector3.up*0.035f,Mathf.Min(width,depth)*0.37f,0.32f,roofColor);
                    if(faith.architecture==FaithArchitecture062.Gurdwara)
                        for(var drum=-1;drum<=1;drum+=2)
                            FaithDome062(m,roofCenter+new Vector3(drum*width*0.37f,0.02f,0),width*0.1f,0.14f,accent);
                    break;
                case FaithArchitecture062.Pagoda:
                    for(var tier=0;tier<3;tier++){
                        // Each tier scales to 1, 0.78 and then 0.56, stepping up by 0.19.
                        var s=1-tier*0.22f;
                        ArchitectureBox062(m,roofCenter+Vector3.up*(tier*0.19f+0.07f),
                            new Vector3(width*0.62f*s,0.14f,depth*0.62f*s),roofColor2);
                        FaithTaper062(m,roofCenter+Vector3.up*(tier*0.19f+0.14f),width*0.62f*s,0.13f,4,roofColor);
                    }
                    break;
                case FaithArchitecture062.TempleCourtyard:
                    // Four stacked blocks shrink from 0.68 to 0.56, 0.44 and 0.32 of the
                    // footprint, alternating the two roof colours.
                    for(var tier=0;tier<4;tier++)
                        ArchitectureBox062(m,roofCenter+Vector3.up*(tier*0.105f+0.045f),
                            new Vector3(width*(0.68f-tier*0.12f),0.12f,depth*(0.68f-tier*0.12f)),tier%2==0?roofColor:roofColor2);
                    break;
                case FaithArchitecture062.ToriiShrine:
                    FaithTaper062(m,roofCenter,width*0.6f,0.2f,4,roofColor);
                    var front=body.min.z-0.1f;
                    // The gate posts use absolute heights centred at 0.32 and 0.64 tall, so they
                    // stand from y 0 and do not follow the body height. They sit 0.1 in front of
                    // the facade.
                    for(var post=-1;post<=1;post+=2)
                        ArchitectureBox062(m,new Vector3(body.center.x+post*width*0.36f,0.32f,front),
                            new Vector3(0.05f,0.64f,0.05f),roofColor);
                    ArchitectureBox062(m,new Vector3(body.center.x,0.64f,front),new Vector3(width*0.95f,0.07f,0.08f),roofColor);
                    ArchitectureBox062(m,new Vector3(body.center.x,0.51f,front),new Vector3(width*0.78f,0.035f,0.05f),roofColor);
                    break;
                case FaithArchitecture062.NineSided:
                    FaithTaper062(m,roofCenter,width*0.48f,0.26f,9,roofColor);
                    FaithDome062(m,roofCenter+Vector3.up*0.2f,width*0.22f,0.18f,roofColor2);
                    break;
                case FaithArchitecture062.FireSanctuary:
                    FaithTaper062(m,roofCenter,width*0.5f,0.21f,4,roofColor2);
                    ArchitectureBox062(m,roofCenter+Vector3.up*0.24f,new Vector3(0.15f,0.16f,0.15f),roofColor);
                    break;
                case FaithArchitecture062.PrayerHall:
                    FaithTaper062(m,roofCenter,width*0.55f,0.26f,4,roofColor);
                    for(var finial=-1;finial<=1;finial+=2)
                        ArchitectureBox062(m,roofCenter+new Vector3(finial*width*0.4f,0.13f,0),new Vector3(0.1f,0.26f,0.1f),roofColor2);
                    break;
                case FaithArchitecture062.Shrine:
                    FaithTaper062(m,roofCenter,width*0.48f,0.27f,4,roofColor);
                    break;
                default:
                    FaithTaper062(m,roofCenter,width*0.55f,0.19f,4,roofColor);
                    break;
            }
            var symbolCenter=new Vector3(body.center.x,topY+0.13f,body.min.z-0.055f);
            FaithSymbolGeometry062(m,symbolCenter,0.085f,faith.symbol,accent);
        }
        /// <summary>
        /// Builds an open pyramid, each side being a quad whose last vertex repeats, which makes it
        /// a triangle. The 0.125-turn offset puts a four-sided taper's corners at 45°, so its base
        /// square is axis-aligned with a half-diagonal equal to radius.
        /// </summary>
        static void FaithTaper062(SurfaceMesh m,Vector3 center,float radius,float height,int sides,Color32 c)
        {
            for(var side=0;side<sides;side++){
                var a=(side/(float)sides+0.125f)*Mathf.PI*2;
                var b=((side+1)/(float)sides+0.125f)*Mathf.PI*2;
                var left=center+new Vector3(Mathf.Cos(a)*radius,0,Mathf.Sin(a)*radius);
                var right=center+new Vector3(Mathf.Cos(b)*radius,0,Mathf.Sin(b)*radius);
                m.Quad(left,center+Vector3.up*height,right,right,c);
            }
        }
        /// <summary>
        /// Builds a half-ellipsoid, radius wide and height tall, from 4 elevation bands of 22.5°
        /// each and 12 segments of 30° each.
        /// </summary>
        static void FaithDome062(SurfaceMesh m,Vector3 center,float radius,float height,Color32 c)
        {
            const int rings=4,sides=12;
            for(var ring=0;ring<rings;ring++)for(var side=0;side<sides;side++){
                var a0=side*Mathf.PI*2/sides;var a1=(side+1)*Mathf.PI*2/sides;
                var e0=ring*Mathf.PI*0.5f/rings;var e1=(ring+1)*Mathf.PI*0.5f/rings;
                var p00=new Vector3(Mathf.Cos(a0)*Mathf.Cos(e0)*radius,Mathf.Sin(e0)*height,
                    Mathf.Sin(a0)*Mathf.Cos(e0)*radius);
                var p01=new Vector3(Mathf.Cos(a0)*Mathf.Cos(e1)*radius,Mathf.Sin(e1)*height,
                    Mathf.Sin(a0)*Mathf.Cos(e1)*radius);
                var p10=new Vector3(Mathf.Cos(a1)*Mathf.Cos(e1)*radius,Mathf.Sin(e1)*height,
                    Mathf.Sin(a1)*Mathf.Cos(e1)*radius);
                var p11=new Vector3(Mathf.Cos(a1)*Mathf.Cos(e0)*radius,Mathf.Sin(e0)*height,
                    Mathf.Sin(a1)*Mathf.Cos(e0)*radius);
                // In the top band both upper corners meet at the apex, so the quad repeats p11 to
                // form a triangle.
                if(ring==rings-1) m.Quad(center+p00,center+p01,center+p11,center+p11,c);
                else m.Quad(center+p00,center+p01,center+p10,center+p11,c);
            }
        }
    }
}
