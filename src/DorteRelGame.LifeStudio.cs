/*
 * Builds and runs the creature editor's interface: a full-screen overlay with a parts list, a
 * preview stage, a properties column and pop-up dialogs for help, appearance, biology, perks and
 * the species library. Every edit works on the shared draft, and the draft is recorded as JSON
 * snapshots in a capped history list with a cursor, which drives undo and redo. BeginLifeStudio
 * must run first to seed that history and the saved baseline. RenderLifeStudio rebuilds the whole
 * overlay from state fields, so dialogs reopen themselves to refresh their labels. Saving compares
 * the draft's JSON with the last saved JSON, both to avoid duplicate library entries and to decide
 * whether closing should prompt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Resets editor state for a fresh session. The draft is normalized before it is
        /// serialized, so the saved baseline and the first history entry match what later snapshots
        /// will produce. Without that, Close could report changes straight away.
        /// </summary>
        void BeginLifeStudio()
        {
            studioAttachPending = null;
            studioPaintScope = 0;
            studioLinked = false;
            studioMode = 0; partSelected = -1; spinPreview = false; studioWalk = false; studioFilter = "";
            // Setting the saved id to 0 marks that nothing has been saved yet this session, which
            // turns off StudioSave's shortcut for an unchanged draft.
            studioHistory.Clear(); studioLastSavedId = 0;
            draft.Normalize();
            studioSaved = JsonUtility.ToJson(draft);
            studioHistory.Add(studioSaved); studioHistoryAt = 0;
            // These defaults use the same yaw and pitch (25, 18) that the Perspective button
            // passes to StudioView.
            studioZoom = 1f; studioPitch = 18f; previewYaw = 25f; studioPan = Vector3.zero;
        }

        /// <summary>
        /// Appends a snapshot only when the draft differs from the entry under the cursor. Any redo
        /// entries past the cursor are dropped first. Example: with 5 entries and the cursor at 2
        /// after two undos, an edit removes entries 3 and 4, appends at 3 and moves the cursor to
        /// 3.
        /// </summary>
        void StudioRemember()
        {
            if (draft == null) return;
            string now = JsonUtility.ToJson(draft);
            if (studioHistory.Count > 0 && studioHistory[studioHistoryAt] == now) return;
            if (studioHistoryAt + 1 < studioHistory.Count) studioHistory.RemoveRange(studioHistoryAt + 1, studioHistory.Count - studioHistoryAt - 1);
            studioHistory.Add(now);
            // Caps history at 60 by dropping the oldest entry. The cursor is set from Count
            // afterwards, so it stays valid.
            if (studioHistory.Count > 60) studioHistory.RemoveAt(0);
            studioHistoryAt = studioHistory.Count - 1;
        }

        /// <summary>
        /// Moves the cursor by direction (-1 undo, +1 redo). The current draft is recorded first,
        /// so unsaved edits become the newest entry before stepping. Clamping makes a step past
        /// either end a no-op: at cursor 0, undo gives 0 and returns.
        /// </summary>
        void StudioUndo(int direction)
        {
            StudioRemember();
            int i = Mathf.Clamp(studioHistoryAt + direction, 0, studioHistory.Count - 1);
            if (i == studioHistoryAt) return;
            studioHistoryAt = i;
            // Deserializes a fresh LifeDesign, so later edits to the draft never touch the stored
            // snapshot.
            draft = JsonUtility.FromJson<LifeDesign>(studioHistory[i]);
            // The selection is cleared because the restored parts list may be shorter than the
            // selected index.
            partSelected = -1;
            RenderLifeStudio();
        }

        /// <summary>
        /// Returns null for -1 or any index past the end of the list, for example right after a
        /// part is removed.
        /// </summary>
        LifePart StudioPart { get { return partSelected >= 0 && partSelected < draft.parts.Count ? draft.parts[partSelected] : null; } }

        /// <summary>
        /// Central path for model edits: apply, record a snapshot, then rebuild unless the caller
        /// asks it not to.
        /// </summary>
        void StudioDo(Action action, bool rebuild = true)
        {
            action();
            StudioRemember();
            if (rebuild) RenderWorkshop();
        }

        void StudioBox(Transform parent, string name, float x, float y, float w, float h, Color col)
        {
            Image i = At(parent, name, x, y, w, h).gameObject.AddComponent<Image>();
            // Turning off raycasting lets this backdrop sit behind controls without swallowing
            // their clicks.
            i.color = col; i.raycastTarget = false;
        }

        void StudioButton(Transform p, string title, float x, float y, float w, Action action, bool active = false)
        {
            B(p, title, title, x, y, w, 36, action, active ? accent : card, 16);
        }

        void StudioInfo(Transform p, float x, float y, string title, string text)
        {
            B(p, title + " help", "i", x, y, 30, 30, () => StudioHelp(title, text), card, 17);
        }

        /// <summary>
        /// The mask clips the text, because horizontal overflow is allowed and long values would
        /// otherwise spill past the field. SetTextWithoutNotify loads the starting value without
        /// firing change events. The callback runs only on end of edit, then records a snapshot, so
        /// typing a name makes one undo step and not one per key.
        /// </summary>
        void StudioTextInput(Transform p, string value, float x, float y, float w, Action<string> changed, int max = 32)
        {
            RectTransform rt = At(p, "Edit field", x, y, w, 34);
            Image bg = AtlasArt(rt, "C08_Text_Input_Normal", true);
            rt.gameObject.AddComponent<RectMask2D>();
            Text text = TextAt(rt, value, 17, ink, 9, 0, w - 18, 34, TextAnchor.MiddleLeft);
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            InputField input = rt.gameObject.AddComponent<InputField>();
            input.targetGraphic = bg; input.textComponent = text; input.characterLimit = max; input.SetTextWithoutNotify(value);
            AtlasState(input, "C08_Text_Input_Normal", "C08_Text_Input_Focused", "C08_Text_Input_Focused", "C08_Text_Input_Focused", "C08_Text_Input_Disabled");
            input.onEndEdit.AddListener(v => { changed(v); StudioRemember(); });
        }

        /// <summary>
        /// Rebuilds the whole editor from state fields. The current draft is recorded first, so any
        /// edit made just before the rebuild is kept in history.
        /// </summary>
        void RenderLifeStudio()
        {
            StudioRemember();
            // The old root is deactivated before Destroy because Unity destroys objects at the end
            // of the frame. The old overlay would otherwise stay visible and clickable until then.
            if (workshopRoot != null) { workshopRoot.SetActive(false); UnityEngine.Object.Destroy(workshopRoot); }
            ClearWorkshopPreview(); ClearStudioResources();
            RectTransform shade = Rect(ui, "Life Studio overlay", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            workshopRoot = shade.gameObject;
            shade.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.65f);
            studioRoot = Rect(shade, "Life Studio", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-720, -425), new Vector2(720, 425));
            // Scales the panel down only, never above 1, to fit the 1460x870 design size. Example:
            // a 1280x720 canvas gives min(0.877, 0.828), so 0.828.
            studioRoot.localScale = Vector3.one * Mathf.Min(1f, Mathf.Min(ui.rect.width / 1460f, ui.rect.height / 870f));
            Fill(studioRoot, panel, true);
            TextAt(studioRoot, "LIFE STUDIO", 23, ink, 24, 791, 180, 38);
            StudioButton(studioRoot, "Library", 212, 792, 95, StudioLibrary);
            StudioTextInput(studioRoot, draft.name, 322, 793, 370, v => draft.name = v, 28);
            StudioButton(studioRoot, "Undo", 874, 792, 80, () => StudioUndo(-1));
            StudioButton(studioRoot, "Redo", 962, 792, 80, () => StudioUndo(1));
            StudioButton(studioRoot, "i  Help", 1070, 792, 126, () => StudioHelp("Welcome to Life Studio", "1  SHAPE\nClick a piece on the creature or in the parts list. Drag the coloured handles to move, rotate or resize it. Add parts from the catalogue.\n\n2  PAINT\nSelect a piece, then choose a swatch or use the colour pad. Selected part is the default scope. Matching pair and Whole creature are explicit options.\n\n3  LIFE\nChoose a diet, habitat, temperament and growth profile.\n\nVIEW\nRight-drag to orbit, middle-drag to pan, scroll to zoom. Front / Side / Perspective reset the view. Editing uses an idle pose.\n\nSAVE\nSave species keeps the editor open. Save & place returns to the world. Save your world to retain the library."));
            StudioButton(studioRoot, "Close", 1288, 792, 128, StudioClose);
            string[] modes = { "Shape", "Paint", "Life" };
            // The loop index is copied into m because lambdas capture the shared for variable.
            // Without the copy every button would see 3. Switching mode also turns off the
            // eyedropper.
            for (int i = 0; i < 3; i++) { int m = i; StudioButton(studioRoot, modes[i], 24 + i * 144, 741, 136, () => { studioMode = m; studioEyedropper = false; RenderWorkshop(); }, studioMode == i); }
            TextAt(studioRoot, "Create something with a life of its own.", 17, dim, 490, 741, 620, 36);
            StudioBox(studioRoot, "Parts background", 24, 104, 176, 620, studioPaper);
            StudioBox(studioRoot, "Properties background", 1024, 104, 392, 620, studioPaper);
            TextAt(studioRoot, "PARTS", 17, ink, 36, 681, 130, 32);
            StudioInfo(studioRoot, 164, 682, "Parts", "Click the model to pick a visible piece. The list also includes hidden parts. Use the search field to find ears, legs or custom parts.\n\nSelect Body settings to change the base creature. Added pieces can attach to any original piece and follow its movement.");
            StudioButton(studioRoot, "+ Add part", 36, 635, 152, StudioCatalogue);
            // Filtering rebuilds only the parts list and not the whole studio.
            StudioTextInput(studioRoot, studioFilter, 36, 590, 152, v => { studioFilter = v; RenderStudioParts(); });
            // Body settings clears the part selection, so the inspector shows the base creature.
            StudioButton(studioRoot, "Body settings", 36, 546, 152, () => { partSelected = -1; RenderStudioInspector(); RefreshStudioSelection(); });
            RectTransform clip = At(studioRoot, "Part list", 32, 114, 160, 423);
            clip.gameObject.AddComponent<RectMask2D>();
            clip.gameObject.AddComponent<Image>().color = Color.clear;
            ScrollRect scroll = clip.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false; scroll.movementType = ScrollRect.MovementType.Clamped; scroll.scrollSensitivity = 28;
            // The content is anchored to the top edge with a top-left pivot, so rows placed at
            // negative y grow downward and the ScrollRect scrolls them.
            studioList = Rect(clip, "Content", new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero); studioList.pivot = new Vector2(0, 1); scroll.content = studioList; scroll.viewport = clip;
            // Saves the scroll position so the next full rebuild can restore it at the end of this
            // method.
            scroll.onValueChanged.AddListener(v => studioListScroll = v.y);
            RectTransform stage = At(studioRoot, "Preview stage", 212, 153, 796, 571);
            stage.gameObject.AddComponent<Image>().color = new Color32(201, 215, 198, 255);
            studioViewport = Rect(stage, "Creature view", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            previewImage = studioViewport.gameObject.AddComponent<RawImage>(); previewImage.raycastTarget = true;
            // Pointer input on the preview image is routed back to this object through
            // LifeStudioPointer.owner.
            studioViewport.gameObject.AddComponent<LifeStudioPointer>().owner = this;
            studioGizmoLayer = Rect(stage, "Editing handles", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            studioGizmoLayer.gameObject.AddComponent<RectMask2D>();
            studioSelectionText = TextAt(studioRoot, "Select a part", 17, ink, 228, 690, 740, 24); studioSelectionText.raycastTarget = false;
            StudioButton(studioRoot, "Front", 228, 110, 100, () => StudioView(0, 0));
            StudioButton(studioRoot, "Side", 336, 110, 100, () => StudioView(90, 0));
            StudioButton(studioRoot, "Perspective", 444, 110, 144, () => StudioView(25, 18));
            StudioButton(studioRoot, "Fit", 596, 110, 76, () => { studioZoom = 1f; studioPan = Vector3.zero; });
            // Turning on walk preview clears the selection, and the preview, inspector and
            // selection display are rebuilt to match.
            StudioButton(studioRoot, studioWalk ? "Walk preview" : "Idle preview", 798, 110, 194, () => { studioWalk = !studioWalk; if (studioWalk) partSelected = -1; BuildStudioPreview(); RenderStudioInspector(); RefreshStudioSelection(); }, studioWalk);
            studioInspector = At(studioRoot, "Selected properties", 1036, 116, 368, 596);
            workshopStatus = TextAt(studioRoot, "Right-drag: orbit   |   Middle-drag: pan   |   Wheel: zoom", 15, dim, 24, 59, 930, 32);
            StudioButton(studioRoot, "Save species", 1048, 28, 170, () => StudioSave(false));
            StudioButton(studioRoot, "Save & place", 1230, 28, 186, () => StudioSave(true), true);
            TextAt(studioRoot, "Species library stays with your world save.", 15, dim, 24, 24, 850, 28);
            // The scroll position is restored last, after RenderStudioParts has sized the content.
            // Setting it earlier would be clamped against an empty list.
            BuildStudioPreview(); RenderStudioParts(); RenderStudioInspector(); scroll.verticalNormalizedPosition = studioListScroll;
        }

        /// <summary>
        /// Rebuilds one button row per preview piece that matches the filter (a case-insensitive
        /// substring test on its title).
        /// </summary>
        void RenderStudioParts()
        {
            if (studioList == null) return;
            // Rows are destroyed in reverse index order and deactivated first, so none of them
            // shows for the rest of the frame.
            for (int i = studioList.childCount - 1; i >= 0; i--) { Transform t = studioList.GetChild(i); t.gameObject.SetActive(false); UnityEngine.Object.Destroy(t.gameObject); }
            int row = 0;
            foreach (StudioPiece piece in studioPieces)
            {
                if (!string.IsNullOrEmpty(studioFilter) && piece.title.IndexOf(studioFilter, StringComparison.OrdinalIgnoreCase) < 0) continue;
                // Refreshes the title from the part's current name when the piece has a part, so
                // renamed parts show their new name.
                piece.title = piece.part?.name ?? piece.title;
                StudioPiece p = piece;
                RectTransform rt = (RectTransform)B(studioList, "Part " + p.title, p.title, 0, -38 * (row + 1), 156, 34, () => StudioSelect(p), StudioIsSelected(p) ? accent : card, 14).transform;
                // Overrides the placement given to B: each row is top-left anchored at -38 * row,
                // which gives 34-pixel buttons with 4-pixel gaps.
                rt.anchorMin = rt.anchorMax = new Vector2(0, 1); rt.pivot = new Vector2(0, 1); rt.anchoredPosition = new Vector2(0, -38 * row); rt.sizeDelta = new Vector2(156, 34);
                row++;
            }
            // The content is at least the 423-pixel viewport height. Example: 15 rows give 570 and
            // scroll, while 5 rows give 423 and do not.
            studioList.sizeDelta = new Vector2(0, Mathf.Max(423, row * 38));
        }

        /// <summary>
        /// A row is highlighted if it is the selected part itself, or if it shares the selected
        /// part's non-empty target, so pieces with the same target light up together.
        /// </summary>
        bool StudioIsSelected(StudioPiece p) { LifePart part = StudioPart; return part != null && (p.part == part || (!string.IsNullOrEmpty(part.target) && p.target == part.target)); }

        /// <summary>
        /// Only parts with an empty target re-home their children before removal. A child that
        /// names this part as "#" + uid is moved to the body with its world transform kept, and
        /// that local transform is written back to the child. The child therefore stays where it
        /// appears.
        /// </summary>
        void StudioRemovePart(LifePart part)
        {
            if (string.IsNullOrEmpty(part.target))
                foreach (LifePart child in draft.parts)
                    if (child.parent == "#" + part.uid) { StudioPiece cp = studioPieces.Find(x => x.part == child); if (cp?.transform != null) { cp.transform.SetParent(previewActor.body, true); child.parent = ""; child.position = cp.transform.localPosition; child.rotation = StudioSignedEuler(cp.transform.localEulerAngles); child.scale = cp.transform.localScale; } }
            // Removal and clearing the selection go through StudioDo, so they form one undo step
            // and trigger a rebuild.
            StudioDo(() => { draft.parts.Remove(part); partSelected = -1; });
        }

        /// <summary>
        /// Records the draft first, then closes at once if its JSON equals the last saved JSON.
        /// Otherwise it asks what to do.
        /// </summary>
        void StudioClose()
        {
            StudioRemember();
            if (JsonUtility.ToJson(draft) == studioSaved) { CloseWorkshop(); return; }
            RectTransform m = StudioModal("Keep your changes?", 560, 250);
            TextAt(m, "Save this species to your library before leaving?", 19, ink, 24, 140, 512, 48);
            // The modal's parent is the full-screen shade, so destroying it removes the whole
            // dialog.
            StudioButton(m, "Keep editing", 24, 30, 155, () => UnityEngine.Object.Destroy(m.parent.gameObject));
            StudioButton(m, "Discard", 190, 30, 145, CloseWorkshop);
            // Closes only if the save succeeded. A full library leaves the editor open with its
            // status message.
            StudioButton(m, "Save & close", 346, 30, 190, () => { if (StudioSave(false)) CloseWorkshop(); }, true);
        }

        /// <summary>
        /// Returns false only when the library refuses the design. If an unchanged draft was
        /// already saved this session, the existing entry is reused instead of registering a
        /// duplicate. If that entry can no longer be found, the method falls through and registers
        /// again.
        /// </summary>
        bool StudioSave(bool place)
        {
            if (studioLastSavedId > 0 && JsonUtility.ToJson(draft) == studioSaved)
            {
                LifeDesign already = world.Design(studioLastSavedId);
                if (already != null)
                {
                    if (place) PlaceDesign(already); else workshopStatus.text = "This version is already in your library.";
                    return true;
                }
            }
            CaptureEdit();
            LifeDesign saved = world.RegisterDesign(draft);
            if (saved == null) { workshopStatus.text = "Library is full. Remove an unused species before saving."; return false; }
            // The baseline is taken after CaptureEdit and registration, so it reflects the draft
            // as it stood when saved.
            studioSaved = JsonUtility.ToJson(draft);
            studioLastSavedId = saved.id; activeDesign = saved.id;
            if (place) PlaceDesign(saved); else workshopStatus.text = "Saved " + saved.name + " to the library. Save the world to keep it.";
            return true;
        }

        /// <summary>
        /// Each cycling button changes the draft, records it, rebuilds the preview, then destroys
        /// and reopens this dialog so its labels show the new value. The modulo keeps garment and
        /// accessory within 0 to 3, which the label arrays rely on.
        /// </summary>
        void StudioAppearance()
        {
            RectTransform dialog = StudioModal("Clothing & species icon", 470, 430); RectTransform c = At(dialog, "Options", 28, 24, 410, 320);
            TextAt(c, "Clothing and headwear apply to human bodies.", 16, dim, 8, 265, 394, 46, TextAnchor.MiddleLeft);
            StudioButton(c, "Clothing: " + new[] { "Default", "Hide tunic", "Woven tunic", "Armour" }[draft.garment], 8, 203, 390, () => { draft.garment = (draft.garment + 1) % 4; StudioRemember(); BuildStudioPreview(); UnityEngine.Object.Destroy(dialog.parent.gameObject); StudioAppearance(); }, false);
            StudioButton(c, "Headwear: " + new[] { "None", "Cap", "Crown", "Helmet" }[draft.accessory], 8, 149, 390, () => { draft.accessory = (draft.accessory + 1) % 4; StudioRemember(); BuildStudioPreview(); UnityEngine.Object.Destroy(dialog.parent.gameObject); StudioAppearance(); }, false);
            StudioButton(c, "Import PNG species icon", 8, 95, 390, () => { UnityEngine.Object.Destroy(dialog.parent.gameObject); OpenIcon(); }, false);
            StudioButton(c, "Done", 8, 24, 390, () => UnityEngine.Object.Destroy(dialog.parent.gameObject), true);
        }

        /// <summary>
        /// Both multipliers range from 0.5 to 2. The snapshot is taken on Done, so slider drags
        /// become a single undo step.
        /// </summary>
        void StudioAdvancedBiology()
        {
            RectTransform dialog = StudioModal("Biology details", 430, 430); RectTransform c = At(dialog, "Settings", 24, 24, 368, 320);
            StudioSlider(c, "Appetite", draft.appetiteScale, .5f, 2, 235, v => draft.appetiteScale = v);
            StudioSlider(c, "Attack power", draft.attackScale, .5f, 2, 158, v => draft.attackScale = v);
            StudioButton(c, "Choose prey", 8, 85, 352, () => { UnityEngine.Object.Destroy(dialog.parent.gameObject); OpenPrey(); });
            StudioButton(c, "Done", 8, 24, 352, () => { StudioRemember(); UnityEngine.Object.Destroy(dialog.parent.gameObject); }, true);
        }

        void StudioPerk()
        {
            RectTransform dialog = StudioModal("Custom perk", 430, 410); RectTransform c = At(dialog, "Settings", 24, 24, 368, 300);
            StudioTextInput(c, draft.perk.name, 8, 243, 352, v => draft.perk.name = v, 28);
            string[] targets = { "Speed", "Hunger", "Attack", "Damage", "Lifespan", "Birth interval", "Learning", "Fire damage" };
            SetupIcon(c, PerkIcon(draft.perk.stat), 8, 185, 30);
            // Steps to the next stat in the list, wrapping at the end. A stat not in the list
            // gives IndexOf -1, so (-1 + 1) % 8 = 0 selects "Speed".
            StudioButton(c, draft.perk.stat + " >", 48, 180, 312, () => { draft.perk.stat = targets[(Array.IndexOf(targets, draft.perk.stat) + 1) % targets.Length]; UnityEngine.Object.Destroy(dialog.parent.gameObject); StudioPerk(); }, false);
            // The modifier ranges from -0.5 to 1. As with biology, history is recorded when Done
            // is pressed.
            StudioSlider(c, "Modifier", draft.perk.modifier, -.5f, 1, 97, v => draft.perk.modifier = v);
            StudioButton(c, "Done", 8, 24, 352, () => { StudioRemember(); UnityEngine.Object.Destroy(dialog.parent.gameObject); }, true);
        }

        /// <summary>
        /// Returns the inner dialog and not the shade. Callers close the dialog by destroying its
        /// parent. The shade is parented under workshopRoot, so a full rebuild also removes any
        /// open dialog. The dialog copies the studio's scale so its size matches the panel.
        /// </summary>
        RectTransform StudioModal(string title, float w, float h)
        {
            RectTransform shade = Rect(workshopRoot.transform, "Studio dialog", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            UIModalScope063.Attach(shade);
            shade.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.6f);
            RectTransform r = Rect(shade, "Dialog", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-w / 2, -h / 2), new Vector2(w / 2, h / 2));
            r.localScale = studioRoot.localScale;
            Fill(r, panel, true);
            TextAt(r, title, 25, ink, 24, h - 66, w - 92, 44);
            B(r, "Close dialog", "X", w - 64, h - 60, 40, 36, () => UnityEngine.Object.Destroy(shade.gameObject), card, 18);
            return r;
        }

        /// <summary>
        /// Puts the text in a scrolling view that starts at the top.
        /// </summary>
        void StudioHelp(string title, string text)
        {
            RectTransform m = StudioModal(title, 680, 630);
            RectTransform clip = At(m, "Help text", 28, 76, 624, 475); clip.gameObject.AddComponent<RectMask2D>(); clip.gameObject.AddComponent<Image>().color = Color.clear;
            ScrollRect scroll = clip.gameObject.AddComponent<ScrollRect>(); scroll.horizontal = false; scroll.movementType = ScrollRect.MovementType.Clamped; scroll.scrollSensitivity = 30;
            RectTransform content = Rect(clip, "Content", new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero); content.pivot = new Vector2(0, 1);
            Text body = TextAt(content, text, 19, ink, 0, 0, 610, 475, TextAnchor.UpperLeft); body.rectTransform.anchorMin = body.rectTransform.anchorMax = new Vector2(0, 1); body.rectTransform.pivot = new Vector2(0, 1); body.rectTransform.anchoredPosition = Vector2.zero;
            // The scroll height is at least the 475-pixel viewport. Example: text preferring 800
            // pixels gives 820 and scrolls.
            float height = Mathf.Max(475, body.preferredHeight + 20); body.rectTransform.sizeDelta = new Vector2(610, height); content.sizeDelta = new Vector2(0, height);
            scroll.content = content; scroll.viewport = clip; scroll.verticalNormalizedPosition = 1;
            StudioButton(m, "Got it", 468, 24, 184, () => UnityEngine.Object.Destroy(m.parent.gameObject), true);
        }

        /// <summary>
        /// Records the current draft first, so undo can return to it after loading. The source is
        /// deep-copied through JSON, so editing never changes the library entry. Its id is reset to
        /// 0 and the draft is normalized before the new state is recorded.
        /// </summary>
        void StudioLoadDraft(LifeDesign source)
        {
            StudioRemember();
            draft = JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(source));
            draft.id = 0; draft.Normalize();
            studioAttachPending = null;
            partSelected = -1; studioFilter = ""; studioMode = 0;
            StudioRemember(); RenderWorkshop();
        }

        void StudioLibrary()
        {
            RectTransform dialog = StudioModal("Your species", 720, 650);
            StudioButton(dialog, "+ New species", 24, 536, 200, () => StudioLoadDraft(LifeDesign.From(Species.Deer)), true);
            // Uses the inspected creature's stored design if it has one, and otherwise a default
            // design for its species.
            StudioButton(dialog, "From inspected", 240, 536, 200, () => { Person p = world.InspectPerson(selectedPerson); if (p == null) { workshopStatus.text = "Inspect a creature in the world first."; return; } StudioLoadDraft(world.Design(p) ?? LifeDesign.From(p.species)); });
            // Eight designs per page. Example: 17 designs give ceil(2.125) = 3 pages. An empty
            // library still has one page.
            int count = world.designs.Count, pages = Mathf.Max(1, Mathf.CeilToInt(count / 8f));
            // Clamps a page kept from earlier in case the library has since shrunk.
            libraryPage = Mathf.Clamp(libraryPage, 0, pages - 1);
            for (int line = 0; line < 8; line++)
            {
                // Declaring design inside the loop gives each button's lambda its own entry.
                int i = libraryPage * 8 + line; if (i >= count) break; LifeDesign design = world.designs[i]; float y = 480 - line * 52;
                StudioButton(dialog, design.name, 24, y, 476, () => StudioLoadDraft(design));
                StudioButton(dialog, "Place", 516, y, 180, () => PlaceDesign(design), true);
            }
            // Both page buttons wrap around. From page 0 of 3, (0 + 3 - 1) % 3 = 2, the last page.
            // The dialog is then rebuilt to show that page.
            StudioButton(dialog, "Previous", 24, 24, 160, () => { libraryPage = (libraryPage + pages - 1) % pages; UnityEngine.Object.Destroy(dialog.parent.gameObject); StudioLibrary(); });
            TextAt(dialog, (libraryPage + 1) + " / " + pages, 18, ink, 280, 24, 160, 36, TextAnchor.MiddleCenter);
            StudioButton(dialog, "Next", 536, 24, 160, () => { libraryPage = (libraryPage + 1) % pages; UnityEngine.Object.Destroy(dialog.parent.gameObject); StudioLibrary(); });
        }
    }
}
