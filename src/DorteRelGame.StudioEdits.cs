/*
 * Edits creature parts and species settings in the studio panel: moving, rotating and scaling
 * parts, painting them, adding, copying, mirroring and reattaching them, and setting life options.
 * Each edit changes a LifePart in draft.parts. ApplyStudioPart then copies it onto the preview
 * piece that holds that same part object, so parts and pieces must stay paired. Most actions end
 * with StudioRemember and a redraw of the workshop or inspector, which rebuilds its controls from
 * scratch. UpdateLifeStudio runs every frame to limit how often the preview is rebuilt, animate
 * the legs and handle the undo keys.
 */
namespace DorteRel.Reborn {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Networking;
    using UnityEngine.UI;
    using Text = UnityEngine.UI.Text;
    using Random = UnityEngine.Random;
    public partial class DorteRelGame {
        /// <summary>
        /// partTransformMode picks what the value changes. Mode 0 moves the part within [-4, 4],
        /// mode 1 rotates it within [-180, 180] degrees and mode 2 scales it within [0.02, 4]. With
        /// snapping on, the value is rounded to steps of 0.1, 15 or 0.05 before it is clamped, so a
        /// move of 0.37 becomes 0.4.
        /// </summary>
        void StudioTransform(int axis, float value) {
            var part = StudioPart; if (part == null) return;
            // An explicit edit replaces the rig pose; while paintOnly is set, ApplyStudioPart does
            // not write the transform.
            part.paintOnly = false;
            float min = partTransformMode == 2 ? .02f : (partTransformMode == 1 ? -180 : -4);
            float max = partTransformMode == 1 ? 180 : 4;
            if (studioSnap) {
                float step = partTransformMode == 1 ? 15 : (partTransformMode == 2 ? .05f : .1f);
                value = Mathf.Round(value / step) * step;
            }
            value = Mathf.Clamp(value, min, max);
            if (partTransformMode == 0) part.position[axis] = value;
            else if (partTransformMode == 1) part.rotation[axis] = value;
            else if (studioUniform) {
                // Uniform mode turns the new value into a factor and applies it to all three axes.
                // The .02 floor keeps the divisor above zero. For a scale of (0.25, 0.5, 0.25) and
                // a new x of 0.5, the ratio is 2 and the result is (0.5, 1, 0.5).
                float ratio = value / Mathf.Max(.02f, part.scale[axis]);
                part.scale *= ratio;
                // Each axis is clamped on its own, so once one axis reaches a limit the
                // proportions are no longer kept.
                part.scale = new Vector3(Mathf.Clamp(part.scale.x, .02f, 4), Mathf.Clamp(part.scale.y, .02f, 4), Mathf.Clamp(part.scale.z, .02f, 4));
            } else part.scale[axis] = value;
            ApplyStudioPart(part);
            UpdateStudioGizmo();
        }
        /// <summary>
        /// Does nothing unless some piece holds this exact LifePart object. For paint-only parts it
        /// leaves the built transform alone and updates only colour and visibility.
        /// </summary>
        void ApplyStudioPart(LifePart p) {
            var piece = studioPieces.Find(x => x.part == p); if (piece?.transform == null) return;
            if (!p.paintOnly) {
                piece.transform.localPosition = p.position;
                piece.transform.localRotation = Quaternion.Euler(p.rotation);
                piece.transform.localScale = p.scale;
            }
            if (piece.renderer != null) {
                piece.renderer.sharedMaterial.color = p.color;
                // When hideBase is on, only parts with no target stay visible, and a hidden part
                // is never shown.
                piece.renderer.enabled = !p.hidden && (!draft.hideBase || string.IsNullOrEmpty(p.target));
            }
            piece.originalColour = p.color;
        }
        /// <summary>
        /// Turns Euler angles in the 0–360 range into -180 to 180 to match the rotation range; 270
        /// becomes -90.
        /// </summary>
        Vector3 StudioSignedEuler(Vector3 v) => new Vector3(Mathf.DeltaAngle(0, v.x), Mathf.DeltaAngle(0, v.y), Mathf.DeltaAngle(0, v.z));
        /// <summary>
        /// Added parts, which have no target, go back to the spawn pose: (0, 1, 0), no rotation and
        /// a quarter scale. Rig parts become paint-only instead, so their built pose is no longer
        /// overwritten.
        /// </summary>
        void StudioResetTransform() {
            var p = StudioPart; if (p == null) return;
            StudioDo(() => {
                if (string.IsNullOrEmpty(p.target)) { p.position = new Vector3(0, 1, 0); p.rotation = Vector3.zero; p.scale = Vector3.one * .25f; }
                else p.paintOnly = true;
            });
        }
        void UpdateLifeStudio() {
            if (workshopRoot == null) return;
            // Uses unscaled time, so the preview still updates when timeScale is zero. A dirty
            // model is rebuilt at most once every 0.08 seconds, which batches quick edits such as
            // slider drags.
            if (workshopModelDirty && Time.unscaledTime >= studioNextBuild) { BuildStudioPreview(); studioNextBuild = Time.unscaledTime + .08f; }
            if (previewActor == null) return;
            previewClock += Time.unscaledDeltaTime;
            // Each leg swings up to 16 degrees either way about its local x axis. The i*π offset
            // keeps neighbouring legs in opposite phase. When a rest rotation is stored, the swing
            // is added on top of it; otherwise the swing replaces the leg's rotation.
            if (studioWalk) for (var i = 0; i < previewActor.legs.Count; i++) previewActor.legs[i].localRotation = previewActor.legRest.Count > i ? previewActor.legRest[i] * Quaternion.Euler(Mathf.Sin(previewClock * 5 + i * Mathf.PI) * 16, 0, 0) : Quaternion.Euler(Mathf.Sin(previewClock * 5 + i * Mathf.PI) * 16, 0, 0);
            UpdateStudioCamera(); UpdateStudioGizmo();
            // Shortcuts are skipped while an input field has focus, so Ctrl+Z typed in a field
            // stays with the field.
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null) return;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                if (Input.GetKeyDown(KeyCode.Z)) StudioUndo(-1);
                if (Input.GetKeyDown(KeyCode.Y)) StudioUndo(1);
            }
        }
        /// <summary>
        /// Builds the paint panel, destroying the textures from the last build before making new
        /// ones. The pad turns its uv straight into saturation and brightness at the current hue.
        /// The hue strip changes only the hue, keeps saturation and brightness, and redraws the
        /// pad. Hex input works with or without a leading '#'. The hex field is found as the
        /// inspector's last child, so it must be read right after StudioTextInput adds it.
        /// </summary>
        void StudioPaintControls(){_=StudioPart; StudioButton(studioInspector,"Scope: " + new[]{"Selected part","Matching pair","Whole creature"}[studioPaintScope],8,493,352,()=>{studioPaintScope=(studioPaintScope+1) % 3; RenderStudioInspector();});Color.RGBToHSV(studioPaint,out studioHue,out float s,out float v);if(studioColourPad!=null)Destroy(studioColourPad);studioColourPad=new Texture2D(128,96,TextureFormat.RGB24,false); studioColourPad.wrapMode=TextureWrapMode.Clamp;studioColourPad.filterMode=FilterMode.Bilinear;RepaintStudioPad(); RectTransform pad=At(studioInspector,"Saturation and brightness",8,321,352,152); studioPadImage=pad.gameObject.AddComponent<RawImage>();studioPadImage.texture=studioColourPad;var p=pad.gameObject.AddComponent<StudioColourInput>();p.changed=uv=>StudioSetPaint(Color.HSVToRGB(studioHue,uv.x,uv.y));p.commit=StudioPaintCommit; studioPadCursor=At(pad,"Colour cursor",s*352-5,v*152-5,10,10);var cursor=studioPadCursor.gameObject.AddComponent<Image>();cursor.color=Color.white;cursor.raycastTarget=false;var shadow=studioPadCursor.gameObject.AddComponent<Outline>();shadow.effectColor=Color.black;shadow.effectDistance=new Vector2(1,-1);if(studioHueStrip!=null)Destroy(studioHueStrip);studioHueStrip=new Texture2D(128,1,TextureFormat.RGB24,false);for(int i=0;i<128;i++)studioHueStrip.SetPixel(i,0,Color.HSVToRGB(i/127f,1,1));studioHueStrip.Apply();RectTransform hue=At(studioInspector,"Hue",8,285,352,22);hue.gameObject.AddComponent<RawImage>().texture=studioHueStrip;var huePicker=hue.gameObject.AddComponent<StudioColourInput>();huePicker.changed=uv=>{Color.RGBToHSV(studioPaint,out _,out float ss,out float vv);studioHue=uv.x;RepaintStudioPad();StudioSetPaint(Color.HSVToRGB(studioHue,ss,vv));};huePicker.commit=StudioPaintCommit;for(int i=0;i<studioPalette.Length;i++){Color c=studioPalette[i];var sw=B(studioInspector,"Colour swatch "+i,"",8+i*45,235,37,34,()=>{StudioSetPaint(c);StudioPaintCommit();RenderStudioInspector();},c,16).GetComponent<UnityEngine.UI.Image>(); if(sw!=null){sw.sprite=null;sw.color=c;}}RectTransform sample=At(studioInspector,"Current colour",8,184,38,34);studioSwatch=sample.gameObject.AddComponent<Image>();studioSwatch.color=studioPaint;StudioTextInput(studioInspector,"#"+UnityEngine.ColorUtility.ToHtmlStringRGB(studioPaint),55,184,149,v=>{if(UnityEngine.ColorUtility.TryParseHtmlString(v.StartsWith("#")?v:"#"+v,out Color c)){StudioSetPaint(c);StudioPaintCommit();RenderStudioInspector();}else workshopStatus.text="Enter a colour such as #B8A46A.";},7);studioHex=studioInspector.GetChild(studioInspector.childCount-1).GetComponent<UnityEngine.UI.InputField>().textComponent;StudioButton(studioInspector,studioEyedropper?"Pick a colour...":"Eyedropper",214,184,146,()=>{studioEyedropper=!studioEyedropper;RenderStudioInspector();},studioEyedropper);TextAt(studioInspector,"RECENT",13,dim,8,147,100,25,TextAnchor.MiddleLeft);for(int i=0;i<Mathf.Min(6,studioRecent.Count);i++){Color c=studioRecent[i];var sw=B(studioInspector,"Recent colour","",92+i*45,141,37,30,()=>{StudioSetPaint(c);StudioPaintCommit();RenderStudioInspector();},c,14).GetComponent<UnityEngine.UI.Image>();if(sw!=null){sw.sprite=null;sw.color=c;}}StudioButton(studioInspector,studioLinked?"Link mirrored colours: on":"Link mirrored colours: off",8,86,352,()=>{studioLinked=!studioLinked;RenderStudioInspector();},studioLinked);StudioButton(studioInspector,"Apply colour",8,26,352,()=>{StudioSetPaint(studioPaint);StudioPaintCommit();},true);}
        /// <summary>
        /// Divides by 127 and 95 so the edge columns and rows reach exactly 0 and 1.
        /// </summary>
        void RepaintStudioPad(){if(studioColourPad==null)return;for(int y=0;y<96;y++)for(int x=0;x<128;x++)studioColourPad.SetPixel(x,y,Color.HSVToRGB(studioHue,x/127f,y/95f));studioColourPad.Apply(false);}
        /// <summary>
        /// StudioSetPaint updates the cursor, the colour sample and the hex text, then paints by
        /// scope. In whole-creature scope it paints every enabled piece and stops. Otherwise it
        /// paints the selected part, plus its mirror in pair scope or when linking is on.
        /// StudioMirrorPart first follows mirrorUid. Failing that, it flips the piece's body-local
        /// x and picks the nearest piece with the same name within 0.08, so (0.3, 1, 0.2) matches
        /// (-0.32, 1, 0.2). Pieces within 0.01 of the midline have no mirror. Recent colours skip
        /// any colour that matches as a Color32 and keep at most six.
        /// </summary>
        void StudioSetPaint(Color color){studioPaint=color;if(studioPadCursor!=null){Color.RGBToHSV(color,out _,out float s,out float v);studioPadCursor.anchoredPosition=new Vector2(s*352-5,v*152-5);}if(studioSwatch!=null)studioSwatch.color=color;if(studioHex!=null){var input=studioHex.GetComponentInParent<UnityEngine.UI.InputField>();if(input!=null)input.SetTextWithoutNotify("#"+UnityEngine.ColorUtility.ToHtmlStringRGB(color));}if(studioPaintScope==2){foreach(var piece in studioPieces)if(piece.renderer!=null&&piece.renderer.enabled){LifePart handle=EnsureStudioPart(piece);if(handle!=null){handle.color=color;ApplyStudioPart(handle);}}return;}var selected=StudioPart;if(selected==null){workshopStatus.text="Select the part you want to paint.";return;}selected.color=color;ApplyStudioPart(selected);if(studioPaintScope==1||studioLinked){var match=StudioMirrorPart(selected);if(match!=null){match.color=color;ApplyStudioPart(match);}else if(studioPaintScope==1)workshopStatus.text="Selected part painted; no matching mirrored part found.";}}LifePart StudioMirrorPart(LifePart p){if(!string.IsNullOrEmpty(p.mirrorUid)){var existing=draft.parts.Find(x=>x.uid==p.mirrorUid);if(existing!=null)return existing;}var piece=studioPieces.Find(x=>x.part==p);if(piece?.transform==null)return null;Vector3 local=previewActor.body.InverseTransformPoint(piece.transform.position);if(Mathf.Abs(local.x)<.01f)return null;Vector3 target=new Vector3(-local.x,local.y,local.z);StudioPiece best=null;float bestDelta=.08f;foreach(var other in studioPieces){if(other==piece||other.transform==null||other.transform.name!=piece.transform.name)continue;float delta=Vector3.Distance(target,previewActor.body.InverseTransformPoint(other.transform.position));if(delta<bestDelta){bestDelta=delta;best=other;}}return best!=null?EnsureStudioPart(best):null;}void StudioPaintCommit(){StudioRemember();if(!studioRecent.Exists(c=>((Color32)c).Equals((Color32)studioPaint))){studioRecent.Insert(0,studioPaint);if(studioRecent.Count>6)studioRecent.RemoveAt(6);}}
        /// <summary>
        /// Changing the search text destroys the modal and rebuilds it with the new filter. Buttons
        /// are placed by how many matches came before them, so filtered results fill three columns
        /// with no gaps.
        /// </summary>
        void StudioCatalogue() {
            var modal = StudioModal("Add a part", 690, 650);
            TextAt(modal, "Choose a starting shape, then make it yours.", 17, dim, 24, 525, 640, 34, TextAnchor.MiddleLeft);
            StudioTextInput(modal, studioCatalogueSearch, 24, 474, 640, value => { studioCatalogueSearch = value; Destroy(modal.parent.gameObject); StudioCatalogue(); }, 32);
            int visible = 0;
            for (int i = 0; i < studioPartNames.Length; i++) {
                if (!string.IsNullOrEmpty(studioCatalogueSearch) && studioPartNames[i].IndexOf(studioCatalogueSearch, StringComparison.OrdinalIgnoreCase) < 0) continue;
                int preset = i;
                StudioButton(modal, studioPartNames[i], 24 + (visible % 3) * 216, 410 - (visible / 3) * 59, 204, () => {
                    if (draft.parts.Count >= 256) { workshopStatus.text = "256 edited / added parts maximum."; return; }
                    // The preset index sets the shape: 1 gives shape 1, 6 and 12 give 4, 7, 9 and
                    // 13 give 2, and every other index gives 0. Parts are capped at 256.
                    var p = new LifePart {
                        uid = Guid.NewGuid().ToString("N"),
                        name = studioPartNames[preset], function = StudioPresetFunction(preset),
                        shape = preset == 1 ? 1 : (preset == 6 || preset == 12 ? 4 : ((preset == 7 || preset == 9 || preset == 13) ? 2 : 0)),
                        scale = studioPartSizes[preset], position = new Vector3(0, 1, 0), color = studioPaint
                    };
                    draft.parts.Add(p); partSelected = draft.parts.Count - 1; studioMode = 0; StudioRemember(); RenderWorkshop();
                });
                visible++;
            }
            TextAt(modal, "Known organs have a function. Use Function to review or change it.", 16, dim, 24, 30, 640, 34, TextAnchor.MiddleLeft);
        }
        /// <summary>
        /// Copies the part by a JsonUtility round trip, then gives the copy a new uid and no mirror
        /// link.
        /// </summary>
        void StudioDuplicate(bool mirror) {
            var source = StudioPart; if (source == null) return;
            if (draft.parts.Count >= 256) { workshopStatus.text = "256 edited / added parts maximum."; return; }
            var copy = JsonUtility.FromJson<LifePart>(JsonUtility.ToJson(source));
            copy.uid = Guid.NewGuid().ToString("N");
            copy.name = source.name + (mirror ? " mirrored" : " copy");
            copy.mirrorUid = ""; copy.paintOnly = false;
            // A copy of a rig part stands on its own: target is cleared, sourceTarget keeps the
            // original target, and parent records the path of the original piece's parent.
            if (!string.IsNullOrEmpty(source.target)) {
                copy.sourceTarget = source.target; copy.target = "";
                var piece = studioPieces.Find(x => x.part == source); if (piece?.transform != null) copy.parent = StudioParentPath(piece.transform.parent);
            }
            // Mirroring flips x and the y and z rotations across the body's YZ plane. It links
            // both parts through mirrorUid, replacing any link the source had. A plain copy is
            // shifted 0.2 along x.
            if (mirror) { copy.position.x = -copy.position.x; copy.rotation.y = -copy.rotation.y; copy.rotation.z = -copy.rotation.z; source.mirrorUid = copy.uid; copy.mirrorUid = source.uid; }
            else copy.position.x += .2f;
            draft.parts.Add(copy); partSelected = draft.parts.Count - 1; StudioRemember(); RenderWorkshop();
        }
        void StudioAttach() {
            var selected = StudioPart; if (selected == null) return;
            if (!string.IsNullOrEmpty(selected.target)) { StudioHelp("Original body parts", "Original pieces retain their rig attachment. Duplicate a piece to create an independent copy, then attach that copy to another part."); return; }
            // Leaves out the part's own piece and everything under it, so attaching cannot form a
            // loop.
            var options = studioPieces.FindAll(piece => piece.transform != null && piece.part != selected && !piece.transform.IsChildOf(studioPieces.Find(x => x.part == selected)?.transform ?? previewActor.root.transform));
            var modal = StudioModal("Attach part", 650, 650);
            TextAt(modal, "The part will keep its current position.", 17, dim, 24, 520, 600, 32, TextAnchor.MiddleLeft);
            int shown = 0;
            // Body origin takes the first row, so at most nine pieces are listed. Beyond that,
            // studioAttachPending lets the player choose the parent by clicking it in the preview.
            StudioButton(modal, "Body origin", 24, 465, 600, () => StudioReparent(selected, previewActor.body), false); shown++;
            foreach (var option in options) { var target = option.transform; StudioButton(modal, option.title, 24, 465 - shown * 43, 600, () => StudioReparent(selected, target), false); shown++; if (shown >= 10) break; }
            if (shown >= 10) StudioButton(modal, "More targets: click in preview", 24, 24, 600, () => { studioAttachPending = selected; Destroy(modal.parent.gameObject); workshopStatus.text = "Click the parent piece in the preview to attach this part."; }, false);
        }
        /// <summary>
        /// The body gives an empty string. A piece named "Custom part: X" gives "#X", since 13 is
        /// the length of that prefix. Any other piece gives a PartPath from the body.
        /// </summary>
        string StudioParentPath(Transform t) => t == previewActor.body ? "" : (t.name.StartsWith("Custom part: ") ? "#" + t.name.Substring(13) : PartPath(previewActor.body, t));
        void StudioReparent(LifePart p, Transform parent) {
            var piece = studioPieces.Find(x => x.part == p); if (piece?.transform == null) return;
            if (parent == piece.transform || parent.IsChildOf(piece.transform)) { workshopStatus.text = "A part cannot attach to itself or one of its children."; return; }
            // SetParent keeps the world pose. The new local values, with the rotation signed, are
            // then read back so a rebuild places the part in the same spot.
            piece.transform.SetParent(parent, true); p.parent = StudioParentPath(parent); p.position = piece.transform.localPosition; p.rotation = StudioSignedEuler(piece.transform.localEulerAngles); p.scale = piece.transform.localScale; p.paintOnly = false; studioAttachPending = null; StudioRemember(); RenderWorkshop();
        }
        /// <summary>
        /// The five section tabs sit in rows of three. Traits show six per page with wrapping
        /// arrows and are capped at four. Traits 16, 17 and 72 exclude one another: adding one
        /// removes the others. Presets ask for confirmation and go through StudioDo, which also
        /// clears the part selection.
        /// </summary>
        void StudioLifeControls() {
            TextAt(studioInspector, "A WAY OF LIFE", 22, ink, 8, 542, 310, 42, TextAnchor.MiddleLeft);
            StudioInfo(studioInspector, 330, 548, "Life settings", "Basics define diet, social behaviour and movement. Habitat and temperament guide animal choices.\n\nGrowth values multiply the base species profile: a larger maturity value means a longer childhood. A larger birth interval means less frequent births.\n\nTraits add modifiers to the species. Food, safety and parental care can override normal wandering behaviour.");
            string[] sections={"Basics","Behaviour","Growth","Traits","Presets"};
            for(int i=0;i<5;i++){int id=i;StudioButton(studioInspector,sections[i],8+(i%3)*119,491-(i/3)*42,113,()=>{studioLifeSection=id;RenderStudioInspector();},studioLifeSection==i);}
            float y=370;
            // Diet cycles through three values but cannot change for a Human basis.
            if(studioLifeSection==0){StudioCycle("Diet",draft.diet.ToString(),y,()=>{if(draft.basis!=Species.Human)draft.diet=(Diet)(((int)draft.diet+1)%3);});StudioCycle("Group",draft.social?"Social":"Independent",y-68,()=>draft.social=!draft.social);StudioSlider(studioInspector,"Movement speed",draft.speed,.5f,1.8f,y-148,v=>draft.speed=v);StudioSlider(studioInspector,"Intelligence",draft.intelligence,0,100,y-220,v=>draft.intelligence=v);StudioCycle("Place as",new[]{"Adult","Juvenile","Elder"}[draft.spawnStage],72,()=>draft.spawnStage=(draft.spawnStage+1)%3);StudioButton(studioInspector,"Clothing & species icon",8,20,352,StudioAppearance);}
            else if(studioLifeSection==1){StudioCycle("Habitat",new[]{"Species natural","Forest","Meadow","Shore","Rocky ground","Desert","Snow / cold","Any land"}[draft.habitatPreference],y,()=>draft.habitatPreference=(draft.habitatPreference+1)%8);StudioCycle("Activity",new[]{"Species natural","Day active","Night active","Dawn & dusk"}[draft.activityCycle],y-68,()=>draft.activityCycle=(draft.activityCycle+1)%4);StudioCycle("Temperament",new[]{"Natural","Cautious","Calm","Bold"}[draft.temperament],y-136,()=>draft.temperament=(draft.temperament+1)%4);StudioSlider(studioInspector,"Social reach",draft.sociability,.5f,2,150,v=>draft.sociability=v);StudioSlider(studioInspector,"Curiosity",draft.curiosity,.5f,2,75,v=>draft.curiosity=v);}
            else if(studioLifeSection==2){StudioSlider(studioInspector,"Maturation",draft.maturityScale,.5f,2,365,v=>draft.maturityScale=v);StudioSlider(studioInspector,"Lifespan",draft.lifespanScale,.5f,2,298,v=>draft.lifespanScale=v);StudioSlider(studioInspector,"Birth interval",draft.birthScale,.5f,2,231,v=>draft.birthScale=v);StudioSlider(studioInspector,"Parental attention",draft.careDrive,.5f,2,164,v=>draft.careDrive=v);StudioSlider(studioInspector,"Dependent period",draft.dependencyScale,.5f,2,97,v=>draft.dependencyScale=v);StudioButton(studioInspector,"Appetite, attack & prey",8,30,352,StudioAdvancedBiology);}
            else if(studioLifeSection==3){int pages=Mathf.CeilToInt(WorldState.Traits.Length/6f);traitWorkshopPage=Mathf.Clamp(traitWorkshopPage,0,pages-1);TextAt(studioInspector,draft.traits.Count+" / 4 traits",17,dim,8,390,352,30,TextAnchor.MiddleLeft);for(int i=0;i<6;i++){int id=traitWorkshopPage*6+i;if(id>=WorldState.Traits.Length)break;bool on=draft.traits.Contains(id);StudioButton(studioInspector,WorldState.Traits[id].name,48,345-i*43,270,()=>{if(on)draft.traits.Remove(id);else if(draft.traits.Count<4){if(id is 16 or 17 or 72)draft.traits.RemoveAll(x=>x is 16 or 17 or 72);draft.traits.Add(id);}StudioRemember();RenderStudioInspector();},on);SetupIcon(studioInspector,"Trait"+id.ToString("D3"),8,349-i*43,31);StudioInfo(studioInspector,330,348-i*43,WorldState.Traits[id].name,WorldState.TraitDescription(id));}StudioButton(studioInspector,"<",8,75,60,()=>{traitWorkshopPage=(traitWorkshopPage+pages-1)%pages;RenderStudioInspector();});TextAt(studioInspector,(traitWorkshopPage+1)+" / "+pages,16,ink,76,75,210,36,TextAnchor.MiddleCenter);StudioButton(studioInspector,">",300,75,60,()=>{traitWorkshopPage=(traitWorkshopPage+1)%pages;RenderStudioInspector();});StudioButton(studioInspector,"Custom perk",8,25,352,StudioPerk);}
            else{string[] presets={"Woodland herd","Night hunter","Shore flock","Desert wanderer","Gentle giant","Playful companion"};for(int i=0;i<6;i++){int id=i;StudioButton(studioInspector,presets[i],8,356-i*49,352,()=>{var a=StudioModal("Apply "+presets[id]+"?",540,240);TextAt(a,"This replaces your draft. Undo can restore it.",18,ink,24,110,492,55,TextAnchor.MiddleLeft);StudioButton(a,"Apply preset",278,28,238,()=>StudioDo(()=>{ApplyLifePreset(id);partSelected=-1;}),true);});}}
        }
        /// <summary>
        /// Clicking runs the change, records it with StudioRemember and redraws the inspector.
        /// </summary>
        void StudioCycle(string label,string value,float y,Action change){TextAt(studioInspector,label,15,dim,8,y+36,352,25,TextAnchor.MiddleLeft);StudioButton(studioInspector,value+"  >",8,y,352,()=>{change();StudioRemember();RenderStudioInspector();});}
    }
}
