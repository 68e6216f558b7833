/*
 * Builds the 3D geometry and materials that show buildings, transport stops and generated
 * inhabitants, and appends scenery pieces into shared surface meshes. DrawCatalogStructure is the
 * entry point for catalog buildings: it tries era, modern and distinct geometry first, then
 * assembles a generic building from box parts chosen by the catalog entry's group and style. When
 * ProceduralCraft is on, each building's nonzero proceduralShape seeds System.Random, so its size,
 * roof and orientation vary but repeat identically on every redraw. SceneryPart copies cached
 * source mesh data into a caller's SurfaceMesh, and SurfaceMaterial tags named parts with a
 * surface kind and caches one material per colour and kind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
public partial class DorteRelGame : MonoBehaviour
{
    /// <summary>
    /// Footing is centred at lift+.05 with height .1, so the walls start at lift+.1 and the roof
    /// sits .05 above the wall top; entry and windows are at -d*.51, just in front of the wall face
    /// at -d*.5.
    /// </summary>
    void StructureShell(Transform t,float w,float d,float h, float lift, Color32 wall, Color32 roof, int form = 1){StructurePart(t,"Footing",0,lift+.05f,0,w+.08f,.1f,d+.08f,C(111,113,106));StructurePart(t,"Walls",0,lift+.1f+h*.5f,0,w,h,d,wall);StructureRoof(t,w,d,lift+h+.15f,roof,form);StructurePart(t,"Entry",0,lift+.1f+h*.31f,-d*.51f,w*.27f,h*.62f,.025f,C(69,49,39));for(int s=-1;s<=1;s+=2)StructurePart(t,"Window",s*w*.32f,lift+.1f+h*.65f,-d*.51f,w*.15f,h*.18f,.027f,C(78,119,133));}
    /// <summary>
    /// Four posts at ±43% of width and depth, centred at h/2 so each stands on y=0 and reaches
    /// height h.
    /// </summary>
    void StructurePosts(Transform t,float w,float d,float h,Color32 c){for(int x=-1;x<=1;x+=2)for(int z=-1;z<=1;z+=2)StructurePart(t,"Post",x*w*.43f,h*.5f,z*d*.43f,.08f,h,.08f,c);}
    /// <summary>
    /// Returns false only when the tool has no catalog entry and is neither 45 nor 46, so the
    /// caller can fall back to other drawing; every other path builds geometry under o and returns
    /// true.
    /// </summary>
    bool DrawCatalogStructure(GameObject o,Hut h)
    {
        var t=o.transform;
        // Tool 194 is handled before the catalog lookup and gets a single white block named with
        // the "Asset " prefix, which SurfaceMaterial and SceneryMesh treat as imported scenery.
        if(h.catalogTool==194){Block(t,"Asset Quarry",new Vector3(0,.44f,0),new Vector3(.94f,.88f,.85f),C(255,255,255));return true;}
        var d=StructureCatalog.Get((Tool)h.catalogTool);
        if(d==null)
        {
            // The kiln built by EngineeringArt is moved to the origin so the kiln stands alone at
            // the centre of the tile.
            if(h.catalogTool==45){EngineeringArt(o,h);var kiln=t.Find("Clay kiln");if(kiln!=null)kiln.localPosition=Vector3.zero;StyleStandaloneStructure(t,h);return true;}
            // The stall is its own child transform, so its parts are positioned relative to the
            // stall rather than directly under t.
            if(h.catalogTool==46){var stall=new GameObject("Trading stall").transform;stall.SetParent(t,false);StructurePart(stall,"Counter",0,.25f,0,.8f,.5f,.55f,C(132,93,55));StructurePosts(stall,.94f,.85f,1.05f,C(105,76,48));StructureRoof(stall,1,.9f,1.05f,C(102,151,118),1);StyleStandaloneStructure(t,h);if(h.kiln)EngineeringArt(o,h);return true;}
            return false;
        }
        // Prefer concrete era geometry for named traditional buildings before
        // falling back to generic catalog forms.
        if(DrawEraStructure(t,h))return true;
        // Modern and distinct forms take precedence over the generic style table below; the
        // distinct path still gets standalone styling, but the era and modern paths return without
        // it.
        if(DrawModernStructure(t,h))return true;
        if(DrawDistinctBuilding(t,d)){StyleStandaloneStructure(t,h);return true;}
        int style=d.style, group=d.group;
        Color32 timber=C(121,87,55),stone=C(133,136,129),warm=C(187,161,100),brick=C(173,103,72),dark=C(79,65,53),water=C(79,145,169);
        // The wall colour cycles with style%4; for example style 5 gives index 1, the warm colour.
        Color32 wall=new []{brick,warm,timber,stone}[style%4];
        // The roof index uses (style/2)%4, so consecutive style pairs share a roof; style 5 gives
        // index 2, also warm.
        Color32 roof=new []{dark,C(137,81,57),warm,C(103,130,113)}[(style/2)%4];
        // Worked example for style 5: w=.72+1*.065=.785, dp=.76+(5/4%3)*.09=.85, and hh uses
        // style%3=2 steps of .18 above .58.
        float w=.72f+(style%4)*.065f, dp=.76f+(style/4%3)*.09f, hh=.58f+(style%3)*.18f;
        int roofForm=style%3;
        if(world.ProceduralCraft&&h.proceduralShape>0)
        {
            // The seed mixes proceduralShape with the style, so two catalog entries with different
            // styles vary differently even for the same shape value. The order of the random draws
            // below fixes each building's look, so reordering them changes every existing
            // building.
            var r=new System.Random(h.proceduralShape+d.style*17);
            // Width and depth are scaled into [.86, 1.13) and height into [.8, 1.2).
            w*=.86f+(float)r.NextDouble()*.27f;dp*=.86f+(float)r.NextDouble()*.27f;hh*=.8f+(float)r.NextDouble()*.4f;
            roofForm=r.Next(3);
            // The roof becomes either the table colour, a darkened copy of it, or the wall colour.
            roof=new []{roof,Dark(roof,.84f),wall}[r.Next(3)];
        }
        // Any group without its own case, including group 4, falls to the default landmark branch.
        switch(group)
        {
        case 1: // residence variants
            // Styles divisible by 3 draw an open post shelter, with roof form 0 promoted to 1. The
            // other residences use a closed shell, and style 6 is raised .14 on its footing.
            if(style%3==0){StructurePosts(t,w,dp,.78f,timber);StructureRoof(t,w,dp,.79f,roof,roofForm==0?1:roofForm);StructurePart(t,"Sleeping platform",0,.09f,0,w*.7f,.13f,dp*.65f,warm);}else StructureShell(t,w,dp,hh,style==6?.14f:0,wall,roof,style%3);
            break;
        case 2: // public building variants
            if(style==3){StructurePosts(t,w,dp,.35f,timber);StructureShell(t,w,dp,hh,.35f,wall,roof,1);}
            else if(style==4){StructureShell(t,w*.62f,dp,hh,0,wall,roof,0);StructurePart(t,"Courtyard wall",.41f,.22f,0,.12f,.44f,dp,stone);StructurePart(t,"Courtyard floor",.23f,.05f,0,.45f,.1f,dp,warm);}
            else {StructureShell(t,w,dp,hh,0,wall,roof,roofForm);if(style>=10){StructurePart(t,"Upper story",0,hh+.2f,0,w*.72f,.4f,dp*.7f,wall);StructureRoof(t,w*.76f,dp*.75f,hh+.45f,roof,1);}}
            break;
        case 3: // craft and service variants
            StructureShell(t,w,dp,hh,0,wall,roof,roofForm);
            StructurePart(t,"Work counter",0,.26f,-dp*.43f,w*.76f,.23f,.27f,timber);
            // Styles 0, 2, 6 and 7 get a chimney and a furnace opening; all other craft styles get
            // a sign above the front face instead.
            if(style==0||style==2||style==6||style==7)
            {
                StructurePart(t,"Chimney",w*.25f,hh+.33f,dp*.25f,.19f,.55f,.2f,brick);
                StructurePart(t,"Furnace mouth",w*.25f,.24f,-dp*.53f,.18f,.2f,.03f,dark);
            }
            else StructurePart(t,"Workshop sign",0,hh+.04f,-dp*.57f,w*.52f,.12f,.055f,roof);
            break;
        case 5: // enclosures and farms
            if(style==4||style==8)
            {
                // Each loop pass places one fence on the x side and one on the z side, giving four
                // sides of a .9 square pen.
                for(int s=-1;s<=1;s+=2){StructurePart(t,"Fence",s*.45f,.21f,0,.055f,.4f,.9f,timber);StructurePart(t,"Fence",0,.21f,s*.45f,.9f,.4f,.055f,timber);}
                for(int i=-1;i<=1;i++)StructurePart(t,"Pen fixture",i*.23f,.1f,0,.13f,.2f,.14f,style==8?warm:stone);
            }
            else if(style==6)
            {
                StructurePosts(t,w,dp,.65f,timber);
                StructurePart(t,"Glass enclosure",0,.34f,0,w,.63f,dp,C(131,185,161));
                StructureRoof(t,w,dp,.68f,C(151,198,181),1);
            }
            else{StructureShell(t,w,dp,hh,style==0?.16f:0,wall,roof,style==1?1:roofForm);if(style==0||style==10)StructurePart(t,"Grain silo",.35f,.47f,.2f,.28f,.94f,.28f,warm);}
            break;
        case 6: // civic variants
            if(style==11)
            {
                StructurePart(t,"Plinth",0,.12f,0,.9f,.24f,.9f,stone);
                StructurePart(t,"Monument",0,.7f,0,.3f,1.1f,.3f,wall);
                StructurePart(t,"Cap",0,1.3f,0,.42f,.13f,.42f,roof);
            }
            else
            {
                // Civic buildings ignore the per-style w and dp and always use a fixed .95 by .88
                // stone shell; only the height varies, by style%3.
                StructureShell(t,.95f,.88f,.65f+style%3*.13f,0,stone,roof,roofForm);
                for(int s=-1;s<=1;s+=2)StructurePart(t,"Front column",s*.39f,.42f,-.48f,.09f,.84f,.09f,wall);
                StructurePart(t,"Lintel",0,.85f,-.48f,.92f,.12f,.14f,wall);
            }
            break;
        case 7: // defensive variants
            if(style==5||style==6)
            {
                // Even indices (-2, 0, 2) get .13 extra height and odd ones (-1, 1) do not,
                // because i%2 is -1 or 1 for them; this alternates tall and short segments.
                for(int i=-2;i<=2;i++)StructurePart(t,"Wall segment",i*.18f,.39f,0,.17f,.78f+(i%2==0?.13f:0),.22f,style==5?timber:stone);
            }
            else if(style==1||style==8)
            {
                for(int s=-1;s<=1;s+=2)StructurePart(t,"Gate tower",s*.34f,.55f,0,.29f,1.1f,.6f,stone);
                StructurePart(t,"Gate lintel",0,.91f,0,.62f,.22f,.32f,stone);
            }
            else
            {
                // The tower height rises by style%4 steps above .85, and the parapet and
                // battlements are placed relative to that top.
                float th=.85f+style%4*.2f;
                StructurePart(t,"Tower",0,th*.5f,0,w*.76f,th,dp*.76f,stone);
                StructurePart(t,"Parapet",0,th,0,w,.14f,dp,timber);
                for(int x=-1;x<=1;x+=2)for(int z=-1;z<=1;z+=2)StructurePart(t,"Battlement",x*w*.4f,th+.14f,z*dp*.4f,.14f,.22f,.14f,stone);
                StructurePart(t,"Entry",0,.27f,-dp*.39f,.18f,.45f,.025f,dark);
            }
            break;
        case 8: // water and transport variants
            if(style==0||style==5)
            {
                StructurePart(t,"Basin",0,.12f,0,.85f,.24f,.85f,stone);
                StructurePart(t,"Water",0,.25f,0,.65f,.04f,.65f,water);
                if(style==0){StructurePosts(t,.8f,.8f,.86f,timber);StructureRoof(t,.82f,.82f,.88f,roof,1);}
            }
            else if(style==1||style==10)
            {
                // Style 1 tints the raised block with water colour and style 10 with the warm
                // colour; both sit on posts under a roof at 1.35.
                StructurePosts(t,.65f,.65f,.98f,timber);StructurePart(t,"Tank or beacon",0,1.1f,0,.57f,.46f,.57f,style==1?water:warm);StructureRoof(t,.63f,.63f,1.35f,roof,roofForm);
            }
            else if(style==2||style==8)
            {
                for(int s=-1;s<=1;s+=2)StructurePart(t,"Pier",s*.34f,.29f,0,.22f,.58f,.43f,stone);
                StructurePart(t,"Span",0,.59f,0,1,.19f,.48f,style==2?stone:timber);
            }
            else
            {
                StructureShell(t,w,dp,hh,0,wall,roof,roofForm);
                if(style==3)StructurePart(t,"Wheel",.49f,.39f,0,.13f,.75f,.75f,timber);
            }
            break;
        case 9: // cultivation and production variants
            StructureShell(t,.94f,.9f,hh,0,stone,roof,roofForm);
            // The number of stacks is 1+style%3, spaced .25 apart from x=-.31; style 5, for
            // example, gives three stacks at -.31, -.06 and .19.
            for(int i=0;i<1+style%3;i++)StructurePart(t,"Stack",-.31f+i*.25f,hh+.37f,.24f,.15f,.62f+style%2*.15f,.15f,brick);
            StructurePart(t,"Loading bay",0,.22f,-.46f,.44f,.36f,.06f,dark);
            break;
        default: // landmark and roadside variants
            if(style==1||style==3||style==10)
            {
                StructurePart(t,"Paved base",0,.08f,0,.98f,.16f,.98f,stone);
                StructurePart(t,"Central feature",0,.32f,0,.3f,.48f,.3f,style==1?water:wall);
            }
            else if(style==6||style==7||style==8){StructureShell(t,.52f,.55f,1.15f,0,stone,roof,roofForm);StructurePart(t,"Crown",0,1.45f,0,.68f,.15f,.68f,wall);}
            else {StructurePosts(t,.9f,.85f,.85f,stone);StructureRoof(t,.9f,.85f,.88f,roof,roofForm);StructurePart(t,"Platform",0,.09f,0,.95f,.18f,.9f,wall);}
            break;
        }
        // All generic forms reach these shared steps; the kiln and market additions are drawn
        // after standalone styling.
        AddBuildingIdentity(t,d);
        StyleStandaloneStructure(t,h);
        if(h.kiln)EngineeringArt(o,h);
        // The market stall is offset to the front-right corner, at .45 and -.4, so it sits beside
        // the main building rather than inside it.
        if(h.market){var stall=new GameObject("Trading stall").transform;stall.SetParent(t,false);stall.localPosition=new Vector3(.45f,0,-.4f);StructurePart(stall,"Counter",0,.23f,0,.48f,.46f,.33f,timber);StructurePosts(stall,.55f,.52f,.72f,timber);StructureRoof(stall,.58f,.56f,.74f,C(102,151,118),0);}
        return true;
    }
    /// <summary>
    /// Only 1x1 buildings with ProceduralCraft on and a nonzero shape are varied. The scale is
    /// multiplied into the current localScale, so each call compounds on earlier ones. Axis factors
    /// fall in [.83,1.17), [.84,1.24) and [.85,1.15). Rotation is a quarter turn per
    /// proceduralShape%4; for example, a shape of 7 gives 270 degrees.
    /// </summary>
    void StyleStandaloneStructure(Transform t, Hut h)
    {
        if(h.footprintWidth > 1 || h.footprintDepth > 1) return;
        if(!world.ProceduralCraft||h.proceduralShape==0)return;
        var r=new System.Random(h.proceduralShape);
        t.localScale=Vector3.Scale(t.localScale,new Vector3(.83f+(float)r.NextDouble()*.34f,.84f+(float)r.NextDouble()*.4f,.85f+(float)r.NextDouble()*.3f));
        t.localRotation=Quaternion.Euler(0,h.proceduralShape%4*90,0);
    }
    /// <summary>
    /// Falls back to StyleAnatomy unless a Torso, a Head and at least four limb transforms exist.
    /// The seed combines lineage, world seed and generation, so the same lineage and generation in
    /// one world always draw the same hair height.
    /// </summary>
    void StyleGeneratedHuman(ActorView a,LifeDesign d,Person p)
    {
        d.NormalizeAnatomy();
        var torso=a.body.Find("Torso");var head=a.body.Find("Head");
        if(torso==null||head==null||a.legs.Count<4){StyleAnatomy(a,d);return;}
        var r=new System.Random(d.lineage*7919+world.seed*397+d.evolutionGeneration*101);
        var skins=new []{C(185,133,100),C(124,87,67),C(212,170,125),C(140,166,119),C(125,150,174),C(166,126,162),C(202,191,165)};
        // The skin colour is picked by d.color modulo the seven palette entries.
        a.skin=skins[d.color%skins.Length];
        float hip=.56f*d.legLength,chest=.47f*d.bodyHeight;
        torso.localScale=new Vector3(.37f*d.bodyWidth,chest,.22f*d.bodyLength);torso.localPosition=new Vector3(0,hip+chest*.5f,0);
        float top=hip+chest;
        // The value passed is the gap between the target head height (torso top + neck +
        // .17*headSize) and the head's current local y.
        StretchHead(a,top+d.neckHeight+.17f*d.headSize-head.localPosition.y,d.headSize);
        head.GetComponent<Renderer>().sharedMaterial=Mat(a.skin);
        var hair=a.body.Find("Hair");if(hair!=null){hair.localScale=new Vector3(.35f*d.headSize,.07f*d.headSize*(.7f+(float)r.NextDouble()*1.5f),.35f*d.headSize);hair.GetComponent<Renderer>().sharedMaterial=Mat(Dark(a.skin,.45f));}
        Block(a.body,"Neck extension",new Vector3(0,top+d.neckHeight*.5f,0),new Vector3(.13f*d.headSize,.06f+d.neckHeight,.13f*d.headSize),a.skin);
        for(int i=0;i<4;i++)
        {
            // Entries 0 and 1 go on the -x side and 2 and 3 on the +x side. Even entries are
            // placed at hip height under the torso; odd entries sit at shoulder height just
            // outside the torso's half-width.
            var m=a.legs[i];bool lower=i%2==1;float side=i<2?-1:1;
            m.localPosition=new Vector3(side*(lower?torso.localScale.x*.5f+.065f:.1f*d.bodyWidth),lower?top-.04f:hip,0);
            m.localScale=new Vector3(d.limbs,lower?(.85f+d.legLength*.15f)*d.bodyHeight:d.legLength,d.limbs);
            var visual=m.Find("Limb");if(visual!=null)visual.GetComponent<Renderer>().sharedMaterial=Mat(a.skin);
        }
        // additions is a bit set: 2 adds ears, 1 adds horns and 4 adds wings. For example, a value
        // of 5 draws horns and wings.
        if((d.additions&2)!=0)for(int s=-1;s<=1;s+=2)Block(a.body,"Ear",head.localPosition+new Vector3(s*.18f*d.headSize,.015f,0),new Vector3(.075f,.13f,.075f)*d.headSize,a.skin);
        if((d.additions&1)!=0)for(int s=-1;s<=1;s+=2)Block(a.body,"Horn",head.localPosition+new Vector3(s*.1f*d.headSize,.22f*d.headSize,0),new Vector3(.065f,.19f,.08f)*d.headSize,C(205,187,151));
        if((d.additions&4)!=0)for(int s=-1;s<=1;s+=2)Block(a.body,"Wing",torso.localPosition+new Vector3(s*.23f*d.bodyWidth,.06f,.13f),new Vector3(.28f*d.wingSize,.09f,.39f*d.wingSize),Dark(a.skin,.7f));

        torso.GetComponent<Renderer>().sharedMaterial=Mat(a.skin);
    }
    /// <summary>
    /// Returns a label suffix for the placement UI, or an empty string when there is no world,
    /// probability is off, or the tool is CustomLife. Human uses the procedural humans flag and
    /// other life tools use the animals flag.
    /// </summary>
    string PlacementMode(Tool t){if(world==null||!world.ProbabilityOn||t==Tool.CustomLife)return "";if(WorldState.IsLifeTool(t))return(t==Tool.Human?world.probability.proceduralHumans:world.probability.proceduralAnimals)?" · Procedural":" · Library";if(t==Tool.Hut||WorldState.IsBuildingTool(t))return world.ProceduralCraft?" · Procedural":" · Library";return "";}
    /// <summary>
    /// Checks run in order and the first match wins. For example, "Courtyard wall" gives 2, "Door
    /// step" gives 1 through "door", and "Shelter roof" gives 3 because roof is tested before the
    /// other kinds. Names matching nothing give 0.
    /// </summary>
    int SurfaceKind(string name)
    {
        string n=name.ToLowerInvariant();
        if(n.Contains("window")||n.Contains("glass")||n.Contains("glazing")||n.Contains("headlamp"))return 5;
        if(n.Contains("metal")||n.Contains("engine")||n.Contains("steel")||n.Contains("wheel hub")||n.Contains("solar panel"))return 6;
        if(n.Contains("roof")||n.Contains("shingle"))return 3;
        if(n.Contains("wall")||n.Contains("masonry")||n.Contains("brick")||n.Contains("foundation"))return 2;
        if(n.Contains("trunk")||n.Contains("bark")||n.Contains("timber")||n.Contains("plank")||n.Contains("beam")||n.Contains("fence")||n.Contains("door"))return 1;
        if(n.Contains("leaf")||n.Contains("canopy")||n.Contains("pine")||n.Contains("shrub")||n.Contains("rock")||n.Contains("stone"))return 4;
        return 0;
    }
    Material SurfaceMaterial(Color32 c,string name)
    {
        // Names with the "Asset " prefix always take the imported scenery material, whatever the
        // colour.
        if(name.StartsWith("Asset "))return ImportedSceneryMaterial();
        int kind=SurfaceKind(name);if(kind==0)return Mat(c);
        // The cache key combines RGB and kind but not alpha, so colours that differ only in alpha
        // share one material.
        string key=c.r+","+c.g+","+c.b+","+kind;
        if(surfacePalette.TryGetValue(key,out var existing)&&existing!=null)return existing;
        // The new material is copied from the plain colour material, tagged through the
        // _SurfaceKind float, recorded in materials, and cached for later calls.
        var m=new Material(Mat(c));m.SetFloat("_SurfaceKind",kind);materials.Add(m);surfacePalette[key]=m;return m;
    }
    Mesh SceneryMesh(string name)
    {
        // The six-character "Asset " prefix is stripped before the lookup. When no imported mesh
        // is found, the full name still goes through the keyword checks below.
        if(name.StartsWith("Asset "))
        {
            var asset=ImportedSceneryMesh(name.Substring(6));
            if(asset!=null)return asset;
        }
        string n=name.ToLowerInvariant();
        if(n.Contains("pine tier"))return VillageFoliage(true);
        if(n.Contains("canopy")||n.Contains("leaf crown")||n.Contains("shrub")||n.Contains("bush")||n.Contains("flower")||n.Contains("berry"))return VillageFoliage(false);
        if(n.Contains("rock")||n.Contains("stone")||n.Contains("pebble")||n.Contains("boulder")||n.Contains("ore")||n.Contains("deposit"))return VillageFoliage(false);
        return BevelPart(name)?SharedBevel():SharedCube();
    }
    /// <summary>
    /// Appends the source mesh, scaled by size and offset by pos, to target, so many parts merge
    /// into one mesh.
    /// </summary>
    void SceneryPart(SurfaceMesh target,Vector3 pos,Vector3 size,Color32 color,string name)
    {
        bool asset=name.StartsWith("Asset ");
        // For asset parts in low-detail areas, "_LOD" is added to the name, so the imported lookup
        // receives the name with that suffix.
        if(asset&&SceneryLowDetail(pos.x,pos.z))name+="_LOD";
        var source=SceneryMesh(name);
        // Geometry arrays are cached per source mesh, because reading Mesh.vertices and the other
        // array properties returns fresh copies each time.
        if(!sceneryGeometry.TryGetValue(source,out var geometry))
        {
            geometry=new SceneryGeometry{vertices=source.vertices,normals=source.normals,colors=source.colors32,triangles=source.triangles};
            sceneryGeometry[source]=geometry;
        }
        // New triangle indices must be shifted by the vertex count already in target, or they
        // would point at earlier parts' vertices.
        int offset=target.v.Count;
        for(int i=0;i<geometry.vertices.Length;i++)
        {
            target.v.Add(pos+Vector3.Scale(geometry.vertices[i],size));
            var normal=geometry.normals.Length>i?geometry.normals[i]:Vector3.up;
            // Normals are divided by the scale on each axis, with a floor of .001 so a zero size
            // cannot divide by zero, then renormalised. This keeps lighting correct under
            // non-uniform scaling.
            target.normals.Add(new Vector3(normal.x/Mathf.Max(.001f,size.x),normal.y/Mathf.Max(.001f,size.y),normal.z/Mathf.Max(.001f,size.z)).normalized);
            var c=asset&&geometry.colors.Length>i?geometry.colors[i]:color;
            if(asset)
            {
                // greenLead measures how far green exceeds red and blue. For c=(60,120,50):
                // (120-60-6)/35 is about 1.54, clamped to 1.
                float greenLead=Mathf.Clamp01((c.g-Mathf.Max(c.r,c.b)-6)/35f);
                bool canopy=name.Contains("Broadleaf")||name.Contains("Pine")||name.Contains("Shrub")||name.Contains("Grass")||name.Contains("Flower");
                // For canopy assets, alpha carries a mask that rises with the vertex's source
                // height. With greenLead 1, a vertex at y=0 gets alpha 60 and one at y=.5 or above
                // gets 120. Other asset parts get alpha 0, and non-asset parts keep the passed
                // colour's alpha.
                byte canopyMask=canopy?(byte)Mathf.RoundToInt(greenLead*Mathf.Clamp01(geometry.vertices[i].y+.5f)*120f):(byte)0;
                c.a=canopyMask;
            }
            target.colors.Add(c);
        }
        foreach(int triangle in geometry.triangles)target.tri.Add(offset+triangle);
    }
    bool DrawTraditionalEraHome(Transform t,Hut h)
    {
        // Applies only to residential buildings of eras 3 to 9 that are not a Palace; returning
        // false lets the caller try other forms.
        if(h.themeEra<3||h.themeEra>9||!WorldState.IsResidential(h)||h.themeRole=="Palace")return false;
        // The variant depends on cell and id. For example, cell 2 and id 5 give 39%4=3, so the
        // height is .73 and the wall factor is 1.0; the factor ranges from .91 to 1.0.
        int variant=Mathf.Abs(h.cell*17+h.id)%4;
        float height=.52f+variant*.07f;
        // Era 3 is courtyard, 4 timber, 5 and 7 brick, 6 terracotta; eras 8 and 9 use the fallback
        // colours.
        bool courtyard=h.themeEra==3,timber=h.themeEra==4,brick=h.themeEra==5||h.themeEra==7,terracotta=h.themeEra==6;
        Color32 wall=courtyard?C(195,158,108):timber?C(198,167,123):brick?C(185,166,130):terracotta?C(219,207,173):C(180,151,123);
        Color32 roof=courtyard?C(164,137,83):timber?C(158,112,74):brick?C(127,104,64):C(155,77,54);
        wall=Dark(wall,.91f+variant*.03f);
        float w=brick?.67f:.82f,d=brick?.94f:.77f,hh=height;
        // Courtyard and timber homes use roof form 0 and all others use form 1. Brick homes are
        // narrower and deeper, .67 by .94.
        StructureShell(t,w,d,hh,0,wall,roof,courtyard|timber?0:1);
        if(brick||h.themeEra==8)for(int s=-1;s<=1;s+=2)StructurePart(t,"Timber frame",s*w*.43f,hh*.55f,-d*.515f,.05f,hh,.035f,C(97,71,44));
        if(brick||h.themeEra==8)StructurePart(t,"Timber lintel",0,hh*.86f,-d*.515f,w,.05f,.035f,C(97,71,44));
        if(courtyard||timber){StructurePart(t,"Courtyard wing",.35f,.27f,.18f,.19f,.54f,.45f,wall);StructurePart(t,"Courtyard parapet",-.36f,hh+.23f,0,.07f,.15f,d,wall);}
        if(terracotta){for(int s=-1;s<=1;s+=2)StructurePart(t,"Shutter",s*.29f,hh*.7f,-.405f,.08f,.18f,.035f,C(81,134,138));StructurePart(t,"Terracotta planter",.39f,.14f,-.35f,.13f,.22f,.15f,C(169,100,65));}
        if(h.themeEra>=8)StructurePart(t,"Brick chimney",.27f,hh+.43f,.22f,.13f,.5f,.14f,C(142,87,65));
        StructurePart(t,"Door step",0,.035f,-d*.57f,.29f,.07f,.17f,C(157,148,119));
        return true;
    }
    /// <summary>
    /// Kind 4 builds a horse carriage; every other kind goes to the detailed builder.
    /// </summary>
    GameObject MakeTransport(int kind) => kind==4 ? MakeHorseCarriage() : MakeDetailedTransport(kind);
    GameObject MakeTransport(TransportVehicle vehicle)=> MakeTransport062(vehicle);
    void SyncTransportVisuals()=>SyncTransportVisuals061();
    /// <summary>
    /// Draws only tools 302, 287, 285 and 286 and returns false for every other tool, so the caller
    /// continues to the distinct and generic forms.
    /// </summary>
    bool DrawModernStructure(Transform t, Hut h)
    {
        if(h.catalogTool==302)
        {
            StructurePart(t,"Transit platform",0,.04f,0,.9f,.08f,.65f,C(167,157,130));
            for(int s=-1;s<=1;s+=2)StructurePart(t,"Shelter post",s*.35f,.4f,.15f,.05f,.8f,.05f,C(82,96,82));
            StructurePart(t,"Shelter roof",0,.82f,.05f,.9f,.08f,.65f,C(63,110,92));
            StructurePart(t,"Passenger bench",0,.25f,.14f,.64f,.08f,.2f,C(147,102,57));
            StructurePart(t,"Stop sign",.38f,.67f,-.2f,.15f,.23f,.05f,C(220,181,78));
            return true;
        }
        if(h.catalogTool==287)
        {
            StructurePart(t,"Station platform",0,.06f,0,.98f,.12f,.98f,C(170,164,147));
            StructureShell(t,.62f,.45f,.46f,0,C(188,162,119),C(83,107,113),1);
            for(int s=-1;s<=1;s+=2)StructurePart(t,"Platform post",s*.4f,.35f,.32f,.045f,.7f,.045f,C(88,99,98));
            StructurePart(t,"Platform canopy",0,.72f,.32f,.98f,.08f,.35f,C(79,107,112));
            StructurePart(t,"Station name board",0,.54f,.43f,.48f,.13f,.025f,C(54,109,103));
            for(int i=-1;i<=1;i++)StructurePart(t,"Platform bench",i*.27f,.17f,.3f,.2f,.12f,.14f,C(136,94,55));
            return true;
        }
        // Tools 285 and 286 share the same shell; 286 adds the tower and apron, and 285 adds
        // laboratory windows and an observatory.
        if(h.catalogTool!=285 && h.catalogTool!=286)return false;
        bool airport=h.catalogTool==286;
        StructureShell(t,.8f,.7f,.55f,0,C(197,190,165),C(84,111,119),0);
        if(airport)
        {
            StructurePart(t,"Control tower",.25f,.8f,.18f,.18f,.8f,.18f,C(161,163,156));
            StructurePart(t,"Control glazing",.25f,1.13f,.18f,.32f,.22f,.3f,C(93,157,174));
            StructurePart(t,"Apron",0,.025f,-.3f,.94f,.04f,.35f,C(93,99,98));
        }
        else
        {
            for(int i=-1;i<=1;i++)StructurePart(t,"Laboratory windows",i*.23f,.42f,-.36f,.15f,.22f,.025f,C(103,167,177));
            StructurePart(t,"Observatory",.18f,.85f,.1f,.3f,.4f,.3f,C(143,160,154));
        }
        return true;
    }
    /// <summary>
    /// side is horizontal and perpendicular to a→b. For a=(0,0,0), b=(0,0,2) and width 1, side is
    /// (.5,0,0), giving corners (-.5,0,0), (.5,0,0), (.5,0,2) and (-.5,0,2).
    /// </summary>
    void RoadLine(SurfaceMesh mesh,Vector3 a,Vector3 b,float width,Color32 color)
    {
        Vector3 side=Vector3.Cross(Vector3.up,(b-a).normalized)*width*.5f;
        mesh.Quad(a-side,a+side,b+side,b-side,color);
    }
}
}
