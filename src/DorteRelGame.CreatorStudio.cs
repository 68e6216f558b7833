/*
 * Runs the creature workshop's creator panel and 3D parts studio. Creator buttons rewrite the
 * shared draft design and re-render the workshop. BuildStudioPreview builds a preview actor from
 * that draft on an isolated layer and renders it to a texture through its own orthographic camera.
 * It also records each mesh as a selectable piece. Pointer input orbits, pans and zooms that
 * camera or picks pieces, and selection lazily creates a part record and draws screen-space gizmo
 * handles. A handle drag runs HandleStart, then Drag, then End, and Drag reads the value snapshot
 * taken at Start.
 */
using UnityEngine;
using System; using System.Collections.Generic;
using System.IO; using System.Text; using System.Security.Cryptography;
using System.Runtime.InteropServices; using UnityEngine.UI; using UnityEngine.EventSystems; using System.Net; using System.Globalization;

namespace DorteRel.Reborn {
public partial class DorteRelGame : MonoBehaviour {
 void CreatorControls(Transform r){
  TextAt(r,"START WITH A WAY OF LIFE",21,ink,794,603,580,40,TextAnchor.MiddleLeft);
  string[]ps={"Woodland herd","Night hunter","Shore flock","Desert wanderer","Gentle giant","Playful companion"};
  // Buttons sit in two columns and three rows; for example i=3 gives column 1 at x 1088 and row 1
  // at y 482. The copy into preset keeps each lambda from sharing the loop variable.
  for(int i=0;i<6;i++){int preset=i;B(r,"Species preset",ps[i],794+(i%2)*294,539-(i/2)*57,284,49,()=>{ApplyLifePreset(preset);RenderWorkshop();},card,18);}
  // The spawn stage cycles Adult, Juvenile, Elder and wraps, so stage 2 becomes (2+1)%3 = 0.
  Cycle(r,"Place as",new[]{"Adult","Juvenile","Elder"}[draft.spawnStage],340,()=>{draft.spawnStage=(draft.spawnStage+1)%3;RenderWorkshop();});
  // Only shape, colour and tail are re-rolled, and the colour index stays within the dye array
  // bounds, because the integer Random.Range excludes its upper bound.
  B(r,"Remix appearance","Remix appearance",794,271,282,48,()=>{draft.bodyWidth=UnityEngine.Random.Range(.8f,1.35f);draft.bodyLength=UnityEngine.Random.Range(.8f,1.4f);draft.headSize=UnityEngine.Random.Range(.85f,1.2f);draft.color=UnityEngine.Random.Range(0,dye.Length);draft.tailLength=UnityEngine.Random.Range(.7f,1.5f);RenderWorkshop();},accent,18);
  // Choice-type traits go back to index 0 and scale-type traits back to the neutral multiplier 1.
  B(r,"Reset behavior","Reset behaviour",1090,271,284,48,()=>{draft.activityCycle=draft.habitatPreference=draft.temperament=0;draft.sociability=draft.curiosity=draft.careDrive=draft.dependencyScale=1;RenderWorkshop();},card,18);
  TextAt(r,"Presets replace this draft. Remix changes appearance only. Saved library species stay intact: save creates a new variant. Juveniles grow; elders slow down.",18,dim,794,150,580,97,TextAnchor.MiddleLeft);
  // The JSON round trip yields a separate LifeDesign, so later edits to the draft leave the
  // inspected creature's design untouched. Without a design, a fresh one is built from the
  // species. The id is then cleared and the name and values are normalised.
  B(r,"Sample creature","Use inspected creature as a starting point",794,86,580,46,()=>{var p=world.InspectPerson(selectedPerson);if(p==null){workshopStatus.text="Inspect a creature first, then reopen the creator.";return;}var d=world.Design(p);draft=d!=null?JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(d)):LifeDesign.From(p.species);draft.id=0;draft.name=world.SpeciesName(p)+" variant";draft.Normalize();RenderWorkshop();},card,17);
 }
 /// <summary>
 /// All the per-preset arrays are parallel and indexed by n. For example, n=1 (Fox) gets activity
 /// cycle 2, is not social, and has temperament 0.
 /// </summary>
 void ApplyLifePreset(int n){Species[] s={Species.Deer,Species.Fox,Species.Duck,Species.Camel,Species.Elephant,Species.Wolf};draft=LifeDesign.From(s[n]);draft.name=new[]{"Woodland wanderer","Moon fox","Reed duck","Dune walker","Gentle giant","Playful packmate"}[n];draft.habitatPreference=new[]{1,1,3,5,2,1}[n];draft.activityCycle=n==1?2:1;draft.social=n!=1;draft.temperament=n==0?1:(n==4?2:0);draft.careDrive=n==4?1.8f:1.2f;draft.curiosity=n==5?1.8f:1f;draft.sociability=n==5?1.7f:1f;}
 /// <summary>
 /// The idle animation plays only for non-human creatures that are standing still while the motion
 /// rule is on. Each actor's phase offsets the sine time, so neighbours do not bob in sync.
 /// </summary>
 void AnimateAnimalLife(ActorView a,Person p,bool moving){if(p.species==Species.Human||moving||!world.rules.motion)return;float t=world.time*5+a.phase;if(p.action=="Playing together"){a.body.localPosition+=Vector3.up*Mathf.Abs(Mathf.Sin(t))*.07f;a.body.localRotation=Quaternion.Euler(0,Mathf.Sin(t*.5f)*12,Mathf.Sin(t)*5);}else if(p.action=="Grooming companion"||p.action=="Sniffing surroundings"){if(a.head!=null)a.head.localRotation=Quaternion.Euler(18+Mathf.Sin(t)*8,Mathf.Sin(t*.4f)*16,0);}else if(p.action=="Watching over young"&&a.head!=null)a.head.localRotation=Quaternion.Euler(10,Mathf.Sin(t*.35f)*25,0);}
 /// <summary>
 /// Preset 14 picks a mouth that matches the draft's current diet. Any preset not listed here stays
 /// decorative and gives no ability.
 /// </summary>
 LifePartFunction StudioPresetFunction(int preset){switch(preset){case 4:return LifePartFunction.Eye;case 5:return LifePartFunction.Ear;case 6:case 12:return LifePartFunction.Weapon;case 7:case 8:return LifePartFunction.Leg;case 10:return LifePartFunction.Wing;case 14:return draft.diet==Diet.Carnivore?LifePartFunction.MeatJaw:draft.diet==Diet.Herbivore?LifePartFunction.PlantMouth:LifePartFunction.OmnivoreMouth;default:return LifePartFunction.Decorative;}}
 /// <summary>
 /// Choosing a role destroys the whole modal and reopens it, so the highlighted role and the
 /// capability summary redraw from the updated draft. InvalidateFunctionalAnatomy runs first so the
 /// summary is recomputed.
 /// </summary>
 void StudioFunctionDialog(){var p=StudioPart;var box=StudioModal(p==null?"Functional anatomy":"Function: "+p.name,730,650);TextAt(box,p==null?"The same profile is used by the live simulation.":"Assign a role explicitly. Size, visibility and leg placement affect the result.",18,ink,26,530,678,55,TextAnchor.MiddleLeft);if(p!=null)for(int i=0;i<FunctionalRoleNames.Length;i++){int role=i;StudioButton(box,FunctionalRoleNames[i],26+(i%3)*226,474-(i/3)*46,214,()=>{p.function=(LifePartFunction)role;draft.InvalidateFunctionalAnatomy();StudioRemember();UnityEngine.Object.Destroy(box.parent.gameObject);StudioFunctionDialog();},(int)p.function==i);}TextAt(box,world.CapabilitySummary(draft),18,ink,26,155,678,p==null?330:150,TextAnchor.MiddleLeft);TextAt(box,"Eyes and ears change detection. Mouths change diet. Legs change movement; armour reduces injury. Extra organs have a food cost. Fin, tail, body and decorative shapes add no ability unless assigned a role.",16,dim,26,63,678,86,TextAnchor.MiddleLeft);StudioButton(box,"Done",510,18,194,()=>UnityEngine.Object.Destroy(box.parent.gameObject),true);}
 /// <summary>
 /// Destroys the runtime materials and colour textures that the studio created, then empties every
 /// piece, handle and axis list so no stale references survive.
 /// </summary>
 void ClearStudioResources(){studioDragging=false;foreach(var m in studioMaterials)if(m!=null)UnityEngine.Object.Destroy(m);studioMaterials.Clear();if(studioColourPad!=null)UnityEngine.Object.Destroy(studioColourPad);if(studioHueStrip!=null)UnityEngine.Object.Destroy(studioHueStrip);studioColourPad=null;studioHueStrip=null;studioPieces.Clear();studioHandles.Clear();studioAxisLines.Clear();studioSelectedTransform=null;}
 void BuildStudioPreview(){
  // The model is rebuilt from scratch, and the materials from the last build are destroyed before
  // their list is cleared. Without a target image the method stops after cleanup.
  workshopModelDirty=false;if(previewActor!=null)previewActor.root.SetActive(false);ClearWorkshopPreview();foreach(var m in studioMaterials)if(m!=null)UnityEngine.Object.Destroy(m);studioMaterials.Clear();studioPieces.Clear();if(previewImage==null)return;
  // The preview creature is lifted to y=100, away from the world, and scaled by the draft's Size
  // effect.
  var plain=new Person{id=1,name="Studio preview",species=draft.basis,x=20,z=20,age=30};previewActor=MakeActor(plain,draft,true);previewActor.root.transform.SetParent(null,false);previewActor.root.transform.position=new Vector3(0,100,0);previewActor.root.transform.localScale=Vector3.one*draft.Effect("Size");
  Shader previewShader=Resources.Load<Shader>("StudioPreview");
  foreach(var cr in previewActor.body.GetComponentsInChildren<MeshRenderer>(true)){
   // Custom parts are matched by their "Custom part: " name plus uid. Built-in meshes are matched
   // through a part whose target path resolves to this transform, or else they keep their own path
   // as a target.
   if(!cr.gameObject.activeInHierarchy)continue;var piece=cr.transform;LifePart custom=null;if(piece.name.StartsWith("Custom part: "))custom=draft.parts.Find(p=>"Custom part: "+p.uid==piece.name);string target=custom==null?PartPath(previewActor.body,piece):"";LifePart part=custom??draft.parts.Find(p=>!string.IsNullOrEmpty(p.target)&&PartTarget(previewActor.body,p.target)==piece);Color source=cr.sharedMaterial!=null?cr.sharedMaterial.color:Color.white;
   // Position relative to the body gives the side. For example, a limb at local z 0.3 and x -0.2
   // becomes "Front left leg", and an ear at x 0.005 keeps the plain name "Ear".
   string title=custom!=null?custom.name:piece.name;var lp=previewActor.body.InverseTransformPoint(piece.position);if(custom==null&&title=="Limb")title=(lp.z>=0?"Front ":"Rear ")+(lp.x<0?"left leg":"right leg");if(custom==null&&(title=="Ear"||title=="Eye"||title=="Horn"||title=="Wing"||title=="Limb"))title=(lp.x<-.01f?"Left ":lp.x>.01f?"Right ":"")+title;
   studioPieces.Add(new StudioPiece{transform=piece,renderer=cr,target=part!=null?part.target:target,title=part?.name??title,part=part,originalColour=source});
   // Every renderer gets its own material instance, tracked for destruction, so painting one piece
   // never changes the shared material.
   var mat=new Material(previewShader!=null?previewShader:Shader.Find("Standard"));mat.color=source;studioMaterials.Add(mat);cr.sharedMaterial=mat;
  }
  // Hidden parts that have no target still get a list entry, with no transform or renderer, so
  // they can be chosen from the list.
  foreach(var p in draft.parts)if(string.IsNullOrEmpty(p.target)&&p.hidden&&!studioPieces.Exists(x=>x.part==p))studioPieces.Add(new StudioPiece{part=p,title=p.name,originalColour=p.color});
  // The model is isolated by layer and rendered to its own texture; the game camera never sees it.
  foreach(var tr in previewActor.root.GetComponentsInChildren<Transform>(true))tr.gameObject.layer=30;
  // The framing bounds cover only enabled renderers. The fit is the extents length times 1.18 and
  // at least 0.5; extents of (0.3,0.4,0) give 0.59.
  cam.cullingMask&=~(1<<30);var b=new Bounds(previewActor.root.transform.position+Vector3.up*.6f,Vector3.one);bool first=true;foreach(var s in studioPieces)if(s.renderer!=null&&s.renderer.enabled){if(first){b=s.renderer.bounds;first=false;}else b.Encapsulate(s.renderer.bounds);}studioCentre=b.center;studioFit=Mathf.Max(.5f,b.extents.magnitude*1.18f);
  // The orthographic camera sees only layer 30 and draws into a 1194x858 texture with 4x
  // antialiasing, and that texture feeds the preview image.
  var cameraObject=new GameObject("Life Studio camera");previewCamera=cameraObject.AddComponent<Camera>();previewCamera.cullingMask=1<<30;previewCamera.clearFlags=CameraClearFlags.SolidColor;previewCamera.backgroundColor=new Color32(204,216,197,255);previewCamera.orthographic=true;previewCamera.nearClipPlane=.01f;previewCamera.farClipPlane=100;previewTexture=new RenderTexture(1194,858,24);previewTexture.antiAliasing=4;previewTexture.Create();previewCamera.targetTexture=previewTexture;previewImage.texture=previewTexture;UpdateStudioCamera();RefreshStudioSelection();RenderStudioParts();
 }
 /// <summary>
 /// The camera stays 12 units from the panned centre along the yaw and pitch direction. Because the
 /// view is orthographic, zoom changes only orthographicSize.
 /// </summary>
 void UpdateStudioCamera(){if(previewCamera==null)return;previewCamera.orthographicSize=studioFit*studioZoom;Vector3 dir=Quaternion.Euler(studioPitch,previewYaw,0)*Vector3.forward;previewCamera.transform.position=studioCentre+studioPan+dir*12;previewCamera.transform.LookAt(studioCentre+studioPan);}
 /// <summary>
 /// A right drag orbits at 0.35° per pixel of yaw, with pitch clamped to -65..75. For a middle
 /// drag, unit is world units per screen pixel; a size of 2 over a 500 px viewport gives 0.008.
 /// </summary>
 public void StudioOrbit(Vector2 delta,PointerEventData.InputButton button){if(button==PointerEventData.InputButton.Right){previewYaw+=delta.x*.35f;studioPitch=Mathf.Clamp(studioPitch-delta.y*.25f,-65,75);}else if(button==PointerEventData.InputButton.Middle&&previewCamera!=null){float unit=previewCamera.orthographicSize*2/Mathf.Max(100,studioViewport.rect.height*studioRoot.lossyScale.y);studioPan-=(previewCamera.transform.right*delta.x+previewCamera.transform.up*delta.y)*unit;}UpdateStudioCamera();}
 /// <summary>
 /// Each positive wheel step multiplies the zoom factor by 0.9, which shrinks the view and so zooms
 /// in. The factor is clamped to the range 0.25–3.
 /// </summary>
 public void StudioZoom(float delta){studioZoom=Mathf.Clamp(studioZoom*Mathf.Pow(.9f,delta),.25f,3f);UpdateStudioCamera();}
 /// <summary>
 /// Resets pan and zoom along with the angle, so each preset view frames the whole model.
 /// </summary>
 void StudioView(float yaw,float pitch){previewYaw=yaw;studioPitch=pitch;studioPan=Vector3.zero;studioZoom=1;UpdateStudioCamera();}
 /// <summary>
 /// The click is turned into 0..1 viewport coordinates inside the preview rect. Pieces whose bounds
 /// are hit farther away than the current best are skipped early.
 /// </summary>
 public void StudioPick(Vector2 screen){Vector2 local;if(previewCamera==null||!RectTransformUtility.ScreenPointToLocalPointInRectangle(studioViewport,screen,null,out local))return;Rect r=studioViewport.rect;var ray=previewCamera.ViewportPointToRay(new Vector3((local.x-r.xMin)/r.width,(local.y-r.yMin)/r.height,0));StudioPiece best=null;float near=float.MaxValue;foreach(var p in studioPieces){if(p.renderer==null||!p.renderer.enabled)continue;float distance;if(!p.renderer.bounds.IntersectRay(ray,out distance)||distance>near)continue;// Mesh primitives are not always convex (capsule/cylinder ends), so actual triangles decide the selection.
  // Triangles are tested in the piece's local space. The direction is transformed but not
  // normalised, so each hit parameter stays in world ray units and can be compared with bounds
  // distances and across pieces. Unreadable meshes fall back to their bounds distance. A pending
  // attach takes the hit first, then the eyedropper, then selection.
  var mf=p.transform.GetComponent<MeshFilter>();if(mf==null||mf.sharedMesh==null)continue;var mesh=mf.sharedMesh;if(!mesh.isReadable){if(distance<near){near=distance;best=p;}continue;}var vertices=mesh.vertices;var tri=mesh.triangles;Vector3 origin=p.transform.InverseTransformPoint(ray.origin),dir=p.transform.InverseTransformVector(ray.direction);for(int i=0;i<tri.Length;i+=3){Vector3 a=vertices[tri[i]],ab=vertices[tri[i+1]]-a,ac=vertices[tri[i+2]]-a;Vector3 pv=Vector3.Cross(dir,ac);float det=Vector3.Dot(ab,pv);if(Mathf.Abs(det)<1e-6f)continue;float inv=1/det;Vector3 tv=origin-a;float u=inv*Vector3.Dot(tv,pv);if(u<0||u>1)continue;Vector3 qv=Vector3.Cross(tv,ab);float v=inv*Vector3.Dot(dir,qv);if(v<0||u+v>1)continue;float hit=inv*Vector3.Dot(ac,qv);if(hit>0&&hit<near){near=hit;best=p;}}}if(best==null)return;if(studioAttachPending!=null){StudioReparent(studioAttachPending,best.transform);return;}if(studioEyedropper){studioPaint=best.part!=null?best.part.color:best.originalColour;studioEyedropper=false;RenderStudioInspector();workshopStatus.text="Colour sampled. Choose Apply colour to paint your selection.";return;}StudioSelect(best);}
 /// <summary>
 /// A part record is created only on first edit. It copies the transform's current local values and
 /// starts with paintOnly set. Null means the part limit was reached.
 /// </summary>
 LifePart EnsureStudioPart(StudioPiece piece){if(piece.part!=null)return piece.part;if(draft.parts.Count>=256){workshopStatus.text="This species has reached 256 edited / added parts.";return null;}var t=piece.transform;var part=new LifePart{uid=Guid.NewGuid().ToString("N"),name=piece.title,target=piece.target,position=t.localPosition,rotation=StudioSignedEuler(t.localEulerAngles),scale=t.localScale,color=piece.originalColour,paintOnly=true};draft.parts.Add(part);piece.part=part;return part;}
 void StudioSelect(StudioPiece piece){
  // Selecting while walking stops the walk and restores each leg to its stored rest rotation, so
  // the edit starts from the rest pose.
  studioListScroll=1;if(studioWalk){studioWalk=false;for(int i=0;i<previewActor.legs.Count;i++)if(previewActor.legRest.Count>i)previewActor.legs[i].localRotation=previewActor.legRest[i];}var part=EnsureStudioPart(piece);if(part==null)return;
  // The paint colour follows the selected part, and the state is remembered before the views
  // refresh.
  partSelected=draft.parts.IndexOf(part);studioPaint=part.color;StudioRemember();RenderStudioParts();RenderStudioInspector();RefreshStudioSelection();
 }
 /// <summary>
 /// Old gizmos are deactivated as well as destroyed, because Destroy takes effect only at the end
 /// of the frame. Axis handles appear only in mode 0 when not walking, one per axis, and each
 /// handle's listener keeps its axis index.
 /// </summary>
 void RefreshStudioSelection(){if(studioGizmoLayer==null)return;foreach(Transform child in studioGizmoLayer){child.gameObject.SetActive(false);UnityEngine.Object.Destroy(child.gameObject);}studioHandles.Clear();studioAxisLines.Clear();studioSelectedTransform=null;StudioPiece target=studioPieces.Find(StudioIsSelected);studioSelectionText.text=target==null?"Click a part to select it":target.title+(StudioPart.hidden?"  /  hidden":"");if(target==null||target.transform==null||target.renderer==null||!target.renderer.enabled)return;studioSelectedTransform=target.transform;studioSelectionBox=At(studioGizmoLayer,"Selection",0,0,30,30);studioSelectionBox.pivot=Vector2.zero;StudioSelectionEdge("Bottom",new Vector2(0,0),new Vector2(1,0),Vector2.zero,new Vector2(0,2));StudioSelectionEdge("Top",new Vector2(0,1),new Vector2(1,1),new Vector2(0,-2),Vector2.zero);StudioSelectionEdge("Left",new Vector2(0,0),new Vector2(0,1),new Vector2(0,2),new Vector2(2,-2));StudioSelectionEdge("Right",new Vector2(1,0),new Vector2(1,1),new Vector2(-2,2),new Vector2(0,-2));if(studioMode==0&&!studioWalk){for(int i=0;i<3;i++){var shaft=At(studioGizmoLayer,"Axis line",0,0,60,3);shaft.pivot=new Vector2(0,.5f);var shaftGraphic=shaft.gameObject.AddComponent<Image>();shaftGraphic.color=StudioAxisColor(i);shaftGraphic.raycastTarget=false;studioAxisLines.Add(shaft);var rect=At(studioGizmoLayer,"Axis handle",0,0,34,34);rect.pivot=new Vector2(.5f,.5f);var shape=NativeUIRenderer063.Add<StudioHandleGraphic>(rect);shape.color=StudioAxisColor(i);shape.kind=partTransformMode;var listener=rect.gameObject.AddComponent<LifeStudioHandle>();listener.owner=this;listener.axis=i;var label=TextAt(rect,new[]{"X","Y","Z"}[i],14,ink,28,16,25,24,TextAnchor.MiddleLeft);label.raycastTarget=false;studioHandles.Add(rect);}}UpdateStudioGizmo();}
 void StudioSelectionEdge(string name,Vector2 min,Vector2 max,Vector2 offsetMin,Vector2 offsetMax){var image=Rect(studioSelectionBox,name,min,max,offsetMin,offsetMax).gameObject.AddComponent<Image>();image.color=new Color32(99,132,68,230);image.raycastTarget=false;}
 Color StudioAxisColor(int i){return i==0?new Color32(199,73,58,255):i==1?new Color32(66,137,80,255):new Color32(65,117,190,255);}
 /// <summary>
 /// Returns local pixel coordinates inside the viewport rect rather than screen coordinates.
 /// </summary>
 Vector2 StudioProject(Vector3 point){Vector3 vp=previewCamera.WorldToViewportPoint(point);return new Vector2(vp.x*studioViewport.rect.width,vp.y*studioViewport.rect.height);}
 /// <summary>
 /// Axes are taken in the parent's space because part values are local to the parent.
 /// </summary>
 Vector3 StudioAxis(int i){Vector3 local=Vector3.zero;local[i]=1;return studioSelectedTransform.parent.TransformDirection(local).normalized;}
 /// <summary>
 /// Projecting all eight bounds corners gives the box, padded by 4 px on each side. Handles sit 72,
 /// 85 and 98 px out for X, Y and Z. An axis shorter than about 4.5 px on screen (sqrMagnitude
 /// below 20) points at the camera, so a fixed fallback direction is used.
 /// </summary>
 void UpdateStudioGizmo(){if(studioSelectedTransform==null||previewCamera==null)return;Renderer r=studioSelectedTransform.GetComponent<Renderer>();if(r==null)return;Bounds b=r.bounds;Vector2 min=new Vector2(float.MaxValue,float.MaxValue),max=new Vector2(float.MinValue,float.MinValue);for(int x=-1;x<=1;x+=2)for(int y=-1;y<=1;y+=2)for(int z=-1;z<=1;z+=2){Vector2 pt=StudioProject(b.center+Vector3.Scale(b.extents,new Vector3(x,y,z)));min=Vector2.Min(min,pt);max=Vector2.Max(max,pt);}studioSelectionBox.anchoredPosition=min-new Vector2(4,4);studioSelectionBox.sizeDelta=max-min+new Vector2(8,8);Vector2 c=StudioProject(studioSelectedTransform.position);for(int i=0;i<studioHandles.Count;i++){Vector2 d=StudioProject(studioSelectedTransform.position+StudioAxis(i))-c;if(d.sqrMagnitude<20)d=new Vector2(i==2?-1:1,-.55f);d.Normalize();var h=studioHandles[i];h.anchoredPosition=c+d*(72+i*13);h.localRotation=partTransformMode==0?Quaternion.Euler(0,0,Mathf.Atan2(d.y,d.x)*Mathf.Rad2Deg-90):Quaternion.identity;var line=studioAxisLines[i];line.anchoredPosition=c;line.sizeDelta=new Vector2(72+i*13,2);line.localRotation=Quaternion.Euler(0,0,Mathf.Atan2(d.y,d.x)*Mathf.Rad2Deg);}}
 /// <summary>
 /// The current value is saved so that drags apply offsets to it rather than accumulating. The unit
 /// is the screen length of one local axis unit, at least 20 px.
 /// </summary>
 public void StudioHandleStart(int axis,Vector2 screen){if(StudioPart==null||studioSelectedTransform==null)return;studioDragging=true;studioDragStart=screen;studioDragValue=partTransformMode==0?StudioPart.position:partTransformMode==1?StudioPart.rotation:StudioPart.scale;Vector2 origin=StudioProject(studioSelectedTransform.position),to=StudioProject(studioSelectedTransform.position+studioSelectedTransform.parent.TransformVector(axis==0?Vector3.right:axis==1?Vector3.up:Vector3.forward));studioDragDirection=(to-origin).normalized;if(studioDragDirection.sqrMagnitude<.1f)studioDragDirection=new Vector2(-1,-.5f).normalized;studioDragUnit=Mathf.Max(20f,(to-origin).magnitude*studioRoot.lossyScale.x);}
 /// <summary>
 /// Only motion along the projected axis counts. Rotation moves 0.65° per pixel; for position and
 /// scale, 40 px with a unit of 80 adds 0.5.
 /// </summary>
 public void StudioHandleDrag(int axis,Vector2 screen){if(!studioDragging||StudioPart==null)return;float amount=Vector2.Dot(screen-studioDragStart,studioDragDirection),value=studioDragValue[axis]+(partTransformMode==1?amount*.65f:amount/studioDragUnit);StudioTransform(axis,value);}
 /// <summary>
 /// Only the finished drag is remembered, not each intermediate value.
 /// </summary>
 public void StudioHandleEnd(){studioDragging=false;StudioRemember();RenderStudioInspector();}
}
}
