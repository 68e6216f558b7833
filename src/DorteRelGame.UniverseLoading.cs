/*
 * Two coroutines replace the running universe: one builds new planets a few milliseconds per frame
 * behind a loading screen, the other reads a saved universe or older single-world save from the
 * first usable disk copy. Both raise persistenceLoading and simulationSnapshotRequested, wait
 * until SimulationWorkPending clears, then show the loading screen. Their finally blocks lower
 * those flags, close the screen and push back the next autosave. The live universe and world are
 * replaced only by InstallLoadedUniverse or InstallLoadedLegacyWorld, so a failure or cancellation
 * before that call leaves them as they were. The outcome is reported with Say only after cleanup
 * has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DorteRel.Reborn {
    public partial class DorteRelGame : MonoBehaviour {
        /// <summary>
        /// Builds into a copy: the current universe plus one pending slot when addingPlanet,
        /// otherwise a copy of the requested plan. Three outcomes are tracked apart: cancelled,
        /// failure before install and postFailure after install. Each one selects the closing
        /// message.
        /// </summary>
        IEnumerator GenerateUniverseRoutine(UniverseData requested, bool empty, bool addingPlanet, Action after) {
            persistenceLoading = true;
            simulationSnapshotRequested = true;
            bool loadingShown = false;
            bool cancelled = false;
            bool universeInstalled = false;
            Exception failure = null;
            Exception postFailure = null;
            UniverseData installed = null;
            UniverseData sourceUniverse = null;
            WorldState sourceWorld = null;
            var slots = new List<PlanetSlot>();
            // Captured so that adding a planet can restore the pause state and speed after
            // install.
            bool pausedBefore = paused;
            float speedBefore = speed;
            try {
                // Escape is read only while waiting here; once building starts, cancellation comes
                // through loadingCancellationRequested.
                while (SimulationWorkPending) { if (Input.GetKeyDown(KeyCode.Escape)) { cancelled = true; break; } yield return null; }
                if (!cancelled) {
                    try {
                        CloseConversation();
                        loadingShown = true;
                        MakeLoadingScreen(addingPlanet ? "Preparing a new planet" : "Preparing your universe", true);
                        SetLoadingProgress(0f, addingPlanet ? "Preparing a new planet" : "Preparing your universe");
                        // Kept to compare by reference before install, so a session switched
                        // during creation is rejected.
                        sourceUniverse = universe;
                        sourceWorld = world;
                        if (addingPlanet) {
                            // Example: with 3 existing planets the new setup gets index 3, is
                            // appended, becomes active and is the only slot built.
                            installed = CopyCurrentUniverseSlots();
                            var setup = NewSetup(installed.planets.Count, installed.stars);
                            setup.map = 0;
                            setup.probability = CloneCreationValue(installed.probability);
                            var pendingSlot = new PlanetSlot { setup = setup };
                            installed.planets.Add(pendingSlot);
                            installed.active = installed.planets.Count - 1;
                            slots.Add(pendingSlot);
                        } else {
                            installed = CopyCreationPlan(requested, empty);
                            slots.AddRange(installed.planets);
                        }
                    } catch (Exception e) { failure = e; }
                    // Lets the loading screen draw before building starts; if setup threw, the
                    // build loop is skipped because failure is set.
                    yield return null;
                }
                var stopwatch = new Stopwatch();
                for (int index = 0; index < slots.Count && !cancelled && failure == null; index++) {
                    var slot = slots[index];
                    var build = new PlanetBuildProgress();
                    var enumerator = PlanetMaps.BuildIncremental(slot.setup, installed.stars > 0, build, 2048);
                    bool active = true;
                    try {
                        while (active && failure == null) {
                            if (loadingCancellationRequested) { cancelled = true; break; }
                            stopwatch.Restart();
                            // Steps the builder until it ends, reaches a phase boundary or uses 6
                            // ms; active turns false only when the enumerator is exhausted.
                            try { while ((active = enumerator.MoveNext()) && !build.PhaseBoundary && stopwatch.Elapsed.TotalMilliseconds < GenerationFrameBudgetMilliseconds) { } }
                            catch (Exception e) { failure = e; }
                            // Maps overall progress into 0.02 to 0.96. Example: 2 slots, index 1,
                            // Fraction 0.5 gives 0.02 + 0.94 × 1.5 / 2 = 0.725.
                            SetLoadingProgress(0.02f + 0.94f * (index + build.Fraction) / Math.Max(1, slots.Count),
                                "Planet " + (index + 1) + " of " + slots.Count + ": " + slot.setup.name + "\n" + build.Stage);
                            if (!active || failure != null) break;
                            yield return null;
                        }
                    } finally { (enumerator as IDisposable)?.Dispose(); }
                    if (cancelled || failure != null) break;
                    // A builder that ends without a Result counts as a failure, so no slot is
                    // installed without runtime data.
                    if (build.Result == null) failure = new InvalidOperationException("Planet generation did not finish.");
                    else { slot.runtime = build.Result; slot.snapshot = ""; }
                }
                // Catches a cancellation requested after the last slot finished but before
                // install.
                cancelled |= loadingCancellationRequested;

                if (!cancelled && failure == null) {
                    LockLoadingCompletion();
                    SetLoadingProgress(0.98f, "Preparing terrain and village visuals");
                    yield return null;
                    try {
                        // Throws inside the try, so this becomes failure and the message says the
                        // universe is unchanged.
                        if (sourceUniverse != universe || sourceWorld != world)
                            throw new InvalidOperationException("The active session changed during creation. Try again.");
                        if (addingPlanet) {
                            var added = installed.planets[installed.active];
                            // With a universe, a negative active index marks the first planet;
                            // with only a legacy world, hasPlanet decides. The first planet copies
                            // the current world's rules.
                            bool firstPlanet = sourceUniverse != null ? sourceUniverse.active < 0 : !sourceWorld.hasPlanet;
                            if (firstPlanet) added.runtime.rules = CloneCreationValue(sourceWorld.rules);
                            // Setup and runtime both receive the universe's probability object
                            // itself, not a clone.
                            added.setup.probability = installed.probability; added.runtime.probability = installed.probability;
                        }
                        else if (installed.active >= 0)
                            installed.emptyRules = installed.planets[installed.active].runtime.rules;
                        InstallLoadedUniverse(installed);
                        universeInstalled = true;
                        if (empty) creationProbability = null;
                        if (addingPlanet) { paused = pausedBefore; speed = speedBefore; UpdateHUD(); }
                    } catch (Exception e) {
                        // After install the session has already changed, so later errors go to
                        // postFailure and are not reported as an unchanged universe.
                        if (universeInstalled) postFailure = e; else failure = e;
                    }
                    if (universeInstalled) {
                        SetLoadingProgress(1f, "World ready");
                        try {
                            // Only on fresh creations of grids larger than 100 with
                            // autoLivingStart does the camera move to the first non-null person,
                            // at zoom 24.
                            if (!addingPlanet && world.GridSize > 100 && world.planetConditions != null &&
                                world.planetConditions.autoLivingStart && world.life.Count > 0) {
                                // Falls back to life[0] when every entry is null; any exception
                                // here is caught as postFailure.
                                Person start = world.life.Find(person => person != null) ?? world.life[0];
                                focus = new Vector3(start.x, 0f, start.z); zoom = 24f;
                                UpdateCamera(); SyncScene();
                            }
                            Say(addingPlanet ? "Planet created." : (installed.active < 0 ? "Create stars and planets from the space view." : "Your universe is ready. Use Space to switch worlds."));
                            if (after != null) after();
                        } catch (Exception e) { postFailure = e; }
                        yield return null;
                    }
                }
            } finally {
                // Runs on every exit from the try, so the flags and loading screen are restored
                // whatever the outcome.
                simulationSnapshotRequested = false; persistenceLoading = false;
                if (loadingShown) FinishLoadingScreen();
                // Pushes autosave back by at least one minute; an autosaveMinutes of 0 still gives
                // 60 seconds.
                nextAutosaveAt = Time.realtimeSinceStartup + Math.Max(1, autosaveMinutes) * 60;
            }
            if (cancelled) Say("Creation cancelled. Your current universe is unchanged.");
            else if (failure != null) { Debug.LogException(failure); Say("Creation failed: " + failure.Message + " Your current universe is unchanged."); }
            else if (postFailure != null) { Debug.LogException(postFailure); Say("The world was created, but its starting view could not be completed. Reopen the planet to refresh it."); }
        }

        /// <summary>
        /// Gathers candidate files, reads each on the thread pool and installs the first that
        /// parses. There is no cancellation here.
        /// </summary>
        IEnumerator LoadStoredRoutine(bool backupsOnly, bool autosave) {
            persistenceLoading = true;
            simulationSnapshotRequested = true;
            bool loadingShown = false;
            bool loaded = false;
            string error = null;
            // Also compared with the source that loaded, to tell a direct restore from a recovery.
            string path = savePath + (autosave ? ".autosave" : "");
            string source = null;
            UniverseData loadedUniverse = null;
            WorldState loadedWorld = null;
            try {
                while (SimulationWorkPending) yield return null;
                CloseConversation();
                loadingShown = true;
                MakeLoadingScreen("Reading and checking your saved universe", false);
                yield return null;
                var candidates = new List<string>(SaveStorage.Candidates(path, backupsOnly));
                // Opening the main save also falls back to the autosave's candidates, after the
                // main ones.
                if (!autosave && !backupsOnly) candidates.AddRange(SaveStorage.Candidates(savePath + ".autosave", false));
                foreach (string candidate in candidates) {
                    if (!File.Exists(candidate)) continue;
                    // Computed on the main thread before Task.Run; the lambda captures only the
                    // path and the limit.
                    long limit = PersistenceByteLimit();
                    var loadTask = Task.Run(() => SaveStorage.Read(candidate, limit));
                    while (!loadTask.IsCompleted) yield return null;
                    Exception readFailure = null;
                    try {
                        // GetResult rethrows the read's own exception rather than an
                        // AggregateException, so its Message is readable.
                        string payload = loadTask.GetAwaiter().GetResult();
                        // A root "planets" field marks a universe save; anything else is parsed as
                        // a legacy single world.
                        if (SaveStorage.HasRootField(payload, "planets")) loadedUniverse = SaveValidation.ReadUniverse(payload, WorldMemoryBudget());
                        else loadedWorld = SaveValidation.ReadLegacyWorld(payload, WorldMemoryBudget());
                        source = candidate;
                        loaded = true;
                    } catch (Exception e) { readFailure = e; }
                    if (loaded) break;
                    // Only the first error is kept, so the report describes the most preferred
                    // copy that failed.
                    if (error == null && readFailure != null) error = readFailure.Message;
                    if (loadingStage != null) loadingStage.text = "Checking a recovery copy";
                    yield return null;
                }
                if (loaded) {
                    try {
                        if (loadedUniverse != null) InstallLoadedUniverse(loadedUniverse); else InstallLoadedLegacyWorld(loadedWorld);
                    } catch (Exception e) { loaded = false; error = e.Message; Debug.LogException(e); }
                }
            } finally {
                simulationSnapshotRequested = false;
                persistenceLoading = false;
                if (loadingShown) FinishLoadingScreen();
                nextAutosaveAt = Time.realtimeSinceStartup + Math.Max(1, autosaveMinutes) * 60;
            }
            if (!loaded) Say(error != null ? "Open failed: " + error + " Your current world is unchanged." : "No saved world or recovery copy exists in this slot.");
            else Say(source == path ? "Universe restored." : "Recovered a valid backup: " + Path.GetFileName(source) + ". Save when ready.");
        }
    }
}
