/*
 * Builds and runs one game object that draws homes, shows a rules panel, manages save slots and
 * species files, and sets up the camera, lighting and new worlds. Residential drawing picks a
 * shape set from a structure's group and style and hands the parts to the shared building helpers.
 * The rules panel and the save manager are rebuilt from scratch each time they open, so they
 * always read current state from `world`, `saveSlot` and PlayerPrefs. Boot creates the component
 * after the first scene load; InitializeGame makes a world and the UI, and NewWorld replaces that
 * world and then calls Enter to rebuild the scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame
    {
        /// <summary>
        /// Draws only groups 1 and 2 and returns false for every other group, so the caller can
        /// fall back to other drawing; it returns true once parts are added. Styles 0 to 10 each
        /// pick a shape set, and any other style, including a negative one, takes the default
        /// branch. For example, group 2 with style 4 builds two courtyard wings at x = -0.34 and x
        /// = 0.34.
        /// </summary>
        bool DrawResidentialIdentity(Transform t, StructureDefinition d)
        {
            if (d.group != 1 && d.group != 2) return false;
            int s = d.style;
            var timber = C(123, 87, 52); var wood = C(187, 159, 96);
            var stone = C(141, 145, 134); var pale = C(204, 186, 145);
            var red = C(148, 79, 49);
            if (d.group == 1) switch (s) {
                // The tent's scale is multiplied by 2 after drawing rather than set, so a
                // transform that starts at (1,1,1) ends at (2,2,2) and any earlier scale is
                // doubled.
                case 0: CampTent(t, 0, 0, pale, true); t.localScale = Vector3.Scale(t.localScale, Vector3.one * 2f); break;
                // The loop runs for i = -1 and i = 1 only, placing one curtain on each side at x =
                // ±0.43.
                case 1: StructurePosts(t, 0.9f, 0.9f, 0.48f, timber); StructureRoof(t, 1f, 1f, 0.51f, C(193, 147, 91), 1); for (int i = -1; i <= 1; i += 2) StructurePart(t, "Curtain", i * .43f, .24f, 0, .025f, .48f, .88f, C(211, 185, 135), 0); break;
                case 2: AnimalMass(t, "Snow dome", new Vector3(0, .24f, 0), new Vector3(.95f, .78f, .95f), C(218, 231, 225)); StructurePart(t, "Snow entrance", 0, .16f, -.43f, .35f, .32f, .37f, C(229, 237, 225), 0); StructurePart(t, "Dark tunnel", 0, .14f, -.63f, .21f, .26f, .025f, C(62, 86, 92), 0); break;
                // i runs from -3 to 3, giving seven screen strips 0.12 apart, from x = -0.36 to x
                // = 0.36.
                case 3: StructurePosts(t, .85f, .8f, .6f, C(137, 149, 70)); StructureRoof(t, .95f, .9f, .63f, wood, 1); for (int i = -3; i <= 3; i++) StructurePart(t, "Bamboo screen", i * .12f, .3f, .38f, .07f, .6f, .07f, C(139, 153, 78), 0); break;
                // Five net strands hang 0.07 apart, from x = -0.14 to x = 0.14, in front of the
                // deck.
                case 4: StructurePosts(t, .8f, .8f, .35f, timber); Roof(.75f, .65f, .35f, timber, wood, 1, .25f); StructurePart(t, "Fishing deck", 0, .22f, -.46f, .9f, .08f, .37f, timber, 0); for (int i = -2; i <= 2; i++) StructurePart(t, "Net strand", i * .07f, .3f, -.59f, .012f, .28f, .012f, C(179, 172, 134), 0); break;
                case 5: Roof(.82f, .8f, .48f, timber, wood, 1); StructurePart(t, "Hide drying rack", .43f, .25f, 0, .04f, .5f, .05f, timber, 0); StructurePart(t, "Drying hide", .43f, .28f, -.1f, .025f, .3f, .3f, C(170, 119, 72), 0); break;
                case 6: Roof(.65f, .65f, .38f, stone, wood, 1); for (int i = -1; i <= 1; i += 2) StructurePart(t, "Sheep fence", i * .43f, .13f, 0, .03f, .26f, .9f, timber, 0); break;
                case 7: for (int i = -1; i <= 1; i += 2) AnimalMass(t, "Cliff boulder", new Vector3(i * .34f, .27f, .1f), new Vector3(.4f, .72f, .85f), stone); StructurePart(t, "Rock ledge", 0, .6f, .1f, .95f, .23f, .85f, stone, 0); StructurePart(t, "Bedroll", 0, .07f, 0, .32f, .08f, .48f, wood, 0); break;
                // Five ladder rungs rise from height 0.08 to 0.48 in steps of 0.1.
                case 8: StructurePart(t, "Living trunk", 0, .55f, .12f, .2f, 1.1f, .2f, timber, 0); StructurePart(t, "Raised platform", 0, .55f, 0, .95f, .1f, .85f, timber, 0); StructureRoof(t, .9f, .8f, .95f, C(87, 128, 65), 1); for (int i = 0; i < 5; i++) StructurePart(t, "Ladder rung", 0, .08f + i * .1f, -.47f, .23f, .035f, .035f, timber, 0); break;
                case 9: AnimalMass(t, "Round felt walls", new Vector3(0, .26f, 0), new Vector3(.95f, .58f, .95f), pale); AnimalMass(t, "Felt roof", new Vector3(0, .48f, 0), new Vector3(1f, .25f, 1f), wood); Door(-.455f, .27f); break;
                case 10: Roof(.65f, .78f, .55f, timber, C(98, 105, 78), 1); StructurePart(t, "Observation porch", 0, .1f, -.48f, .7f, .1f, .3f, timber, 0); break;
                default: Roof(.95f, .78f, .46f, pale, red); StructurePosts(BuildingGroup(t, "Rest porch", new Vector3(0,0,-.5f)), .85f, .3f, .43f, timber); StructurePart(t, "Porch canopy", 0, .45f, -.5f, .95f, .06f, .37f, red, 0); break;
            } else switch (s) {
                case 0: Roof(.87f, .78f, .51f, C(175, 121, 83), C(150, 102, 69), 0); for (int i = -2; i <= 2; i++) StructurePart(t, "Roof beam", i * .16f, .58f, -.43f, .05f, .05f, .15f, timber, 0); break;
                case 1: Roof(.85f, .76f, .46f, C(216, 182, 128), C(188, 150, 105), 0); StructurePart(t, "Parapet", 0, .66f, .34f, .91f, .16f, .08f, C(211, 177, 125), 0); StructurePart(t, "Stepped entry", 0, .06f, -.47f, .4f, .12f, .25f, stone, 0); break;
                // Two sides times five positions give ten frame posts, at x = ±0.34 and z from
                // -0.44 to 0.44.
                case 2: Roof(.67f, 1.2f, .4f, timber, wood); for (int port = -1; port <= 1; port += 2) for (int i = -2; i <= 2; i++) StructurePart(t, "Longhouse frame", port * .34f, .26f, i * .22f, .055f, .5f, .055f, C(80, 58, 38), 0); break;
                case 3: StructurePosts(t, .87f, .82f, .43f, timber); Roof(.84f, .8f, .4f, pale, wood, 1, .36f); StructurePart(t, "Stilt landing", 0, .35f, -.52f, .9f, .06f, .24f, timber, 0); break;
                // Each wing gets its own group transform offset by ±0.34 on x, so the shell is
                // built in that wing's local space.
                case 4: for (int side = -1; side <= 1; side += 2) { var wing = BuildingGroup(t, "Courtyard wing", new Vector3(side * .34f, 0, 0)); StructureShell(wing, .27f, .95f, .4f, 0, pale, red, 0); } StructurePart(t, "Back hall", 0, .22f, .35f, .9f, .44f, .24f, pale, 0); StructurePart(t, "Courtyard paving", 0, .02f, 0, .6f, .04f, .8f, stone, 0); break;
                // Four heights times two sides give eight log ends, from 0.16 up to 0.46.
                case 5: Roof(.85f, .85f, .43f, timber, C(81, 76, 53), 1); for (int i = 0; i < 4; i++) for (int side = -1; side <= 1; side += 2) StructurePart(t, "Log ends", side * .43f, .16f + i * .1f, -.47f, .09f, .09f, .13f, C(162, 117, 69), 0); break;
                case 6: Roof(.9f, .8f, .52f, stone, red); for (int i = -1; i <= 1; i++) StructurePart(t, "Portico column", i * .3f, .27f, -.51f, .07f, .54f, .07f, pale, 0); StructureRoof(BuildingGroup(t, "Portico", new Vector3(0,0,-.46f)), .9f, .35f, .56f, red, 1); break;
                // This loop steps by 1 rather than 2, so it places three doors, at x = -0.29, 0
                // and 0.29.
                case 7: Roof(.92f, .8f, .58f, brickTone(), red); for (int side = -1; side <= 1; side++) StructurePart(t, "Terrace doors", side * .29f, .26f, -.411f, .16f, .42f, .025f, timber, 0); break;
                case 8: Roof(.9f, .75f, .31f, wood, wood); StructurePart(t, "Reed veranda", 0, .07f, -.49f, .93f, .08f, .3f, timber, 0); break;
                case 9: Roof(.82f, .85f, .44f, timber, C(104, 99, 86)); StructurePart(t, "Stone basement", 0, .13f, 0, .86f, .26f, .89f, stone, 0); StructurePart(t, "Chalet balcony", 0, .43f, -.49f, .85f, .07f, .23f, timber, 0); break;
                case 10: Roof(.62f, .78f, .96f, pale, red); for (int side = -1; side <= 1; side += 2) StructurePart(t, "Upper windows", side * .17f, .78f, -.4f, .13f, .17f, .025f, C(87, 122, 134), 0); break;
                default: Roof(.78f, .76f, .77f, stone, red); var manorWing = BuildingGroup(t, "Manor side wing", new Vector3(.46f, 0, 0)); StructureShell(manorWing, .28f, .72f, .43f, 0, pale, red, 1); StructurePart(t, "Manor chimney", -.22f, 1.03f, .2f, .12f, .4f, .14f, stone, 0); break;
            }
            return true;
            // Walls and roof of a dwelling on t; lift raises it onto posts or stilts.
            void Roof(float w, float depth, float h, Color32 wall, Color32 roof, int form = 1, float lift = 0) => StructureShell(t, w, depth, h, lift, wall, roof, form);
            void Door(float z, float height) => StructurePart(t, "Door", 0, height * .5f, z, .24f, height, .025f, C(69, 49, 39), 0);
        }

        /// <summary>
        /// Returns the fixed brick colour used by house style 7.
        /// </summary>
        Color32 brickTone() { return C(174, 108, 76); }
    }

    public partial class DorteRelGame
    {
        /// <summary>
        /// Flips the panel's visibility and acts only when it opens: it cancels placement and free
        /// look, then rebuilds so the buttons show the current rules. Closing leaves the old rows
        /// in place.
        /// </summary>
        void ToggleRules()
        {
            bool show = !ruleRoot.activeSelf;
            ruleRoot.SetActive(show);
            if (show) { CancelPlacement(); ReleaseFreeLook(); }
            if (show) BuildRulesPanel();
        }

        void BuildRulesPanel()
        {
            // Destroy takes effect at the end of the frame, so the old children are also
            // deactivated to keep them from showing next to the new rows this frame.
            foreach (Transform child in ruleRoot.transform) { child.gameObject.SetActive(false); Destroy(child.gameObject); }
            var p = (RectTransform)ruleRoot.transform;
            p.sizeDelta = new Vector2(620, 720);
            p.SetAsLastSibling();
            TextAt(p, "Rules of this universe", 28, ink, 24, 652, 500, 48, TextAnchor.MiddleLeft);
            B(p, "Close", "X", 550, 662, 44, 38, () => ruleRoot.SetActive(false), card, 19);
            // names, read and flip are parallel arrays matched by index and the loop runs over
            // names.Length, so a new rule needs an entry at the same position in all three.
            string[] names = {
                "Life moves", "Hunger and health", "New generations", "Predators hunt", "People build homes",
                "Resources regrow", "Gravity / orbit", "Weather cycle", "Nations form", "Territorial conflict",
                "Learn inventions", "Living communities", "Farming & livestock", "Markets & trade", "Mind & personality", "Engineering"
            };
            Func<bool>[] read = {
                () => world.rules.motion, () => world.rules.needs, () => world.rules.births, () => world.rules.predators,
                () => world.rules.towns, () => world.rules.regrowth, () => world.rules.gravity, () => world.rules.weather,
                () => world.rules.nations, () => world.rules.wars, () => world.rules.invention, () => world.rules.community,
                () => world.rules.agriculture, () => world.rules.economy, () => world.rules.mind, () => world.rules.engineering
            };
            // The nations toggle also sets terrainRevision to -1, the same value Enter sets before
            // it builds the surface scene.
            Action[] flip = {
                () => world.rules.motion = !world.rules.motion, () => world.rules.needs = !world.rules.needs, () => world.rules.births = !world.rules.births,
                () => world.rules.predators = !world.rules.predators, () => world.rules.towns = !world.rules.towns, () => world.rules.regrowth = !world.rules.regrowth,
                () => world.rules.gravity = !world.rules.gravity, () => world.rules.weather = !world.rules.weather, () => { world.rules.nations = !world.rules.nations; terrainRevision = -1; },
                () => world.rules.wars = !world.rules.wars, () => world.rules.invention = !world.rules.invention, () => world.rules.community = !world.rules.community,
                () => world.rules.agriculture = !world.rules.agriculture, () => world.rules.economy = !world.rules.economy, () => world.rules.mind = !world.rules.mind,
                () => world.rules.engineering = !world.rules.engineering
            };
            for (int i = 0; i < names.Length; i++)
            {
                // index copies i so each button's closure keeps its own row; y steps down by 34
                // from 611, so row 0 sits at 611 and row 15 at 101.
                int index = i; float y = 611 - i * 34;
                var row = At(p, "Rule row " + i, 24, y, 572, 32);
                // Only even rows get the faint fill, which gives alternating stripes.
                if (i % 2 == 0) Fill(row, new Color(.35f, .22f, .1f, .06f), false);
                TextAt(row, names[i], 18, ink, 10, 0, 400, 32, TextAnchor.MiddleLeft).verticalOverflow = VerticalWrapMode.Overflow;
                // b is declared before B is called so the click handler can refer to its own
                // button; it is assigned before any click can happen.
                Button b = null;
                b = B(row, "Toggle " + names[i], read[i]()?"ON":"OFF", 440, 0, 122, 32, () => {
                    // After flipping, the label and highlight are read back from the rule rather
                    // than inverted locally, so they always match the stored value.
                    flip[index](); b.GetComponentInChildren<Text>().text = read[index]()?"ON":"OFF"; AtlasSelect(b, read[index](), false);
                }, read[i]()?accent:card, 16);
                b.GetComponentInChildren<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            }
            // Both reset buttons replace the whole Rules object, mark the terrain revision stale
            // and rebuild the panel so every row shows its new value.
            B(p, "Defaults", "Life-friendly defaults", 24, 22, 280, 44, () => { world.rules = new Rules(); terrainRevision = -1; BuildRulesPanel(); }, accent, 18);
            B(p, "Disable", "Disable all", 316, 22, 280, 44, () => { world.rules = Rules.Empty(); terrainRevision = -1; BuildRulesPanel(); }, card, 18);
        }
    }

    public partial class DorteRelGame
    {

        /// <summary>
        /// Each slot's name lives under its own PlayerPrefs key; without a stored name, slot 0
        /// reads "Original world" and slot 2, for example, reads "World slot 3".
        /// </summary>
        string SlotName {
            get { return PlayerPrefs.GetString("dorterel.save.name." + saveSlot, saveSlot == 0 ? "Original world" : "World slot " + (saveSlot + 1)); }
        }
        /// <summary>
        /// Every export and import uses this one fixed file under the persistent data folder.
        /// </summary>
        string SpeciesLibraryPath {
            get { return Path.Combine(Application.persistentDataPath, "Species", "species-library.json"); }
        }
        /// <summary>
        /// Refuses to open while a save or load is running and closes other panels and editing
        /// state first. Each button handler calls CloseVillageSettings before it acts, and the
        /// overlay is kept in settingsRoot.
        /// </summary>
        void OpenSaveManager()
        {
            if (SaveBusy) { Say("Wait for the current save or load to finish."); return; }
            InitializePersistence(); CloseQuickMenu(); CloseVillageSettings(); EndStroke(); HideGhost(); ReleaseFreeLook();
            var root = Rect(ui, "Save manager overlay", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            settingsRoot = root.gameObject; AtlasArt(root, "A15_Screen_Dim_Overlay", true);
            var p = Rect(root, "Save manager", new Vector2(.5f,.5f), new Vector2(.5f,.5f), new Vector2(-390,-325), new Vector2(390,325));
            AtlasArt(p, "P04_Decorative_Parchment_Panel", true);
            TextAt(p, "SAVES & RECOVERY", 29, ink, 28, 585, 580, 44, TextAnchor.MiddleLeft);
            B(p, "Close saves", "Done", 630, 585, 122, 44, () => { PlayerPrefs.Save(); CloseVillageSettings(); }, accent, 18);
            TextAt(p, "Named worlds, separate autosaves and three previous save versions.", 18, dim, 28, 538, 724, 38, TextAnchor.MiddleLeft);
            // Cycles through slots 0 to 4 and wraps back to 0, stores the choice, then calls
            // OpenSaveManager again; that call closes this overlay and redraws with the new slot's
            // name.
            B(p, "Save slot", "Slot " + (saveSlot + 1) + " / 5: " + SlotName + "  >", 28, 476, 724, 48, () => {
                saveSlot = (saveSlot + 1) % 5; PlayerPrefs.SetInt("dorterel.save.slot", saveSlot); PlayerPrefs.Save(); OpenSaveManager();
            }, card, 20);
            TextAt(p, "Slot name", 18, dim, 28, 420, 150, 38, TextAnchor.MiddleLeft);
            // The trimmed name is written to the slot's key on every edit, and the Done button
            // calls PlayerPrefs.Save.
            Edit(p, SlotName, 184, 418, 568, 42, value => PlayerPrefs.SetString("dorterel.save.name." + saveSlot, value.Trim()), 40);
            B(p, "Autosave interval", autosaveMinutes == 0 ? "Autosave: Off" : "Autosave: every " + autosaveMinutes + " minutes", 28, 358, 724, 44, () => {
                // Moves to the next option and wraps; a stored value missing from the list gives
                // IndexOf = -1, and (-1 + 1) % 5 = 0 selects Off.
                int[] options = {0, 2, 5, 10, 15}; int at = Array.IndexOf(options, autosaveMinutes); autosaveMinutes = options[(at + 1) % options.Length];
                // Math.Max keeps the next deadline at least one minute away even when autosave is
                // Off; every 5 minutes gives now + 300 seconds.
                PlayerPrefs.SetInt("dorterel.save.autosaveMinutes", autosaveMinutes); PlayerPrefs.Save(); nextAutosaveAt = Time.realtimeSinceStartup + Math.Max(1, autosaveMinutes) * 60; OpenSaveManager();
            }, card, 19);
            // The status label is kept so SaveManagerNotice can update it while the overlay is
            // open.
            saveManagerStatus = TextAt(p, lastSaveMessage, 16, dim, 28, 306, 724, 44, TextAnchor.MiddleLeft);
            // Saving is enabled only once a session has started and a world exists.
            B(p, "Save selected slot", "Save now", 28, 254, 352, 46, () => { CloseVillageSettings(); RequestUniverseSave(null, false); }, accent, 20).interactable = sessionStarted && world != null;
            // The three load buttons differ only in the two flags passed to BeginStoredLoad.
            B(p, "Load selected slot", "Load selected slot", 400, 254, 352, 46, () => { CloseVillageSettings(); BeginStoredLoad(false, false); }, card, 20).interactable = SaveAvailable;
            B(p, "Recover backup", "Recover previous save", 28, 198, 352, 44, () => { CloseVillageSettings(); BeginStoredLoad(true, false); }, card, 18);
            B(p, "Load autosave", "Load autosave", 400, 198, 352, 44, () => { CloseVillageSettings(); BeginStoredLoad(false, true); }, card, 18);
            TextAt(p, "Species transfer copies your custom species independently of a world save.", 16, dim, 28, 140, 724, 42, TextAnchor.MiddleLeft);
            B(p, "Export species", "Export species", 28, 87, 352, 44, ExportSpeciesLibrary, card, 18).interactable = sessionStarted;
            B(p, "Import species", "Import species", 400, 87, 352, 44, ImportSpeciesLibrary, card, 18).interactable = sessionStarted;
            TextAt(p, "Loading replaces the current session. Save first to keep unsaved changes.", 16, dim, 28, 25, 724, 45, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Writes only custom designs, skipping null and generated ones. Each design is copied
        /// through a JSON round trip, so clearing the copy's id leaves the live design unchanged.
        /// With no custom designs it shows a notice and writes nothing, and any exception becomes a
        /// notice instead of escaping.
        /// </summary>
        void ExportSpeciesLibrary()
        {
            if (world == null || SaveBusy) return;
            try {
                var file = new SpeciesLibraryFile();
                foreach (var design in world.designs) if (design != null && !design.generated)
                {
                    var copy = JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(design));
                    copy.id = 0; file.species.Add(copy);
                }
                if (file.species.Count == 0) { SaveManagerNotice("Create and save a custom species first."); return; }
                SaveStorage.Write(SpeciesLibraryPath, JsonUtility.ToJson(file), SaveStorage.DefaultReadLimit);
                SaveManagerNotice("Exported " + file.species.Count + " species. File: Species/species-library.json in your save folder.");
            } catch (Exception error) { SaveManagerNotice("Species export failed: " + error.Message); }
        }

        /// <summary>
        /// Reads the library file with a size bound of 16L &lt;&lt; 20, which is 16,777,216, and
        /// checks the format before changing anything. JsonUtility fills missing fields with
        /// defaults, so the extra root-field check rejects a file that has no species entry at all.
        /// A file must declare format 1 and list at most 48 species.
        /// </summary>
        void ImportSpeciesLibrary()
        {
            if (world == null || SaveBusy) return;
            try {
                var text = SaveStorage.Read(SpeciesLibraryPath, 16L << 20);
                var file = JsonUtility.FromJson<SpeciesLibraryFile>(text);
                if (!SaveStorage.HasRootField(text, "species") || file == null || file.format != 1 || file.species == null || file.species.Count > 48)
                    throw new InvalidDataException("Unsupported species library.");
                // Existing custom designs are turned into JSON with id zeroed, so an import counts
                // as a duplicate when every other serialized field matches.
                var existing = new HashSet<string>(); int existingCount = 0;
                foreach (var design in world.designs) if (design != null && !design.generated) {
                    var copy = JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(design));
                    copy.id = 0; existing.Add(JsonUtility.ToJson(copy)); existingCount++;
                }
                var imports = new List<LifeDesign>();
                // Any exception in this loop goes to the catch before RegisterDesign runs, so one
                // bad entry means nothing is imported.
                foreach (var design in file.species) {
                    SaveValidation.ValidateDesign(design); design.Normalize(); design.id = 0;
                    // Clearing id, lineage and the evolution fields makes imported copies compare
                    // equal to matching local designs; Add returning false also drops repeats
                    // within the file.
                    design.generated = false; design.lineage = 0; design.evolutionYear = 0;
                    design.evolutionGeneration = 0;
                    if (existing.Add(JsonUtility.ToJson(design))) imports.Add(design);
                }
                // The limit covers the whole library and is checked before any registration, so 40
                // existing plus 9 new gives 49 and imports none of them.
                if (existingCount + imports.Count > 48) throw new InvalidDataException("There is not enough room in this world's species library. No species were imported.");
                if (imports.Count == 0) { SaveManagerNotice("These species are already in this world."); return; }
                // CaptureEdit runs once, after every check has passed and before the first design
                // is added.
                CaptureEdit();
                foreach (var design in imports) world.RegisterDesign(design);
                SaveManagerNotice("Imported " + imports.Count + " species. Save the world to retain these copies.");
            } catch (Exception error) { SaveManagerNotice("Species import failed: " + error.Message); }
        }

        /// <summary>
        /// The label check skips a missing or destroyed status text, but the message is still
        /// passed to Say.
        /// </summary>
        void SaveManagerNotice(string message)
        {
            if (saveManagerStatus) saveManagerStatus.text = message; Say(message);
        }
    }

    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Returns the path of the currently selected slot.
        /// </summary>
        string savePath { get { return SelectedSavePath; } }
        /// <summary>
        /// Runs after the first scene loads and adds the DorteRel object only if no DorteRelGame
        /// exists yet, so a scene needs no setup and never gets a second copy.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (FindAnyObjectByType<DorteRelGame>() == null)
                new GameObject("DorteRel").AddComponent<DorteRelGame>();
        }
        /// <summary>
        /// Starting is handed to the BootstrapGame coroutine so it can run over several frames.
        /// </summary>
        void Awake()
        {
            StartCoroutine(BootstrapGame());
        }

        /// <summary>
        /// Sets global render and screen settings, then builds the camera, sound and sun. A world
        /// object exists before preferences and persistence are loaded. UI setup follows those
        /// loads, and the menu is shown last.
        /// </summary>
        void InitializeGame()
        {
            Shader.SetGlobalColor("_DorteRelTint", Color.white);
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Application.targetFrameRate = 60; QualitySettings.antiAliasing = 4;

            cam = new GameObject("World Camera").AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color32(102, 142, 163, 255);
            // The camera is orthographic with a far plane of 1500, so zoom changes the view size
            // rather than the distance.
            cam.orthographic = true; cam.nearClipPlane = .1f; cam.farClipPlane = 1500;
            cam.tag = "MainCamera";
            SetupSound();
            var sun = new GameObject("Sun").AddComponent<Light>();
            worldSun = sun;
            sun.type = LightType.Directional; sun.intensity = .86f; sun.color = new Color(1, .94f, .84f);
            sun.shadowStrength = .55f; sun.shadowBias = .03f; sun.shadowNormalBias = .12f;
            sun.transform.rotation = Quaternion.Euler(45, -35, 0);
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(.44f,.54f,.64f);
            RenderSettings.ambientEquatorColor = new Color(.36f,.42f,.35f);
            RenderSettings.ambientGroundColor = new Color(.26f,.28f,.22f);

            // world is never null from startup; NewWorld later replaces it.
            world = new WorldState();
            LoadVillagePreferences();
            InitializePersistence();
            InitializeRelease061();
            LoadFoundationPreferences();
            LoadExperience061();

            SetupUI();
            InitializeImmersion061();
            SetReducedMotion061(experienceReducedMotion061);
            SetupExperience();
            ShowMenu();
            // Warns about a session that ended abruptly, using the flag set by the earlier loads.
            if (previousSessionInterrupted061)
                Say("The previous session ended unexpectedly. Use Save slots & backups to recover an autosave.");
        }

        /// <summary>
        /// Returns to the aerial mode and centres on the grid; a GridSize of 100 gives focus (49.5,
        /// 0, 49.5) and zoom 60.
        /// </summary>
        void ResetView()
        {
            ResetImmersionCamera061();
            ReleaseFreeLook();
            freeRoam = false; villageCamera = false;
            if (cameraModeText) cameraModeText.text = "Aerial";
            float c = (world.GridSize - 1) * .5f; focus = new Vector3(c, 0, c);
            zoom = world.GridSize * .6f; follow = false; UpdateCamera();
        }

        /// <summary>
        /// All camera placement goes through the immersion camera update.
        /// </summary>
        void UpdateCamera()
        {
            UpdateImmersionCamera061(false);
        }

        /// <summary>
        /// Refuses to run during a save or load. It clears undo and redo, the birth and home
        /// counters and the time accumulator, then replaces the world. The integer Random.Range
        /// leaves out its upper bound, so seeds run from 1 to 99998. living takes priority over
        /// voidMode when choosing the title.
        /// </summary>
        void NewWorld(bool living, bool voidMode, bool blankRules = false)
        {
            if (SaveBusy || loadingActive) { Say("Wait for the current operation to finish."); return; }
            EndStroke(); HideGhost(); ResetSimulationScheduler();
            universe = null; sessionStarted = true; undo.Clear(); redo.Clear(); seenBirths = seenHomes = 0; accumulator = 0;
            world = new WorldState { seed = Random.Range(1,99999), title = living?"Living island":voidMode?"The void":"New island", hasStar = !voidMode, rules = blankRules?Rules.Empty():new Rules() };
            // A void world is never generated and has no star, and Enter is told not to use the
            // surface.
            if (!voidMode) world.Generate(living);
            paused = false; speed = 1f; selected = Tool.Inspect;
            // Clearing all selections avoids indexes that point into the old world.
            selectedPerson = selectedHut = selectedCell = -1; Enter(!voidMode);
        }

        /// <summary>
        /// Brings the view into the current world. It resets the active design when that design no
        /// longer exists, then clears the old scene. It then builds either the surface or the
        /// cosmos view and refreshes the layout in both cases.
        /// </summary>
        void Enter(bool onSurface)
        {
            world.UpgradeCombinedUpdate062(); CloseConversation(); CloseWorkshop();
            if (world.Design(activeDesign)==null) { activeDesign=0; if(selected==Tool.CustomLife) selected=Tool.Inspect; }
            // The surface is used only when it was asked for and the world has a planet;
            // ClearScene runs before the view is reset.
            surface = onSurface && world.hasPlanet; menuRoot.SetActive(false); follow = false; ClearScene(); ResetView(); UpdateWorldLighting();
            if (surface) {
                landscape = new GameObject("Terrain").transform;
                props = new GameObject("Forest").transform;
                actors = new GameObject("Life").transform;
                buildings = new GameObject("Structures").transform;
                // terrainRevision is set to -1 before any sync, and the brush marker is created
                // with the new roots.
                terrainRevision = -1; CreateBrushMarker();
                // SyncScene runs here only for grids of 240 or less; larger grids skip it on
                // entry.
                if (world.GridSize <= 240) SyncScene();
            } else BuildCosmos(); RefreshLayout();
        }
    }
}
