/*
 * Turns each rig node's list of primitive shapes into flat-shaded triangle data in node space,
 * then walks parent chains to place points in world space and measure a whole plan's extent. Every
 * face gets its own vertices, one face normal and the shape's colour, and its winding is flipped
 * where needed to agree with an outward hint. Separate helpers advance gait phases and wheel
 * angles, pose horse legs, keep a ring buffer of trail points for sampling positions behind a
 * leader, and render a slowly turning model into a RawImage through a private camera and light on
 * layer 29.
 */
using UnityEngine;
using DorteRel.Reborn;
using System;
using System.Collections.Generic;
using System.IO;

namespace DorteRel.Reborn
{
    /// <summary>
    /// The vertex, normal and colour lists share one index, and triangles holds indices into them.
    /// </summary>
    public sealed class VehicleMeshData062 { public readonly List<VehicleVector062> vertices=new List<VehicleVector062>(), normals=new List<VehicleVector062>(); public readonly List<VehicleColor062> colors=new List<VehicleColor062>(); public readonly List<int> triangles=new List<int>(); }
    public struct VehicleBounds062 { public VehicleVector062 minimum,maximum; public VehicleVector062 Size=>maximum-minimum; public VehicleVector062 Center=>(minimum+maximum)*.5f; }
    public static class VehicleMesh062 {
        static VehicleVector062 V(float x,float y,float z)=>new VehicleVector062(x,y,z); static float Dot(VehicleVector062 a,VehicleVector062 b)=>a.x*b.x+a.y*b.y+a.z*b.z;
        /// <summary>
        /// Maps a point of the unit shape, with coordinates in -0.5..0.5, into node space: it
        /// scales each axis by size, rotates, then offsets by position.
        /// </summary>
        static VehicleVector062 Point(VehicleShape062 s,VehicleVector062 p)=>VehicleVector062.Rotate(V(p.x*s.size.x,p.y*s.size.y,p.z*s.size.z),s.rotation)+s.position;
        static void Triangle(VehicleMeshData062 mesh,VehicleShape062 shape,VehicleVector062 a,VehicleVector062 b,VehicleVector062 c,VehicleVector062 outward) {
            // If the computed normal points away from the rotated outward hint, b and c are
            // swapped so that both the winding and the stored normal face outward.
            a=Point(shape,a);b=Point(shape,b);c=Point(shape,c); VehicleVector062 normal=VehicleVector062.Cross(b-a,c-a).Normalized; if(Dot(normal,VehicleVector062.Rotate(outward,shape.rotation))<0) { var t=b;b=c;c=t;normal*=-1; }
            int first=mesh.vertices.Count; mesh.vertices.Add(a);mesh.vertices.Add(b);mesh.vertices.Add(c); for(int i=0;i<3;i++){ mesh.normals.Add(normal);mesh.colors.Add(shape.color);mesh.triangles.Add(first+i); }
        }
        static void Quad(VehicleMeshData062 mesh,VehicleShape062 shape,VehicleVector062 a,VehicleVector062 b,VehicleVector062 c,VehicleVector062 d,VehicleVector062 outward) {
            // Swapping b and d reverses the order to a-d-c-b. The normal comes from the first
            // three corners only, so the four corners should be coplanar. The quad is then split
            // into the triangles first..first+2 and first, first+2, first+3.
            a=Point(shape,a);b=Point(shape,b);c=Point(shape,c);d=Point(shape,d);VehicleVector062 normal=VehicleVector062.Cross(b-a,c-a).Normalized; if(Dot(normal,VehicleVector062.Rotate(outward,shape.rotation))<0){var t=b;b=d;d=t;normal*=-1;}int first=mesh.vertices.Count; mesh.vertices.Add(a);mesh.vertices.Add(b);mesh.vertices.Add(c);mesh.vertices.Add(d);for(int i=0;i<4;i++){mesh.normals.Add(normal);mesh.colors.Add(shape.color);}mesh.triangles.Add(first);mesh.triangles.Add(first+1);mesh.triangles.Add(first+2);mesh.triangles.Add(first);mesh.triangles.Add(first+2);mesh.triangles.Add(first+3);
        }
        static void Box(VehicleMeshData062 m,VehicleShape062 s,bool wedge) {
            // For a wedge, the top face narrows to half the clamped taper: taper 0.6 puts the top
            // corners at x=±0.3. The top also stops at z=0.12, which slopes the +z face.
            float topX=wedge?Mathf.Clamp(s.taper,.1f,1)*.5f:.5f,topZ=wedge?.12f:.5f; var p=new[]{V(-.5f,-.5f,-.5f),V(.5f,-.5f,-.5f),V(.5f,-.5f,.5f),V(-.5f,-.5f,.5f),V(-topX,.5f,-.5f),V(topX,.5f,-.5f),V(topX,.5f,topZ),V(-topX,.5f,topZ)};
            // Each face passes an axis as its outward hint, so Quad fixes the winding whatever
            // order the corners are listed in.
            Quad(m,s,p[0],p[3],p[2],p[1],V(0,-1,0));Quad(m,s,p[4],p[5],p[6],p[7],V(0,1,0));Quad(m,s,p[0],p[1],p[5],p[4],V(0,0,-1));Quad(m,s,p[3],p[7],p[6],p[2],V(0,0,1));Quad(m,s,p[0],p[4],p[7],p[3],V(-1,0,0));Quad(m,s,p[1],p[2],p[6],p[5],V(1,0,0));
        }
        static void Cylinder(VehicleMeshData062 m,VehicleShape062 s,bool ring) {
            // Sides are clamped to 6..16. Taper is the inner radius fraction for rings, clamped to
            // 0.1..0.94. Corner points lie on a radius-0.5 circle in the XZ plane.
            int sides=Mathf.Clamp(s.sides,6,16); float taper=Mathf.Clamp(s.taper,.1f,.94f); var ring1=new VehicleVector062[sides];for(int i=0;i<sides;i++){double a=i*Math.PI*2/sides;ring1[i]=V((float)Math.Cos(a)*.5f,0,(float)Math.Sin(a)*.5f);}
            // The side normal hint is the direction of the edge's midpoint from the axis.
            for(int i=0;i<sides;i++){var a=ring1[i];var b=ring1[(i+1)%sides];VehicleVector062 normal=(a+b).Normalized;
             Quad(m,s,a+V(0,-.5f,0),b+V(0,-.5f,0),b+V(0,.5f,0),a+V(0,.5f,0),normal);
             // A ring adds an inward-facing inner wall plus annular top and bottom faces instead
             // of solid caps.
             if(ring){Quad(m,s,a*taper+V(0,-.5f,0),a*taper+V(0,.5f,0),b*taper+V(0,.5f,0),b*taper+V(0,-.5f,0),normal*-1);Quad(m,s,a+V(0,.5f,0),b+V(0,.5f,0),b*taper+V(0,.5f,0),a*taper+V(0,.5f,0),V(0,1,0));Quad(m,s,a+V(0,-.5f,0),a*taper+V(0,-.5f,0),b*taper+V(0,-.5f,0),b+V(0,-.5f,0),V(0,-1,0));}
             else{Triangle(m,s,V(0,.5f,0),a+V(0,.5f,0),b+V(0,.5f,0),V(0,1,0));Triangle(m,s,V(0,-.5f,0),b+V(0,-.5f,0),a+V(0,-.5f,0),V(0,-1,0));}}
        }
        /// <summary>
        /// Extrudes an octagon with cut corners in XY along Z through four stations (-0.5, -0.34,
        /// 0.26, 0.5), scaling it by widths at each station. It adds three rows of quads, then fan
        /// caps at both ends. A hull keeps full height and tapers only in x. Any other kind scales
        /// both ends in x and y: taper 0.5 gives ends half as wide and half as tall.
        /// </summary>
        static void Rounded(VehicleMeshData062 m,VehicleShape062 s,bool hull){ float corner=hull?.28f:.2f;var ring=new VehicleVector062[]{V(-.5f+corner,-.5f,0),V(.5f-corner,-.5f,0),V(.5f,-.5f+corner,0),V(.5f,.5f-corner,0),V(.5f-corner,.5f,0),V(-.5f+corner,.5f,0),V(-.5f,.5f-corner,0),V(-.5f,-.5f+corner,0)};float endWidth=Mathf.Clamp(s.taper,.06f,.99f); float[] z={-.5f,-.34f,.26f,.5f};float[] widths=hull?new[]{.68f,1,.88f,endWidth}:new[]{endWidth,1,1,endWidth};VehicleVector062 Shape(VehicleVector062 v,int r)=>V(v.x*widths[r],v.y*(hull?1:widths[r]),z[r]);for(int row=0;row<3;row++)for(int i=0;i<ring.Length;i++){var a=ring[i];var b=ring[(i+1)%ring.Length];Quad(m,s,Shape(a,row),Shape(b,row),Shape(b,row+1),Shape(a,row+1),(a+b).Normalized);}for(int i=0;i<ring.Length;i++){var a=ring[i];var b=ring[(i+1)%ring.Length];Triangle(m,s,V(0,0,-.5f),V(a.x*widths[0],a.y*(hull?1:widths[0]),-.5f),V(b.x*widths[0],b.y*(hull?1:widths[0]),-.5f),V(0,0,-1));Triangle(m,s,V(0,0,.5f),V(a.x*widths[3],a.y*(hull?1:widths[3]),.5f),V(b.x*widths[3],b.y*(hull?1:widths[3]),.5f),V(0,0,1));} }
        /// <summary>
        /// The planform is a hexagon in XZ. Sweep pulls the tip corners back to z=0.5-sweep while
        /// the centre stays at 0.5: sweep 0.3 puts the tips at 0.2. Each edge is extruded over y
        /// ±0.5, with the edge turned 90° as its outward hint, and caps are fanned from the centre.
        /// </summary>
        static void Wing(VehicleMeshData062 m,VehicleShape062 s){float sw=Mathf.Clamp(s.sweep,0,.7f);var ring=new VehicleVector062[]{V(-.5f,0,-.5f),V(-.5f,0,.5f-sw),V(-.1f,0,.5f),V(.1f,0,.5f),V(.5f,0,.5f-sw),V(.5f,0,-.5f)};for(int i=0;i<ring.Length;i++){var a=ring[i];var b=ring[(i+1)%ring.Length];VehicleVector062 edge=b-a;VehicleVector062 outward=V(-edge.z,0,edge.x);Quad(m,s,a+V(0,-.5f,0),b+V(0,-.5f,0),b+V(0,.5f,0),a+V(0,.5f,0),outward);Triangle(m,s,V(0,.5f,0),a+V(0,.5f,0),b+V(0,.5f,0),V(0,1,0));Triangle(m,s,V(0,-.5f,0),a+V(0,-.5f,0),b+V(0,-.5f,0),V(0,-1,0));}}
        /// <summary>
        /// Any kind not listed falls through to Rounded, and only Hull gets the hull profile. The
        /// result stays in node-local space.
        /// </summary>
        public static VehicleMeshData062 BuildNode(VehicleNode062 node){var mesh=new VehicleMeshData062();foreach(var s in node.parts){if(s.kind==VehicleShapeKind062.Box||s.kind==VehicleShapeKind062.Wedge)Box(mesh,s,s.kind==VehicleShapeKind062.Wedge);
         else if(s.kind==VehicleShapeKind062.Cylinder||s.kind==VehicleShapeKind062.Ring)Cylinder(mesh,s,s.kind==VehicleShapeKind062.Ring);
         else if(s.kind==VehicleShapeKind062.Wing)Wing(mesh,s);else Rounded(mesh,s,s.kind==VehicleShapeKind062.Hull);}return mesh;}
        /// <summary>
        /// Applies each node's rotation and then its position, moving up to the parent until the
        /// index goes negative. An out-of-range parent or a chain deeper than 48, as a cycle would
        /// make, throws.
        /// </summary>
        public static VehicleVector062 WorldPoint(VehiclePlan062 plan,int node,VehicleVector062 point){int depth=0;while(node>=0){if(node>=plan.nodes.Count||++depth>48)throw new InvalidOperationException("Invalid vehicle rig hierarchy.");var chain=plan.nodes[node];point=VehicleVector062.Rotate(point,chain.rotation)+chain.position;node=chain.parent;}return point;}
        /// <summary>
        /// Builds every node's full mesh just to measure it. With no vertices, minimum and maximum
        /// stay at their start extremes.
        /// </summary>
        public static VehicleBounds062 Bounds(VehiclePlan062 plan){var b=new VehicleBounds062{minimum=V(float.MaxValue,float.MaxValue,float.MaxValue),maximum=V(float.MinValue,float.MinValue,float.MinValue)};for(int n=0;n<plan.nodes.Count;n++){var mesh=BuildNode(plan.nodes[n]);foreach(var v in mesh.vertices){var p=WorldPoint(plan,n,v);b.minimum=V(Math.Min(b.minimum.x,p.x),Math.Min(b.minimum.y,p.y),Math.Min(b.minimum.z,p.z));b.maximum=V(Math.Max(b.maximum.x,p.x),Math.Max(b.maximum.y,p.y),Math.Max(b.maximum.z,p.z));}}return b;}
    }
    public static class VehicleMotion062 {
        /// <summary>
        /// Phase is in radians and wraps into [0, 2π), with one stride making one full cycle:
        /// stride 2 and distance 0.5 add π/2. A non-finite distance, one outside 0..4, or a stride
        /// of 0.01 or less returns the phase unchanged.
        /// </summary>
        public static float Advance(float phase,float distance,float stride){ if(float.IsNaN(distance)||float.IsInfinity(distance)||distance<0||distance>4||stride<=.01f)return phase; float next=(phase+distance*Mathf.PI*2/stride)%(Mathf.PI*2);return next<0?next+Mathf.PI*2:next; }
        /// <summary>
        /// The roll angle is arc length over radius, in degrees: distance 0.5 over radius 0.25
        /// gives 2 rad, about 114.6°.
        /// </summary>
        public static float WheelDegrees(float distance,float radius)=>float.IsNaN(distance)||float.IsInfinity(distance)||distance<0||distance>4||radius<.02f?0:distance/radius*Mathf.Rad2Deg;
        public static HorseLegPose062 HorseLeg(int limb,float phase,bool moving,float speed,float fatigue,float motion) {
            if(!moving||motion<=0||limb<0||limb>3) return default;
            // Gallop blends from 0 at speed 0.8 to 1 at speed 1.7. Offsets are in units of π: the
            // walk offsets give each leg its own quarter of the cycle, while at a gallop legs 0
            // and 3 move together against legs 1 and 2.
            float gallop=Mathf.Clamp01((speed-.8f)/.9f); float sideOffset=limb==0?.5f:limb==1?0:limb==2?1.5f:1;
            float strideOffset=limb==0||limb==3?0:1;
            // Lift is nonzero only while the sine, delayed by 0.35 rad, is negative, so the knee
            // bends for half the cycle.
            double a=phase+(sideOffset*(1-gallop)+strideOffset*gallop)*Math.PI;float swing=(float)Math.Sin(a);float lift=Mathf.Max(0,-(float)Math.Sin(a-.35));
            // Fatigue is clamped to 0..100 and cuts effort by up to 30%.
            float effort=Mathf.Clamp01(motion)*(1-Mathf.Clamp(fatigue,0,100)*.003f);
            // Hip swing grows from ±19° at a walk to ±30° at a full gallop. Even legs bend the
            // knee positive, odd legs negative.
            return new HorseLegPose062 { hip=swing*(19+gallop*11)*effort,knee=lift*(limb%2==0?34:-28)*effort };
        }
    }
    public sealed class VehicleTrail062 {
        /// <summary>
        /// A 128-slot ring buffer: next is the slot to write, and count is how many slots hold
        /// points.
        /// </summary>
        readonly VehicleVector062[] points=new VehicleVector062[128]; int next,count;
        public int Count=>count;
        /// <summary>
        /// Moves under 0.045 are ignored. A jump over 4 clears the history, so the trail never
        /// bridges the gap, and the new point becomes the first entry.
        /// </summary>
        public void Push(float x,float y,float z){var p=new VehicleVector062(x,y,z);if(count>0){var last=points[(next+points.Length-1)%points.Length];float distance=(p-last).Length;if(distance<.045f)return;if(distance>4){count=next=0;}}points[next]=p;next=(next+1)%points.Length;count=Math.Min(points.Length,count+1);}
        public bool Sample(float behind,out VehicleVector062 point,out float heading) {
            point=default;heading=0;if(count<2||behind<0||float.IsNaN(behind)||float.IsInfinity(behind))return false;
            var newest=points[(next+points.Length-1)%points.Length];
            // Walks from the newest point backwards, subtracting each segment's length until the
            // remaining distance fits. For segments of 1 and 2 with behind 1.5, it lands a quarter
            // of the way along the second segment. Heading is atan2(x, z) in degrees from the
            // older point toward the newer, 0 along +z. Asking for more than the trail's length
            // returns false.
            for(int i=1;i<count;i++){var older=points[(next+points.Length-1-i)%points.Length];var segment=newest-older;float length=segment.Length;if(length>0.00001f&&behind<=length){point=newest+(older-newest)*(behind/length);heading=(float)(Math.Atan2(segment.x,segment.z)*180/Math.PI);return true;}behind-=length;newest=older;}
            return false;
        }
    }
    public sealed class VehiclePreviewRig062:MonoBehaviour { GameObject stage;RenderTexture texture;Transform subject;Camera previewCamera;bool rotate;
        public void Initialize(GameObject model,UnityEngine.UI.RawImage output,bool motion){
            // The model must have a parent. That whole parent object becomes the stage, which is
            // moved to layer 29 and destroyed with this rig.
            stage=model.transform.parent.gameObject;subject=model.transform;rotate=motion;
            foreach(var transform in stage.GetComponentsInChildren<Transform>(true))transform.gameObject.layer=29;
            var cameraObject=new GameObject("Vehicle catalogue camera");cameraObject.transform.SetParent(stage.transform,false);
            previewCamera=cameraObject.AddComponent<Camera>();previewCamera.cullingMask=1<<29;
            previewCamera.clearFlags=CameraClearFlags.SolidColor;previewCamera.backgroundColor=new Color32(25,51,43,255);
            previewCamera.orthographic=true;previewCamera.nearClipPlane=.01f;previewCamera.farClipPlane=100;
            // Bounds cover all of the model's renderers, falling back to a unit box at the model
            // when there are none. The radius is at least 0.5.
            var bounds=new Bounds(model.transform.position,Vector3.one);bool first=true;foreach(var r in model.GetComponentsInChildren<Renderer>()){if(first){bounds=r.bounds;first=false;}else bounds.Encapsulate(r.bounds);}float size=Mathf.Max(.5f,bounds.extents.magnitude);
            // The camera sits 3 radii out along the (1, 0.6, 1) diagonal, with an orthographic
            // size 5% larger than the radius so the model fits.
            previewCamera.orthographicSize=size*1.05f;previewCamera.transform.position=bounds.center+new Vector3(1,.6f,1).normalized*size*3;previewCamera.transform.LookAt(bounds.center);
            var light=new GameObject("Vehicle catalogue light");light.transform.SetParent(stage.transform,false);var source=light.AddComponent<Light>();source.type=LightType.Directional;source.intensity=1.1f;source.cullingMask=1<<29;light.transform.rotation=Quaternion.Euler(40,-30,0);
            texture=new RenderTexture(640,420,16){name="Vehicle catalogue preview"};texture.Create();previewCamera.targetTexture=texture;output.texture=texture;
        }
        /// <summary>
        /// Uses unscaled time, so the turn at 13°/s continues while the game is paused.
        /// </summary>
        void Update(){ if(rotate&&subject!=null)subject.Rotate(Vector3.up,Time.unscaledDeltaTime*13,Space.Self); }
        /// <summary>
        /// Destroying the stage also removes the model, camera and light. The texture is released
        /// before it is destroyed.
        /// </summary>
        void OnDestroy(){if(stage!=null)Destroy(stage);if(texture!=null){texture.Release();Destroy(texture);}}
    }
}
