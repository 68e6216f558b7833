/*
 * Drives the game camera and the presentation layer around it, working as one part of the game
 * component. Each frame, UpdateImmersionCamera061 builds a target pose for the space, free-roam or
 * surface view and damps the camera toward it. Bookmarks, cinematic mode and photo mode all change
 * the shared focus, zoom, orbit and roam fields and then lean on that update. Photo capture runs
 * as a coroutine, and its pending flag holds back any exit request until it finishes. The actor
 * helpers record rest poses once, bind design parts to animation roles, and then turn action text
 * and species into flags and a gait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Works out a target position, rotation and orthographic size for the current view, then
        /// blends the camera toward it. Passing immediate skips both the once-per-frame guard and
        /// the smoothing.
        /// </summary>
        public void UpdateImmersionCamera061(bool immediate = false)
        {
            if (cam == null || world == null) return;
            InitializeImmersion061();
            // Several callers may request an update in the same frame, and only the first one
            // moves the camera.
            if (!immediate && cameraFrame061 == Time.frameCount) return;
            cameraFrame061 = Time.frameCount;
            // Space and the aerial surface view use an orthographic projection, and the village
            // view uses a perspective one.
            bool orthographic = !surface || !villageCamera;
            float desiredSize = zoom;
            Vector3 position;
            Vector3 lookTarget;
            Quaternion rotation;
            if (!surface)
            {
                cam.backgroundColor = new Color32(12, 19, 34, 255);
                // Without an override, the view widens with the system. For example, 2 stars and 5
                // planets give 8 + 4 + 4 = 16, which is above the floor of 14.
                desiredSize = spaceCameraOverride061 ? spaceCameraSize061 : universe == null ? 14f : Mathf.Max(14f, 8 + universe.stars * 2 + universe.planets.Count * 0.8f);
                position = spaceCameraOverride061 ? spaceCameraPosition061 : new Vector3(0, 15, -25);
                lookTarget = spaceCameraOverride061 ? spaceCameraTarget061 : Vector3.zero;
                rotation = Quaternion.LookRotation(lookTarget - position);
                cam.farClipPlane = Mathf.Max(300, desiredSize * 8);
            }
            else if (freeRoam)
            {
                orthographic = false;
                ClampRoamPosition();
                position = roamPosition;
                rotation = Quaternion.Euler(roamPitch, roamYaw, 0);
                cam.fieldOfView = 65;
                cam.farClipPlane = 350;
            }
            else
            {
                // The look target sits on the terrain height under the focus, raised 0.8 in the
                // village view so the camera aims a little above the ground.
                lookTarget = new Vector3(focus.x, world.Height(world.GridCell(focus.x, focus.z)) + (villageCamera ? 0.8f : 0f), focus.z);
                // The village camera orbits at zoom × 2.1 along its pitch and yaw. The aerial view
                // uses a fixed (0, 42, -33) offset that only scales up past zoom 24. At zoom 48,
                // for example, the offset becomes (0, 84, -66).
                position = villageCamera ? lookTarget + Quaternion.Euler(orbitPitch, orbitYaw, 0) * new Vector3(0, 0, -zoom * 2.1f) : lookTarget + Quaternion.Euler(0, orbitYaw, 0) * new Vector3(0, 42, -33) * Mathf.Max(1, zoom / 24);
                position = CameraTerrainClearance061(lookTarget, position);
                rotation = Quaternion.LookRotation(lookTarget - position);
                cam.fieldOfView = 46;
                cam.farClipPlane = Mathf.Max(300, zoom * 6);
            }
            // A change of projection is recorded here so that the blend below snaps instead of
            // interpolating across the switch.
            bool projectionChanged = cam.orthographic != orthographic; cam.orthographic = orthographic;
            cam.nearClipPlane = freeRoam ? 0.04f : 0.1f;
            // A smoothing setting of 0 gives a rate of 30, and a setting of 1 gives a rate of 4,
            // so higher settings follow more slowly.
            float smoothingRate = Mathf.Lerp(30f, 4f, cameraSmoothing061);
            // The frame delta is capped at 0.1 s, so a long hitch cannot produce one large damping
            // step.
            float delta = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            // The blend snaps fully on the first update, on a forced update, on a projection
            // change, under reduced motion, or when smoothing is effectively off.
            float alpha = (immediate || !cameraReady061 || projectionChanged || reducedMotion061 || cameraSmoothing061 <= 0.001f) ? 1f : ImmersionMath061.Damping(smoothingRate, delta);
            cam.transform.position = freeRoam ? position : Vector3.Lerp(cam.transform.position, position, alpha);
            if (surface && !freeRoam)
            {
                // Interpolating between two clear positions can still dip below a hill, so the
                // blended position is lifted to at least 0.35 above the ground under it.
                Vector3 camera = cam.transform.position; float ground = world.Height(world.GridCell(camera.x, camera.z)); camera.y = Mathf.Max(camera.y, ground + 0.35f); cam.transform.position = camera;
            }
            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, rotation, alpha);
            // The size is blended in every mode, so it is already settled if the projection turns
            // orthographic again.
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, desiredSize, alpha);
            cameraReady061 = true;
        }

        /// <summary>
        /// Walks 16 evenly spaced samples from the target out to the camera. Whenever a
        /// sample sits below the ground plus 0.45, the camera end is raised. Raising the end by d
        /// only lifts a sample at fraction a by d × a, so the shortfall is divided by a. For
        /// example, a 1-unit shortfall at a = 0.5 raises the camera by 2. Later samples are tested
        /// against the line as already raised, and samples outside the grid are skipped.
        /// </summary>
        Vector3 CameraTerrainClearance061(Vector3 target, Vector3 position)
        {
            for (int sample = 1; sample <= 16; sample++)
            {
                float a = sample / (float)16; Vector3 p = Vector3.Lerp(target, position, a);
                if (p.x < 0 || p.z < 0 || p.x >= world.GridSize || p.z >= world.GridSize) continue;
                float ground = world.Height(world.GridCell(p.x, p.z)) + 0.45f;
                if (ground > p.y) position.y += (ground - p.y) / a;
            }
            return position;
        }

        /// <summary>
        /// Enabling is refused off the surface, without a world, or under reduced motion, while
        /// disabling always goes through. Enabling forces the village camera, clamps zoom to 2–24,
        /// and makes sure the letterbox bars exist before they are shown.
        /// </summary>
        public void SetCinematic061(bool enabled)
        {
            if (enabled && (!surface || world == null || reducedMotion061)) return;
            cinematic061 = enabled;
            if (enabled) { ReleaseFreeLook(); freeRoam = false; villageCamera = true; zoom = Mathf.Clamp(zoom, 2f, 24f); EnsurePresentationCanvas061(); }
            if (cinemaTop061 != null) cinemaTop061.SetActive(enabled);
            if (cinemaBottom061 != null) cinemaBottom061.SetActive(enabled);
            if (cameraModeText != null) cameraModeText.text = enabled ? "Cinematic" : freeRoam ? "Free Roam" : villageCamera ? "Village 3D" : "Aerial";
        }

        /// <summary>
        /// Stores both the orbit state and the roam state, together with the world's seed, grid
        /// size and title. Recall can then reject a viewpoint taken in another world. The entry is
        /// kept in memory and also written to PlayerPrefs as JSON under a key that ends in the slot
        /// index. Messages number the slots from 1.
        /// </summary>
        public void SaveCameraBookmark061(int slot)
        {
            if (slot < 0 || slot >= cameraBookmarks061.Length || !surface || world == null) return;
            InitializeImmersion061();
            CameraBookmark061 bookmark = new CameraBookmark061 { valid = true, seed = world.seed, mapSize = world.GridSize, worldName = world.title, perspective = villageCamera, freeRoam = freeRoam, groundWalk = groundRoam061, x = focus.x, z = focus.z, zoom = zoom, yaw = orbitYaw, pitch = orbitPitch, roamX = roamPosition.x, roamY = roamPosition.y, roamZ = roamPosition.z, roamYaw = roamYaw, roamPitch = roamPitch };
            cameraBookmarks061[slot] = bookmark;
            PlayerPrefs.SetString("DorteRel.Immersion061.Bookmark" + slot, JsonUtility.ToJson(bookmark));
            PlayerPrefs.Save();
            Say("Saved viewpoint " + (slot + 1) + " for " + world.title + ".");
        }

        public bool RecallCameraBookmark061(int slot)
        {
            // Initialization runs before the bookmark array's length is read.
            InitializeImmersion061();
            if (slot < 0 || slot >= cameraBookmarks061.Length || !surface || world == null) return false;
            CameraBookmark061 b = cameraBookmarks061[slot];
            if (b == null || !b.valid) { Say("Viewpoint " + (slot + 1) + " is empty."); return false; }
            // All three identity fields must match. A world with the same title but a different
            // seed still refuses the viewpoint.
            if (b.seed != world.seed || b.mapSize != world.GridSize || b.worldName != world.title) { Say("That viewpoint belongs to " + b.worldName + ". Open that world to use it."); return false; }
            // Look grabs, cinematic mode and follow are all ended first, so nothing overrides the
            // restored pose on the next frame.
            ReleaseFreeLook(); ReleaseVillageOrbitLook(); SetCinematic061(false); follow = false;
            villageCamera = b.perspective; freeRoam = b.freeRoam; groundRoam061 = b.groundWalk;
            // Each stored value goes through ImmersionMath061.Clamp with its valid range, so a
            // stale or edited preference cannot place the camera off the grid.
            focus = new Vector3(ImmersionMath061.Clamp(b.x, 0f, world.GridSize - 1, 0f), 0, ImmersionMath061.Clamp(b.z, 0f, world.GridSize - 1, 0f));
            zoom = ImmersionMath061.Clamp(b.zoom, 0.85f, world.GridSize * .725f, 10f);
            orbitYaw = ImmersionMath061.Clamp(b.yaw, -360f, 360f, 0f);
            orbitPitch = ImmersionMath061.Clamp(b.pitch, 18f, 76f, 34f);
            roamPosition = new Vector3(ImmersionMath061.Clamp(b.roamX, 0f, world.GridSize - 1, 0f), ImmersionMath061.Clamp(b.roamY, 0f, 120f, RoamMotion061.EyeHeight), ImmersionMath061.Clamp(b.roamZ, 0f, world.GridSize - 1, 0f));
            roamYaw = ImmersionMath061.Clamp(b.roamYaw, -360f, 360f, 0f);
            roamPitch = ImmersionMath061.Clamp(b.roamPitch, -78f, 78f, 0f);
            if (freeRoam) EnsureRoamSafe061();
            if (cameraModeText != null) cameraModeText.text = freeRoam ? "Free Roam" : villageCamera ? "Village 3D" : "Aerial";
            // An immediate update jumps straight to the recalled view instead of gliding there.
            UpdateImmersionCamera061(true);
            return true;
        }

        /// <summary>
        /// Acts as a toggle. Entering is refused off the surface, while loading, or while the main
        /// menu is showing. Other panels and input grabs are closed first, so nothing stays
        /// interactive behind the hidden canvas.
        /// </summary>
        public void TogglePhotoMode061()
        {
            if (photoMode061) { ExitPhotoMode061(); return; }
            if (!surface || world == null || loadingActive || menuRoot == null || menuRoot.activeSelf) return;
            CloseConversation(); CloseVillageSettings(); CloseAudioSettings(); EndStroke(); HideGhost(); ReleaseFreeLook(); ReleaseVillageOrbitLook();
            // The world and the pause state are saved so that leaving can restore the pause, but
            // only if the same world is still loaded.
            photoWorld061 = world;
            photoWasPaused061 = paused;
            paused = true;
            photoMode061 = true;
            photoExitRequested061 = false;
            photoNotice061 = "";
            if (canvas != null) canvas.enabled = false;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            EnsurePresentationCanvas061();
            photoControls061.SetActive(true);
            presentationCanvas061.enabled = true;
        }

        /// <summary>
        /// During a capture the exit is only flagged, and the capture routine's finally block
        /// carries it out once the file work is done.
        /// </summary>
        public void ExitPhotoMode061()
        {
            if (capturePending061) { photoExitRequested061 = true; return; }
            ExitPhotoModeNow061();
        }

        void ExitPhotoModeNow061()
        {
            // Returning early makes repeated calls harmless, for example a deferred exit that
            // arrives after an immediate one.
            if (!photoMode061) return;
            photoMode061 = false;
            if (world == photoWorld061) paused = photoWasPaused061;
            photoWorld061 = null;
            ReleaseFreeLook(); ReleaseVillageOrbitLook();
            if (canvas != null) canvas.enabled = true;
            if (photoControls061 != null) photoControls061.SetActive(false);
            // The presentation canvas stays on after leaving only when cinematic bars still need
            // to show.
            if (presentationCanvas061 != null) presentationCanvas061.enabled = cinematic061;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Enters photo mode on demand. The second check is there because the toggle may refuse,
        /// for example while a menu is open. The file name uses a UTC timestamp down to
        /// milliseconds, so captures in the same second do not collide.
        /// </summary>
        public void CapturePhoto061()
        {
            if (capturePending061 || !surface || loadingActive) return;
            if (!photoMode061) TogglePhotoMode061();
            if (!photoMode061) return;
            string folder, path;
            try
            {
                folder = Path.Combine(Application.persistentDataPath, "Screenshots");
                Directory.CreateDirectory(folder);
                path = Path.Combine(folder, "DorteRel-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "Z.png");
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Say("Photo could not be saved: " + exception.Message);
                return;
            }
            StartCoroutine(CapturePhotoRoutine061(path));
        }

        IEnumerator CapturePhotoRoutine061(string path)
        {
            // The flag blocks new captures and defers exit requests until the finally block clears
            // it.
            capturePending061 = true;
            WorldState captureWorld = world;
            photoControls061.SetActive(false); // hide controls before the completed frame is read
            try
            {
                // Waiting for the end of the frame lets a frame render without the controls before
                // the screen is read.
                yield return new WaitForEndOfFrame();
                // The capture is abandoned if photo mode ended or another world was loaded during
                // the wait. The finally block still runs.
                if (!photoMode061 || captureWorld != world) yield break;
                bool submitted = false;
                try
                {
                    // The current presented backbuffer is captured directly, without supersampling.
                    ScreenCapture.CaptureScreenshot(path, 1);
                    submitted = true;
                }
                catch (Exception exception) { photoNotice061 = "Capture failed: " + exception.Message; Say(photoNotice061); }
                if (!submitted) yield break;
                // The file is written asynchronously; wait a short while for it
                // to appear instead of claiming success early.
                yield return new WaitForEndOfFrame();
                // Polls for up to 8 seconds of unscaled time, so the wait does not depend on
                // Time.timeScale.
                float deadline = Time.unscaledTime + 8f;
                while (!File.Exists(path) && Time.unscaledTime < deadline) yield return null;
                if (File.Exists(path))
                {
                    lastPhoto061 = path;
                    photoNotice061 = "Saved " + Path.GetFileName(path) + " · Screenshots folder";
                    Say("Photo saved: " + path);
                }
                else
                {
                    photoNotice061 = "Capture has not completed. Check the Screenshots folder.";
                    Say(photoNotice061);
                }
            }
            finally
            {
                // Runs on every exit path, including yield break. It shows the controls again only
                // if photo mode is still on, and then performs any exit that was deferred.
                capturePending061 = false;
                if (photoControls061 != null) photoControls061.SetActive(photoMode061);
                if (photoExitRequested061) { photoExitRequested061 = false; ExitPhotoModeNow061(); }
            }
        }

        bool OverPhotoControls061()
        {
            // A null camera is passed because the controls sit on a screen-space overlay canvas.
            return photoControls061 != null && photoControls061.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(photoControls061.GetComponent<RectTransform>(), Input.mousePosition, null);
        }

        void EnsurePresentationCanvas061()
        {
            // Built lazily, only once, and reused by both cinematic and photo mode.
            if (presentationCanvas061 != null) return;
            GameObject host = new GameObject("Immersion presentation", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            presentationCanvas061 = host.GetComponent<Canvas>();
            presentationCanvas061.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sorting order of 900 draws this canvas above the regular UI canvas.
            presentationCanvas061.sortingOrder = 900;
            CanvasScaler scaler = host.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1600, 900);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            RectTransform root = host.GetComponent<RectTransform>();
            // Each letterbox bar covers 7% of the screen height, one at the top and one at the
            // bottom, and neither blocks raycasts.
            RectTransform top = Rect(root, "Cinema upper frame", new Vector2(0f, 0.93f), Vector2.one, Vector2.zero, Vector2.zero);
            RectTransform bottom = Rect(root, "Cinema lower frame", Vector2.zero, new Vector2(1f, 0.07f), Vector2.zero, Vector2.zero);
            Fill(top, Color.black, true).raycastTarget = false;
            Fill(bottom, Color.black, true).raycastTarget = false;
            cinemaTop061 = top.gameObject; cinemaBottom061 = bottom.gameObject;
            cinemaTop061.SetActive(cinematic061); cinemaBottom061.SetActive(cinematic061);
            // The control strip is 1120 reference pixels wide, centered at the top, and reaches
            // from 12 to 96 pixels below the top edge.
            RectTransform controls = Rect(root, "Photo controls", new Vector2(.5f, 1f), new Vector2(.5f, 1f), new Vector2(-560, -96), new Vector2(560, -12));
            photoControls061 = controls.gameObject;
            Fill(controls, panel, true);
            photoStatus061 = TextAt(controls, "Photo mode", 17, ink, 15f, 45f, 1090f, 30f, TextAnchor.MiddleCenter);
            B(controls, "Capture photo", "Save PNG", 15, 7, 185, 36, CapturePhoto061, accent, 17);
            B(controls, "Photo camera", "Camera mode", 212, 7, 185, 36, ToggleVillageCamera, card, 17);
            B(controls, "Photo orbit", "Cinematic orbit", 409, 7, 200, 36, () => SetCinematic061(!cinematic061), card, 17);
            B(controls, "Photo bookmark", "Save viewpoint 1", 621, 7, 245, 36, () => SaveCameraBookmark061(0), card, 17);
            B(controls, "Exit photo", "Exit photo · Esc", 878, 7, 225, 36, ExitPhotoMode061, card, 17);
            // The strip starts visible only if photo mode is already active.
            photoControls061.SetActive(photoMode061);
        }

		/// <summary>
		/// Builds a full-screen dimmed overlay containing the settings panel. Any open village
		/// settings, conversation, stroke or ghost is cleared first. The overlay is stored in
		/// settingsRoot, and Done calls CloseVillageSettings.
		/// </summary>
		public void OpenImmersionSettings061()
		{
			InitializeImmersion061();
			if (photoMode061) ExitPhotoMode061();
			CloseVillageSettings(); CloseConversation(); EndStroke(); HideGhost();
			RectTransform overlay = Rect(ui, "Camera and immersion overlay", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			settingsRoot = overlay.gameObject;
			Fill(overlay, new Color(0, 0, 0, .68f), true);
			RectTransform p = Rect(overlay, "Camera and immersion", new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(-500, -386), new Vector2(500, 386));
			Fill(p, panel, true);
			TextAt(p, "CAMERA & IMMERSION", 28, ink, 24, 709, 780, 44);
			B(p, "Done", "Done", 838, 710, 138, 42, CloseVillageSettings, accent, 18);
			// Each slider takes a label, a vertical position, a range, a starting value and a
			// setter. Some setters go through properties instead of writing fields directly.
			Slider("Pan speed", 660, 0.25f, 3f, cameraPan061, (value) => { CameraPan061 = value; });
			Slider("Zoom sensitivity", 610, 0.25f, 3f, cameraZoom061, (value) => { CameraZoom061 = value; });
			Slider("Look sensitivity", 560, 0.2f, 3f, cameraLook061, (value) => { CameraLook061 = value; });
			Slider("Camera smoothing", 510, 0f, 1f, cameraSmoothing061, (value) => { cameraSmoothing061 = value; });
			Slider("Animation amount", 460, 0f, 1f, motionAmount061, (value) => { motionAmount061 = value; });
			Slider("Free roam speed", 410, 1f, 20f, roamSpeed, (value) => { roamSpeed = value; });
			Slider("Cinematic orbit speed", 360, 0.5f, 12f, cinematicSpeed061, (value) => { cinematicSpeed061 = value; });
			// Switching between walking and flying re-clamps the roam position right away when
			// free roam is active, so the camera never stays where walking is not allowed.
			B(p, "Ground walking", groundRoam061 ? "Free roam: ground walk" : "Free roam: flying camera", 28, 290, 300, 42, () => { groundRoam061 = !groundRoam061; DirtyImmersion061(); if (freeRoam) { ClampRoamPosition(); EnsureRoamSafe061(); } }, card, 17);
			// Recomputes every source's volume. Sources at indices below ambientSources061.Count
			// count as ambient. With procedural music on, ambient sources are weighted 0.1 and the
			// rest 0.25. With it off, the weights are 1 and 0.065. Each weight is multiplied by
			// the spatial volume (used only when spatial effects are on and the camera is ready)
			// and by the overall music volume.
			B(p, "Spatial sound", spatialAudio061 ? "Spatial effects: on" : "Spatial effects: off", 348, 290, 300, 42, () => { spatialAudio061 = !spatialAudio061; DirtyImmersion061(); if (spatialAudio061) InitializeSpatialAudio061(120); for (int index = 0; index < audioSources061.Count; index++) { float weight = proceduralMusic061 ? (index < ambientSources061.Count ? 0.1f : 0.25f) : (index < ambientSources061.Count ? 1f : 0.065f); audioSources061[index].volume = (spatialAudio061 && cameraReady061 ? SpatialVolumeFor061(audioSources061[index]) : 1f) * weight * overallMusicVolume061; } }, card, 17);
			// Saving the preference may fail with an IO or security error. That error is ignored,
			// so the toggle still takes effect for this session before UpdateAudio runs.
			B(p, "Procedural music", proceduralMusic061 ? "Procedural score: on" : "Procedural score: off", 668, 290, 300, 42, () => { proceduralMusic061 = !proceduralMusic061; try { PlayerPrefs.SetInt(ProceduralMusicKey061, proceduralMusic061 ? 1 : 0); PlayerPrefs.Save(); } catch (Exception exception) when (exception is IOException || exception is SecurityException) { } UpdateAudio(); }, card, 17);
			TextAt(p, "VIEWPOINTS · saved per world identity; five slots", 18, dim, 28, 245, 940, 34);
			for (int i = 0; i < 5; i++)
			{
				// The slot is copied to a local variable so that each button's lambda captures its
				// own index and not the final value of the loop variable.
				int slot = i;
				// The five pairs of buttons are spaced 192 reference pixels apart, starting at x =
				// 28.
				float x = 28 + i * 192;
				B(p, "Save viewpoint " + slot, "Save " + (slot + 1), x, 195, 180, 40, () => SaveCameraBookmark061(slot), card, 17);
				B(p, "Recall viewpoint " + slot, "Go to " + (slot + 1), x, 147, 180, 40, () => RecallCameraBookmark061(slot), card, 17);
			}
			B(p, "Cinematic", cinematic061 ? "Stop cinematic" : "Start cinematic", 28, 85, 300, 43, () => SetCinematic061(!cinematic061), card, 18);
			B(p, "Photo mode", "Photo mode", 348, 85, 300, 43, TogglePhotoMode061, accent, 18);
			B(p, "Audio controls", "Audio volumes", 668, 85, 300, 43, OpenAudioSettings061, card, 18);
			// The button labels above are computed once, when the overlay is built.
			TextAt(p, "Walking respects shores, terrain steps and building footprints. Flying camera can rise above structures.\nPhoto PNGs use the current display resolution. Reduced motion overrides animation and cinematic drift.", 15, dim, 28, 15, 940, 61);
			// A row: the label on the left and the slider centred on y; every change is saved.
			void Slider(string label, float y, float min, float max, float value, Action<float> set) { TextAt(p, label, 18, ink, 28, y - 19, 300, 38, TextAnchor.MiddleLeft); ThemedSliderAt(p, label, 340, y, 560, min, max, value, v => { set(v); DirtyImmersion061(); }); }
		}

		// The camera settings keep the ranges InitializeImmersion061 reads them with.
		float CameraPan061 { get { return cameraPan061; } set { cameraPan061 = ImmersionMath061.Clamp(value, 0.25f, 3f, 1f); } }
		float CameraZoom061 { get { return cameraZoom061; } set { cameraZoom061 = ImmersionMath061.Clamp(value, 0.25f, 3f, 1f); } }
		float CameraLook061 { get { return cameraLook061; } set { cameraLook061 = ImmersionMath061.Clamp(value, 0.2f, 3f, 1f); } }
		float overallMusicVolume061 { get { return AudioGain(1); } }
		// Sources that play in 3-D fade with their distance like world sounds; flat ones keep 1.
		float SpatialVolumeFor061(AudioSource source) { return source == null || source.spatialBlend < .5f ? 1f : LocalGain(source.transform.position.x, source.transform.position.z); }
		void InitializeSpatialAudio061(float maxDistance) { foreach (AudioSource source in audioSources061) { source.spatialBlend = 1; source.rolloffMode = AudioRolloffMode.Linear; source.maxDistance = maxDistance; } }
		// Clearing the poll time and the music hold makes the next TickAudio pick the score again.
		void UpdateAudio() { audioPollAt = 0; musicHoldUntil = 0; }
		void OpenAudioSettings061() { CloseVillageSettings(); if (audioSettings == null) ToggleSound(); }

		public int AnimatedActorsThisFrame061 { get; private set; }
		public int RetainedDeathModels061 { get { return retainedDeaths061; } }

		void InitializeActorPresentation061(ActorView actor)
		{
			// Rest poses are captured only once per actor, guarded by presentationRigged061.
			// Animation later rotates parts relative to these poses.
			if (actor == null || actor.body == null || actor.presentationRigged061) return;
			actor.presentationRigged061 = true;
			actor.bodyRestPosition061 = actor.body.localPosition;
			actor.bodyRestRotation061 = actor.body.localRotation;
			actor.headRest061 = actor.head == null ? Quaternion.identity : actor.head.localRotation;
			actor.tailRest061 = actor.tail == null ? Quaternion.identity : actor.tail.localRotation;
			for (int i = 0; i < actor.legs.Count; i++)
			{
				// The existing legRest list is reused and grown, so its indices stay aligned with
				// legs.
				if (i < actor.legRest.Count) actor.legRest[i] = actor.legs[i].localRotation;
				else actor.legRest.Add(actor.legs[i].localRotation);
			}
			actor.wingRest061 = new Quaternion[actor.wings.Count];
			for (int i = 0; i < actor.wings.Count; i++) actor.wingRest061[i] = actor.wings[i].localRotation;
			if (actor.actionLimbScales != null)
				for (int i = 0; i < actor.actionLimbScales.Length && i < actor.legs.Count; i++) actor.actionLimbScales[i] = actor.legs[i].localScale;
			if (actor.heldAxe != null)
			{
				// The axe head renderer is found through a child named "Stone head". If that child
				// is missing, axeHead061 is left unset.
				Transform head = actor.heldAxe.transform.Find("Stone head");
				if (head != null) actor.axeHead061 = head.GetComponent<Renderer>();
			}
			actor.lastPosePosition061 = actor.root.transform.position;
			actor.lastPose061 = Time.unscaledTime;
			// The gait phase is seeded from the actor's phase, wrapped into [0, 2π), so actors
			// start their strides out of step with each other.
			actor.gaitPhase061 = Mathf.Repeat(actor.phase, Mathf.PI * 2f);
		}

		/// <summary>
		/// Matches the design's visible, untargeted parts whose function can be animated to
		/// descendants named "Custom part: " plus the part's uid. Matches are deduplicated, and the
		/// selection is capped at 24. The results go into parallel arrays that share
		/// one index. An empty design returns early and leaves any earlier arrays in place.
		/// </summary>
		void BindFunctionalPresentation061(ActorView actor, LifeDesign design)
		{
			if (design == null || design.parts == null || design.parts.Count == 0) return;
			Transform[] descendants = actor.body.GetComponentsInChildren<Transform>(true);
			List<Transform> selected = new List<Transform>();
			List<LifePartFunction> roles = new List<LifePartFunction>();
			HashSet<Transform> seen = new HashSet<Transform>();
			foreach (LifePart part in design.parts)
			{
				if (selected.Count >= 24) break;
				if (part.hidden || !string.IsNullOrEmpty(part.target) || part.function == LifePartFunction.Decorative) continue;
				if (part.function != LifePartFunction.Leg && part.function != LifePartFunction.Wing && part.function != LifePartFunction.Eye && part.function != LifePartFunction.PlantMouth && part.function != LifePartFunction.MeatJaw && part.function != LifePartFunction.OmnivoreMouth) continue;
				Transform result = null;
				foreach (Transform candidate in descendants) if (candidate.name == "Custom part: " + part.uid) { result = candidate; break; }
				if (result == null || !seen.Add(result)) continue;
				bool insideLeg = false;
				// Parts nested under one of actor.legs are skipped, so those transforms just
				// follow the leg they hang from.
				foreach (Transform leg in actor.legs) if (result.IsChildOf(leg)) { insideLeg = true; break; }
				if (insideLeg) continue;
				selected.Add(result); roles.Add(part.function);
			}
			actor.functionalParts061 = selected.ToArray(); actor.functionalRoles061 = roles.ToArray();
			actor.functionalRest061 = new Quaternion[selected.Count]; actor.functionalScale061 = new Vector3[selected.Count];
			for (int i = 0; i < selected.Count; i++) { actor.functionalRest061[i] = selected[i].localRotation; actor.functionalScale061[i] = selected[i].localScale; }
		}

		/// <summary>
		/// Turns each bound part relative to its rest rotation. Legs swing ±20°. Wings swing ±34°
		/// in flight and ±9° otherwise, about the Z axis. Mouths chew ±5° at 7 rad/s while feeding.
		/// Every angle is scaled by motion, so motion 0 holds all parts at rest.
		/// </summary>
		void AnimateFunctionalParts061(ActorView actor, bool moving, bool feeding, float motion)
		{
			if (actor.functionalParts061 == null) return;
			// Eyes use a 4.3-second cycle offset by the actor's phase, so actors do not blink in
			// unison.
			float blinkCycle = Mathf.Repeat(actor.presentationClock061 + actor.phase, 4.3f);
			for (int index = 0; index < actor.functionalParts061.Length; index++)
			{
				Transform part = actor.functionalParts061[index]; if (part == null) continue;
				// Parts at odd indices run half a cycle out of step, so neighbouring legs or wings
				// alternate.
				float swing = Mathf.Sin(actor.gaitPhase061 + (index % 2) * Mathf.PI);
				LifePartFunction role = actor.functionalRoles061[index];
				float angle = role == LifePartFunction.Leg && moving ? swing * 20f : role == LifePartFunction.Wing && moving ? swing * (actor.presentedPerson061 != null && actor.presentedPerson061.movementMode062 == CreatureMovementMode062.Flight ? 34f : 9f) : feeding && (role == LifePartFunction.PlantMouth || role == LifePartFunction.MeatJaw || role == LifePartFunction.OmnivoreMouth) ? Mathf.Sin(actor.presentationClock061 * 7f) * 5f : 0f;
				part.localRotation = actor.functionalRest061[index] * (role == LifePartFunction.Wing ? Quaternion.Euler(0f, 0f, angle * motion) : Quaternion.Euler(angle * motion, 0f, 0f));
				// Eyes close to 25% height during the first 0.1 s of each cycle, and only while
				// motion is above zero.
				if (role == LifePartFunction.Eye) part.localScale = Vector3.Scale(actor.functionalScale061[index], new Vector3(1f, blinkCycle < 0.1f && motion > 0f ? 0.25f : 1f, 1f));
			}
		}
		/// <summary>
		/// A case-insensitive substring test, so "Sleeping" matches "sleep".
		/// </summary>
		static bool ContainsAction061(string action, string word) { return action.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0; }

		/// <summary>
		/// Recomputes the flags only when the action text changes, treating null as empty. The
		/// flags are independent of each other, so one action can set several of them.
		/// </summary>
		void ClassifyPresentedAction061(ActorView actor, Person p)
		{
			string action = p.action ?? "";
			if (actor.cachedAction061 == action) return;
			actor.cachedAction061 = action;
			actor.cachedGesture061 = WorldState.Gesture(action);
			actor.feeding061 = actor.cachedGesture061 == WorkGesture.Eat || actor.cachedGesture061 == WorkGesture.Drink || ContainsAction061(action, "browsing");
			actor.resting061 = ContainsAction061(action, "sleep") || ContainsAction061(action, "resting");
			actor.social061 = ContainsAction061(action, "talk") || ContainsAction061(action, "chat") || ContainsAction061(action, "social") || ContainsAction061(action, "visiting") || ContainsAction061(action, "conversation") || ContainsAction061(action, "greeting") || ContainsAction061(action, "shared") || ContainsAction061(action, "teaching") || ContainsAction061(action, "learning from");
			actor.playing061 = ContainsAction061(action, "playing");
			actor.grooming061 = ContainsAction061(action, "grooming") || ContainsAction061(action, "preening") || ContainsAction061(action, "sniffing");
		}

		/// <summary>
		/// Checks the cases in priority order. Listed aquatic species in water swim. Moving species
		/// that have a flight display glide, except custom designs. Then come the fixed species
		/// gaits, and finally the bird or quadruped default. A turtle on land therefore walks
		/// slowly, while in water it swims.
		/// </summary>
		public static PresentedGait061 PresentedGaitFor061(Species species, bool moving, bool water, bool custom)
		{
			bool aquatic = species == Species.Duck || species == Species.Goose || species == Species.Pelican || species == Species.Penguin || species == Species.Flamingo || species == Species.Hippopotamus || species == Species.Turtle || species == Species.Spinosaurus;
			if (water && aquatic) return PresentedGait061.Swimming;
			if (moving && !custom && WorldState.FlightDisplay(species)) return PresentedGait061.Gliding;
			if (species == Species.Human) return PresentedGait061.Human;
			if (species == Species.Rabbit) return PresentedGait061.Hop;
			if (species == Species.Turtle) return PresentedGait061.Slow;
			return WorldState.Bird(species) ? PresentedGait061.Bird : PresentedGait061.Quadruped;
		}

		/// <summary>
		/// Only Flight mode glides, and swimming requires both Swimming mode and water. Everything
		/// else falls back to the species rule, called with water false and custom set when
		/// designId is nonzero. A glide from that fallback becomes Bird, so flight shows only for
		/// creatures in Flight mode.
		/// </summary>
		public static PresentedGait061 PresentedGaitFor062(Person person, bool moving, bool water)
		{
			if (person.movementMode062 == CreatureMovementMode062.Flight) return PresentedGait061.Gliding;
			if (water && person.movementMode062 == CreatureMovementMode062.Swimming) return PresentedGait061.Swimming;
			PresentedGait061 fallback = PresentedGaitFor061(person.species, moving, false, person.designId != 0);
			return fallback == PresentedGait061.Gliding ? PresentedGait061.Bird : fallback;
		}

    }
}
