/*
 * Builds the whole screen-space interface once and then switches which parts are visible as play
 * moves between the main menu, space and a world surface. SetupUI creates the canvas and every
 * panel, stores each root in a field, and wires the buttons to game actions. ShowMenu and
 * RefreshLayout later only toggle those stored roots, so SetupUI must run before either of them.
 * RebuildTools and RefreshTools keep the dock's tool tiles in step with the current category and
 * selected tool. ShowGhost, MoveGhost and HideGhost drive the floating preview shown while a tool
 * is dragged.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Creates each panel in a fixed order because uGUI draws later siblings on top, so the
        /// full-screen main menu, created last, covers everything beneath it while it is active.
        /// </summary>
        private void SetupUI()
        {
            font = DorteRelTypography.Primary;
            // uGUI buttons, scroll views and drags receive no pointer input without an EventSystem
            // and an input module in the scene.
            new GameObject("Event System", typeof(EventSystem), typeof(StandaloneInputModule));
            GameObject canvasGo = new GameObject("DorteRel UI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvas = canvasGo.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.pixelPerfect = true;
            CanvasScaler sc = canvasGo.GetComponent<CanvasScaler>();
            sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // With Expand matching, the 1600x900 reference area always fits on screen, so the
            // pixel offsets used below stay inside it at any aspect ratio.
            sc.referenceResolution = new Vector2(1600, 900);
            sc.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            ui = canvasGo.GetComponent<RectTransform>();

            // The world interaction area spans the screen between the 170-unit dock at the bottom
            // and the 74-unit top bar, so pointer input over the dock or bar never reaches the
            // world.
            viewport = Rect(ui, "World interaction", Vector2.zero, Vector2.one, new Vector2(0, InterfaceRules063.DockHeight), new Vector2(0, -74));
            Fill(viewport, new Color(0, 0, 0, 0), true);
            viewport.gameObject.AddComponent<WorldPointer>().game = this;
            labels = Rect(ui, "World labels", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // The labels get their own nested Canvas, so when they change only that canvas is
            // rebuilt, not the whole UI.
            labels.gameObject.AddComponent<Canvas>();

            RectTransform header = Rect(ui, "Top bar", new Vector2(0, 1), Vector2.one, new Vector2(0, -74), Vector2.zero);
            top = header.gameObject; Fill(header, wood, true);
            RectTransform left = Rect(header, "Left", Vector2.zero, new Vector2(0, 1), new Vector2(8, 0), new Vector2(400, 0));
            BrandLogo(left, 0, 3, 80, 68);
            HeaderAction(B(left, "Menu", "Menu", 86, 15, 86, 44, ToggleQuickMenu, card, 17), "N01_Menu");
            hudTitle = TextAt(left, "", 20, cream, 182, 34, 205, 29, TextAnchor.MiddleLeft); hudTitle.fontStyle = FontStyle.Bold;
            hudCount = TextAt(left, "", 13, cream, 182, 10, 205, 23, TextAnchor.MiddleLeft);
            FitLine(hudTitle, 14, 20); FitLine(hudCount, 11, 13);
            // The time controls hang from the bar's centre and run from 390 units left of it to
            // 133 units right of it.
            RectTransform time = Rect(header, "Time controls", new Vector2(0.5f, 0), new Vector2(0.5f, 1), new Vector2(-390, 0), new Vector2(133, 0));
            Button play = B(time, "Play", "Pause", 0, 17, 78, 42, TogglePause, accent, 16);
            playText = play.GetComponentInChildren<Text>(); FitLine(playText, 13, 16);
            atlasPlayButton = play;
            float[] speeds = { 1, 2, 4, 8, 16, 32, 100 };
            // Each lambda captures its own copy v, so every button sets its own speed. Buttons sit
            // at x = 82 + i*35, so 8x at i=3 is at x=187. The last button, 100x, is 45 wide so its
            // longer label fits. Choosing 100x also unpauses and zeroes the accumulator.
            for (int i = 0; i < speeds.Length; i++) { float v = speeds[i]; speedButtons[v] = B(time, "Speed", v + "x", 82 + i * 35, 17, i == 6 ? 45 : 32, 42, () => { speed = v; if (v == 100) { paused = false; accumulator = 0; } UpdateHUD(); }, card, 14); }
            hudTime = TextAt(time, "", 15, cream, 342f, 7, 173, 60, TextAnchor.MiddleLeft); FitLine(hudTime, 12, 15);
            RectTransform right = Rect(header, "Right", new Vector2(1, 0), Vector2.one, new Vector2(-653, 0), new Vector2(-8, 0));
            HeaderAction(B(right, "Save", "Save", 0, 15, 106, 44, Save, null, 19), "Save");
            HeaderAction(B(right, "Research", "Research", 112, 15, 140, 44, ToggleResearch, card, 16), "E13_Science");
            // The Events button only flips showChronicle and the feed's visibility. RefreshLayout
            // later reapplies the same flag, so the choice survives layout changes.
            HeaderAction(B(right, "Chronicle", "Events", 258, 15, 119, 44, () => { showChronicle = !showChronicle; logRoot.SetActive(showChronicle); }, null, 19), "Book");
            HeaderAction(B(right, "Rules", "Rules", 383, 15, 112, 44, ToggleRules, null, 19), "Gear");
            // On a surface this button leaves for space. In space it enters the world only if a
            // planet exists, and otherwise shows a hint.
            Button spaceButton = B(right, "Space", "Space", 501, 15, 136, 44, () => { if (surface) Enter(false); else if (world.hasPlanet) Enter(true); else Say("Create a world first."); });
            HeaderAction(spaceButton, "K07_Space");
            spaceText = spaceButton.GetComponentInChildren<Text>();

            // Bottom dock
            RectTransform dock = Rect(ui, "Creation dock", Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, InterfaceRules063.DockHeight));
            bottom = dock.gameObject; Fill(dock, wood, true);
            // The category row sits between 112 and 164 units up in the 170-unit dock, leaving the
            // space below it for the tool tray.
            catRow = Rect(dock, "Categories", new Vector2(0, 0), new Vector2(1, 0), new Vector2(14, 112), new Vector2(-14, 164));
            string[] cats = { "Life", "Landscape", "Build", "Powers", "Inspect" };
            // Switching category also resets the tool to Inspect before the tiles are rebuilt, so
            // a tool from the old page is never left selected. Buttons sit 119 units apart and are
            // 113 wide.
            for (int i = 0; i < cats.Length; i++) { string c = cats[i]; categoryButtons[c] = B(catRow, c, c, i * 119, 2, 113, 42, () => { category = c; SelectTool(Tool.Inspect); RebuildTools(); }, null, 15); CategoryIcon(categoryButtons[c], c); }
            AtlasIconButton(B(catRow, "Undo", "Undo", 600, 2, 82, 42, () => UndoEdit(false), null, 15), "S04_Undo", false);
            AtlasIconButton(B(catRow, "Redo", "Redo", 688, 2, 82, 42, () => UndoEdit(true), null, 15), "S05_Redo", false);
            soundButton = B(catRow, "Sound", soundOn ? "Audio" : "Muted", 776, 2, 108, 42, ToggleSound, null, 16);
            // Along with the flag, terrainRevision is set to -1 and the HUD is refreshed.
            borderButton = B(catRow, "Borders", "Borders", 890, 2, 119, 42, () => { showBorders = !showBorders; terrainRevision = -1; UpdateHUD(); Say(showBorders ? "Territory visible" : "Territory hidden"); }, null, 15);
            RectTransform brushPanel = Rect(catRow, "Brush", new Vector2(1, 0), new Vector2(1, 1), new Vector2(-386, 0), Vector2.zero);
            brushText = TextAt(brushPanel, "Brush 1", 18, cream, 0, 0, 100, 44, TextAnchor.MiddleLeft);
            // The brush size stays clamped to 1–4. Pressing "-" at 1 or "+" at 4 leaves it
            // unchanged.
            B(brushPanel, "Smaller", "-", 105, 2, 52, 42, () => { brush = Mathf.Max(1, brush - 1); UpdateHUD(); });
            B(brushPanel, "Larger", "+", 164, 2, 52, 42, () => { brush = Mathf.Min(4, brush + 1); UpdateHUD(); });
            // A positive Zoom argument moves the view out and a negative one moves it in.
            B(brushPanel, "ZoomOut", "Zoom -", 220, 2, 76, 42, () => Zoom(4), null, 16);
            B(brushPanel, "ZoomIn", "Zoom +", 303, 2, 76, 42, () => Zoom(-4), null, 16);
            BuildDockToggle();
            // Tools live on a dedicated row beneath the category buttons so long
            // category choices can never visually cover any tool tile.
            BuildToolTray0631(dock);

            // Inspector
            RectTransform inspector = Rect(ui, "Inspector", new Vector2(1, 0), new Vector2(1, 1), new Vector2(-450, 182), new Vector2(-12, -86));
            inspectRoot = inspector.gameObject;
            AtlasArt(inspector, "P04_Decorative_Parchment_Panel", true);
            RectTransform inspectorHeader = Rect(inspector, "Inspector header", new Vector2(0, 1), Vector2.one, new Vector2(12, -54), new Vector2(-12, -9));
            AtlasArt(inspectorHeader, "P03_Wooden_Toolbar_Frame", true);
            infoTitle = TextAt(inspectorHeader, "", 26, cream, 13, 0, 292, 48, TextAnchor.MiddleLeft); infoTitle.fontStyle = FontStyle.Bold;
            // Closing the inspector clears all three selection indices to -1 and stops follow.
            // UpdateHUD then acts on the emptied selection.
            Button inspectorClose = B(inspectorHeader, "Close", "", 372, 5, 42, 38, () => { selectedPerson = selectedHut = selectedCell = -1; follow = false; UpdateHUD(); }, null, 17);
            AtlasButton(inspectorClose, "B08", false, true);
            AtlasIcon(inspectorClose.transform, "Antique_Gold/N05_Close", 10, 8, 22, 22);
            SetupVisualInspector(inspector);
            // The reading area is clipped by RectMask2D, so long inspector text scrolls inside the
            // parchment instead of spilling over it.
            RectTransform readingView = Rect(inspector, "Inspector scroll", Vector2.zero, Vector2.one, new Vector2(32, 82), new Vector2(-32, -120));
            Fill(readingView, new Color(0, 0, 0, 0), true);
            readingView.gameObject.AddComponent<RectMask2D>();
            inspectorScroll = readingView.gameObject.AddComponent<ScrollRect>();
            inspectorScroll.viewport = readingView;
            inspectorScroll.horizontal = false;
            inspectorScroll.vertical = true;
            inspectorScroll.scrollSensitivity = 32;
            inspectorScroll.movementType = ScrollRect.MovementType.Clamped;
            infoText = Label(readingView, "", 17, ink);
            RectTransform infoRect = infoText.rectTransform;
            // The text is anchored to the top with a top pivot, so it grows downward from a fixed
            // top edge as the content lengthens. The ScrollRect scrolls this rect as its content.
            infoRect.anchorMin = new Vector2(0, 1); infoRect.anchorMax = Vector2.one; infoRect.pivot = new Vector2(0.5f, 1);
            infoRect.anchoredPosition = Vector2.zero; infoRect.sizeDelta = new Vector2(0, 359);
            // Overflow lets the text run past its 359-unit starting height instead of being cut
            // off, so it can be scrolled.
            infoText.verticalOverflow = VerticalWrapMode.Overflow;
            inspectorScroll.content = infoRect;
            // The scrollbar covers the same vertical band as the reading view (82 up from the
            // bottom to 120 down from the top), so the track matches what it scrolls.
            RectTransform scrollBarRect = Rect(inspector, "Scroll bar", new Vector2(1, 0), new Vector2(1, 1), new Vector2(-25, 82), new Vector2(-17, -120));
            Image scrollTrack = Fill(scrollBarRect, new Color32(20, 30, 34, 255), true);
            Scrollbar scrollbar = scrollBarRect.gameObject.AddComponent<Scrollbar>();
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            RectTransform handleRect = Rect(scrollBarRect, "Handle", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            scrollbar.targetGraphic = Fill(handleRect, accent, true);
            scrollbar.handleRect = handleRect;
            AtlasScrollbar(scrollbar, scrollTrack);
            inspectorScroll.verticalScrollbar = scrollbar;
            // AutoHide hides the bar whenever the content fits, which is the case for short
            // inspector entries.
            inspectorScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            // Any free-roam camera is released first and replaced by the village camera, so follow
            // never runs on top of free look. Turning follow on caps zoom at 10 before the camera
            // updates.
            followButton = B(inspector, "Follow", "Follow", 24, 22, 390, 44, () => {
                if (freeRoam) { ReleaseFreeLook(); freeRoam = false; villageCamera = true; cameraModeText.text = "Village 3D"; }
                follow = !follow;
                if (follow) { zoom = Mathf.Min(zoom, 10); UpdateCamera(); }
                UpdateHUD();
            }, accent, 19);
            AtlasButton(followButton, "B01", false, true);
            AtlasIconButton(followButton, "I12_Follow", true);
            followText = followButton.GetComponentInChildren<Text>();

            // Event feed
            RectTransform events = Rect(ui, "Events", new Vector2(0, 1), new Vector2(0, 1), new Vector2(12, -490), new Vector2(360, -158));
            logRoot = events.gameObject; Fill(events, panel, true);
            B(events, "Full chronicle", "Open world chronicle", 14, 280, 320, 44, () => OpenChronicle061(-1, -1), card, 18);
            BuildEventFeed063(events);

            // The rules panel is centred, 520 by 606 units, and starts hidden once RefreshLayout
            // runs.
            RectTransform rules = Rect(ui, "Rules", new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-260, -303), new Vector2(260, 303));
            ruleRoot = rules.gameObject; Fill(rules, panel, true);
            // The cosmic tools strip is centred along the bottom, 1280 units wide, and is shown
            // only while the view is in space.
            RectTransform cosmic = Rect(ui, "Cosmic tools", new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(-640, 25), new Vector2(640, 190));
            cosmicRoot = cosmic.gameObject; Fill(cosmic, panel, true);
            TextAt(cosmic, "Shape your universe", 25, ink, 18, 88, 745, 41, TextAnchor.MiddleCenter);
            // Only one star can exist. A second press just reports that it is already there.
            B(cosmic, "Star", "Create star", 18, 18, 236, 56, () => {
                if (world.hasStar) {
                    Say("A star already exists.");
                } else { world.hasStar = true; Enter(false); Say("A star is born."); }
            });
            // Pressing again when a planet exists only enters it. Otherwise a new world is
            // generated first, and the message depends on whether world.rules.motion is on.
            B(cosmic, "Planet", "Create world", 272, 18, 236, 56, () => {
                if (world.hasPlanet) {
                    Enter(true);
                } else {
                    world.Generate(false);
                    Enter(true);
                    Say(world.rules.motion ? "A world is born. Add life or shape the land." : "A world is born. Rules are off — use Rules / Life-friendly defaults for living creatures.");
                }
            }, accent);
            B(cosmic, "Enter", "Enter world", 526, 18, 236, 56, () => { if (world.hasPlanet) Enter(true); else Say("Create a world first."); });

            // The notice plate sits just above the dock and starts hidden.
            RectTransform notice = Rect(ui, "Notice", new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(-475, 178), new Vector2(475, 230));
            noticePlate = notice.gameObject;
            AtlasArt(notice, "P07_Tooltip_Box"); AtlasIcon(notice, "Antique_Gold/U03_Information", 12, 8, 24, 24);
            toast = Label(notice, "", 17, cream, TextAnchor.MiddleCenter);
            toast.rectTransform.anchorMin = Vector2.zero; toast.rectTransform.anchorMax = Vector2.one;
            toast.rectTransform.offsetMin = new Vector2(44, 4); toast.rectTransform.offsetMax = new Vector2(-14, -4);
            noticePlate.SetActive(false);

            BuildQuickMenu();

            // The main menu fills the whole screen with an opaque colour and is created last, so
            // it is drawn over and hides every gameplay panel while active.
            RectTransform mainMenu = Rect(ui, "Main menu", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            menuRoot = mainMenu.gameObject; Fill(mainMenu, new Color32(18, 29, 35, 255), true); BuildMainMenu(mainMenu);
        }
        /// <summary>
        /// Returns to the main menu by closing every overlay and gameplay panel, so nothing from
        /// the session stays visible or clickable behind it.
        /// </summary>
        private void ShowMenu()
        {
            // A zero fog vector switches fog off for every shader that reads it.
            Shader.SetGlobalVector("_SVFogParams", Vector4.zero);   // fog off in the menu
            if (atmosphereClouds != null) atmosphereClouds.gameObject.SetActive(false);
            CloseConversation();
            if (experienceBar != null) experienceBar.SetActive(false);
            CloseSpeciesBrowser();
            AtlasHideTooltip(null);
            CloseResearch();
            if (quickMenu != null) quickMenu.SetActive(false);
            CloseWorkshop();
            // Dropping the drag preview and the painting flag together stops a tool stroke in
            // progress from carrying on after the menu opens.
            HideGhost(); painting = false;
            menuRoot.SetActive(true); MainMenu();
            top.SetActive(false); bottom.SetActive(false); if (dockToggle != null) dockToggle.gameObject.SetActive(false);
            cosmicRoot.SetActive(false); inspectRoot.SetActive(false); ruleRoot.SetActive(false); logRoot.SetActive(false);
            labels.gameObject.SetActive(false);
            if (marker != null) marker.SetActive(false);
        }

        /// <summary>
        /// Shows the gameplay layout for the current view. The cosmic panel appears only in space,
        /// while world labels and the interaction area appear only on a surface. Rules and
        /// inspector always start closed, and the event feed follows showChronicle. Tools are
        /// rebuilt last so the dock matches the restored state.
        /// </summary>
        private void RefreshLayout()
        {
            CloseSpeciesBrowser(); AtlasHideTooltip(null); CloseResearch();
            if (quickMenu != null) quickMenu.SetActive(false);
            top.SetActive(true);
            spaceText.text = surface ? "Space" : "World";
            RefreshDockVisibility();
            cosmicRoot.SetActive(!surface);
            if (!surface) RefreshSpacePanel();
            labels.gameObject.SetActive(surface);
            viewport.gameObject.SetActive(surface);
            ruleRoot.SetActive(false);
            logRoot.SetActive(showChronicle);
            inspectRoot.SetActive(false);
            RebuildTools();
            UpdateHUD();
        }

        /// <summary>
        /// Names are resolved in a fixed order: a power's title first, then the red panda, then
        /// building names, then the switch. Any other tool falls back to its enum name.
        /// </summary>
        public string ToolName(Tool t)
        {

            if (PowerCatalog.Get(t) != null) return PowerTitle(t);
            if (t == Tool.RedPanda) return "Red panda";
            if (WorldState.IsBuildingTool(t)) return WorldState.BuildingName(t);
            return t switch
            {
                Tool.RidingHorse => "Riding horse",
                Tool.FlyingCar => "Flying car",
                Tool.FreightTruck => "Freight truck",
                Tool.DirtRoad => "Earth track",
                Tool.StoneRoad => "Stone street",
                Tool.GravelRoad => "Gravel road",
                Tool.HorseCarriage => "Horse carriage",
                Tool.Road => "Paved road",
                Tool.RailTrack => "Rail track",
                Tool.RemoveTransport => "Clear transport",
                Tool.TransportFuel => "Refuel",
                Tool.CustomLife => world.Design(activeDesign)?.name ?? "Custom life",
                Tool.Hut => "Home",
                Tool.Food => "Food blessing",
                Tool.Heal => "Heal",
                Tool.Lightning => "Lightning",
                Tool.Erase => "Erase",
                Tool.Snowfall => "Snowfall",
                Tool.Bloom => "Bloom",
                _ => t.ToString()
            };
        }
        /// <summary>
        /// Rebuilds the dock tiles for the current category, then adds that category's pager and
        /// restores the selection highlights.
        /// </summary>
        private void RebuildTools()
        {
            AtlasHideTooltip(null);   // no orphan rich tooltip may survive a rebuild
            if (dockCustomIcon != null) { Destroy(dockCustomIcon); dockCustomIcon = null; }
            // Destroy takes effect only at the end of the frame, so each old tile is deactivated
            // first so it vanishes and stops taking input at once.
            foreach (Transform child in toolRow) { child.gameObject.SetActive(false); Destroy(child.gameObject); }
            toolButtons.Clear();
            Tool[] tools =
                category == "Life" ? LifePage() :
                category == "Landscape" ? new[] { Tool.Grass, Tool.Forest, Tool.Water, Tool.Sand, Tool.Stone, Tool.Snow, Tool.Raise, Tool.Lower, Tool.Smooth } :
                category == "Build" ? BuildingPage() :
                 category == "Powers" ? PowerPage() : new[] { Tool.Inspect };
            if (CompactDock) DockSubcategories();
            // Tiles share 1400 units on paged categories and 1554 otherwise, minus a 7-unit gap,
            // capped at 154. For example, nine Landscape tools give 1554/9 − 7 ≈ 165.7, capped to
            // 154. Twelve Build tools give 1400/12 − 7 ≈ 109.7.
            int visible = tools.Length; float width = Mathf.Min(154f, (category == "Build" || category == "Life" || category == "Powers" ? 1400f : 1554f) / visible - 7f);
            for (int i = 0; i < visible; i++)
            {
                Tool t = tools[i];
                RectTransform slotRect = At(toolRow, "Tool " + t, i * (width + 7), 0, width, CompactDock ? 57 : 87);
                // The custom life tile opens the workshop instead of selecting a tool.
                Button toolButton = Btn(slotRect, "", () => { if (t == Tool.CustomLife) OpenWorkshop(); else SelectTool(t); });
                ToolDrag drag = slotRect.gameObject.AddComponent<ToolDrag>(); drag.game = this; drag.tool = t;
                float icon = CompactDock ? 30 : 46; RectTransform iconRect = At(slotRect, "Icon", (width - icon) / 2, CompactDock ? 24 : 34, icon, icon);
                // Custom life uses a generated icon, kept in dockCustomIcon so the next rebuild
                // can destroy it, and falls back to the ToolIcons/CustomLife resource. Every other
                // tool loads its icon by catalogue key.
                Texture2D iconTexture = t == Tool.CustomLife ? (dockCustomIcon = CustomIcon()) ?? Resources.Load<Texture2D>("ToolIcons/CustomLife") : Resources.Load<Texture2D>("ToolIcons/" + PowerCatalog.IconKey(t));
                // Point filtering keeps small pixel icons sharp when they are scaled. A tool with
                // no texture shows a plain colour block instead.
                if (iconTexture != null) { iconTexture.filterMode = FilterMode.Point; RawImage rawIcon = iconRect.gameObject.AddComponent<RawImage>(); rawIcon.texture = iconTexture; rawIcon.raycastTarget = false; } else Fill(iconRect, ToolColor(t), false);
                // In the compact dock, tools whose placement mode contains "Procedural" get a
                // small "P" badge.
                if (CompactDock && PlacementMode(t).Contains("Procedural")) TextAt(slotRect, "P", 10, ink, width - 20, 38, 16, 15, TextAnchor.MiddleCenter);
                Text toolName = TextAt(slotRect, ToolName(t), CompactDock ? 14 : 16, ink, 2, 1, width - 4, CompactDock ? 23 : 34, TextAnchor.MiddleCenter); FitLine(toolName, 10, CompactDock ? 14 : 16);
                toolButtons[t] = toolButton;
                AtlasButton(toolButton, "B10", t == selected, false);
                AddToolHint(slotRect, t);
            }
            if (category == "Powers") PowerPager();
            if (category == "Life") LifePager();
            if (category == "Build") BuildingPager();
            // RefreshTools then applies the selected and category highlights after the tiles are
            // rebuilt.
            RefreshTools();
        }

        /// <summary>
        /// Tool values 1 to 12 cycle through three colours by value mod 3, so value 4 gets index 1,
        /// the brown. Terrain tools reuse their ground colour, and any other tool gets a default
        /// brown.
        /// </summary>
        private Color ToolColor(Tool t) => (int)t is >= 1 and <= 12 ? new[] { new Color32(79, 124, 151, 255), new Color32(152, 112, 73, 255), new Color32(104, 119, 136, 255) }[(int)t % 3] : t == Tool.Grass ? groundColors[2] : t == Tool.Forest ? groundColors[3] : t == Tool.Water ? groundColors[0] : t == Tool.Sand ? groundColors[1] : t == Tool.Stone ? groundColors[4] : t == Tool.Snow ? groundColors[5] : new Color32(139, 111, 79, 255);
        /// <summary>
        /// Tools without a fixed glyph use the first letter of their ToolName.
        /// </summary>
        private string ToolGlyph(Tool t) => t switch { Tool.Inspect => "?", Tool.Hut => "H", Tool.Heal => "+", Tool.Lightning => "!", Tool.Erase => "X", Tool.Food => "+", _ => ToolName(t).Substring(0, 1) };

        /// <summary>
        /// Restyles the existing tiles and category buttons in place, without rebuilding them.
        /// </summary>
        private void RefreshTools()
        {
            foreach (var pair in toolButtons) AtlasButton(pair.Value, "B10", pair.Key == selected, false);
            foreach (var pair in categoryButtons) AtlasSelect(pair.Value, pair.Key == category, true);
        }
        /// <summary>
        /// Starting a drag also selects the tool. Any earlier preview is destroyed first, so at
        /// most one exists at a time.
        /// </summary>
        public void ShowGhost(Tool t, Vector2 p)
        {
            SelectTool(t); if (dragGhost != null) Destroy(dragGhost.gameObject);
            dragGhost = Rect(ui, "Dragged tool", new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, Vector2.zero); dragGhost.sizeDelta = new Vector2(205, 65);
            Fill(dragGhost, accent, false);
            // The label ignores raycasts, so the preview under the pointer does not capture the
            // pointer events meant for the world beneath it.
            Text toolName = Label(dragGhost, ToolName(t) + PlacementMode(t), 16, ink, TextAnchor.MiddleCenter); toolName.raycastTarget = false;
            toolName.rectTransform.anchorMin = Vector2.zero; toolName.rectTransform.anchorMax = Vector2.one; toolName.rectTransform.offsetMin = toolName.rectTransform.offsetMax = Vector2.zero;
            MoveGhost(p);
        }
        public void MoveGhost(Vector2 p)
        {
            if (dragGhost == null) return;
            // Put the preview above the pointer: the cursor must not obscure placement.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(ui, p, null, out Vector2 local)) dragGhost.anchoredPosition = local + new Vector2(0, 32);
        }
        private void HideGhost()
        {
            // Placement markers are view-model widgets, not UI nodes: tool preview, cancel and
            // world refresh must all clear them together.
            ClearPlacementModel();
            // dragGhost is set to null on every call, whether or not a preview existed.
            if (dragGhost != null) Destroy(dragGhost.gameObject); dragGhost = null;
        }
    }
}
