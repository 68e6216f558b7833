/*
 * Animates world action effects as coroutines, builds creature bodies from species features and
 * custom anatomy, and draws the workshop panels that edit the draft design. ActionEffectVisual
 * runs once per frame until its world instance is replaced, its root is gone or its duration ends,
 * then pools or destroys the root. StyleFauna and StyleAnatomy add blocks under an ActorView's
 * body and share StretchHead, which moves every HeadPart piece together. Workshop buttons and
 * sliders write into draft and then call RenderWorkshop or ScheduleWorkshopModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DorteRel.Reborn {
    public partial class DorteRelGame : MonoBehaviour {
        /// <summary>
        /// activeActionEffects counts running effects; it is raised here and lowered only when the
        /// loop and cleanup below finish.
        /// </summary>
        private IEnumerator ActionEffectVisual(WorldState.ActionVisual e) {
            activeActionEffects++;
            // The world reference is captured so the loop stops as soon as a different world is
            // loaded.
            WorldState source = world;
            float started = world.time;
            Vector3 center = new Vector3(world.GridX(e.cell), world.Height(e.cell), world.GridZ(e.cell));
            bool isTreeFall = e.kind == "Tree fall"; bool isCollapse = e.kind == "Structure collapse";
            Transform root;
            if (isTreeFall) {
                MarkEditedChunk(e.cell);
                root = LandscapeTree(landscape, world.GridX(e.cell), world.GridZ(e.cell), center); PlaySpatialEffect061("wood", center.x, center.z, .6f, 1f, .12f);
            } else { WorkGesture gesture = WorldState.Gesture(e.kind);
                if (isCollapse) PlaySpatialEffect061("stone", center.x, center.z, .7f, .75f, .30f);
                root = RentWorkParticles(center, gesture == WorkGesture.Chop ? C(184,143,82) : e.kind == "Strike" ? C(219,191,132) : C(154,141,109));
            }
            // Trees tip over in 1.4 world-time units, collapses take 1.1, and work gestures take
            // 0.55.
            float visualDuration = isTreeFall ? 1.4f : isCollapse ? 1.1f : 0.55f;
            // Progress is measured with world.time, so each frame's t depends on how far the world
            // clock has moved.
            while (world == source && root != null && world.time - started < visualDuration) {
                float t = Mathf.Clamp01((world.time - started) / visualDuration);
                // The tree tips forward quadratically up to 88 degrees while keeping its heading;
                // at t=.5 the tilt is 22 degrees.
                if (isTreeFall) root.localRotation = Quaternion.Euler(t*t*88f, e.heading, 0f);
                else { int index = 0; foreach (Transform child in root) {
                        // Collapse pieces spread out from the centre and fall, with height clamped
                        // at .03. For example, at t=1 index 0 sits at x=-1.5*.6=-.9, y=.03, z=.45.
                        // Work particles rise in a sine arc that peaks at .55 when t=.5.
                        child.localPosition = isCollapse ? new Vector3((index-1.5f)*(.15f+t*.45f), Mathf.Max(.03f,.8f*(1-t*t)), (index%2==0?1:-1)*t*.45f)
                            : new Vector3((index-1.5f)*(.08f+t*.35f), .15f+Mathf.Sin(t*Mathf.PI)*.4f, t*.22f);
                        // Collapse debris shrinks to half its size by the end, while work
                        // particles keep a fixed .045 scale.
                        child.localScale = Vector3.one*(isCollapse ? .14f*(1-t*.5f):.045f);
                        child.localRotation = Quaternion.Euler(t*80f+index*17, t*50f,0); index++;
                } }
                yield return null;
            }
            if (root != null) {
                // Only work and collapse roots from the same world go back to the pool, and only
                // while it holds fewer than 12. They are deactivated first. Tree roots and any
                // overflow are destroyed.
                if (!isTreeFall && world == source && workParticlePool.Count < 12) { root.gameObject.SetActive(false); workParticlePool.Enqueue(root); } else Destroy(root.gameObject);
            }
            activeActionEffects--;
        }
        /// <summary>
        /// The multiplier is applied to the current scale, so calling this twice compounds the
        /// effect.
        /// </summary>
        void ScalePart(Transform t, Vector3 multiplier) { t.localScale = Vector3.Scale(t.localScale, multiplier); }
        /// <summary>
        /// Pieces are matched by exact name or by prefix; any piece this returns true for moves and
        /// scales together with the head.
        /// </summary>
        static bool HeadPart(string n) { return n=="Head"||n=="Eye"||n=="Hair"||n=="Ear"||n=="Horn"||n=="Muzzle"||n=="Beak"||n=="Comb"||n=="Hat"||n=="Tusk"||n=="Fang"||n=="Nose"||n=="Brow"||n.StartsWith("Hair ")||n.StartsWith("Hat ")||n=="Side swept hair"||n.StartsWith("Antler")||n.StartsWith("Trunk")||n=="Facial disk"||n=="Owl eye"||n=="Jaw bridge"||n=="Frill"||n=="Lion mane"||n=="Crown"||n=="Crest"; }
        /// <summary>
        /// Each head piece's offset from the head is scaled around the head's position, then
        /// raised. With raise .4 and size .84, a piece .2 above the head ends up .568 above the
        /// head's old position.
        /// </summary>
        void StretchHead(ActorView a, float raise, float size) {
            Transform head=a.body.Find("Head"); if(head==null)return; Vector3 pivot=head.localPosition;
            foreach (Transform t in a.body) { if(HeadPart(t.name)){t.localPosition=pivot+(t.localPosition-pivot)*size+Vector3.up*raise;ScalePart(t,Vector3.one*size);} }
        }
        void StyleFauna(ActorView a, Species s, ref float scale) {
            // Without a fauna entry, scale is left untouched; otherwise scale is set before the
            // head/body check, so it still applies when that check returns early.
            FaunaEntry f = WorldState.FaunaOf(s); if (f == null) return;
            // rgb is packed as 0xRRGGBB and the byte casts keep the low eight bits, so 0x102030
            // gives 16, 32, 48.
            Color32 c = C((byte)(f.rgb >> 16), (byte)(f.rgb >> 8), (byte)f.rgb); scale = f.size;
            Transform head=a.body.Find("Head"),body=a.body.Find("Body"); if(head==null||body==null)return;
            foreach (Transform t in a.body) { var r=t.GetComponent<Renderer>();if(r!=null&&(t.name=="Body"||t.name=="Head"||t.name=="Muzzle"||t.name=="Ear"||t.name=="Tail"||t.name=="Wing"||t.name=="Shell"))r.sharedMaterial=Mat(t.name=="Body"?c:Dark(c,.85f));if(t.name=="Comb"&&s!=Species.Chicken)t.gameObject.SetActive(false); }
            foreach (Transform leg in a.legs){ var l=leg.Find("Limb");if(l!=null)l.GetComponent<Renderer>().sharedMaterial=Mat(Dark(c,.8f)); }
            // The head and body positions are read before any blocks are added, so every feature
            // is placed relative to the original pose.
            Vector3 hp=head.localPosition,bp=body.localPosition; float x=body.localScale.x,z=body.localScale.z;
            // A feature with no matching case adds nothing beyond the recolouring above.
            switch(f.feature){
                // There are five sail blocks along the body, and the middle one is tallest: i=2
                // gives .34+.36=.70, while the ends are .34.
                case "sail": for(int i=0;i<5;i++)Block(a.body,"Sail",bp+new Vector3(0,.32f,(i-2)*z*.18f),new Vector3(.13f,.34f+(2-Mathf.Abs(i-2))*.18f,.19f),Dark(c,.65f));break;
                case "fan": for(int i=-2;i<=2;i++)Block(a.body,"Fan",bp+new Vector3(i*.11f,.26f,-z*.65f),new Vector3(.12f,.5f-Mathf.Abs(i)*.08f,.08f),C(47,126,113));break;
                case "dome": Block(a.body,"Crown",hp+Vector3.up*.22f,new Vector3(.37f,.24f,.35f),Dark(c,.7f));break;
                // Neck height depends on the species. The new "Neck" block is not a HeadPart, so
                // StretchHead lifts only the head pieces above it.
                case "neck": float nh=s==Species.Brachiosaurus?1.15f:(s==Species.Giraffe?.85f:.40f);Block(a.body,"Neck",hp+Vector3.up*(nh*.5f),new Vector3(.17f,nh+.1f,.19f),c);StretchHead(a,nh,.84f);if(s==Species.Ostrich)foreach(var leg in a.legs)leg.localScale=new Vector3(1,1.25f,1);break;
                case "trunk":Block(a.body,"Muzzle",hp+new Vector3(0,-.18f,.22f),new Vector3(.14f,.48f,.15f),Dark(c,.85f));for(int i=-1;i<=1;i+=2){Block(a.body,"Ear",hp+new Vector3(i*.24f,0,-.02f),new Vector3(.2f,.32f,.13f),Dark(c,.95f));Block(a.body,"Horn",hp+new Vector3(i*.13f,-.07f,.25f),new Vector3(.075f,.10f,.37f),C(232,217,181));}break;
                case "horns":for(int i=-1;i<=1;i+=2)Block(a.body,"Horn",hp+new Vector3(i*.12f,.22f,-.02f),new Vector3(.075f,.24f,.08f),C(122,106,79));break;
                case "frill":Block(a.body,"Frill",hp+new Vector3(0,.07f,-.14f),new Vector3(.60f,.49f,.10f),Dark(c,.75f));for(int i=-1;i<=1;i+=2)Block(a.body,"Horn",hp+new Vector3(i*.13f,.14f,.22f),new Vector3(.07f,.07f,.3f),C(229,217,184));Block(a.body,"Horn",hp+new Vector3(0,0,.26f),new Vector3(.07f,.07f,.2f),C(229,217,184));break;
                case "plates":for(int i=0;i<5;i++)Block(a.body,"Plate",bp+new Vector3(0,body.localScale.y*.54f+.10f,(i-2)*z*.18f),new Vector3(.09f,.25f+(2-Mathf.Abs(i-2))*.07f,.14f),Dark(c,.64f));break;
                case "club":Block(a.body,"Tail",bp+new Vector3(0,-.03f,-z*.65f),new Vector3(.28f,.2f,.38f),Dark(c,.7f));for(int i=0;i<4;i++)Block(a.body,"Plate",bp+new Vector3(0,.25f,(i-1.5f)*.19f),new Vector3(.28f,.09f,.12f),Dark(c,.66f));break;
                case "mane":if(s==Species.Lion)Block(a.body,"Lion mane",hp+new Vector3(0,0,-.08f),new Vector3(.47f,.48f,.25f),Dark(c,.65f));else Block(a.body,"Mane",bp+new Vector3(0,.22f,.26f),new Vector3(.10f,.18f,.34f),Dark(c,.5f));break;
                case "hump":Block(a.body,"Hump",bp+new Vector3(0,.19f,.2f),new Vector3(x,.32f,z*.45f),Dark(c,.8f));for(int i=-1;i<=1;i+=2)Block(a.body,"Horn",hp+new Vector3(i*.19f,.11f,0),new Vector3(.17f,.07f,.1f),C(210,196,159));break;
                // Five rows of marks are placed on both flanks at ±x*.51 with alternating heights;
                // stripes are .28 tall and spots .08.
                case "stripes":case "spots":for(int i=0;i<5;i++)for(int s2=-1;s2<=1;s2+=2)Block(a.body,"Pattern",bp+new Vector3(s2*x*.51f,(i%2)*.09f-.04f,(i-2)*z*.16f),new Vector3(.015f,f.feature=="stripes"?.28f:.08f,.065f),Dark(c,.35f));break;
                case "fangs":for(int i=-1;i<=1;i+=2)Block(a.body,"Fang",hp+new Vector3(i*.10f,-.18f,.2f),new Vector3(.065f,.25f,.06f),C(235,224,198));break;
                case "bill":Block(a.body,"Beak",hp+new Vector3(0,-.08f,.21f),new Vector3(.23f,.08f,.22f),C(212,155,70));break;
                // Existing wings are widened first. Wings added for non-birds are created after
                // that loop, so they keep their base size.
                case "feathers":case "wings":foreach(Transform w in a.body)if(w.name=="Wing")ScalePart(w,new Vector3(1.8f,1,1.3f));if(!WorldState.Bird(s))for(int i=-1;i<=1;i+=2)Block(a.body,"Wing",bp+new Vector3(i*x*.62f,.06f,.1f),new Vector3(.26f,.08f,.37f),Dark(c,.65f));if(s==Species.Parrot)Block(a.body,"Tail",bp+new Vector3(0,-.04f,-z*.72f),new Vector3(.12f,.09f,.34f),C(65,129,175));break;
                case "crest":Block(a.body,"Horn",hp+new Vector3(0,.19f,0),new Vector3(.11f,.10f,.2f),Dark(c,.6f));break;
            }
        }
        void StyleAnatomy(ActorView a, LifeDesign d){
            // NormalizeAnatomy runs before any of the design's values are read; rigs that use
            // "Torso" instead of "Body" are also accepted.
            d.NormalizeAnatomy(); Transform body=a.body.Find("Body")??a.body.Find("Torso");
            if(body!=null)ScalePart(body,new Vector3(d.bodyWidth,d.bodyHeight,d.bodyLength));
            Transform head=a.body.Find("Head");
            // Colour 0 falls back to a default brown. p is read again after StretchHead because
            // the head has moved by neckHeight.
            if(head!=null){Vector3 p=head.localPosition;Color32 c=d.color>0?dye[d.color]:C(143,114,78);if(d.neckHeight>0)Block(a.body,"Neck extension",p+Vector3.up*(d.neckHeight*.5f),new Vector3(.15f,d.neckHeight+.1f,.16f),c);StretchHead(a,d.neckHeight,d.headSize);p=head.localPosition;
                // additions is a bitmask where 1 means horns, 2 large ears and 4 wings, matching
                // the button order in AnatomyControls. Horns and ears are placed after stretching,
                // so headSize does not scale them.
                if((d.additions&1)!=0)for(int s=-1;s<=1;s+=2)Block(a.body,"Horn",p+new Vector3(s*.12f,.23f,0),new Vector3(.09f,.25f,.1f),C(206,188,155));
                if((d.additions&2)!=0)for(int s=-1;s<=1;s+=2)Block(a.body,"Ear",p+new Vector3(s*.16f,.06f,0),new Vector3(.13f,.23f,.09f),c);
            }
            // Leg Y scale is set to legLength rather than multiplied by it. Each leg is then
            // lifted by (legLength-1)*max(.1,y); for legLength 1.5 and y .3 that is .15.
            foreach(Transform leg in a.legs){float extra=(d.legLength-1f)*Mathf.Max(.1f,leg.localPosition.y);leg.localScale=new Vector3(leg.localScale.x,d.legLength,leg.localScale.z);leg.localPosition+=Vector3.up*extra;}
            // Every body piece except Joints, including the neck, horns and ears just added, is
            // raised so it stays on top of the longer legs.
            if(body!=null){float extra=(d.legLength-1f)*.35f;foreach(Transform piece in a.body)if(piece.name!="Joint")piece.localPosition+=Vector3.up*extra;}
            // The wing blocks use body.localPosition after the body has been raised, so they sit
            // at the new height.
            if(body!=null&&(d.additions&4)!=0)for(int s=-1;s<=1;s+=2)Block(a.body,"Wing",body.localPosition+new Vector3(s*.30f,0,-.05f),new Vector3(.30f,.08f,.50f),C(135,118,89));
            // Tail and wing scaling runs last, so it also affects the wings added just above.
            foreach(Transform piece in a.body){if(piece.name=="Tail")ScalePart(piece,new Vector3(1,1,d.tailLength));if(piece.name=="Wing")ScalePart(piece,new Vector3(d.wingSize,1,d.wingSize));}
        }
        void OpenBodyPicker() {
            RectTransform root=Rect(workshopRoot.transform,"Body catalogue",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-500,-345),new Vector2(500,345));Fill(root,panel,true);
            TextAt(root,"Choose base anatomy",30,ink,24,624,952,52,TextAnchor.MiddleLeft);
            // There are 59 species at 15 per page, which gives 4 pages; the last page shows 14 of
            // them.
            int pages=Mathf.CeilToInt(59f/15f);
            // index is copied per iteration so each button's lambda keeps its own species. The
            // buttons fill a grid of three columns by five rows.
            for(int i=0;i<15;i++){int index=bodyPickerPage*15+i;if(index>=59)break;B(root,"Body",((Species)index).ToString(),22+i%3*320,510-i/3*91,305,79,()=>{Species s=(Species)index;LifeDesign template=LifeDesign.From(s);
                // Only when the basis actually changes, parts with a target are removed, the
                // remaining parts are detached from their parents, and the selection is cleared.
                if(draft.basis!=s&&draft.parts!=null){draft.parts.RemoveAll(p=>!string.IsNullOrEmpty(p.target));foreach(LifePart p in draft.parts)p.parent="";partSelected=-1;}
                // Diet, social and intelligence are copied from the species template, and custom
                // prey is reset; anatomy sliders keep their values.
                draft.basis=s;draft.diet=template.diet;draft.social=template.social;draft.intelligence=template.intelligence;draft.customPrey=false;RenderWorkshop();},(int)draft.basis==index?accent:card,21);}
            // The page number wraps with modulo pages, and the picker is reopened after
            // RenderWorkshop so it shows the new page.
            B(root,"Back","Cancel",24,25,280,50,()=>RenderWorkshop(),card,20);B(root,"Page","Page "+(bodyPickerPage+1)+" / "+pages+" >",675,25,300,50,()=>{bodyPickerPage=(bodyPickerPage+1)%pages;RenderWorkshop();OpenBodyPicker();},accent,20);
        }
        void WorkshopTabs(Transform r){
            string[] names={"Appearance","3D anatomy","Biology","Traits","Behaviour","Create","Parts"};
            // editingAdvanced is true only for the Traits tab, at index 3.
            for(int i=0;i<7;i++){int index=i;B(r,"Workshop tab",names[i],794+i*83,662,79,42,()=>{anatomyPage=index;editingAdvanced=index==3;RenderWorkshop();},anatomyPage==i?accent:card,13);}
        }
        void AnatomyControls(Transform r){
            // Anatomy sliders use a 0.5–2 range, except neck height at 0–1.2. They schedule a
            // model update instead of rebuilding the whole workshop.
            SliderRow(r,"Body width",draft.bodyWidth,.5f,2f,606,v=>{draft.bodyWidth=v;ScheduleWorkshopModel();});
            SliderRow(r,"Body height",draft.bodyHeight,.5f,2f,550,v=>{draft.bodyHeight=v;ScheduleWorkshopModel();});
            SliderRow(r,"Body length",draft.bodyLength,.5f,2f,494,v=>{draft.bodyLength=v;ScheduleWorkshopModel();});
            SliderRow(r,"Head size",draft.headSize,.5f,2f,438,v=>{draft.headSize=v;ScheduleWorkshopModel();});
            SliderRow(r,"Leg length",draft.legLength,.5f,2f,382,v=>{draft.legLength=v;ScheduleWorkshopModel();});
            SliderRow(r,"Neck height",draft.neckHeight,0,1.2f,326,v=>{draft.neckHeight=v;ScheduleWorkshopModel();});
            SliderRow(r,"Tail length",draft.tailLength,.5f,2f,270,v=>{draft.tailLength=v;ScheduleWorkshopModel();});
            SliderRow(r,"Wing size",draft.wingSize,.5f,2f,214,v=>{draft.wingSize=v;ScheduleWorkshopModel();});
            string[] names={"Horns","Large ears","Wings"};
            // Each button toggles its own bit with XOR and re-renders so its tick mark and colour
            // update.
            for(int i=0;i<3;i++){int bit=1<<i;B(r,"Attachment",((draft.additions&bit)!=0?"✓ ":"")+names[i],794+i*195,151,186,44,()=>{draft.additions^=bit;RenderWorkshop();},(draft.additions&bit)!=0?accent:card,17);}
            // The reset sets every multiplier back to 1, the neck to 0 and clears all attachments.
            B(r,"Reset anatomy","Reset anatomy",794,93,580,44,()=>{draft.bodyWidth=draft.bodyHeight=draft.bodyLength=draft.headSize=draft.legLength=draft.tailLength=draft.wingSize=1;draft.neckHeight=0;draft.additions=0;RenderWorkshop();},card,18);
        }
        void BiologyControls(Transform r){
            // Biology sliders only store values in draft and trigger no rebuild.
            SliderRow(r,"Maturation",draft.maturityScale,.5f,2f,606,v=>draft.maturityScale=v);
            SliderRow(r,"Lifespan",draft.lifespanScale,.5f,2f,550,v=>draft.lifespanScale=v);
            SliderRow(r,"Attack power",draft.attackScale,.5f,2f,494,v=>draft.attackScale=v);
            SliderRow(r,"Appetite",draft.appetiteScale,.5f,2f,438,v=>draft.appetiteScale=v);
            SliderRow(r,"Birth interval",draft.birthScale,.5f,2f,382,v=>draft.birthScale=v);
            TextAt(r,"Values multiply the base species profile. Higher maturation and birth interval values mean slower development.",20,dim,794,236,580,120,TextAnchor.UpperLeft);
            B(r,"Prey","Choose eligible prey",794,161,580,48,OpenPrey,accent,20);
            B(r,"Reset biology","Reset biology",794,96,580,48,()=>{draft.maturityScale=draft.lifespanScale=draft.attackScale=draft.appetiteScale=draft.birthScale=1;RenderWorkshop();},card,18);
        }
        /// <summary>
        /// This is a regular Block whose mesh is swapped for FaunaVolume.
        /// </summary>
        GameObject AnimalMass(Transform parent,string name,Vector3 pos,Vector3 size,Color32 color){GameObject g=Block(parent,name,pos,size,color);g.GetComponent<MeshFilter>().sharedMesh=FaunaVolume();return g;}
        /// <summary>
        /// The link is centred between the two points, lengthened by width*.6 so the ends overlap,
        /// and rotated so its local up points along delta. From the origin to (0,0,1) with width
        /// .1, its length is 1.06.
        /// </summary>
        void AnimalLink(Transform parent,string name,Vector3 from,Vector3 to,float width,float depth,Color32 color){Vector3 delta=to-from;GameObject g=AnimalMass(parent,name,(from+to)*.5f,new Vector3(width,delta.magnitude+width*.6f,depth),color);g.transform.localRotation=Quaternion.FromToRotation(Vector3.up,delta.normalized);}
    }
}
