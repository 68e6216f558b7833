/*
 * Two coroutines hold the simulation behind a loading screen: one waits for pending simulation
 * work and then applies an undo or redo, and the other waits the same way, captures every planet's
 * state and writes the universe to disk on a background task while polling its progress each
 * frame. Both raise simulationSnapshotRequested while they run and reset their flags in finally
 * blocks, so the flags and the loading screen are released even when an exception escapes. Saving
 * reschedules the next autosave whether it succeeds or fails. Small value types for clouds,
 * lights, biomes and train smoke close the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        private IEnumerator RestoreEdit(bool forward)
        {
            // The earlier snapshot flag is kept so the finally block restores it instead of simply
            // clearing it.
            bool was = simulationSnapshotRequested; persistenceLoading = true;
            simulationSnapshotRequested = true; paused = true;
            try
            {
                MakeLoadingScreen("Finishing the current simulation tick", false);
                // Checks once per frame with no time limit.
                while (SimulationWorkPending) { yield return null; }
                loadingStage.text = forward ? "Restoring your next edit" : "Restoring your previous edit";
                // One frame passes so the new stage text is drawn before the restore runs on the
                // main thread.
                yield return null;
                // A failed restore is logged and reported, and the finally block still closes the
                // loading screen.
                try { ApplyEditRestore(forward); } catch (Exception exception) { Debug.LogException(exception); Say("The edit could not be restored: " + exception.Message); }
            }
            finally
            {
                simulationSnapshotRequested = was; persistenceLoading = false; FinishLoadingScreen();
            }
        }

        private IEnumerator SaveUniverseRoutine(Action afterSuccess, bool automatic)
        {
            saveBusy = true; simulationSnapshotRequested = true;
            // Errors are stored in failure because C# forbids yield return inside a try that has a
            // catch. preparedOnce makes sure the finally block closes only a loading screen this
            // routine opened.
            bool preparedOnce = false; Exception failure = null;
            UniverseData source = null;
            var progress = new ChunkedSaveProgress062();
            // With savePath "slot1", an autosave writes "slot1.autosave" and a manual save writes
            // "slot1".
            string destination = savePath + (automatic ? ".autosave" : "");
            try
            {
                while (SimulationWorkPending) { yield return null; }
                try
                {
                    if (!string.IsNullOrEmpty(simulationError)) throw new InvalidDataException("The last simulation tick did not complete. Export diagnostics and load a known-good backup before saving to a normal slot.");
                    CloseConversation(); preparedOnce = true;
                    MakeLoadingScreen(automatic ? "Preparing an autosave" : "Preparing your save", false);
                }
                catch (Exception exception) { failure = exception; }
                yield return null;
                try
                {
                    // A failure from the preparation step is rethrown here so that no capture or
                    // write starts.
                    if (failure != null) throw failure;
                    EnsureUniverse(); CapturePlanet(); source = universe;
                    // Every world must exist and be idle before its research is captured and the
                    // header is frozen.
                    foreach (PlanetSlot item in source.planets) { WorldState state = item.State(); if (state == null || state.IsStepping) throw new InvalidDataException("A world is not ready to save."); state.CaptureResearch(false); }
                    string header = FreezeUniverseHeader(source).header;
                    long byteLimit = PersistenceByteLimit();
                    fileWrite = Task.Run(() => Persistence.SaveCheckedIncremental(destination, header, source.planets, progress, byteLimit));
                }
                catch (Exception exception) { failure = exception; }
                // Checking failure first keeps fileWrite from being read when setup threw before
                // the task was assigned.
                while (failure == null && !fileWrite.IsCompleted)
                {
                    if (loadingStage != null) loadingStage.text = "Saving world " + progress.Planet + " of " + source.planets.Count + " · " + progress.Records.ToString("N0") + " records";
                    yield return null;
                }
                // GetResult rethrows the task's own exception rather than an AggregateException.
                if (failure == null) { try { fileWrite.GetAwaiter().GetResult(); } catch (Exception exception) { failure = exception; } }
            }
            finally
            {
                simulationSnapshotRequested = false; saveBusy = false; fileWrite = null; if (preparedOnce) FinishLoadingScreen();
                // With autosaveMinutes at 0 the next autosave is 60 seconds away. With 5 it is 300
                // seconds away.
                nextAutosaveAt = Time.realtimeSinceStartup + Math.Max(1, autosaveMinutes) * 60;
            }
            if (failure != null) { lastSaveMessage = (automatic ? "Autosave" : "Save") + " failed: " + failure.Message; Say(lastSaveMessage); Debug.LogException(failure); yield break; }
            if (!automatic && tutorialRoot061 != null && tutorialStep061 == 6) AdvanceTutorial061();
            lastSaveMessage = (automatic ? "Autosaved" : "Saved") + " at " + DateTime.Now.ToString("HH:mm:ss");
            // If universe was replaced during the save, the sound, message and afterSuccess
            // callback are skipped.
            if (ReferenceEquals(universe, source))
            {
                if (!automatic) PlayEffect("save", 4, 0.8f, 0f, 1f, 0.08f);
                Say(automatic ? "Autosave complete." : "Universe saved. Previous versions are kept as backups.");
                afterSuccess?.Invoke();
            }
        }

        private struct CloudPuff062 { public Vector3 position; public float width; public float height; public float distance; public Color color; }
        private struct LocalLightCandidate062 { public Vector3 position; public Color color; public float brightness; public float range; public float distance; }
        /// <summary>
        /// Values run from 0 for Coast to 11 for Barren, in declared order.
        /// </summary>
        private enum RegionalBiome : int { Coast, Dunes, Meadow, BirchGrove, TemperateWoodland, Taiga, Savannah, Wetland, Alpine, Rainforest, Volcanic, Barren }
        private struct TrainPuff062 { public Vector3 position; public float age; public float life; public float size; }
    }
}
