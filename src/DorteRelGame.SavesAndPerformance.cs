/*
 * Creates planets within a memory budget, and saves, autosaves, loads and installs universes.
 * Copies of the universe are built from the live `universe`/`world` pair, either for creation
 * plans or as slot lists. Saving freezes the universe into JSON strings that `SaveStorage.Write`
 * persists under a byte limit. Loading installs staged state and restores the previous state if
 * installation throws. It also handles the performance and undo settings panel, a half-second
 * performance readout, diagnostics export, power paging, meteor visuals and audio source setup.
 * Preferences for each area are kept in PlayerPrefs under fixed keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Refuses to start while a save or load runs, with no open universe, or with eight planets
        /// already present. The coroutine starts only after the current slots plus a map of
        /// `creationMapSize` pass `CheckMapMemory`.
        /// </summary>
        void BeginPlanetGeneration()
        {
            if (SaveBusy || loadingActive) { Say("Wait for the current save or load to finish."); return; }
            if (world == null || !sessionStarted) { Say("Open a universe before creating a planet."); return; }
            var requested = CopyCurrentUniverseSlots();
            if (requested.planets.Count >= 8) { Say("Planet limit reached."); return; }
            if (!CheckMapMemory(requested, creationMapSize)) return;
            StartCoroutine(GenerateUniverseRoutine(null, false, true, null));
        }
        /// <summary>
        /// Validates a creation request and then sums estimated bytes for every requested planet.
        /// While a session is open it also adds the planets being kept: every slot of `universe`,
        /// or the single legacy world when there is no universe. The request passes only if the
        /// total fits `WorldMemoryBudget()`. The error reports whole megabytes by integer division,
        /// so 300,000,000 bytes shows as 286 MB.
        /// </summary>
        bool CheckCreationMemory(UniverseData requested)
        {
            if (requested == null || requested.planets == null || requested.planets.Count > 8 || requested.stars < 0 || requested.stars > 4) { MapError("This universe configuration is invalid."); return false; }
            foreach (var slot in requested.planets) if (slot == null || slot.setup == null) { MapError("A planet configuration is missing."); return false; }
            if (!CheckMapMemory(requested, 0)) return false;
            var requestedBytes = 0L;
            foreach (var slot in requested.planets) requestedBytes += EstimatedWorldBytes(slot.setup.GridSize);
            if (sessionStarted && world != null)
            {
                if (universe != null && universe.planets.Count > 0) foreach (var slot in universe.planets) requestedBytes += EstimatedWorldBytes(slot.setup.GridSize);
                else if (world.hasPlanet) requestedBytes += EstimatedWorldBytes(world.GridSize);
            }
            if (requestedBytes <= WorldMemoryBudget()) return true;
            MapError("Keeping your current universe during creation needs about " + requestedBytes / 1048576L + " MB of working memory. Choose a smaller map or fewer planets.");
            return false;
        }
        /// <summary>
        /// Deep-copies by a JsonUtility round trip, so only fields JsonUtility serializes survive
        /// the copy. A null source returns null.
        /// </summary>
        static T CloneCreationValue<T>(T source) where T : class => source == null ? null : JsonUtility.FromJson<T>(JsonUtility.ToJson(source));
        /// <summary>
        /// Builds a fresh creation plan from `source`, cloning its probability and every planet
        /// setup. An empty plan keeps only the source's own probability and uses `Rules.Empty()`.
        /// Otherwise it falls back to `creationProbability` and `new Rules()`. `active` is 0 when
        /// there is at least one planet, and -1 otherwise.
        /// </summary>
        UniverseData CopyCreationPlan(UniverseData source, bool empty)
        {
            var copy = new UniverseData { format = SaveValidation.CurrentFormat, name = source.name, stars = source.stars, active = source.planets.Count > 0 ? 0 : -1, probability = CloneCreationValue(source.probability ?? (empty ? null : creationProbability)), emptyRules = empty ? Rules.Empty() : new Rules() };
            // Every cloned setup then points at this one probability object, so the plan's planets
            // share it.
            if (copy.probability != null) copy.probability.Ensure();
            foreach (var oldSlot in source.planets) {
                var setup = CloneCreationValue(oldSlot.setup); if (copy.probability != null) setup.probability = copy.probability;
                copy.planets.Add(new PlanetSlot { setup = setup });
            }
            return copy;
        }
        /// <summary>
        /// Describes the universe as it is now, with nothing passed through `CloneCreationValue`.
        /// The active slot takes the live `world` as its runtime and an empty snapshot. Its setup
        /// is `world.planetConditions` when the planet was configured. Without a `universe`, a
        /// world that has a planet becomes a single slot, and a world with no planet yields zero
        /// slots.
        /// </summary>
        UniverseData CopyCurrentUniverseSlots()
        {
            var copy = new UniverseData { format = SaveValidation.CurrentFormat, name = universe?.name ?? "Your universe", stars = universe != null ? universe.stars : world.hasStar ? 1 : 0, active = universe != null ? universe.active : world.hasPlanet ? 0 : -1, orbitalClock = universe?.orbitalClock ?? 0, probability = universe?.probability ?? world.probability, space061 = universe?.space061 ?? new SpaceNetwork061(), emptyRules = universe?.emptyRules ?? world.rules };
            if (universe != null) for (int i = 0; i < universe.planets.Count; i++) {
                var old = universe.planets[i]; bool active = i == universe.active;
                // A legacy world with no stored conditions gets a setup rebuilt from its title,
                // seed and grid size.
                copy.planets.Add(new PlanetSlot { setup = active && world.configuredPlanet && world.planetConditions != null ? world.planetConditions : old.setup, runtime = active ? world : old.runtime, snapshot = active ? "" : old.snapshot });
            } else if (world.hasPlanet) copy.planets.Add(new PlanetSlot { setup = world.configuredPlanet && world.planetConditions != null ? world.planetConditions : new PlanetSetup { name = world.title, seed = world.seed, mapSize = world.GridSize }, runtime = world });
            // With no active planet, the live world's rules override any stored `emptyRules`.
            if (copy.active < 0) copy.emptyRules = world.rules;
            return copy;
        }
        /// <summary>
        /// True during both saving and persistence loading. Save, load, planet creation and
        /// quitting all check it.
        /// </summary>
        public bool SaveBusy => saveBusy || persistenceLoading;

        /// <summary>
        /// Clamps the memory budget between 64 MiB and 1536 MiB. A 32 MiB budget allows 64 MiB, and
        /// a 2 GiB budget allows 1536 MiB.
        /// </summary>
        static long PersistenceByteLimit() => Math.Min(1536L << 20, Math.Max(64L << 20, WorldMemoryBudget()));
        /// <summary>
        /// Slot 0 maps to "dorterel-reborn.json", and slot 3 maps to "dorterel-slot-3.json".
        /// </summary>
        string SelectedSavePath => Path.Combine(Application.persistentDataPath, saveSlot == 0 ? "dorterel-reborn.json" : "dorterel-slot-" + saveSlot + ".json");
        /// <summary>
        /// Looks for any storage candidate of `savePath` or of its ".autosave" sibling, so an
        /// autosave alone counts as available.
        /// </summary>
        bool SaveAvailable { get { foreach (var candidate in SaveStorage.Candidates(savePath, false)) if (File.Exists(candidate)) return true; foreach (var candidate in SaveStorage.Candidates(savePath + ".autosave", false)) if (File.Exists(candidate)) return true; return false; } }
        /// <summary>
        /// Runs once per `persistenceReady` cycle, so repeated calls never subscribe the quit
        /// handler twice.
        /// </summary>
        void InitializePersistence()
        {
            if (persistenceReady) return;
            persistenceReady = true;
            saveSlot = Mathf.Clamp(PlayerPrefs.GetInt("dorterel.save.slot", 0), 0, 4);
            int saved = PlayerPrefs.GetInt("dorterel.save.autosaveMinutes", 5);
            // Only 0, 2, 5, 10 or 15 minutes are accepted, and any other stored value becomes 5.
            // Zero turns autosave off in `TickSaveMaintenance`, and the first deadline then uses
            // one minute.
            autosaveMinutes = saved == 0 || saved == 2 || saved == 5 || saved == 10 || saved == 15 ? saved : 5;
            nextAutosaveAt = Time.realtimeSinceStartup + Math.Max(1, autosaveMinutes) * 60;
            Application.wantsToQuit += AllowPersistenceQuit;
        }
        /// <summary>
        /// Unsubscribes only when subscribed, and clears the flag so a later call to
        /// `InitializePersistence` subscribes again.
        /// </summary>
        void ShutdownPersistence() { if(persistenceReady) Application.wantsToQuit -= AllowPersistenceQuit; persistenceReady=false; }
        /// <summary>
        /// Vetoes the application quit while `SaveBusy` is true.
        /// </summary>
        bool AllowPersistenceQuit() { if(!SaveBusy) return true; Say("A save or load is still finishing. Please wait before quitting."); return false; }
        void TickSaveMaintenance()
        {
            if (!persistenceReady) InitializePersistence();
            // The autosave waits while any menu or overlay is open, while painting or dragging, or
            // while a save or load runs, as well as before `nextAutosaveAt`.
            if (autosaveMinutes == 0 || SaveBusy || loadingActive || !sessionStarted || world == null || menuRoot == null || menuRoot.activeSelf || settingsRoot != null || workshopRoot != null || conversationRoot != null || painting || dragGhost != null || Time.realtimeSinceStartup < nextAutosaveAt) return;
            RequestUniverseSave(null, true);
        }
        void RequestUniverseSave(System.Action afterSuccess = null, bool automatic = false)
        {
            // Automatic requests fail silently, and only manual ones explain the refusal.
            if (SaveBusy) { if (!automatic) Say("A save or load is already in progress."); return; }
            if (world == null || !sessionStarted || loadingActive) { if (!automatic) Say("Open a world before saving."); return; }
            InitializePersistence(); StartCoroutine(SaveUniverseRoutine(afterSuccess, automatic));
        }
        /// <summary>
        /// Only universe-level fields go into the header, with null empty rules written as
        /// `Rules.Empty()`. Planets are frozen separately.
        /// </summary>
        FrozenUniverseJson FreezeUniverseHeader(UniverseData source) => new FrozenUniverseJson { header = JsonUtility.ToJson(new FoundationSaveHeader { name = source.name, stars = source.stars, active = source.active, orbitalClock = source.orbitalClock, probability = source.probability, space061 = source.space061, emptyRules = source.emptyRules ?? Rules.Empty() }) };
        FrozenPlanetJson FreezePlanet(PlanetSlot slot)
        {
            // A slot whose `State()` is null cannot be saved, and the exception aborts the whole
            // save.
            var state = slot.State() ?? throw new InvalidDataException("Cannot save a planet that has not loaded.");
            // `CaptureResearch(false)` runs before serialization so its result is part of the
            // JSON.
            state.CaptureResearch(false);
            var setup = state.configuredPlanet && state.planetConditions != null ? state.planetConditions : slot.setup;
            return new FrozenPlanetJson { setup = JsonUtility.ToJson(setup), state = JsonUtility.ToJson(state) };
        }
        /// <summary>
        /// Throws instead of reporting through `Say`, so callers must handle the failure.
        /// `EnsureUniverse` and `CapturePlanet` run before the header is frozen. Every planet is
        /// frozen before anything is written, so one unloaded planet stops the write entirely.
        /// </summary>
        void WriteUniverseSaveSafely()
        {
            if (SaveBusy || SimulationWorkPending) throw new InvalidOperationException("Wait for the current simulation step or save to finish.");
            EnsureUniverse(); CapturePlanet(); var frozen = FreezeUniverseHeader(universe);
            foreach (var slot in universe.planets) frozen.planets.Add(FreezePlanet(slot));
            SaveStorage.Write(savePath, frozen.Write, PersistenceByteLimit());
        }
        void BeginStoredLoad(bool backupsOnly = false, bool autosave = false)
        {
            if (SaveBusy || loadingActive) { Say("A save or load is already in progress."); return; }
            InitializePersistence(); StartCoroutine(LoadStoredRoutine(backupsOnly, autosave));
        }
        /// <summary>
        /// Uses the active slot's runtime as the new world. With `active` at -1 it builds an empty
        /// starless or starred world from the universe name, star count and empty rules.
        /// </summary>
        void InstallLoadedUniverse(UniverseData staged)
        {
            var stagedWorld = staged.active >= 0 ? staged.planets[staged.active].runtime : new WorldState { title = staged.name, hasStar = staged.stars > 0, rules = staged.emptyRules ?? Rules.Empty() };
            InstallLoadedState(staged, stagedWorld, staged.active >= 0);
        }
        /// <summary>
        /// A legacy world has no universe, and it opens on the surface only when it has a planet.
        /// </summary>
        void InstallLoadedLegacyWorld(WorldState staged) => InstallLoadedState(null, staged, staged.hasPlanet);
        /// <summary>
        /// Saves the current universe, world, session, pause, speed and both edit histories before
        /// swapping in the staged state. If the swap or view reset throws, everything is restored,
        /// the scheduler is reset and the previous view or the menu is reopened. Then the original
        /// exception is rethrown. A failure during that restore is only logged, so the first error
        /// still reaches the caller.
        /// </summary>
        void InstallLoadedState(UniverseData stagedUniverse, WorldState stagedWorld, bool onSurface)
        {
            EndStroke(); HideGhost();
            UniverseData previousUniverse = universe; WorldState previousWorld = world; bool previousSurface = surface, previousSession = sessionStarted, previousPaused = paused; float previousSpeed = speed;
            var previousUndo = new List<WorldEditCheckpoint>(undo); var previousRedo = new List<WorldEditCheckpoint>(redo);
            // The star flag is taken from the universe's star count whenever a universe is
            // installed.
            try { universe = stagedUniverse; world = stagedWorld; if (universe != null) world.hasStar = universe.stars > 0; ResetSimulationScheduler(); ResetUniverseView(onSurface); }
            catch { universe = previousUniverse; world = previousWorld; sessionStarted = previousSession; paused = previousPaused; speed = previousSpeed; undo.Clear(); undo.AddRange(previousUndo); redo.Clear(); redo.AddRange(previousRedo); ResetSimulationScheduler(); try { if (previousWorld != null && previousSession) Enter(previousSurface); else ShowMenu(); } catch (Exception restoreError) { Debug.LogException(restoreError); } throw; }
        }
        /// <summary>
        /// Wraps and truncates text, best-fitting between `min` and `max` starting from `max`, and
        /// then applies `ExperienceText061.ConfigureFit` with the same bounds.
        /// </summary>
        static void FitLine(Text t, int min, int max) { t.horizontalOverflow = HorizontalWrapMode.Wrap; t.verticalOverflow = VerticalWrapMode.Truncate; t.resizeTextForBestFit = true; t.resizeTextMinSize = min; t.resizeTextMaxSize = max; t.fontSize = max; ExperienceText061.ConfigureFit(t, min, max); }

        /// <summary>
        /// Returns false while settings, conversation, species, research, quick menu or rule panels
        /// are open, or while an `InputField` holds the selection.
        /// </summary>
        bool WorldKeysAllowed() { var selected = EventSystem.current; return settingsRoot == null && conversationRoot == null && (selected == null || selected.currentSelectedGameObject == null || selected.currentSelectedGameObject.GetComponent<InputField>() == null) && speciesBrowser == null && researchRoot == null && (quickMenu == null || !quickMenu.activeSelf) && (ruleRoot == null || !ruleRoot.activeSelf); }
        static bool SingleCellTool(Tool t) => WorldState.DisasterTool(t)||t==Tool.HorseCarriage||WorldState.IsBuildingTool(t)||t==Tool.Hut||t==Tool.Heal||t==Tool.Lightning||t==Tool.Erase||t==Tool.Food||t==Tool.Rain||t==Tool.Snowfall||t==Tool.Sunshine;
        Tool[] PowerPage() => DockCategories.Page(PowerCatalog.Tools(powerGroup), powersPage);
        void PowerPager()
        {
            int pages=DockCategories.PageCount(PowerCatalog.Tools(powerGroup).Length);
            // Paging wraps in both directions. With 3 pages, going back from page 0 gives
            // (0+3-1)%3 = 2. Changing page resets the tool to `Inspect` and rebuilds the row.
            B(toolRow,"Previous powers","<",1410,0,53,44,()=>{powersPage=(powersPage+pages-1)%pages;SelectTool(Tool.Inspect);RebuildTools();},accent,17);
            B(toolRow,"Next powers",">",1482,0,53,44,()=>{powersPage=(powersPage+1)%pages;SelectTool(Tool.Inspect);RebuildTools();},accent,17);
            TextAt(toolRow,(powersPage+1)+" / "+pages,13,ink,1410,50,125,30,TextAnchor.MiddleCenter);
        }
        string PowerHint(Tool t) { var definition=PowerCatalog.Get(t); return definition?.hint??"Click or drag to apply"; }
        /// <summary>
        /// Drops a sphere from 4 units left and 9 up onto the cell over 0.32 seconds of unscaled
        /// time, so pausing does not freeze it. At 0.16 seconds it is halfway down. If the rock is
        /// destroyed mid-flight, the flash and pulse never happen.
        /// </summary>
        IEnumerator MeteorVisual(int c)
        {
            if (landscape == null) yield break;
            var ground = new Vector3(world.GridX(c), world.Height(c) + .3f, world.GridZ(c));
            var rock = Sphere(landscape, "Meteor", ground + new Vector3(-4, 9, 0), .75f, C(171, 83, 42));
            for (float elapsed = 0; rock != null && elapsed < .32f; ) { elapsed += Time.unscaledDeltaTime; rock.transform.position = Vector3.Lerp(ground + new Vector3(-4, 9, 0), ground, Mathf.Clamp01(elapsed / .32f)); yield return null; }
            if (rock != null) { Destroy(rock); flash = .7f; Pulse(c); }
        }
        string PowerTitle(Tool t) { var definition=PowerCatalog.Get(t); return definition?.title??t.ToString(); }

        void LoadFoundationPreferences()
        {
            // The budget is clamped to 1–12 ms with a default of 6, and undo memory to 16–128 MiB
            // with a default of 64.
            simulationBudgetMilliseconds = Mathf.Clamp(PlayerPrefs.GetFloat("dorterel.performance.budget", 6), 1, 12);
            staggerDecisions = PlayerPrefs.GetInt("dorterel.performance.stagger", 1) != 0;
            showPerformanceStats = PlayerPrefs.GetInt("dorterel.performance.stats", 0) != 0;
            // This key's capitalization differs from the others, and `SaveFoundationPreferences`
            // must write the identical key.
            batchBackground062 = PlayerPrefs.GetInt("DorteRel.Background062", 1) != 0;
            undoMemoryMiB = Mathf.Clamp(PlayerPrefs.GetInt("dorterel.undo.mib", 64), 16, 128);
        }
        void SaveFoundationPreferences()
        {
            PlayerPrefs.SetFloat("dorterel.performance.budget", simulationBudgetMilliseconds);
            PlayerPrefs.SetInt("dorterel.performance.stagger", staggerDecisions ? 1 : 0);
            PlayerPrefs.SetInt("dorterel.performance.stats", showPerformanceStats ? 1 : 0);
            PlayerPrefs.SetInt("dorterel.undo.mib", undoMemoryMiB);
            PlayerPrefs.SetInt("DorteRel.Background062", batchBackground062 ? 1 : 0);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// `CloseVillageSettings` runs first, and again on Done, before `settingsRoot` is
        /// reassigned to the new overlay. Each toggle button calls this method again, rebuilding
        /// the panel so its label shows the new state.
        /// </summary>
        void OpenFoundationSettings()
        {
            CloseVillageSettings();
            EndStroke(); HideGhost(); ReleaseFreeLook();
            var overlay = Rect(ui, "Performance settings", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            settingsRoot = overlay.gameObject; AtlasArt(overlay,"A15_Screen_Dim_Overlay",true);
            var panel = Rect(overlay, "Performance panel", new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-410, -325), new Vector2(410, 325));
            AtlasArt(panel,"P04_Decorative_Parchment_Panel",true);
            TextAt(panel, "PERFORMANCE & EDITING", 29, ink, 28, 585, 600, 44, TextAnchor.MiddleLeft);
            B(panel, "Done", "Done", 664, 584, 128, 44, () => { SaveFoundationPreferences(); CloseVillageSettings(); }, accent, 18);
            TextAt(panel, "Simulation effort per frame", 20, ink, 28, 527, 700, 34, TextAnchor.MiddleLeft);
            // Slider changes are saved on every move, not only on Done.
            var effortSlider = ThemedSliderAt(panel, "Simulation effort", 34, 493, 600, 1, 12, simulationBudgetMilliseconds, value => { simulationBudgetMilliseconds = value; SaveFoundationPreferences(); }, false);
            var effortInput = ThemedNumberField(panel, "Effort value", 666, 476, 120, 34);
            DorteRelSliderTheme.BindNumber(effortSlider, effortInput, "0.0", 1f);
            TextAt(panel, "Higher effort advances busy worlds faster. Lower effort gives drawing and input more time.\nActual speed is shown beside the calendar; committed simulation ticks are never skipped.", 17, dim, 28, 401, 764, 64, TextAnchor.MiddleLeft);
            B(panel, "Decision scheduling", staggerDecisions ? "Routine decisions: staggered" : "Routine decisions: every tick", 28, 338, 764, 44, () => { staggerDecisions = !staggerDecisions; SaveFoundationPreferences(); OpenFoundationSettings(); }, card, 19);
            B(panel, "Background worlds", "Inactive worlds: " + (batchBackground062 ? "adaptive batches" : "full detail"), 28, 294, 764, 36, () => { batchBackground062 = !batchBackground062; SaveFoundationPreferences(); OpenFoundationSettings(); }, card, 17);
            B(panel, "Performance display", "Performance display: " + (showPerformanceStats ? "On" : "Off"), 28, 247, 764, 44, () => { showPerformanceStats = !showPerformanceStats; SaveFoundationPreferences(); OpenFoundationSettings(); }, card, 19);
            TextAt(panel, "Undo memory (MiB)", 18, ink, 28, 202, 300, 32, TextAnchor.MiddleLeft);
            // Undo memory is rounded to whole MiB, and the history is trimmed immediately to the
            // new limit.
            var undoSlider = ThemedSliderAt(panel, "Undo memory", 34, 171, 600, 16, 128, undoMemoryMiB, value => { undoMemoryMiB = Mathf.RoundToInt(value); TrimEditHistory(); SaveFoundationPreferences(); }, true);
            var undoInput = ThemedNumberField(panel, "Undo memory value", 666, 154, 120, 34);
            DorteRelSliderTheme.BindNumber(undoSlider, undoInput, "0", 1f);
            B(panel, "Graphics", "Graphics & display", 28, 85, 370, 46, () => { CloseVillageSettings(); OpenGraphicsOptions(); }, card, 19);
            B(panel,"Saves","Saves & recovery",422,85,370,46,() => {CloseVillageSettings();OpenSaveManager();},card,19);
            B(panel, "Diagnostics", "Export diagnostics", 28, 23, 370, 44, ExportFoundationDiagnostics, card, 18);
            B(panel,"Audio","Audio settings",422,23,370,44,() => {CloseVillageSettings();ToggleSound();},card,19);
        }

        /// <summary>
        /// Gathers frame time and the worst frame each frame, and refreshes the text at most every
        /// half second. Hiding the readout discards the samples, so showing it again does not
        /// average stale frames.
        /// </summary>
        void TickPerformanceDisplay()
        {
            frameSampleSeconds += Time.unscaledDeltaTime; frameSampleCount++; frameSampleWorst = Mathf.Max(frameSampleWorst, Time.unscaledDeltaTime*1000);
            bool visible = showPerformanceStats && ui != null && menuRoot != null && !menuRoot.activeSelf && !loadingActive;
            if (performanceReadout != null) performanceReadout.gameObject.SetActive(visible);
            if (!visible) { frameSampleSeconds = frameSampleWorst = 0; frameSampleCount = 0; return; }
            if (Time.unscaledTime < nextPerformanceReadout) return;
            // The label is built lazily at the first refresh, so during the first half-second
            // there is nothing to toggle.
            if (performanceReadout == null) {
                var panel=Rect(ui,"Performance readout",new Vector2(1,1),new Vector2(1,1),new Vector2(-340,-144),new Vector2(-14,-84));
                performanceReadout=Label(panel,"",14,Color.white,TextAnchor.MiddleRight);
                performanceReadout.rectTransform.anchorMin=Vector2.zero;performanceReadout.rectTransform.anchorMax=Vector2.one;
                performanceReadout.rectTransform.offsetMin=performanceReadout.rectTransform.offsetMax=Vector2.zero;performanceReadout.raycastTarget=false;
                performanceReadout.gameObject.AddComponent<Outline>().effectColor=new Color(0,0,0,.85f);
            }
            // Thirty frames sampled over 0.5 seconds give 30/0.5 = 60 FPS. The floor of 0.001
            // seconds prevents division by zero.
            nextPerformanceReadout=Time.unscaledTime+.5f;float fps=frameSampleCount/Mathf.Max(.001f,frameSampleSeconds);
            performanceReadout.text = fps.ToString("0") + " FPS  |  peak " + frameSampleWorst.ToString("0.0") + " ms\n" + SimulationRateLabel + "  |  simulation " + lastSimulationMilliseconds.ToString("0.0") + " ms\nDetail " + DetailedVisibleLife + "  |  simple " + ProxyVisibleLife + "  |  cached " + CachedActorModels;
            frameSampleSeconds = frameSampleWorst = 0; frameSampleCount = 0;
        }
        void ExportFoundationDiagnostics()
        {
            // Overwrites one text file in `persistentDataPath`, and any exception is shown through
            // `Say` instead of propagating.
            try { string path=Path.Combine(Application.persistentDataPath,"DorteRel-diagnostics.txt"); File.WriteAllText(path,"DorteRel 0.63.1\nUnity "+Application.unityVersion+"\nCPU: "+SystemInfo.processorType+"\nGPU: "+SystemInfo.graphicsDeviceName+"\nRAM MiB: "+SystemInfo.systemMemorySize+"\nResolution: "+Screen.width+" x "+Screen.height+"\nRequested speed: "+speed+"\nAchieved speed: "+achievedSimulationSpeed+"\nLatest simulation work ms: "+lastSimulationMilliseconds+"\nLargest work slice ms: "+largestSimulationSlice+"\nCompleted ticks: "+completedSimulationTicks+"\nUnserved requested seconds: "+requestedTimeThrottled+"\nWorld side: "+world.GridSize+"\nPopulation: "+world.life.Count+"\nStructures: "+world.huts.Count+"\nPlanets: "+(universe==null?1:universe.planets.Count)+"\nManaged bytes: "+GC.GetTotalMemory(false)+"\nLast simulation error: "+(simulationError??"None")+"\nInstantaneous diagnostics; not a controlled FPS benchmark.\n"); Say("Diagnostics exported to "+path); }
            catch(Exception e){Say("Could not export diagnostics: "+e.Message);}
        }

        /// <summary>
        /// Multiplies the master volume at index 0 by the bus volume, giving 0.8 × 0.5 = 0.4.
        /// Muting forces 0.
        /// </summary>
        float AudioGain(int bus) => soundOn ? audioVolumes[0] * audioVolumes[bus] : 0;
        /// <summary>
        /// Sources are children of this object, non-spatial and silent until a volume is applied.
        /// </summary>
        AudioSource NewAudioSource(string name, bool loop)
        {
            var child = new GameObject(name); child.transform.SetParent(transform,false);
            var source = child.AddComponent<AudioSource>(); source.playOnAwake=false; source.loop=loop; source.spatialBlend=0; source.dopplerLevel=0; source.volume=0;
            return source;
        }
        AudioClip AudioAsset(string path)
        {
            if(ProceduralAudioAsset061(path,out var clip))return clip;
            // Procedural clips are checked before the cache. A null result is cached too, so a
            // missing clip logs its warning only once per path.
            if(!soundClips.TryGetValue(path,out clip)){clip=CraftedSound(path)??Resources.Load<AudioClip>("Audio/"+path);soundClips[path]=clip;if(clip==null)Debug.LogWarning("Missing DorteRel audio: "+path);}
            return clip;
        }
        void SetupSound()
        {
            // An `AudioListener` is added to the camera only when none exists in the scene.
            if(FindAnyObjectByType<AudioListener>()==null)cam.gameObject.AddComponent<AudioListener>();
            soundOn=PlayerPrefs.GetInt("dorterel.sound",1)!=0;
            // Each stored volume goes through `ImmersionMath061.Clamp` to 0–1, with the current
            // value as its last argument.
            for(int i=0;i<audioVolumes.Length;i++) audioVolumes[i]=ImmersionMath061.Clamp(PlayerPrefs.GetFloat("dorterel.audio."+i,audioVolumes[i]),0,1,audioVolumes[i]);
            for(int i=0;i<2;i++) musicSources[i]=NewAudioSource("Score "+i,true);
            for(int i=0;i<AmbientNames.Length;i++) ambienceSources[i]=NewAudioSource("Ambience "+AmbientNames[i],true);
            for(int i=0;i<SoundVoiceLimit;i++) effectSources[i]=NewAudioSource("Effect voice "+i,false);
        }
        void SaveAudioPreferences()
        {
            // The keys match those read in `SetupSound`.
            PlayerPrefs.SetInt("dorterel.sound", soundOn ? 1 : 0);
            for(int i=0;i<audioVolumes.Length;i++) PlayerPrefs.SetFloat("dorterel.audio."+i,audioVolumes[i]);
            PlayerPrefs.Save();
        }
    }
}
