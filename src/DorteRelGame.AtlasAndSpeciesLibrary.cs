/*
 * Supplies the game's atlas-skinned interface pieces, the searchable species library, faith-symbol
 * geometry, building registration and background-world scheduling. Atlas keys resolve through
 * AtlasTexture and AtlasSprite into Images, button sprite states and composition bars, and both
 * lookups keep their results in dictionary caches. The species browser is a single overlay whose
 * results grid FilterSpecies rebuilds on every query or group change, and CloseSpeciesBrowser
 * clears the references that FilterSpecies checks. QueueWorld062 lets each world's unsimulated
 * time build up, then adds either a detailed drain or a capped batched step to simulationQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Environment2 = System.Environment;
namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Draws the symbol from beams, rings and boxes centred on p and scaled by r, with every
        /// stroke 0.15r thick. The star of David is two triangles, the second turned 180 degrees.
        /// The nine-point star is 18 edges every 20 degrees, alternating between radius r and
        /// 0.45r. Khanda gets 2 spokes on its 0.75r ring and wheel and sun get 8. Lotus and flame
        /// draw three petals, each running from 0.7r below p out to a tip and up to r above. Any
        /// other symbol becomes a plain box.
        /// </summary>
        private static void FaithSymbolGeometry062(SurfaceMesh m,Vector3 p,float r,FaithSymbol062 s,Color32 c){float th=r*.15f;if(s==FaithSymbol062.Cross){ArchitectureBeam062(m,p+Vector3.down*r,p+Vector3.up*r,th,c);ArchitectureBeam062(m,p+new Vector3(-r*.7f,r*.3f),p+new Vector3(r*.7f,r*.3f),th,c);}else if(s==FaithSymbol062.Crescent){ArchitectureRing062(m,p,r,th*1.5f,c,235f);}else if(s==FaithSymbol062.Torii){for(int side=-1;side<=1;side+=2)ArchitectureBeam062(m,p+new Vector3(side*r*.7f,-r),p+new Vector3(side*r*.7f,r*.6f),th,c);ArchitectureBeam062(m,p+new Vector3(-r,r*.6f),p+new Vector3(r,r*.6f),th,c);ArchitectureBeam062(m,p+new Vector3(-r*.8f,r*.2f),p+new Vector3(r*.8f,r*.2f),th,c);}else if(s==FaithSymbol062.StarOfDavid){for(int tri=0;tri<2;tri++)for(int a=0;a<3;a++){float o=(a*120+tri*180)*Mathf.Deg2Rad,q=((a+1)*120+tri*180)*Mathf.Deg2Rad;ArchitectureBeam062(m,p+new Vector3(Mathf.Sin(o),Mathf.Cos(o))*r,p+new Vector3(Mathf.Sin(q),Mathf.Cos(q))*r,th,c);}}else if(s==FaithSymbol062.NinePointStar){for(int a=0;a<18;a++){float o=a*Mathf.PI/9,q=(a+1)*Mathf.PI/9;ArchitectureBeam062(m,p+new Vector3(Mathf.Sin(o),Mathf.Cos(o))*r*(a%2==0?1:.45f),p+new Vector3(Mathf.Sin(q),Mathf.Cos(q))*r*(a%2==0?.45f:1),th,c);}}else if(s==FaithSymbol062.DharmaWheel||s==FaithSymbol062.Sun||s==FaithSymbol062.Khanda){ArchitectureRing062(m,p,r*.75f,th,c);int spokes=s==FaithSymbol062.Khanda?2:8;for(int a=0;a<spokes;a++){float o=a*Mathf.PI*2/spokes;ArchitectureBeam062(m,p,p+new Vector3(Mathf.Sin(o),Mathf.Cos(o))*r,th,c);}}else if(s==FaithSymbol062.YinYang){ArchitectureRing062(m,p,r,th,c);ArchitectureRing062(m,p+Vector3.up*(r*.45f),r*.23f,th,c);ArchitectureRing062(m,p+Vector3.down*(r*.45f),r*.23f,th,c);}else if(s==FaithSymbol062.OpenPalm){ArchitectureBox062(m,p+Vector3.down*(r*.2f),new Vector3(r*.9f,r,.02f),c);for(int fngr=0;fngr<5;fngr++)ArchitectureBeam062(m,p+new Vector3((fngr-2)*r*.23f,0),p+new Vector3((fngr-2)*r*.25f,r*(.65f-.1f*Mathf.Abs(fngr-2))),th,c);}else if(s==FaithSymbol062.Wave||s==FaithSymbol062.Spiral){Vector3 last=p+Vector3.left*r;for(int a=1;a<=12;a++){float f=a/6f-1;Vector3 now=p+new Vector3(f*r,Mathf.Sin(f*Mathf.PI*1.5f)*r*.45f);ArchitectureBeam062(m,last,now,th,c);last=now;}}else if(s==FaithSymbol062.Branch){ArchitectureBeam062(m,p-Vector3.up*r,p+Vector3.up*r,th,c);for(int a=0;a<4;a++)ArchitectureBeam062(m,p+Vector3.up*((a-2)*r*.32f),p+new Vector3((a%2==0?-1:1)*r*.65f,(a-1)*r*.32f),th,c);}else if(s==FaithSymbol062.Lotus||s==FaithSymbol062.Flame){for(int side=-1;side<=1;side++){Vector3 tip=p+new Vector3(side*r*.8f,r*.3f);ArchitectureBeam062(m,p-Vector3.up*r*.7f,tip,th,c);ArchitectureBeam062(m,tip,p+Vector3.up*r,th,c);}}else{ArchitectureBox062(m,p,new Vector3(r*1.1f,r*1.4f,.025f),c);}}
        /// <summary>
        /// Runs only when the hut is the one the world holds under its id, and inactive children
        /// are searched too. Windows are kept up to 24. The first chimney or stack
        /// renderer sets the smoke point 0.035 above its top. A later door or entry match
        /// overwrites an earlier one, and without a match the entry stays at (0, 0.35, -0.5). An
        /// entry already stored for the id is replaced.
        /// </summary>
        public void RegisterLivingBuilding062(GameObject building,Hut h){if(building==null||h==null||world==null||world.HomeById(h.id)!=h)return;var windows=new List<Renderer>();Vector3 smoke=Vector3.zero,entry=new Vector3(0,0.35f,-.5f);bool haveSmoke=false;foreach(var r in building.GetComponentsInChildren<Renderer>(true)){if(WindowName062(r.name)&&windows.Count<24)windows.Add(r);string n=r.name.ToLowerInvariant();if(!haveSmoke&&(n.Contains("chimney")||n=="stack"||n.Contains("smokestack"))){var b=LocalRendererBounds062(building.transform,r);smoke=new Vector3(b.center.x,b.max.y+.035f,b.center.z);haveSmoke=true;}if(n=="door"||n=="entry")entry=LocalRendererBounds062(building.transform,r).center+new Vector3(0,0,-.06f);}var wear=building.transform.Find("Visible building wear");livingBuildingViews062[h.id]=new LivingBuildingView062{root=building,windows=windows.ToArray(),wear=wear==null?null:wear.gameObject,chimney=haveSmoke,chimneyLocal=smoke,entryLocal=entry};}

        // ---------- atlas interface ----------
        private Texture2D AtlasTexture(string key){Texture2D t;if(atlasTextures.TryGetValue(key,out t))return t;t=Resources.Load<Texture2D>("AtlasUI/"+key);if(t!=null){t.filterMode=FilterMode.Bilinear;t.wrapMode=TextureWrapMode.Clamp;}atlasTextures[key]=t;return t;}
        /// <summary>
        /// A theme sprite takes precedence and is not cached here. Other sprites cover the whole
        /// texture with a centre pivot at 100 pixels per unit, using borders from AtlasBorders or
        /// zero. A missing texture returns null without caching a sprite.
        /// </summary>
        private Sprite AtlasSprite(string key){Sprite dedicated=LivingInterfaceTheme062.Find(key);if(dedicated!=null)return dedicated;Sprite s;if(atlasSprites.TryGetValue(key,out s))return s;Texture2D t=AtlasTexture(key);if(t==null)return null;Vector4 b;b=AtlasBorders.TryGetValue(key,out b)?b:Vector4.zero;s=Sprite.Create(t,new Rect(0,0,t.width,t.height),new Vector2(.5f,.5f),100f,0,SpriteMeshType.FullRect,b);s.name=key;atlasSprites[key]=s;return s;}
        /// <summary>
        /// Leaves the Image untouched when either it or the sprite is missing. Any nonzero border
        /// selects sliced drawing, and the colour falls back to white.
        /// </summary>
        private void AtlasSkin(Image im,string key,Color? tint=null){Sprite s=AtlasSprite(key);if(im==null||s==null)return;im.sprite=s;im.type=s.border.sqrMagnitude>0?Image.Type.Sliced:Image.Type.Simple;im.color=tint??Color.white;}
        /// <summary>
        /// Raycasting is off unless asked for, so decorative art does not catch clicks meant for
        /// controls underneath.
        /// </summary>
        private Image AtlasArt(RectTransform r,string key,bool ray=false,Color? tint=null){var im=r.gameObject.AddComponent<Image>();im.raycastTarget=ray;AtlasSkin(im,key,tint);return im;}
        /// <summary>
        /// The icon rect is named after the key, and preserveAspect stops non-square art from
        /// stretching to w by h.
        /// </summary>
        private void AtlasIcon(Transform r,string key,float x,float y,float w,float h){var im=AtlasArt(At(r,key,x,y,w,h),key);im.preserveAspect=true;}
        /// <summary>
        /// Needs an Image as target graphic and an existing normal sprite. When sprite swap already
        /// shows that sprite, only the colour is reset. Otherwise overrideSprite is cleared so the
        /// new normal sprite shows, and missing state sprites simply become null in the
        /// SpriteState.
        /// </summary>
        private void AtlasState(Selectable b,string normal,string hover,string press,string selected,string disabled){var im=b.targetGraphic as Image;if(im==null)return;Sprite s=AtlasSprite(normal);if(s==null)return;if(im.sprite==s&&b.transition==Selectable.Transition.SpriteSwap){im.color=Color.white;return;}im.overrideSprite=null;AtlasSkin(im,normal);im.color=Color.white;var ss=new SpriteState{highlightedSprite=AtlasSprite(hover),pressedSprite=AtlasSprite(press),selectedSprite=AtlasSprite(selected),disabledSprite=AtlasSprite(disabled)};b.spriteState=ss;b.transition=Selectable.Transition.SpriteSwap;}
        /// <summary>
        /// Keys are family plus a state suffix; for "B04" with active set, normal, hover and
        /// selected all use "B04_Selected". Label and navigation symbol share one colour: a light
        /// cream for families InterfaceRules063 treats as dark, otherwise ink.
        /// </summary>
        private void AtlasButton(Button b,string family,bool active=false,bool dark=false){string f=family+ "_";AtlasState(b,f+(active?"Selected":"Normal"),f+(active?"Selected":"Hover"),f+"Pressed",f+(active?"Selected":"Hover"),f+"Disabled");var t=b.GetComponentInChildren<Text>();var textInk=InterfaceRules063.DarkButton(family)?LivingInterfaceTheme062.FromRGB063(0xFFF8E6):ink;if(t!=null)ExperienceText061.SetColor(t,textInk);var sym=b.transform.Find("Navigation symbol");if(sym!=null){var pix=sym.GetComponent<UISymbol063>();if(pix!=null)pix.color=textInk;}}
        /// <summary>
        /// On uses the B04 family and off uses B02.
        /// </summary>
        private void AtlasSelect(Button b,bool on,bool tab=false){AtlasButton(b,on?"B04":(tab?"B02":"B02"));}
        /// <summary>
        /// Hover and press show the selected card art, so an unselected card lights up under the
        /// pointer. The disabled state borrows B06_Disabled.
        /// </summary>
        private void AtlasLargeCard(Button b,bool selected=false){AtlasState(b,selected?"A02b_Large_Selection_Card_Selected":"A02_Large_Selection_Card","A02b_Large_Selection_Card_Selected","A02b_Large_Selection_Card_Selected",selected?"A02b_Large_Selection_Card_Selected":"A02_Large_Selection_Card","B06_Disabled");}
        /// <summary>
        /// Icon side is min(23, 0.6 × height), inset 7 and centred vertically, and the label moves
        /// right by side + 10. For a 40-high button: side 23, y 8.5, label left offset 33. Buttons
        /// without a Text child get no icon.
        /// </summary>
        private void AtlasIconButton(Button b,string key,bool dark=false){var r=(RectTransform)b.transform;var label=b.GetComponentInChildren<Text>();if(label==null)return;float s=Mathf.Min(23,r.rect.height*.6f);AtlasIcon(r,(dark?"Antique_Gold/":"Dark_Ink/")+key,7,(r.rect.height-s)*.5f,s,s);label.rectTransform.offsetMin=new Vector2(s+10,3);label.rectTransform.offsetMax=new Vector2(-4,-3);}
        private void AtlasScrollbar(Scrollbar b,Image track){AtlasSkin(track,"C11_Vertical_Scrollbar_Track");AtlasState(b,"C13_Scrollbar_Handle_Vertical_Normal","C13_Scrollbar_Handle_Vertical_Hover","C13_Scrollbar_Handle_Vertical_Pressed","C13_Scrollbar_Handle_Vertical_Hover","C13_Scrollbar_Handle_Vertical_Normal");}
        private void AtlasProgress(Image track,Image fill,Color color){AtlasSkin(track,"G01_Progress_Track");AtlasSkin(fill,"G02_Progress_Fill_Tintable",color);}
        /// <summary>
        /// Type 2 maps to life and 1 to inventory, any other type below 3 to build, and 3 or more
        /// to science.
        /// </summary>
        private string AtlasTopicIcon(ResearchTopic t){return t.type==2?"K01_Life":(t.type==1?"I02_Inventory":(t.type<3?"K03_Build":"E13_Science"));}
        /// <summary>
        /// The segment area is inset 3 horizontally and 1 vertically from the rail, so the track
        /// edge stays visible around the segments.
        /// </summary>
        private void BuildAtlasComposition(Transform root,int[] values,float x,float y,float width){var rail=At(root,"Composition breakdown",x,y,width,10);AtlasArt(rail,"A11_Composition_Bar_Track");var mask=Rect(rail,"Segments",Vector2.zero,Vector2.one,new Vector2(3,1),new Vector2(-3,-1));var segs=new List<RectTransform>();Color32[] palette={new Color32(99,171,190,255),new Color32(109,151,89,255),new Color32(193,141,84,255),new Color32(143,122,166,255),new Color32(187,181,135,255),new Color32(153,155,155,255),new Color32(193,117,109,255),new Color32(94,125,152,255)};
            // Colours cycle through the eight palette entries by segment index. The number of
            // segments is fixed here by values.Length.
            for(int i=0;i<values.Length;i++){var seg=Rect(mask,"Segment "+i,Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);AtlasArt(seg,"A11b_Composition_Segment_Tintable",false,palette[i%palette.Length]);segs.Add(seg);}
            // The closure holds the values array itself, so updated contents show on the next
            // refresh. Negatives count as zero, and a zero total hides every segment. For {3,1,0}:
            // the first segment spans 0–0.75, the second 0.75–1, and the third is hidden.
            Action refresh=()=>{int total=0;foreach(var v in values)total+=Mathf.Max(0,v);float at=0;for(int i=0;i<segs.Count;i++){float frac=total>0?Mathf.Max(0,values[i])/(float)total:0;segs[i].anchorMin=new Vector2(at,0);segs[i].anchorMax=new Vector2(at+frac,1);segs[i].gameObject.SetActive(frac>0);at+=frac;}};atlasCompositionUpdates.Add(refresh);refresh();}
        /// <summary>
        /// Deactivates first because Destroy takes effect only at frame end. Clearing the fields
        /// lets FilterSpecies bail out and lets the browser open again.
        /// </summary>
        private void CloseSpeciesBrowser(){if(speciesBrowser==null)return;speciesBrowser.SetActive(false);Destroy(speciesBrowser);speciesBrowser=null;speciesResults=null;speciesScroll=null;speciesCountLabel=null;browserFilters.Clear();}
        /// <summary>
        /// Opens only when a surface exists and no browser is open. It ends strokes, ghosts and
        /// tooltips and switches to Inspect so nothing is placed behind the overlay. The raycasting
        /// dim layer blocks clicks to the interface beneath. It starts on the All group with an
        /// empty query.
        /// </summary>
        private void OpenSpeciesBrowser(){if(!surface||speciesBrowser!=null)return;AtlasHideTooltip();EndStroke();HideGhost();SelectTool(Tool.Inspect);if(marker!=null)marker.SetActive(false);RectTransform o=Rect(ui,"Species browser overlay",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);speciesBrowser=o.gameObject;browserLifeGroup=-1;browserQuery="";browserFilters.Clear();AtlasArt(o,"A15_Screen_Dim_Overlay",true);
            var p=Rect(o,"Species library",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(-550,-320),new Vector2(550,320));AtlasArt(p,"P04_Decorative_Parchment_Panel",true);
            TextAt(p,"LIFE LIBRARY",31,ink,24,570,650,51,TextAnchor.MiddleLeft);B(p,"Close","Close",950,580,125,42,CloseSpeciesBrowser,card,18);
            TextAt(p,"Search or choose a species to activate its placement tool.",17,dim,24,536,1020,33,TextAnchor.MiddleLeft);
            // FilterSpecies is passed to Edit together with the field, so the results follow the
            // search text.
            AtlasIcon(p,"Dark_Ink/N11_Search",27,492,30,30);Edit(p,"",66,484,740,44,FilterSpecies,64);speciesCountLabel=TextAt(p,"",13,dim,825,484,248,44,TextAnchor.MiddleRight);
            // g starts at -1 for All, so button index equals group + 1, which FilterSpecies relies
            // on when highlighting. Copying g into group gives each button its own value.
            for(int g=-1;g<DockCategories.LifeNames.Length;g++){int group=g;var bb=B(p,"Library group "+g,g<0?"All":DockCategories.LifeNames[g],95+(g+1)*130,447,126,32,()=>{browserLifeGroup=group;FilterSpecies(browserQuery);},g<0?accent:card,13);browserFilters.Add(bb);}
            // The results content is anchored and pivoted at the top, so resizing its height
            // extends the list downward from the top edge.
            var vp=At(p,"Species viewport",24,23,1034,415);Fill(vp,new Color(0,0,0,0),true);vp.gameObject.AddComponent<RectMask2D>();speciesScroll=vp.gameObject.AddComponent<ScrollRect>();speciesScroll.viewport=vp;speciesScroll.horizontal=false;speciesScroll.movementType=ScrollRect.MovementType.Clamped;speciesScroll.scrollSensitivity=55;speciesResults=Rect(vp,"Search results",new Vector2(0,1),Vector2.one,Vector2.zero,Vector2.zero);speciesResults.pivot=new Vector2(.5f,1);speciesResults.anchoredPosition=Vector2.zero;speciesScroll.content=speciesResults;
            var track=At(p,"Species scrollbar",1061,23,14,415);var trackImg=AtlasArt(track,"C11_Vertical_Scrollbar_Track",true);var bar=track.gameObject.AddComponent<Scrollbar>();bar.direction=Scrollbar.Direction.BottomToTop;var handle=Rect(track,"Handle",Vector2.zero,Vector2.one,Vector2.zero,Vector2.zero);bar.targetGraphic=AtlasArt(handle,"C13_Scrollbar_Handle_Vertical_Normal",true);bar.handleRect=handle;AtlasScrollbar(bar,trackImg);
            // The first unfiltered pass lists every species.
            speciesScroll.verticalScrollbar=bar;speciesScroll.verticalScrollbarVisibility=ScrollRect.ScrollbarVisibility.AutoHide;FilterSpecies("");
        }
        /// <summary>
        /// Children are deactivated as well as destroyed so they vanish before the deferred
        /// Destroy. A null query becomes empty, and an empty query matches every name. Filter
        /// button i is highlighted when i - 1 equals the chosen group. The grid has 4 columns and
        /// 105-high rows, and the height is at least 415. For 17 matches: 5 rows, so 5 × 105 + 8 =
        /// 533. Each card keeps its own index, closes the browser, reveals the species and selects
        /// its tool. The final lines reset the scroll to the top.
        /// </summary>
        private void FilterSpecies(string query){if(speciesResults==null)return;foreach(Transform child in speciesResults){child.gameObject.SetActive(false);Destroy(child.gameObject);}browserQuery=(query??"").Trim();query=browserQuery;for(int i=0;i<browserFilters.Count;i++)AtlasButton(browserFilters[i],"B02",i-1==browserLifeGroup);var matches=new System.Collections.Generic.List<int>();for(int i=0;i<(int)Species.Count;i++){string name=ToolName(WorldState.SpeciesTool((Species)i));bool groupMatch=browserLifeGroup<0||DockCategories.LifeGroup((Species)i)==browserLifeGroup;if(groupMatch&&name.IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0)matches.Add(i);}speciesCountLabel.text=matches.Count+" / "+(int)Species.Count+" species";float contentHeight=Mathf.Max(415,Mathf.CeilToInt(matches.Count/4f)*105+8);speciesResults.sizeDelta=new Vector2(0,contentHeight);if(matches.Count==0)TextAt(speciesResults,"No matching species. Try another name.",20,dim,18,contentHeight-65,990,52,TextAnchor.MiddleCenter);for(int m=0;m<matches.Count;m++){int index=matches[m];Tool t=WorldState.SpeciesTool((Species)index);var tile=At(speciesResults,"Species "+index,4+m%4*257,contentHeight-101-m/4*105,249,96);var cardButton=Btn(tile,"",()=>{CloseSpeciesBrowser();category="Life";RevealSpecies((Species)index);SelectTool(t);RebuildTools();},card,19);AtlasLargeCard(cardButton);var icon=Resources.Load<Texture2D>("ToolIcons/"+t);if(icon!=null){var raw=At(tile,"Species portrait",12,17,58,58).gameObject.AddComponent<RawImage>();raw.texture=icon;raw.raycastTarget=false;}TextAt(tile,ToolName(t),17,ink,80,10,155,76,TextAnchor.MiddleLeft);}Canvas.ForceUpdateCanvases();speciesScroll.StopMovement();speciesScroll.verticalNormalizedPosition=1;}
        /// <summary>
        /// The hint box is built once and reused for every later tooltip.
        /// </summary>
        private void AtlasTooltip(string key,string text){if(atlasTooltipRoot==null){RectTransform r=Rect(ui,"Tool hint",new Vector2(.5f,0),new Vector2(.5f,0),new Vector2(-265,174),new Vector2(265,236));atlasTooltipRoot=r.gameObject;AtlasArt(r,"P07_Tooltip_Box");atlasTooltipText=TextAt(r,"",17,cream,16,6,498,50,TextAnchor.MiddleCenter);}
 // The box sits 62 higher while the notice plate is showing, to clear it, and is always 76 tall.
 // Moving it last among its siblings draws it over other interface elements.
 atlasTooltipOwner=key;atlasTooltipText.text=text;var rt=(RectTransform)atlasTooltipRoot.transform;float bottom=InterfaceRules063.NoticeBottom(dockCollapsed)+((noticePlate!=null&&noticePlate.activeSelf)?62:0);rt.offsetMin=new Vector2(-265,bottom);rt.offsetMax=new Vector2(265,bottom+76);atlasTooltipText.rectTransform.sizeDelta=new Vector2(498,64);FitLine(atlasTooltipText,12,17);atlasTooltipRoot.SetActive(true);atlasTooltipRoot.transform.SetAsLastSibling();}
        /// <summary>
        /// With a key, only the current owner may hide the box, so a late exit from an older hint
        /// cannot hide a newer one.
        /// </summary>
        private void AtlasHideTooltip(string key=null){if(atlasTooltipRoot!=null&&(key==null||atlasTooltipOwner==key))atlasTooltipRoot.SetActive(false);}
        /// <summary>
        /// The suffix is a power hint when PowerCatalog knows the tool. Otherwise it is the
        /// workshop line for CustomLife, placement help for other nonzero tools, and general
        /// guidance for tool 0.
        /// </summary>
        private void AddToolHint(RectTransform r,Tool t){var hover=r.gameObject.AddComponent<AtlasHoverHint>();string key=t.ToString();hover.enter=()=>AtlasTooltip(key,ToolName(t)+PlacementMode(t)+(PowerCatalog.Get(t)!=null?"  •  "+PowerHint(t):(t==Tool.CustomLife?"  •  Open Life Workshop":((int)t!=0?"  •  Click or drag to place; right-click cancels":"  •  Select life, buildings or terrain"))));hover.exit=()=>AtlasHideTooltip(key);}
        /// <summary>
        /// Incremented each time QueueWorld062 defers a world instead of queueing it.
        /// </summary>
        public int BatchedWorldsThisCycle062{get;private set;}
        /// <summary>
        /// Any live mission starting or ending at the planet counts. Without a universe, space
        /// state or mission list, the answer is false.
        /// </summary>
        private bool MissionTouchesWorld062(int planet){var missions=universe?.space061?.missions;if(missions==null)return false;foreach(var m in missions)if(SpaceRules061.Live(m)&&(m.origin==planet||m.destination==planet))return true;return false;}
        /// <summary>
        /// One step's time is added to the debt on every call. A touched world cannot batch, and a
        /// world that is not ready is only counted. Active, unbatchable or unbatched worlds get
        /// detailed simulation of all their debt. Batched worlds run at most 1 second and keep the
        /// rest: debt 2.5 runs 1 and leaves 1.5. The batch counter rises only when more than one
        /// step runs, and it stops short of int.MaxValue.
        /// </summary>
        private void QueueWorld062(WorldState state,bool active,int planet){state.backgroundDebt062=BackgroundWorldRules062.Accumulate(state.backgroundDebt062,SimulationStepSeconds);bool batchable=!active&&batchBackground062&&state.CanBatchBackground062&&!MissionTouchesWorld062(planet);if(!BackgroundWorldRules062.Ready(state.backgroundDebt062,active,batchable,batchBackground062)){BatchedWorldsThisCycle062++;return;}float dt=state.backgroundDebt062;state.backgroundDebt062=0;bool detailed=active||!batchable||!batchBackground062;float processed=detailed?dt:Mathf.Min(1f,dt);if(!detailed)state.backgroundDebt062=Mathf.Max(0,dt-processed);if(processed>SimulationStepSeconds+.001f)state.backgroundBatches062=Math.Min(int.MaxValue-1,state.backgroundBatches062+1);state.staggerRoutineDecisions=staggerDecisions;simulationQueue.Add((detailed?DrainDetailedWorld062(state,processed,active):state.SimulateStep(processed,12,512)).GetEnumerator());}
    }
}
