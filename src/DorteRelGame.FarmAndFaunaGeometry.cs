/*
 * Builds procedural geometry for farm tiles and animals. FarmDecoration lays furrows and crop
 * stalks from a tile's growth value. SculptFauna reshapes an actor view that is already built,
 * according to its species: it moves named parts onto the single cached sphere from FaunaVolume
 * and adds extra blocks. AdultVisualHeight gives each species a target height, and FaunaBodyScale
 * turns that height into a scale factor by measuring the view's rendered bounds, so blocks that
 * SculptFauna added are counted too.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn {
public partial class DorteRelGame {
/// <summary>
/// Three furrows sit at x offsets -0.28, 0 and 0.28, and each row holds two stalks at z ±0.21.
/// </summary>
void FarmDecoration(Transform root,Vector3 p,Tile tile) {
    for (int row=0;row<3;row++) {
        float x=(row-1)*.28f;
        Block(root,"Furrow",p+new Vector3(x,.035f,0),new Vector3(.2f,.07f,.9f),C(99,70,46));
        if (tile.crop>0) {
            // Growth maps to a stage from 0 to 4. For example, crop 0.6 gives stage 2, stalks 0.32
            // tall and green grain. Only crop 1.0 or more reaches stage 4 and golden grain.
            int stage=Mathf.FloorToInt(tile.crop*4);
            float height=.12f+stage*.1f;
            for (int i=0;i<2;i++) {
                Vector3 stalk=p+new Vector3(x,.07f,(i-.5f)*.42f);
                Block(root,"Crop stalk",stalk+Vector3.up*height*.5f,new Vector3(.07f,height,.07f),C(113,151,69));
                if (stage>=2)
                    Block(root,"Grain",stalk+Vector3.up*(height+.045f),new Vector3(.14f,.14f,.13f),
                        stage>=4?C(228,190,85):C(154,177,77));
            }
        }
    }
}
// Shared, low-polygon animal volume: a coarse sphere of unit diameter.
Mesh FaunaVolume() {
    // Rings 0 to 6 run from the south pole to the north pole. Side steps through 10
    // equal slices of longitude, and side equal to 10 lands back on side 0. Every
    // point lies on a sphere of radius 0.5.
    Vector3 P(int ring, int side) {
        float latitude = -Mathf.PI * .5f + Mathf.PI * ring / 6f;
        float longitude = 2f * Mathf.PI * side / 10f;
        float horizontal = Mathf.Cos(latitude);
        return new Vector3(Mathf.Cos(longitude) * horizontal, Mathf.Sin(latitude),
            Mathf.Sin(longitude) * horizontal) * .5f;
    }
    // The mesh is built once and shared by every animal part, so it must not be edited for a
    // single animal.
    if (faunaVolume != null) return faunaVolume;
    List<Vector3> vertices=new List<Vector3>();
    List<int> tris=new List<int>();
    void Tri(Vector3 a, Vector3 b, Vector3 c) {
        // The sphere is centred at the origin, so a+b+c points outward. If the face normal points
        // inward, swapping b and c flips the winding so the face shows from outside.
        if (Vector3.Dot(Vector3.Cross(b - a, c - a), a + b + c) < 0) {
            Vector3 t=b; b=c; c=t;
        }
        // Each triangle gets its own three vertices, so RecalculateNormals gives flat, faceted
        // shading.
        int i=vertices.Count;
        vertices.Add(a);vertices.Add(b);vertices.Add(c);
        tris.Add(i);tris.Add(i+1);tris.Add(i+2);
    }
    for (int ring=0;ring<6;ring++) for (int side=0;side<10;side++) {
        Tri(P(ring,side),P(ring+1,side),P(ring+1,side+1));
        Tri(P(ring,side),P(ring+1,side+1),P(ring,side+1));
    }
    faunaVolume=new Mesh{name="Shared low polygon animal volume"};
    faunaVolume.SetVertices(vertices);
    faunaVolume.SetTriangles(tris,0);
    faunaVolume.RecalculateNormals();
    faunaVolume.RecalculateBounds();
    return faunaVolume;
}
void SculptFauna(ActorView a,Person p) {
    Transform body=a.body.Find("Body"),head=a.body.Find("Head");
    // A view without both a Body and a Head child is left unchanged.
    if (body==null||head==null) return;
    Species s=p.species;
    Vector3 bp=body.localPosition,hp=head.localPosition;
    Color32 baseColor=(Color32)body.GetComponent<Renderer>().sharedMaterial.color;
    bool bird=WorldState.Bird(s),reptile=WorldState.BodyBasis(s)==Species.Dinosaur;
    // Existing named anatomy parts share the rounded volume.
    foreach (Transform part in a.body)
        if (part.name=="Body"||part.name=="Head"||part.name=="Muzzle"||part.name=="Haunch"||
            part.name=="Shell"||part.name=="Wing"||part.name=="Camel hump")
            part.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
    // Vector3.Scale multiplies the current scale, so running this twice on one view compounds the
    // stretch. The muzzle, leg and tail sizes set below are absolute instead.
    if (!bird&&!reptile) {
        body.localScale=Vector3.Scale(body.localScale,new Vector3(1.15f,.92f,1.10f));
        foreach (Transform l in a.legs) {
            Transform f=l.Find("Foot");
            if (f!=null) f.localScale=Vector3.Scale(f.localScale,new Vector3(.9f,.75f,1.10f));
        }
    }
    // Projecting canine snout and nose.
    if (s==Species.Wolf||s==Species.Fox||s==Species.Hyena) {
        Transform muzzle=a.body.Find("Muzzle");
        if (muzzle!=null) {
            muzzle.localScale=new Vector3(.17f,.15f,.33f);
            muzzle.localPosition+=Vector3.forward*.04f;
        }
        Block(a.body,"Nose",hp+new Vector3(0,-.055f,.39f),new Vector3(.12f,.085f,.055f),
            C(39,35,31));
    }
    // Shoulder, neck and muzzle volumes for larger mammals.
    if (s==Species.Bear||s==Species.Bison)
        Block(a.body,"Shoulder",bp+new Vector3(0,.09f,.23f),new Vector3(.60f,.62f,.53f),
            baseColor)
            .GetComponent<MeshFilter>().sharedMesh=FaunaVolume();
    if (s==Species.Cow||s==Species.Horse||s==Species.Zebra) {
        Transform muzzle=a.body.Find("Muzzle");
        if (muzzle!=null) {
            muzzle.localScale=new Vector3(s==Species.Cow?.29f:.21f,.2f,.28f);
            muzzle.GetComponent<Renderer>().sharedMaterial=
                Mat(s==Species.Cow?C(155,115,102):Dark(baseColor,.65f));
        }
        if (s!=Species.Cow) Block(a.body,"Neck",hp+new Vector3(0,-.15f,-.12f),
            new Vector3(.24f,.43f,.27f),baseColor);
    }
    // Slimmer cursorial bodies and legs.
    if (s==Species.Deer||s==Species.Antelope||s==Species.Giraffe) {
        // Leg scale is set outright, replacing any earlier leg scaling.
        foreach (Transform l in a.legs) l.localScale=new Vector3(.72f,1,.72f);
        body.localScale=Vector3.Scale(body.localScale,new Vector3(.9f,.85f,1));
    }
    if (bird) {
        body.localScale=Vector3.Scale(body.localScale,new Vector3(1.10f,1.15f,1));
        foreach (Transform w in a.body)
            if (w.name=="Wing") w.localScale=Vector3.Scale(w.localScale,new Vector3(1.7f,1,1.2f));
        // Layered chicken tail feathers.
        if (s==Species.Chicken) for (int i=0;i<3;i++)
            Block(a.body,"Tail",bp+new Vector3((i-1)*.07f,.10f,-.30f),
                new Vector3(.09f,.26f,.09f),C(185,180,162)).transform.localRotation=
                Quaternion.Euler(-35,0,0);
    }
    if (reptile) {
        body.localScale=Vector3.Scale(body.localScale,new Vector3(1.10f,1.10f,1.15f));
        // Small forelimbs on both sides of the chest.
        for (int s2=-1;s2<=1;s2+=2) {
            // s2 is -1 and then 1, which mirrors one forearm to each side at x ±0.23 with opposite
            // roll.
            GameObject arm=Block(a.body,"Forearm",bp+new Vector3(s2*.23f,-.13f,.35f),
                new Vector3(.075f,.22f,.09f),Dark(baseColor,.8f));
            arm.transform.localRotation=Quaternion.Euler(-30,0,s2*15);
        }
        Transform tail=a.body.Find("Tail");
        if (tail!=null) {
            tail.localScale=new Vector3(.19f,.18f,.8f);
            tail.localPosition+=Vector3.back*.16f;
        }
        head.localScale=Vector3.Scale(head.localScale,new Vector3(1.1f,.9f,1.55f));
    }
}

/// <summary>
/// Target adult heights in world units. Species not listed fall back by body type: 0.63 for ostrich
/// and flamingo, 0.23 for other birds, 0.85 for dinosaur-based bodies and 0.42 for everything else.
/// </summary>
float AdultVisualHeight(Species s) {
    switch(s){
        case Species.Human:return .55f;
        case Species.Chicken:return .14f;
        case Species.Rabbit:return .13f;
        case Species.Turtle:return .10f;
        case Species.Fox:return .22f;
        case Species.Wolf:return .28f;
        case Species.Sheep:return .28f;
        case Species.Goat:return .30f;
        case Species.Cow:return .48f;
        case Species.Horse:
        case Species.Zebra:return .57f;
        case Species.Deer:return .55f;
        case Species.Moose:return .78f;
        case Species.Bear:return .55f;
        case Species.Boar:return .30f;
        case Species.Elephant:
        case Species.Mammoth:return 1.05f;
        case Species.Giraffe:return 1.48f;
        case Species.Rhinoceros:
        case Species.Hippopotamus:return .62f;
        case Species.Camel:return .78f;
        case Species.Brachiosaurus:
        case Species.Diplodocus:return 2.1f;
        case Species.Tyrannosaurus:return 1.35f;
        case Species.Triceratops:
        case Species.Stegosaurus:return .85f;
        case Species.Ankylosaurus:return .6f;
        default:
            if (WorldState.Bird(s))
                return s==Species.Ostrich||s==Species.Flamingo?.63f:.23f;
            return WorldState.BodyBasis(s)==Species.Dinosaur?.85f:.42f;
    }
}
float FaunaBodyScale(ActorView a,Species species){
    // Measure the mesh resting on the actual ground. The models mix
    // fixed and upward pivots, so the visible root height is not reliable.
    Renderer[] renderers=a.body.GetComponentsInChildren<Renderer>();
    // Bottom starts at 0 and top at 0.01, so the measured span always includes the root's own
    // height.
    float bottom=0,top=.01f;
    foreach(Renderer r in renderers){
        bottom=Mathf.Min(bottom,r.bounds.min.y-a.root.transform.position.y);
        top=Mathf.Max(top,r.bounds.max.y-a.root.transform.position.y);
    }
    // The span is floored at 0.1. For example, a wolf spanning 0.7 returns
    // 0.28/(0.7×InhabitantScale); multiplying by that factor brings the span times InhabitantScale
    // to 0.28.
    return AdultVisualHeight(species)/(Mathf.Max(.1f,top-bottom)*InhabitantScale);
}
}
}
