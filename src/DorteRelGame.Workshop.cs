/*
 * Builds the creature workshop's screens and keeps one working copy of a species design, `draft`,
 * while the player edits it. `OpenWorkshop` makes `draft` a separate copy of the active design, or
 * of a fresh Deer design if there is none, and `CloseWorkshop` destroys every UI object, preview
 * camera and texture the workshop created. Buttons, sliders and fields write straight into `draft`
 * and then rebuild the affected panel; shape sliders only mark the model dirty instead of
 * rebuilding it on every tick. `SaveDesign` registers `draft` with the world, and `PlaceDesign`
 * then switches the game to the custom-life placement tool for that design. `StyleActor` applies a
 * design's dye, limb width, clothing and headwear to a spawned actor's body parts.
 */
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the studio inspector from scratch on every call, so any toggle can simply call
        /// it again to refresh labels and highlights. Studio mode 2 shows only life controls, mode
        /// 1 shows only paint controls, and otherwise either body settings or the selected part's
        /// transform tools appear.
        /// </summary>
        void RenderStudioInspector()
        {
            if (studioInspector == null) return;
            // Destroy is deferred to the end of the frame, so the old controls are deactivated
            // first to keep them from showing or taking clicks alongside the new ones.
            foreach (Transform t in studioInspector) { t.gameObject.SetActive(false); Object.Destroy(t.gameObject); }
            if (studioMode == 2) { StudioLifeControls(); return; }
            LifePart part = StudioPart;
            // With no part selected the title reads BODY SETTINGS, and the body controls are built
            // further down.
            TextAt(studioInspector, part == null ? "BODY SETTINGS" : part.name, 22, ink, 8, 542, 300, 42).alignment = TextAnchor.MiddleLeft;
            StudioInfo(studioInspector, 330, 548, studioMode == 1 ? "Painting" : "Shape tools", studioMode == 1 ? "Select a part in the preview. Choose a colour from the pad or palette.\n\nSelected part changes only the highlighted piece. Matching pair changes its mirrored partner. Whole creature changes all visible model pieces.\n\nThe eyedropper samples a piece without changing the selection."
                : "Move: drag an axis arrow.\nRotate: drag an axis ring.\nSize: drag an axis handle.\n\nExact X / Y / Z fields are available below. Uniform size keeps proportions. Snap uses 0.1 units, 15 degrees or 0.05 scale increments.\n\nAdded parts can be duplicated, mirrored and attached to a moving body part.");
            if (studioMode == 1) { StudioPaintControls(); return; }
            // No selected part means the shape tools edit the whole body instead of a part.
            if (part == null) { StudioBodyControls(); return; }
            StudioTextInput(studioInspector, part.name, 8, 498, 352, v => { part.name = v; RenderStudioParts(); RefreshStudioSelection(); }, 28);
            string[] transformText = { "Move", "Rotate", "Size" };
            // `i` is copied into `captured` because C# for-loop closures share the loop variable;
            // without the copy every button would see 3 and set an out-of-range mode.
            for (int i = 0; i < 3; i++) { int captured = i; StudioButton(studioInspector, transformText[i], 8 + i * 119, 447, 113, () => { partTransformMode = captured; RenderStudioInspector(); RefreshStudioSelection(); }, partTransformMode == i); }
            StudioVectorFields(part);
            StudioButton(studioInspector, studioUniform ? "Uniform: on" : "Uniform: off", 8, 237, 171, () => { studioUniform = !studioUniform; RenderStudioInspector(); }, studioUniform);
            StudioButton(studioInspector, studioSnap ? "Snap: on" : "Snap: off", 189, 237, 171, () => { studioSnap = !studioSnap; RenderStudioInspector(); }, studioSnap);
            StudioButton(studioInspector, "Duplicate", 8, 184, 171, () => StudioDuplicate(false), false);
            StudioButton(studioInspector, "Mirror copy", 189, 184, 171, () => StudioDuplicate(true), false);
            StudioButton(studioInspector, "Attach to...", 8, 136, 171, StudioAttach, false);
            StudioButton(studioInspector, part.hidden ? "Show part" : "Hide part", 189, 136, 171, () => StudioDo(() => part.hidden = !part.hidden, true), false);
            StudioButton(studioInspector, "Reset transform", 8, 86, 171, StudioResetTransform, false);
            // A part with an empty target is deleted outright; one with a target is reset instead.
            // Both go through `StudioRemovePart`.
            StudioButton(studioInspector, string.IsNullOrEmpty(part.target) ? "Delete part" : "Reset part", 189, 86, 171, () => StudioRemovePart(part), false);
            // Switching to paint mode re-renders the whole workshop, not just the inspector,
            // because the mode changes more than this panel.
            StudioButton(studioInspector, "Paint this part", 8, 20, 171, () => { studioMode = 1; RenderWorkshop(); }, true);
            StudioButton(studioInspector, "Function", 189, 20, 171, StudioFunctionDialog, false);
        }
        /// <summary>
        /// Places a label, a slider and a number field bound to the slider, with the label 32 units
        /// above the `y` passed in.
        /// </summary>
        void StudioSlider(Transform parent, string title, float value, float min, float max, float y, Action<float> changed)
        {
            TextAt(parent, title, 16, ink, 8, y + 32, 312, 26, TextAnchor.MiddleLeft);
            var slider = ThemedSliderAt(parent, title, 8, y + 17, 242, min, max, value, changed);
            var number = ThemedNumberField(parent, title, 264, y, 96, 34);
            DorteRelSliderTheme.BindNumber(slider, number);
            // The per-change callback `changed` updates the draft, while `StudioRemember` is run
            // through the slider's `committed` hook.
            slider.committed = StudioRemember;
        }
        void StudioVectorFields(LifePart p)
        {
            // Transform mode 0 edits position, 1 edits rotation and 2 edits scale.
            Vector3 v = partTransformMode == 0 ? p.position : partTransformMode == 1 ? p.rotation : p.scale;
            // Ranges follow the mode: scale 0.02 to 4, rotation -180 to 180, position -4 to 4. The
            // three axis rows sit at y 367, 305 and 243, and `axis` is copied so each slider's
            // closure writes its own component.
            for (int i = 0; i < 3; i++) { int axis = i; StudioSlider(studioInspector, new[] { "X  /  left - right", "Y  /  height", "Z  /  front - back" }[i], v[i], partTransformMode == 2 ? 0.02f : partTransformMode == 1 ? -180 : -4, partTransformMode == 1 ? 180 : 4, 367 - i * 62, n => StudioTransform(axis, n)); }
        }
        /// <summary>
        /// Whole-body shape sliders; each one only flags the model for rebuild via
        /// `ScheduleWorkshopModel`.
        /// </summary>
        void StudioBodyControls()
        {
            // `StudioRemember` runs before the body picker opens, so the state just before the
            // base changes is recorded.
            StudioButton(studioInspector, "Base: " + draft.basis, 8, 492, 352, () => { StudioRemember(); OpenBodyPicker(); });
            StudioSlider(studioInspector, "Overall size", draft.size, .65f, 1.65f, 410, v => { draft.size = v; ScheduleWorkshopModel(); });
            StudioSlider(studioInspector, "Body width", draft.bodyWidth, .5f, 2f, 340, v => { draft.bodyWidth = v; ScheduleWorkshopModel(); });
            StudioSlider(studioInspector, "Body length", draft.bodyLength, .5f, 2f, 270, v => { draft.bodyLength = v; ScheduleWorkshopModel(); });
            StudioSlider(studioInspector, "Head size", draft.headSize, .5f, 2f, 200, v => { draft.headSize = v; ScheduleWorkshopModel(); });
            StudioButton(studioInspector, "Proportions", 8, 142, 171, StudioProportions);
            StudioButton(studioInspector, "Capabilities", 189, 142, 171, StudioFunctionDialog);
            StudioButton(studioInspector, draft.hideBase ? "Show original body" : "Hide original body", 8, 94, 352, () => StudioDo(() => draft.hideBase = !draft.hideBase, true));
            // A blank body hides the base model, clears the catalogue filter, rebuilds the preview
            // and then opens the catalogue so parts can be added.
            StudioButton(studioInspector, "Start with a blank body", 8, 30, 352, () => StudioDo(() => { draft.hideBase = true; studioFilter = ""; BuildStudioPreview(); StudioCatalogue(); }, false));
        }
        void StudioProportions()
        {
            // Opens a modal with the remaining proportion sliders, which write to `draft` the same
            // way as the inspector sliders.
            var overlay = StudioModal("Body proportions", 430, 650);
            var rows = At(overlay, "Settings", 24, 38, 368, 515);
            StudioSlider(rows, "Body height", draft.bodyHeight, .5f, 2f, 440, v => { draft.bodyHeight = v; ScheduleWorkshopModel(); });
            StudioSlider(rows, "Leg length", draft.legLength, .5f, 2f, 370, v => { draft.legLength = v; ScheduleWorkshopModel(); });
            StudioSlider(rows, "Limb width", draft.limbs, .7f, 1.3f, 300, v => { draft.limbs = v; ScheduleWorkshopModel(); });
            StudioSlider(rows, "Neck height", draft.neckHeight, 0f, 1.2f, 230, v => { draft.neckHeight = v; ScheduleWorkshopModel(); });
            StudioSlider(rows, "Tail length", draft.tailLength, .5f, 2f, 160, v => { draft.tailLength = v; ScheduleWorkshopModel(); });
            StudioSlider(rows, "Wing size", draft.wingSize, .5f, 2f, 090, v => { draft.wingSize = v; ScheduleWorkshopModel(); });
            // The `StudioModal` result is a child of the modal root, so its parent is destroyed to
            // remove the whole overlay.
            StudioButton(rows, "Done", 8, 22, 352, () => { StudioRemember(); Destroy(overlay.parent.gameObject); }, true);
        }
        public bool HasActiveDesign => world != null && world.Design(activeDesign) != null;
        /// <summary>
        /// A `color` of 0 keeps the body's own materials; any other value indexes `dye`. Heads are
        /// dyed too, except on the Human basis.
        /// </summary>
        void StyleActor(ActorView a, LifeDesign d)
        {
            if (d.color > 0) foreach (Transform p in a.body) if (p.name == "Torso" || p.name == "Body" || (p.name == "Head" && d.basis != Species.Human)) { var r = p.GetComponent<Renderer>(); if (r != null) r.sharedMaterial = Mat(dye[d.color]); }
            // Legs are scaled on X and Z only, so `limbs` changes thickness but never leg length.
            foreach (Transform l in a.legs) l.localScale = new Vector3(d.limbs, 1, d.limbs);
            // Clothing only applies to the Human basis; garment 1 and 2 pick fixed
            // colours and any higher value uses the third.
            if (d.garment > 0 && d.basis == Species.Human) {
                Color32 cloth = d.garment == 1 ? C(124, 91, 62) : d.garment == 2 ? C(83, 108, 149) : C(136, 140, 143);
                // The belt is an extra block added to `a.body`, shaded to 0.58 of the cloth
                // colour.
                Transform torso = a.body.Find("Torso"); if (torso != null) { torso.GetComponent<Renderer>().sharedMaterial = Mat(cloth); Block(a.body, "Belt", new Vector3(0, .6f, .005f), new Vector3(.38f, .07f, .235f), Dark(cloth, .58f)); }
                // Legs alternate by index: odd-numbered limbs get the cloth colour and even ones a
                // darker shade at 0.72, so a pair reads as two tones.
                for (int i = 0; i < a.legs.Count; i++) { Transform limb = a.legs[i].Find("Limb"); if (limb != null) limb.GetComponent<Renderer>().sharedMaterial = Mat(i % 2 == 1 ? cloth : Dark(cloth, .72f)); }
            }
            if (d.accessory > 0) {
                Transform head = a.body.Find("Head"); if (head != null) {
                    // Hat placement uses the head's Y scale as its radius. Example: with a head Y
                    // scale of 0.4 the brim sits 0.248 above the head centre and is 0.1 tall.
                    Vector3 top = head.localPosition; float radius = head.localScale.y;
                    Color32 hat = d.accessory == 1 ? C(92, 66, 43) : d.accessory == 2 ? C(179, 149, 76) : C(115, 128, 140);
                    Block(a.body, "Hat", top + Vector3.up * (radius * .62f), new Vector3(head.localScale.x * 1.13f, radius * .25f, head.localScale.z * 1.13f), hat);
                    // Accessory 2, labelled Crown in the workshop, stacks a narrower second tier
                    // at 0.82 of the radius above the first.
                    if (d.accessory == 2) Block(a.body, "Hat", top + Vector3.up * (radius * .82f), new Vector3(head.localScale.x * .85f, radius * .22f, head.localScale.z * .85f), hat);
                }
            }
        }
        /// <summary>
        /// Does nothing unless `surface` is set. Any open workshop is closed first so its objects
        /// are not left behind.
        /// </summary>
        void OpenWorkshop()
        {
            if (!surface) return;
            CloseWorkshop();
            var source = world.Design(activeDesign);
            // The JSON round trip gives `draft` its own copy of the stored design, so edits never
            // change the library entry until it is saved.
            draft = source == null ? LifeDesign.From(Species.Deer) : JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(source));
            // The id is cleared so the draft carries no library id of its own.
            draft.id = 0;
            editingAdvanced = false;
            anatomyPage = 0;
            libraryPage = 0;
            BeginLifeStudio();
            RenderWorkshop();
        }
        /// <summary>
        /// Each step checks for null or an empty list, so calling this with nothing open does
        /// nothing.
        /// </summary>
        void CloseWorkshop()
        {
            ClearStudioResources();
            if (workshopRoot != null) { workshopRoot.SetActive(false); Destroy(workshopRoot); workshopRoot = null; }
            ClearWorkshopPreview();
            foreach (var icon in workshopIcons) if (icon != null) Destroy(icon);
            workshopIcons.Clear();
        }
        void ClearWorkshopPreview()
        {
            if (previewActor != null) { Destroy(previewActor.root); previewActor = null; }
            // The target texture is detached before the camera goes so the camera no longer
            // renders into a texture that is about to be released.
            if (previewCamera != null) { previewCamera.targetTexture = null; previewCamera.enabled = false; Destroy(previewCamera.gameObject); previewCamera = null; }
            // `Release` frees the render texture's GPU memory before the asset object itself is
            // destroyed.
            if (previewTexture != null) { previewTexture.Release(); Destroy(previewTexture); previewTexture = null; }
        }
        /// <summary>
        /// Every workshop refresh goes through the life studio renderer.
        /// </summary>
        void RenderWorkshop()
        {
            RenderLifeStudio();
        }
        /// <summary>
        /// Builds a full-screen workshop window with the library list, a 3D preview, the name field
        /// and one editing panel chosen by `anatomyPage`.
        /// </summary>
        void RenderLegacyWorkshop()
        {
            if (workshopRoot != null) { workshopRoot.SetActive(false); Destroy(workshopRoot); }
            ClearWorkshopPreview();
            foreach (var icon in workshopIcons) if (icon != null) Destroy(icon);
            workshopIcons.Clear();
            var root = Rect(ui, "Life workshop overlay", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            workshopRoot = root.gameObject;
            AtlasArt(root, "A15_Screen_Dim_Overlay", true);
            var window = Rect(root, "Life workshop", new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-700, -405), new Vector2(700, 405));
            // Fits a 1400 by 810 window into the 1440 by 850 reference and never scales above 1.
            // Example: on a 1280 by 720 canvas the scale is min(0.889, 0.847) = 0.847.
            window.localScale = Vector3.one * Mathf.Min(1, Mathf.Min(ui.rect.width / 1440f, ui.rect.height / 850f));
            Fill(window, panel, true);
            TextAt(window, "Life workshop", 32, ink, 24, 748, 560, 48).alignment = TextAnchor.MiddleLeft;
            TextAt(window, "Make a species. Give it a way to live. Place it in your world.", 18, dim, 24, 714, 920, 32).alignment = TextAnchor.MiddleLeft;
            B(window, "Close", "Close", 1264, 750, 112, 44, CloseWorkshop, null, 19);
            TextAt(window, "YOUR LIBRARY", 17, dim, 24, 667, 270, 35).alignment = TextAnchor.MiddleLeft;
            B(window, "New", "+ New species", 24, 615, 245, 43, () => { draft = LifeDesign.From(Species.Deer); editingAdvanced = false; anatomyPage = 0; RenderWorkshop(); }, accent, 19);
            // Eight designs per page and at least one page. Example: 17 designs give ceil(2.125) =
            // 3 pages.
            int pages = Mathf.Max(1, Mathf.CeilToInt(world.designs.Count / 8f));
            // Clamping keeps the page valid if the library has shrunk since the last render.
            libraryPage = Mathf.Clamp(libraryPage, 0, pages - 1);
            for (int i = 0; i < 8; i++) {
                int index = libraryPage * 8 + i;
                if (index >= world.designs.Count) break;
                var d = world.designs[index];
                // Loading a saved design copies it through JSON and clears the id, just like
                // `OpenWorkshop`.
                B(window, "Saved design", d.name, 24, 564 - i * 49, 175, 43, () => { draft = JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(d)); draft.id = 0; RenderWorkshop(); }, card, 17);
                B(window, "Place", "Place", 205, 564 - i * 49, 64, 43, () => PlaceDesign(d), accent, 15);
            }
            B(window, "Prev", "<", 24, 115, 65, 40, () => { libraryPage = Mathf.Max(0, libraryPage - 1); RenderWorkshop(); }, null, 19);
            TextAt(window, (libraryPage + 1) + " / " + pages, 16, dim, 92, 115, 110, 40).alignment = TextAnchor.MiddleCenter;
            B(window, "Next", ">", 205, 115, 64, 40, () => { libraryPage = Mathf.Min(pages - 1, libraryPage + 1); RenderWorkshop(); }, null, 19);
            var frame = At(window, "Preview", 290, 305, 480, 380);
            AtlasArt(frame, "P06_Square_Icon_Slot", false);
            var preview = Rect(frame, "3D", Vector2.zero, Vector2.one, new Vector2(4, 4), new Vector2(-4, -4));
            previewImage = preview.gameObject.AddComponent<RawImage>();
            previewImage.raycastTarget = false;
            B(window, "Rotate", "Rotate", 290, 262, 110, 42, () => { spinPreview = false; previewYaw += 45; }, null, 19);
            B(window, "Spin", "Auto spin", 405, 262, 130, 42, () => spinPreview = !spinPreview, null, 19);
            B(window, "Reset view", "Reset view", 540, 262, 230, 42, () => { spinPreview = false; previewYaw = 0; }, null, 19);
            TextAt(window, "Species name", 18, dim, 290, 216, 480, 28).alignment = TextAnchor.MiddleLeft;
            Edit(window, draft.name, 290, 167, 480, 44, v => draft.name = v, 28);
            B(window, "Save", "Save & place", 290, 62, 480, 73, SaveDesign, accent, 25);
            WorkshopTabs(window);
            // Pages 6, 4, 5, 1 and 2 have their own panels; any other page shows the basic or
            // trait panel depending on `editingAdvanced`.
            if (anatomyPage == 6) PartsControls(window);
            else if (anatomyPage == 4) BehaviourControls(window);
            else if (anatomyPage == 5) CreatorControls(window);
            else if (anatomyPage == 1) AnatomyControls(window);
            else if (anatomyPage == 2) BiologyControls(window);
            else if (!editingAdvanced)
            {
            Cycle(window, "Body shape", draft.basis + "  >", 606, OpenBodyPicker);
            // Diet cycles through the three values 0, 1, 2 and back to 0. The Human basis
            // always shows as omnivore and ignores the click.
            Cycle(window, "Diet", draft.basis == Species.Human ? "Omnivore (settler)" : "" + draft.diet, 549, () => { if (draft.basis != Species.Human) draft.diet = (Diet)(((int)draft.diet + 1) % 3); RenderWorkshop(); });
            Cycle(window, "Group behaviour", draft.social ? "Social" : "Independent", 492, () => { draft.social = !draft.social; RenderWorkshop(); });
            SliderRow(window, "Body size", draft.size, .65f, 1.65f, 436, v => { draft.size = v; ScheduleWorkshopModel(); });
            SliderRow(window, "Limb width", draft.limbs, .7f, 1.3f, 380, v => { draft.limbs = v; ScheduleWorkshopModel(); });
            SliderRow(window, "Movement speed", draft.speed, .5f, 1.8f, 324, v => draft.speed = v);
            SliderRow(window, "Intelligence", draft.intelligence, 0, 100, 268, v => draft.intelligence = v);
            TextAt(window, "Colour", 18, dim, 794, 208, 140, 40).alignment = TextAnchor.MiddleLeft;
            // Swatch 0 is the Default button; the other swatches are tinted with their own dye,
            // and the chosen one shows a check mark.
            for (int i = 0; i < dye.Length; i++) { int c = i; B(window, "Dye", i == 0 ? "Default" : (draft.color == i ? "✓" : ""), 927 + i * 63, 208, 58, 40, () => { draft.color = c; RenderWorkshop(); }, i == 0 ? card : (Color)dye[i], 15); }
            // Garment and headwear each cycle modulo 4, and the value indexes the matching label
            // array directly.
            Cycle(window, "Clothing", new[] { "Default", "Hide tunic", "Woven tunic", "Armour" }[draft.garment], 151, () => { draft.garment = (draft.garment + 1) % 4; RenderWorkshop(); });
            Cycle(window, "Headwear", new[] { "None", "Cap", "Crown", "Helmet" }[draft.accessory], 94, () => { draft.accessory = (draft.accessory + 1) % 4; RenderWorkshop(); });
            } else
            {
            TextAt(window, "Pick up to four traits. Effects stack; see trait names in the inspector.", 17, dim, 794, 613, 580, 42).alignment = TextAnchor.MiddleLeft;
            // Twelve traits per page, and a saved page number is clamped into range.
            int traitPages = Mathf.CeilToInt(WorldState.Traits.Length / 12f); traitWorkshopPage = Mathf.Clamp(traitWorkshopPage, 0, traitPages - 1);
            for (int i = 0; i < 12; i++)
            {
                int index = traitWorkshopPage * 12 + i;
                if (index >= WorldState.Traits.Length) break;
                var trait = WorldState.Traits[index]; bool on = draft.traits.Contains(index);
                B(window, "Trait", (on ? "✓ " : "") + trait.name, 794 + (i % 2) * 292, 575 - (i / 2) * 38, 285, 34, () => {
                    // Clicking a selected trait removes it. 16, 17 and 72 exclude
                    // one another, so picking one of them first removes any of the three, then
                    // adds it if fewer than four traits remain; otherwise the add is ignored.
                    // Example: with 16 on, picking 17 swaps them.
                    if (draft.traits.Contains(index)) draft.traits.Remove(index); else { if (index == 16 || index == 17 || index == 72) draft.traits.RemoveAll(id => id == 16 || id == 17 || id == 72); if (draft.traits.Count < 4) draft.traits.Add(index); }
                    RenderWorkshop();
                }, on ? accent : card, 15);
            }
            // Adding `traitPages` before subtracting keeps the modulo non-negative. Example: with
            // 3 pages, going back from page 0 wraps to page 2.
            B(window, "Previous traits", "<", 794, 312, 70, 32, () => { traitWorkshopPage = (traitWorkshopPage + traitPages - 1) % traitPages; RenderWorkshop(); }, null, 19);
            TextAt(window, "Traits " + (traitWorkshopPage + 1) + " / " + traitPages + " · " + draft.traits.Count + " / 4", 16, ink, 870, 312, 428, 32).alignment = TextAnchor.MiddleCenter;
            B(window, "Next traits", ">", 1304, 312, 70, 32, () => { traitWorkshopPage = (traitWorkshopPage + 1) % traitPages; RenderWorkshop(); }, null, 19);
            TextAt(window, "Custom perk", 18, ink, 794, 258, 150, 32).alignment = TextAnchor.MiddleLeft;
            Edit(window, draft.perk.name, 948, 258, 426, 34, v => draft.perk.name = v, 28);
            // Cycles through eight stat names. An unrecognised stat gives index -1, so (-1 + 1) %
            // 8 = 0 and it restarts at Speed.
            Cycle(window, "Perk effect", draft.perk.stat, 210, () => { draft.perk.stat = (new[] { "Speed", "Hunger", "Attack", "Damage", "Lifespan", "Birth interval", "Learning", "Fire damage" })[(Array.IndexOf(new[] { "Speed", "Hunger", "Attack", "Damage", "Lifespan", "Birth interval", "Learning", "Fire damage" }, draft.perk.stat) + 1) % 8]; RenderWorkshop(); });
            SliderRow(window, "Perk modifier", draft.perk.modifier, -.5f, 1f, 155, v => draft.perk.modifier = v);
            B(window, "Prey", draft.customPrey ? "Prey: custom" : "Prey: automatic", 794, 98, 282, 40, OpenPrey, null, 19);
            B(window, "Icon", string.IsNullOrEmpty(draft.iconPng) ? "Import PNG icon" : "Replace PNG icon", 1084, 98, 290, 40, OpenIcon, null, 19);
            }
            // `SaveDesign` writes to this label when the library is full.
            workshopStatus = TextAt(window, "", 16, gold, 794, 24, 580, 60, TextAnchor.MiddleLeft);
            BuildWorkshopModel();
        }
        void Cycle(Transform r, string label, string value, float y, Action action)
        {
            TextAt(r, label, 18, dim, 794, y, 195, 42).alignment = TextAnchor.MiddleLeft;
            B(r, label, value + "  >", 996, y, 378, 42, action, card, 18);
        }
        /// <summary>
        /// Builds a text input with a character limit of `max`. `changed` runs on every keystroke,
        /// not only when editing ends.
        /// </summary>
        void Edit(Transform r, string value, float x, float y, float w, float h, Action<string> changed, int max)
        {
            var field = At(r, "Input", x, y, w, h);
            var bg = AtlasArt(field, "C08_Text_Input_Normal", true);
            var text = TextAt(field, value, 20, ink, 8, 3, w - 16, h - 6, TextAnchor.MiddleLeft);
            // Overflow keeps long text on one line inside the field instead of wrapping it.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            var input = field.gameObject.AddComponent<InputField>();
            input.targetGraphic = bg;
            AtlasState(input, "C08_Text_Input_Normal", "C08_Text_Input_Focused", "C08_Text_Input_Focused", "C08_Text_Input_Focused", "C08_Text_Input_Disabled");
            input.textComponent = text;
            input.characterLimit = max;
            // The text component and limit are assigned before `text`, so the starting value shows
            // in the new field.
            input.text = value;
            input.onValueChanged.AddListener(v =>
            {
                changed(v);
            });
        }
        void SliderRow(Transform r, string name, float value, float min, float max, float y, Action<float> changed)
        {
            TextAt(r, name, 18, dim, 794, y, 184, 40).alignment = TextAnchor.MiddleLeft;
            var slider = ThemedSliderAt(r, name, 990, y + 20, 280, min, max, value, changed);
            var number = ThemedNumberField(r, name, 1285, y + 3, 89, 34);
            DorteRelSliderTheme.BindNumber(slider, number);
        }
        /// <summary>
        /// Only sets a flag, so dragging a shape slider does not rebuild the model on every change.
        /// </summary>
        void ScheduleWorkshopModel()
        {
            workshopModelDirty = true;
        }
        void BuildWorkshopModel()
        {
            BuildStudioPreview();
        }
        void UpdateWorkshopPreview()
        {
            UpdateLifeStudio();
        }
        /// <summary>
        /// Makes `d` the active design, closes the workshop and selects the custom-life tool on the
        /// first Life group page, so the player can place it at once.
        /// </summary>
        void PlaceDesign(LifeDesign d)
        {
            activeDesign = d.id;
            CloseWorkshop();
            category = "Life";
            lifeGroup = 0;
            lifePage = 0;
            SelectTool(Tool.CustomLife);
            RebuildTools();
            Say("Tap or drag " + d.name + " onto land.");
        }
        /// <summary>
        /// `CaptureEdit` runs first so pending edits reach `draft` before it is registered. A null
        /// result from `RegisterDesign` is reported as a full library and nothing is placed.
        /// </summary>
        void SaveDesign()
        {
            CaptureEdit();
            var saved = world.RegisterDesign(draft);
            if (saved == null) { workshopStatus.text = "Library is full (48 species)."; return; }
            PlaceDesign(saved);
        }
        void OpenPrey()
        {
            // Prey ids run from 0 to 58, giving ceil(59 / 12) = 5 pages of twelve.
            const int count = 59;
            int pages = Mathf.CeilToInt(count / 12f);
            // The overlay is a child of `workshopRoot`, so it goes away whenever that root is
            // destroyed.
            var overlay = Rect(workshopRoot.transform, "Prey selection", new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-320, -300), new Vector2(320, 300));
            UIModalScope063.Attach(overlay);
            Fill(overlay, panel, true);
            TextAt(overlay, "Choose prey body types", 26, ink, 20, 535, 580, 45).alignment = TextAnchor.MiddleLeft;
            B(overlay, "Auto", draft.customPrey ? "Use automatic prey" : "Automatic prey active", 20, 475, 600, 42, () => { draft.customPrey = false; RenderWorkshop(); });
            for (int i = 0; i < 12; i++)
            {
                int id = preyPage * 12 + i;
                if (id >= count) break;
                // Each prey id is one bit of the long `preyMask`, which is why `1L` is shifted. A
                // click XOR-toggles the bit, turns custom prey on, re-renders the workshop and
                // then calls `OpenPrey` again so the overlay shows the new state.
                B(overlay, "Prey", ((draft.preyMask & (1L << id)) != 0 ? "✓ " : "") + (Species)id, 20 + (i % 2) * 305, 420 - (i / 2) * 52, 295, 44, () => { draft.customPrey = true; draft.preyMask ^= 1L << id; RenderWorkshop(); OpenPrey(); }, (draft.preyMask & (1L << id)) != 0 ? accent : card, 19);
            }
            // The page wraps from the last page back to the first, and the overlay is rebuilt for
            // the new page.
            B(overlay, "Prey page", "Page " + (preyPage + 1) + " >", 20, 92, 600, 40, () => { preyPage = (preyPage + 1) % pages; RenderWorkshop(); OpenPrey(); });
            // Done only re-renders the workshop, with no reopen, so the prey overlay is not drawn
            // again.
            B(overlay, "Done", "Done", 20, 35, 600, 48, () => { RenderWorkshop(); }, accent);
        }
    }
}
