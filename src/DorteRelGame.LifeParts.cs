/*
 * Records creature edits as a list of LifePart entries and replays them onto an actor's body:
 * PartPath writes a name-based path to a rig piece, and PartTarget resolves that path again in
 * ApplyLifeParts and the picker. PartsControls, CopyLifePart and OpenPartPicker all edit the
 * shared draft.parts list and the partSelected index, then redraw through RenderWorkshop or
 * ScheduleWorkshopModel. The same class adds species-specific blocks to animals and kiln or
 * bloomery models to huts. It also draws the dock's sub-category buttons and life-page arrows,
 * which share lifeGroup and lifePage. Finally it builds the era menus that fill a new world or one
 * wizard planet with a preset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        #region Custom part parenting and animation preservation
        private Transform PartTarget(Transform root,string path){
            if(string.IsNullOrEmpty(path))return root;
            if(path.StartsWith("#")){
                foreach(var child in root.GetComponentsInChildren<Transform>(true))if(child.name=="Custom part: "+path.Substring(1))return child;
                return null;
            }
            foreach(string entry in path.Split('/')){
                if(entry.StartsWith("@")){
                    // LastIndexOf is used and split<1 rejects a segment with no colon; the name
                    // between '@' and the colon is unescaped before comparing.
                    int split=entry.LastIndexOf(':');int ordinal;
                    if(split<1||!int.TryParse(entry.Substring(split+1),out ordinal))return null;
                    string name=Uri.UnescapeDataString(entry.Substring(1,split-1));
                    Transform found=null;int seen=0;
                    // Only same-named direct children are counted, so seen reaches the ordinal
                    // only on the matching sibling.
                    foreach(Transform child in root) if(child.name==name){if(seen++==ordinal){found=child;break;}}
                    if(found==null)return null;root=found;
                }else{
                    // A numeric segment indexes children directly; a negative or too-large index
                    // fails the lookup rather than throwing.
                    int index;if(!int.TryParse(entry,out index)||index<0||index>=root.childCount)return null;
                    root=root.GetChild(index);
                }
            }
            return root;
        }

        private string PartPath(Transform root,Transform child){
            var parts=new List<string>();
            while(child!=root&&child!=null){
                // Counting only same-named siblings keeps the path stable when differently named
                // children, such as added "Custom part:" pieces, are inserted before it.
                int seen=0;for(int i=0;i<child.GetSiblingIndex();i++)if(child.parent.GetChild(i).name==child.name)seen++;
                parts.Insert(0,"@"+Uri.EscapeDataString(child.name)+":"+seen);child=child.parent;
            }
            return string.Join("/",parts);
        }

        /// <summary>
        /// Applies a design in three passes. First it edits pieces that have a target, then it
        /// creates every added shape, and then it parents them. Parenting must wait until all
        /// shapes exist, because one added piece may name another as its parent.
        /// </summary>
        private void ApplyLifeParts(ActorView a,LifeDesign d){
            if(d.parts==null)d.parts=new List<LifePart>();
            // Runs before any added shape is created, so only the original rig's renderers are
            // switched off.
            if(d.hideBase)foreach(Renderer r in a.body.GetComponentsInChildren<Renderer>())r.enabled=false;
            foreach(LifePart p in d.parts){
                p.Normalize();
                if(string.IsNullOrEmpty(p.target))continue;
                Transform t=PartTarget(a.body,p.target);if(t==null)continue;
                // paintOnly parts keep the rig's own transform and only change material and
                // visibility.
                if(!p.paintOnly){t.localPosition=p.position;t.localRotation=Quaternion.Euler(p.rotation);t.localScale=p.scale;}
                // With hideBase on, edited originals also stay hidden, whatever their hidden flag
                // says.
                var r=t.GetComponent<Renderer>();if(r!=null){r.sharedMaterial=Mat(p.color);r.enabled=!p.hidden&&!d.hideBase;}
            }
            // Added shapes must exist in every member before custom hierarchy can be applied.
            var pieces=new Dictionary<string,Transform>();
            // Shape indices map 0 sphere, 1 cube, 2 capsule, 3 cylinder and 4 a cylinder whose
            // mesh is swapped for the cone. The collider is removed, and the piece starts under
            // the body until the third pass.
            foreach(LifePart p in d.parts){
                if(!string.IsNullOrEmpty(p.target))continue;
                var go=GameObject.CreatePrimitive(new[]{PrimitiveType.Sphere,PrimitiveType.Cube,PrimitiveType.Capsule,PrimitiveType.Cylinder,PrimitiveType.Cylinder}[p.shape]);go.name="Custom part: "+p.uid;
                Destroy(go.GetComponent<Collider>());go.transform.SetParent(a.body,false);var mf=go.GetComponent<MeshFilter>();
                if(p.shape==4)mf.sharedMesh=LifePartGeometry.Cone;
                // A sourceTarget that resolves to a piece with a MeshFilter overrides the
                // primitive or cone mesh with that piece's mesh.
                if(!string.IsNullOrEmpty(p.sourceTarget)){var src=PartTarget(a.body,p.sourceTarget);if(src!=null&&src.GetComponent<MeshFilter>()!=null)mf.sharedMesh=src.GetComponent<MeshFilter>().sharedMesh;}
                var r=go.GetComponent<Renderer>();r.sharedMaterial=Mat(p.color);r.enabled=!p.hidden;pieces[p.uid]=go.transform;
            }
            // Every piece now exists, so "#uid" parents resolve regardless of list order. If the
            // parent is the piece itself or one of its descendants, the body is used instead.
            // Example: if A names B and B names A, A goes under B, and then B falls back to the
            // body.
            foreach(LifePart p in d.parts){
                if(!string.IsNullOrEmpty(p.target)||!pieces.ContainsKey(p.uid))continue;
                Transform piece=pieces[p.uid];
                Transform parent=PartTarget(a.body,p.parent) ?? a.body;
                if(parent==piece||parent.IsChildOf(piece))parent=a.body;
                // SetParent with false keeps the stored values local to the new parent; they are
                // applied after reparenting so they are not converted.
                piece.SetParent(parent,false);piece.localPosition=p.position;piece.localRotation=Quaternion.Euler(p.rotation);piece.localScale=p.scale;
            }
        }

        /// <summary>
        /// Builds the editor panel into r. partSelected is clamped first because the list may have
        /// shrunk, and -1 means no part is selected.
        /// </summary>
        private void PartsControls(Transform r){
            if(draft.parts==null)draft.parts=new List<LifePart>();
            partSelected=Mathf.Clamp(partSelected,-1,draft.parts.Count-1);
            B(r,"Add part","+ Add part",794,603,180,44,delegate{
                // Edited originals and added shapes share the same 48-entry limit.
                if(draft.parts.Count>=48){workshopStatus.text="48 edited or added parts maximum.";return;}
                draft.parts.Add(new LifePart{name="Part "+(draft.parts.Count+1)});partSelected=draft.parts.Count-1;spinPreview=false;RenderWorkshop();
            },accent,18);
            B(r,"Choose part","Select part",984,603,180,44,delegate{OpenPartPicker(false);},card,18);
            B(r,"Base model",draft.hideBase?"Base: hidden":"Base: visible",1174,603,200,44,delegate{draft.hideBase=!draft.hideBase;RenderWorkshop();},card,17);
            // With nothing selected, only the add, select and base buttons are drawn.
            if(partSelected<0){TextAt(r,"Select any model piece to edit it, or add a new shape. Hide the base to build your own creature from scratch. Parts attached to a limb follow its movement.",21,ink,804,310,560,230);return;}
            LifePart p=draft.parts[partSelected];
            Edit(r,p.name,794,550,380,42,delegate(string v){p.name=v;},28);
            // For added shapes the click cycles shape through 0–3, wrapping Cylinder (3) back to
            // Sphere (0); for rig pieces the click does nothing.
            B(r,"Shape",string.IsNullOrEmpty(p.target)?new[]{"Sphere","Block","Capsule","Cylinder"}[p.shape]:"Original mesh",1184,550,190,42,delegate{if(string.IsNullOrEmpty(p.target)){p.shape=(p.shape+1)%4;RenderWorkshop();}},card,17);
            string[] modes={"Position","Rotation","Size"};
            // mode copies i because every delegate would otherwise capture the same loop variable
            // and see its final value.
            for(int i=0;i<3;i++){int mode=i;B(r,"Transform",modes[i],794+i*196,497,188,42,delegate{partTransformMode=mode;RenderWorkshop();},i==partTransformMode?accent:card,18);}
            Vector3 vals=partTransformMode==0?p.position:partTransformMode==1?p.rotation:p.scale;
            // Ranges: position −4..4, rotation −180..180, size 0.02..4. The callback rereads
            // partTransformMode when fired. It copies the Vector3 struct, changes one axis and
            // assigns it back, then schedules a model refresh instead of rebuilding the panel.
            for(int i=0;i<3;i++){int axis=i;SliderRow(r,new[]{"X / left-right","Y / height","Z / front-back"}[i],vals[i],partTransformMode==2?0.02f:partTransformMode==1?-180:-4,partTransformMode==1?180:4,449-i*48,delegate(float v){Vector3 x=partTransformMode==0?p.position:partTransformMode==1?p.rotation:p.scale;x[axis]=v;if(partTransformMode==0)p.position=x;else if(partTransformMode==1)p.rotation=x;else p.scale=x;ScheduleWorkshopModel();});}
            SliderRow(r,"Red",p.color.r,0,1,296,delegate(float v){p.color.r=v;ScheduleWorkshopModel();});
            SliderRow(r,"Green",p.color.g,0,1,250,delegate(float v){p.color.g=v;ScheduleWorkshopModel();});
            SliderRow(r,"Blue",p.color.b,0,1,204,delegate(float v){p.color.b=v;ScheduleWorkshopModel();});
            B(r,"Attach","Attach to model part",794,152,280,42,delegate{OpenPartPicker(true);},card,17);
            B(r,"Visibility",p.hidden?"Show piece":"Hide piece",1084,152,290,42,delegate{p.hidden=!p.hidden;RenderWorkshop();},card,17);
            B(r,"Duplicate","Duplicate",794,100,180,42,delegate{CopyLifePart(false);},card,17);
            B(r,"Mirror","Mirror copy",984,100,180,42,delegate{CopyLifePart(true);},card,17);
            // After removal the selection moves to the new last entry if needed, or to -1 when the
            // list is empty. Example: three parts with index 2 selected gives Min(2,1)=1.
            B(r,"Remove","Remove / reset",1174,100,200,42,delegate{draft.parts.RemoveAt(partSelected);partSelected=Mathf.Min(partSelected,draft.parts.Count-1);RenderWorkshop();},card,17);
        }

        /// <summary>
        /// The JSON round trip gives a copy with no shared references. Rig-piece entries are
        /// refused. A mirror copy negates x position and the y and z rotation, reflecting across
        /// the YZ plane; a plain duplicate shifts x by 0.2.
        /// </summary>
        private void CopyLifePart(bool mirror){
            if(draft.parts.Count>=48)return;LifePart p=JsonUtility.FromJson<LifePart>(JsonUtility.ToJson(draft.parts[partSelected]));
            if(!string.IsNullOrEmpty(p.target)){workshopStatus.text="Duplicate added shapes; original pieces can be edited or hidden.";return;}
            p.uid=Guid.NewGuid().ToString("N");
            p.name+=" copy";if(mirror){p.position.x=-p.position.x;p.rotation.y=-p.rotation.y;p.rotation.z=-p.rotation.z;}else p.position.x+=0.2f;
            draft.parts.Add(p);partSelected=draft.parts.Count-1;RenderWorkshop();
        }

        /// <summary>
        /// attach=true lists "Body origin" ("" resolves to the body) plus rig pieces, as parents
        /// for the selected added shape. attach=false lists rig pieces plus added shapes as
        /// "added:index", for selection.
        /// </summary>
        private void OpenPartPicker(bool attach){
            // Attaching is refused when no part is selected or the selected part is a rig piece.
            if(previewActor==null)return;if(attach&&(partSelected<0||!string.IsNullOrEmpty(draft.parts[partSelected].target))){workshopStatus.text="Original model pieces retain their rig. Attach newly added parts.";return;}
            var targets=new List<string>();var names=new List<string>();if(attach){targets.Add("");names.Add("Body origin");}
            // Only original pieces with a Renderer are offered; added pieces are excluded by their
            // name prefix.
            foreach(Transform t in previewActor.body.GetComponentsInChildren<Transform>(true))if(t!=previewActor.body&&!t.name.StartsWith("Custom part:")&&t.GetComponent<Renderer>()!=null){targets.Add(PartPath(previewActor.body,t));names.Add(t.name+" ("+targets[targets.Count-1]+")");}
            if(!attach)for(int i=0;i<draft.parts.Count;i++)if(string.IsNullOrEmpty(draft.parts[i].target)){targets.Add("added:"+i);names.Add(draft.parts[i].name);}
            // Twelve entries per page and at least one page; the page is clamped because the list
            // can shrink. Example: 25 targets make ceil(25/12)=3 pages.
            int pages=Mathf.Max(1,Mathf.CeilToInt(targets.Count/12f));partPickerPage=Mathf.Clamp(partPickerPage,0,pages-1);
            var modal=Rect(workshopRoot.transform,"Part selector",new Vector2(0.5f,0.5f),new Vector2(0.5f,0.5f),new Vector2(-350,-330),new Vector2(350,330));Fill(modal,panel,true);TextAt(modal,attach?"ATTACH TO":"CHOOSE A PIECE",25,ink,24,596,640,40);
            // Entries fill two columns of six rows, left then right.
            for(int i=0;i<12;i++){int idx=partPickerPage*12+i;if(idx>=targets.Count)break;string path=targets[idx];
                // Attaching also zeroes position so the piece sits at the new parent's origin.
                // Picking a rig piece reuses its existing entry if one has that target. Otherwise,
                // if under 48, it adds one seeded with the piece's current local transform and
                // material colour.
                B(modal,"Part",names[idx],24+i%2*328,535-i/2*73,316,62,delegate{
                    if(attach){draft.parts[partSelected].parent=path;draft.parts[partSelected].position=Vector3.zero;}
                    else if(path.StartsWith("added:")){partSelected=int.Parse(path.Substring(6));}
                    else{partSelected=draft.parts.FindIndex(x=>x.target==path);if(partSelected<0&&draft.parts.Count<48){Transform t=PartTarget(previewActor.body,path);Renderer r=t.GetComponent<Renderer>();draft.parts.Add(new LifePart{name=t.name,target=path,position=t.localPosition,rotation=t.localEulerAngles,scale=t.localScale,color=r.sharedMaterial.color});partSelected=draft.parts.Count-1;}}
                    spinPreview=false;RenderWorkshop();
                },card,17);
            }
            // The page wraps (page 3 of 3 returns to 1), and the modal is destroyed and rebuilt
            // instead of updated.
            B(modal,"Next","Page "+(partPickerPage+1)+" / "+pages+" >",24,35,316,48,delegate{partPickerPage=(partPickerPage+1)%pages;UnityEngine.Object.Destroy(modal.gameObject);OpenPartPicker(attach);},card,18);
            B(modal,"Close","Done",352,35,316,48,delegate{UnityEngine.Object.Destroy(modal.gameObject);},accent,18);
        }
        #endregion

        #region Detailed fauna, traffic, and building variety
        private GameObject MakeDetailedTransport(int kind){return CreateVehicleModel062(kind,VehicleCatalog062.LegacyGeneration(kind),0,buildings,false);}
        /// <summary>
        /// Needs both Head and Body children, or nothing is added. Details are placed as offsets
        /// from their local positions and tinted from the body's material colour, so they follow
        /// each species' proportions.
        /// </summary>
        private void DistinctFauna(ActorView a,Person p){
            var head=a.body.Find("Head");var body=a.body.Find("Body");if(head==null||body==null)return;
            Vector3 hp=head.localPosition,bp=body.localPosition;Color32 b=(Color32)body.GetComponent<Renderer>().sharedMaterial.color;
            if(p.species==Species.Elephant||p.species==Species.Mammoth){
                Block(a.body,"Trunk lower",hp+new Vector3(0,-0.43f,0.29f),new Vector3(.18f,.48f,.19f),Dark(b,.85f));Block(a.body,"Trunk tip",hp+new Vector3(0,-.65f,.4f),new Vector3(.17f,.15f,.29f),Dark(b,.8f));
                // side steps -1 then 1, giving a left and right ear mirrored on x; mammoth ears
                // are 0.34 tall against 0.52 for elephants.
                for(int side=-1;side<=1;side+=2)Block(a.body,"Ear",hp+new Vector3(side*.33f,0,-.08f),new Vector3(.18f,p.species==Species.Mammoth?.34f:.52f,.34f),Dark(b,.9f));
            }
            if(p.species==Species.Rhinoceros)Block(a.body,"Horn",hp+new Vector3(0,.15f,.28f),new Vector3(.14f,.4f,.13f),C(210,200,164)).transform.localRotation=Quaternion.Euler(22,0,0);
            // The hump offsets use z rather than x, so the two humps sit front and back along the
            // spine.
            if(p.species==Species.Camel)for(int side=-1;side<=1;side+=2)Block(a.body,"Camel hump",bp+new Vector3(0,.36f,side*.19f),new Vector3(.36f,.39f,.3f),Dark(b,.94f));
            if(p.species==Species.Deer||p.species==Species.Moose)for(int side=-1;side<=1;side+=2){Block(a.body,"Antler branch",hp+new Vector3(side*.25f,.31f,0),new Vector3(.35f,.07f,.09f),C(186,162,111));for(int tine=0;tine<2;tine++)Block(a.body,"Antler tine",hp+new Vector3(side*(.19f+tine*.15f),.43f,0),new Vector3(.055f,.22f,.065f),C(196,173,124));}
            if(p.species==Species.Hippopotamus){var muzzle=a.body.Find("Muzzle");if(muzzle!=null)muzzle.localScale=new Vector3(.43f,.23f,.34f);} // broad snout for hippo silhouette
            if(p.species==Species.Rabbit)for(int side=-1;side<=1;side+=2)Block(a.body,"Haunch",bp+new Vector3(side*.17f,-.04f,-.17f),new Vector3(.23f,.32f,.29f),b);
            // The tip is a child of the rescaled tail, so its 1.03 scale is relative to the tail,
            // making it slightly wider.
            if(p.species==Species.Fox||p.species==Species.RedPanda){var tail=a.body.Find("Tail");if(tail!=null){tail.localScale=new Vector3(.22f,.22f,.65f);Block(tail,"Tail tip",new Vector3(0,0,-.42f),new Vector3(1.03f,1.03f,.2f),C(223,211,179));}}
            if(p.species==Species.Owl){Block(a.body,"Facial disk",hp+new Vector3(0,0,.18f),new Vector3(.31f,.27f,.035f),C(210,197,160));for(int side=-1;side<=1;side+=2)Block(a.body,"Eye",hp+new Vector3(side*.08f,.03f,.207f),new Vector3(.055f,.07f,.025f),C(37,34,24));}
            if(p.species==Species.Penguin){body.localScale=new Vector3(.38f,.64f,.32f);Block(a.body,"White bib",bp+new Vector3(0,0,.17f),new Vector3(.27f,.48f,.035f),C(229,228,206));}
            if(p.species==Species.Eagle||p.species==Species.Falcon||p.species==Species.Raven){var beak=a.body.Find("Beak");if(beak!=null){beak.localScale=new Vector3(.12f,.12f,.24f);beak.localPosition+=Vector3.forward*.05f;}Block(a.body,"Tail",bp+new Vector3(0,-.05f,-.42f),new Vector3(.25f,.07f,.37f),Dark(b,.75f));}
        }

        /// <summary>
        /// Holds only for the Life, Build and Powers categories.
        /// </summary>
        private bool CompactDock{get{return category=="Life"||category=="Build"||category=="Powers";}}

        /// <summary>
        /// Draws an "All" button (index -1) plus one button per group. Width shares 1396 units
        /// among labels+1 buttons with a 4-unit gap. Example: 6 labels give 1396/7−4 ≈ 195.4.
        /// </summary>
        private void DockSubcategories(){
            string[] labels=category=="Life"?DockCategories.LifeNames:category=="Powers"?PowerCatalog.Groups:DockCategories.BuildNames;
            int selected=category=="Life"?lifeGroup:category=="Powers"?powerGroup:buildingGroup;
            float width=1396f/(labels.Length+1)-4f;
            for(int i=-1;i<labels.Length;i++){
                int index=i;string raw=i<0?"All":labels[i];
                // Two long group names are shortened for the button text; the object name and hint
                // keep the raw name.
                string label=raw=="Water / transport"?"Transport":raw=="Roads & vehicles"?"Vehicles":raw;
                var b=B(toolRow,"Subcategory "+raw,label,(i+1)*(width+4),60,width,28,delegate{
                    if(category=="Life"){lifeGroup=index;lifePage=0;}
                    else if(category=="Powers"){powerGroup=index;powersPage=0;}
                    else{buildingGroup=index;buildingPage=0;}
                    // Changing group resets that category's page and switches back to Inspect
                    // before the tool row is rebuilt.
                    SelectTool(Tool.Inspect);RebuildTools();
                },i==selected?accent:card,category=="Build"?12:14);AtlasButton(b,"B02",i==selected,false);Hint063(b.transform as RectTransform,raw);
            }
        }

        /// <summary>
        /// Selects the species' life group and the page holding its tool, at nine per page.
        /// Example: index 20 gives page 2; a tool not found (−1) falls to page 0.
        /// </summary>
        private void RevealSpecies(Species s){lifeGroup=DockCategories.LifeGroup(s);Tool[] values=DockCategories.LifeTools(lifeGroup);lifePage=Math.Max(0,Array.IndexOf(values,WorldState.SpeciesTool(s)))/DockCategories.PageSize;}
        /// <summary>
        /// Only kiln huts get a model. Bloomery, fired pottery and copper output each add one extra
        /// block inside the same offset kiln container.
        /// </summary>
        private void EngineeringArt(GameObject o,Hut h){
            if(!h.kiln)return;var k=new GameObject("Clay kiln");k.transform.SetParent(o.transform,false);k.transform.localPosition=new Vector3(-.85f,0,-.65f);
            Block(k.transform,"Kiln base",new Vector3(0,.12f,0),new Vector3(.58f,.24f,.58f),C(124,102,83));Block(k.transform,"Clay body",new Vector3(0,.46f,0),new Vector3(.48f,.54f,.48f),C(166,108,73));Block(k.transform,"Kiln mouth",new Vector3(0,.33f,-.25f),new Vector3(.24f,.21f,.035f),C(45,35,31));Block(k.transform,"Flue",new Vector3(0,.83f,0),new Vector3(.27f,.25f,.27f),C(127,87,63));
            if(h.bloomery){Block(k.transform,"Bloomery shaft",new Vector3(.65f,.55f,0),new Vector3(.46f,1.1f,.46f),C(105,93,80));Block(k.transform,"Bloomery mouth",new Vector3(.65f,.2f,-.24f),new Vector3(.23f,.2f,.03f),C(48,37,31));}
            if(h.firedPottery)Block(k.transform,"Pottery",new Vector3(-.37f,.18f,0),new Vector3(.22f,.36f,.22f),C(177,122,81));
            if(h.copperProduced>0)Block(k.transform,"Copper ingot",new Vector3(.37f,.08f,.13f),new Vector3(.24f,.12f,.12f),C(194,115,72));
        }
        #endregion

        private Tool[] LifePage(){
            // lifePage is clamped and written back, so a page left over from a larger group cannot
            // go out of range.
            Tool[] values=DockCategories.LifeTools(lifeGroup);lifePage=Mathf.Clamp(lifePage,0,DockCategories.PageCount(values.Length)-1);return DockCategories.Page(values,lifePage);
        }

        /// <summary>
        /// Arrows appear only with more than one page and wrap both ways. Example: with 3 pages,
        /// back from 0 gives (0+3−1)%3=2. Without arrows the Library button takes the full height.
        /// </summary>
        private void LifePager(){
            int pages=DockCategories.PageCount(DockCategories.LifeTools(lifeGroup).Length);
            if(pages>1){
                B(toolRow,"Previous life page","<",1410,44,44,44,delegate{lifePage=(lifePage+pages-1)%pages;SelectTool(Tool.Inspect);RebuildTools();},card,16);
                FitLine(TextAt(toolRow,(lifePage+1)+"/"+pages,14,ink,1454,44,36,44,TextAnchor.MiddleCenter),10,14);
                B(toolRow,"Next life page",">",1490,44,44,44,delegate{lifePage=(lifePage+1)%pages;SelectTool(Tool.Inspect);RebuildTools();},card,16);
            }
            B(toolRow,"Browse species","Library",1410,0,124,pages>1?40:56,OpenSpeciesBrowser,card,15);
        }

        #region Preset planetary eras
        private void ApplyEra(PlanetSetup p,int era){
            WorldState.ConfigureEra(p,era);
        }
        /// <summary>
        /// Lists eras from index 1, two per row; index 0 is only offered in the per-planet menu.
        /// </summary>
        private void EraMenu(){
            ResetMenuBody();TextAt(menuBody,"STARTING ERAS",40,ink,20,742,1280,62);TextAt(menuBody,"Choose a prehistoric ecosystem or a human technological starting point.",21,dim,20,688,1280,45);
            for(int i=1;i<EraNames.Length;i++){int n=i,slot=i-1;
                // Each click builds a new universe from Preset(0). Creation settings are copied
                // in, the society through JSON so the creation object stays unshared. Eras 3, 7
                // and 8 pick other maps, and era 3 is also made colder. The era preset runs after
                // MatchLife so it decides the starting life. Population is then scaled to the grid
                // size.
                B(menuBody,"Era",EraNames[i],20+slot%2*645,574-slot/2*114,625,96,delegate{UniverseData d=Preset(0);d.name=EraNames[n];PlanetSetup p=d.planets[0].setup;p.society=JsonUtility.FromJson<SocietySetup>(JsonUtility.ToJson(creationSociety));p.name=EraNames[n];p.mapSize=creationMapSize;p.habitable=true;p.map=n==3?9:(n==7||n==8)?5:0;p.requirements.waterMin=5;p.MatchLife();if(n==3){p.temperature=-8;p.requirements.tempMin=-25;}ApplyEra(p,n);p.autoLivingStart=p.Total>0;p.population=WorldState.ScaleStartingPopulation(p.population,p.GridSize);StartUniverse(d,false);},card,25);
            }
            // The size and people menus receive EraMenu as their return target, so they reopen
            // this page when done.
            B(menuBody,"Back","< Scenarios",20,48,270,64,ScenarioMenu,accent,22);B(menuBody,"Size",MapSizeLabel(creationMapSize),310,48,300,64,delegate{MapSizeMenu(creationMapSize,delegate(int size){creationMapSize=size;},EraMenu);},card,19);B(menuBody,"People settings","People & traits",650,48,330,64,delegate{SocietyMenu(creationSociety,EraMenu);},card,20);
        }

        /// <summary>
        /// Offers every era, index 0 included, three per row with the planet's current preset
        /// highlighted. Choosing one applies it to this planet and returns to the wizard.
        /// </summary>
        private void OpenPlanetEra(PlanetSetup p){
            ResetMenuBody();TextAt(menuBody,"SELECT STARTING ERA",38,ink,20,740,1280,62);
            TextAt(menuBody,"Planet "+(wizardPlanet+1)+" — "+p.name+". A preset replaces the initial population only; atmosphere and map remain yours.",20,dim,20,685,1280,48);
            for(int i=0;i<EraNames.Length;i++){int n=i;B(menuBody,"Era",EraNames[i],20+i%3*430,555-i/3*140,410,115,delegate{ApplyEra(p,n);Wizard();},p.eraPreset==i?accent:card,23);}
            B(menuBody,"Back","< Keep current setup",20,48,380,65,Wizard,card,21);
        }
        #endregion
    }
}
