/*
 * Runs the in-world camera controls and adds visual detail to the village. A toolbar's mode button
 * cycles the camera from Aerial to Village 3D to Free Roam and back. Each frame, the orbit-look
 * and free-roam ticks read the mouse and the bound keys to turn the orbit or move roamPosition.
 * ClampRoamPosition and EnsureRoamSafe061 keep that position inside the grid and out of blocked
 * space. Procedural helpers cache a rounded panel sprite and two foliage meshes, and add trim
 * blocks to animals. Mouse-look locks and hides the cursor, so every exit path calls the matching
 * Release method: Escape, button release, focus loss, disable and mode change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame
    {
        /// <summary>
        /// Adds trim blocks to non-human animals, parented to the actor body and placed relative to
        /// its "Body" child. Nothing is added under economical graphics or when Head or Body is
        /// missing. Sheep get five tufts that alternate sides (even i at -0.16, odd at +0.16) and
        /// step along z by 0.13 from -0.26 to 0.26, each a shade darker.
        /// </summary>
        void DetailVillageAnimal(ActorView a, Person p)
        {
            if (economicalGraphics || p.species == Species.Human) return;
            Transform h = a.body.Find("Head");
            Transform b = a.body.Find("Body");
            if (h == null || b == null) return;
            if (p.species == Species.Sheep)
                for (int i = 0; i < 5; i++) Block(a.body, "Wool tuft", b.localPosition + new Vector3(i % 2 == 0 ? -0.16f : 0.16f, 0.2f, (i - 2) * 0.13f), new Vector3(0.27f, 0.2f, 0.29f), C(236 - i * 3, 230 - i * 3, 207 - i * 3));
            // Bibs sit 42% of the body depth forward and are sized from the body's scale, so they
            // follow each species' proportions.
            if (p.species == Species.Fox || p.species == Species.Wolf || p.species == Species.Bear)
                Block(a.body, "Chest bib", b.localPosition + new Vector3(0, -0.02f, b.localScale.z * 0.42f), new Vector3(b.localScale.x * 0.75f, b.localScale.y * 0.65f, 0.07f), C(213, 201, 170));
            // Three markings sit just past the body's -x half-width (0.51 of its scale) at z =
            // -0.25, 0 and 0.25.
            if (p.species == Species.Cow)
                for (int i = 0; i < 3; i++) Block(a.body, "Hide marking", b.localPosition + new Vector3(-b.localScale.x * 0.51f, 0.07f, (i - 1) * 0.25f), new Vector3(0.02f, 0.16f, 0.18f), C(88, 69, 53));
            // Only direct children of the body are scanned; the inset is local to each ear, so z
            // 0.51 puts it just in front of the ear's face.
            foreach (Transform ear in a.body) if (ear.name == "Ear") Block(ear, "Ear inset", new Vector3(0, 0, 0.51f), new Vector3(0.5f, 0.7f, 0.05f), C(190, 137, 119));
        }

        /// <summary>
        /// Builds the 32x32 soft-cornered white sprite once, then returns the cached one. For each
        /// pixel, cx and cy measure how far it lies outside the 8..23 core, and alpha is
        /// clamp01(8.5 - distance). Examples: x=0, y=16 gives distance 8 and alpha 0.5 along the
        /// outer edge; x=0, y=0 gives about 11.3 and is fully transparent.
        /// </summary>
        Sprite VillagePanel()
        {
            if (villagePanel) return villagePanel;
            Texture2D t = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = "DorteRel soft corner", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++)
            {
                float cx = Mathf.Max(8 - x, x - 23), cy = Mathf.Max(8 - y, y - 23);
                float radius = new Vector2(Mathf.Max(0, cx), Mathf.Max(0, cy)).magnitude;
                t.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(8.5f - radius)));
            }
            t.Apply();
            // The 10-pixel borders keep the rounded corners unscaled when the image is drawn as
            // Sliced.
            villagePanel = Sprite.Create(t, new Rect(0, 0, 32, 32), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect, new Vector4(10, 10, 10, 10));
            return villagePanel;
        }

        /// <summary>
        /// Returns false and leaves the image unchanged when it is null or the key matches none of
        /// the listed prefixes. An explicit tint wins. Otherwise wooden keys take precedence, then
        /// "Selected" or B04 (accent), then other P keys (panel), then card. So "P02" gives panel
        /// and "C08" gives card.
        /// </summary>
        bool VillageSkin(Image image, string key, Color? tint = null)
        {
            if ((!key.StartsWith("P") && !key.StartsWith("B") && !key.StartsWith("C08") && !key.StartsWith("C14") && !key.StartsWith("A02") && !key.StartsWith("A03") && !key.StartsWith("A13") && !key.StartsWith("A14")) || image == null) return false;
            image.sprite = VillagePanel(); image.type = Image.Type.Sliced;
            bool wooden = key.StartsWith("P01") || key.StartsWith("P03") || key.StartsWith("P07") || key.StartsWith("B03"), primary = key.Contains("Selected") || key.StartsWith("B04");
            image.color = tint ?? (wooden ? wood : primary ? accent : key.StartsWith("P") ? panel : card);
            return true;
        }

        /// <summary>
        /// Clearing overrideSprite lets the sliced skin show. The tint colours multiply the skin
        /// colour, so a white normal state keeps it unchanged. Targets that are not an Image are
        /// left alone.
        /// </summary>
        void VillageButton(Selectable button, string key)
        {
            Image image = button.targetGraphic as Image; if (image == null) return;
            image.overrideSprite = null; VillageSkin(image, key);
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock c = button.colors; c.normalColor = Color.white; c.highlightedColor = new Color(.88f,.97f,.92f); c.pressedColor = new Color(.7f,.86f,.76f); c.selectedColor = Color.white; c.disabledColor = new Color(.65f,.68f,.65f,.65f); c.fadeDuration = .1f; button.colors = c;
        }

        /// <summary>
        /// Builds the toolbar anchored top-left and hides it until RefreshExperience shows it.
        /// </summary>
        void SetupExperience()
        {
            RectTransform bar = Rect(ui, "Village controls", new Vector2(0, 1), new Vector2(0, 1), new Vector2(16, -145), new Vector2(804, -90));
            experienceBar = bar.gameObject; Fill(bar, wood);
            Button mode = B(bar, "Camera mode", "Aerial", 8, 7, 108, 41, ToggleVillageCamera, card, 15);
            cameraModeText = mode.GetComponentInChildren<Text>();
            // In free roam the arrow buttons shift roamPosition.y by 2 and re-clamp; otherwise
            // they swing the orbit by 30 degrees.
            B(bar, "Orbit left", "<", 122, 7, 40, 41, () => { if (freeRoam) { roamPosition.y -= 2; ClampRoamPosition(); } else orbitYaw -= 30; UpdateCamera(); }, card, 18);
            B(bar, "Orbit right", ">", 168, 7, 40, 41, () => { if (freeRoam) { roamPosition.y += 2; ClampRoamPosition(); } else orbitYaw += 30; UpdateCamera(); }, card, 18);
            // Tilt levels the roam view, or toggles the orbit pitch: below 45 it jumps to 60,
            // otherwise it drops to 28.
            B(bar, "Pitch", "Tilt", 214, 7, 70, 41, () => { if (freeRoam) roamPitch = 0; else orbitPitch = orbitPitch < 45 ? 60 : 28; UpdateCamera(); }, card, 15);
            B(bar, "Talk", "Talk", 290, 7, 100, 41, OpenConversation, accent, 16);
            B(bar, "Local AI", "AI setup", 396, 7, 128, 41, OpenAIHelp, card, 15);
            B(bar, "Settings", "Settings", 678, 7, 100, 41, OpenVillageSettings, card, 15);
            SetupVillageVoices(bar); experienceBar.SetActive(false);
        }

        /// <summary>
        /// The cinematic and both look captures are released first, so a locked cursor never
        /// carries into the next mode.
        /// </summary>
        void ToggleVillageCamera()
        {
            SetCinematic061(false);
            ReleaseFreeLook(); ReleaseVillageOrbitLook();
            if (!villageCamera) { villageCamera = true; freeRoam = false; }
            else if (!freeRoam) { freeRoam = true; BeginFreeRoam(); }
            else { freeRoam = false; villageCamera = false; }
            if (villageCamera && !freeRoam)
            {
                // Entering Village 3D centres on the selected person when they are still alive and
                // follows them, and limits zoom to 0.85..16.
                Person viewed = world.FindLivingPerson(selectedPerson); if (viewed != null) { focus = new Vector3(viewed.x, 0, viewed.z); follow = true; }
                zoom = Mathf.Clamp(zoom, .85f, 16);
            }
            cameraModeText.text = freeRoam ? "Free Roam" : villageCamera ? "Village 3D" : "Aerial"; UpdateCamera();
            if (freeRoam) Say(groundRoam061 ? "Ground walk: WASD moves relative to your view; right mouse looks; Q/E turns; Shift boosts; wheel adjusts speed." : "Flying camera: WASD follows your view; right mouse looks; Q/E changes altitude; Shift boosts; wheel adjusts speed.");
            else if (villageCamera) Say("Village 3D: WASD moves across the world; hold right mouse to orbit independently; wheel zooms.");
        }

        /// <summary>
        /// Does nothing unless orbit-look is active, so it can be called every frame.
        /// </summary>
        void ReleaseVillageOrbitLook() { if (!orbitLooking) return; orbitLooking = false; Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }
        void TickVillageOrbitLook()
        {
            // Leaving the surface, leaving Village 3D, entering free roam or losing camera input
            // all drop the look capture.
            if (!surface || !villageCamera || freeRoam || !CameraInputAllowed061()) { ReleaseVillageOrbitLook(); return; }
            // Right-click starts a look only with no tool selected, or in photo mode. The pointer
            // must be inside the viewport and off the toolbar, panels, overlays and dock toggle;
            // photo mode checks only its own controls. EndStroke stops any drawing stroke first.
            if (!orbitLooking && (photoMode061 || selected == Tool.None) && Input.GetMouseButtonDown(1) && !OverPhotoControls061()
                && (photoMode061 || (RectTransformUtility.RectangleContainsScreenPoint(viewport, Input.mousePosition, null) && !Blocking(experienceBar, Input.mousePosition) && !Blocking(inspectRoot, Input.mousePosition) && !Blocking(logRoot, Input.mousePosition) && !OverlayBlocksPointer063(Input.mousePosition) && !OverDockToggle(Input.mousePosition)))) { EndStroke(); orbitLooking = true; Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }
            if (orbitLooking)
            {
                // Yaw is unbounded, while pitch stays between 18 and 76 degrees; moving the mouse
                // up lowers the pitch.
                orbitYaw += Input.GetAxisRaw("Mouse X") * orbitLookSensitivity * cameraLook061; orbitPitch = Mathf.Clamp(orbitPitch - Input.GetAxisRaw("Mouse Y") * orbitLookSensitivity * cameraLook061, 18, 76);
                if (Input.GetMouseButtonUp(1) || Input.GetKeyDown(KeyCode.Escape)) ReleaseVillageOrbitLook();
            }
        }

        /// <summary>
        /// Returns false off the surface or outside Village 3D, leaving the camera to the caller's
        /// other path.
        /// </summary>
        bool UpdateVillageCamera()
        {
            if (!surface || !villageCamera) return false;
            UpdateImmersionCamera061(false);
            return true;
        }

        /// <summary>
        /// The toolbar shows only on the surface with the menu closed, no workshop open and photo
        /// mode off.
        /// </summary>
        void RefreshExperience() { if (experienceBar != null) experienceBar.SetActive(surface && !menuRoot.activeSelf && workshopRoot == null && !IsPhotoMode061); LayoutSidePanels063(); }

        /// <summary>
        /// Builds and caches an eight-sided low-poly mesh, either a tapering pine or a bulging
        /// crown. Each band between consecutive rings gives two triangles per side, and the caps
        /// fan to the centre. Vertices are not shared, so RecalculateNormals gives flat facets. A
        /// pine has 2 bands x 8 x 2 plus 16 cap triangles, which is 48 triangles and 144 vertices.
        /// </summary>
        Mesh VillageFoliage(bool pine)
        {
            // Side 8 lands on the same angle as side 0, which closes each ring.
            Vector3 Point(int side, float radius, float y) { float angle = side * Mathf.PI / 4; return new Vector3(Mathf.Cos(angle) * radius, y, Mathf.Sin(angle) * radius); }
            if (pine && villagePine) return villagePine; if (!pine && villageCrown) return villageCrown;
            var vertices = new List<Vector3>(); var triangles = new List<int>();
            void Triangle(Vector3 a, Vector3 b, Vector3 c) { int start = vertices.Count; vertices.Add(a); vertices.Add(b); vertices.Add(c); triangles.Add(start); triangles.Add(start + 1); triangles.Add(start + 2); }
            float[] y = pine ? new[] { -.5f, -.33f, .5f } : new[] { -.5f, -.18f, .22f, .5f };
            float[] radii = pine ? new[] { .44f, .5f, 0 } : new[] { .25f, .5f, .43f, .2f };
            for (int row = 0; row < y.Length - 1; row++) for (int side = 0; side < 8; side++)
                {
                    Vector3 first = Point(side, radii[row], y[row]), second = Point(side + 1, radii[row], y[row]), upperFirst = Point(side, radii[row + 1], y[row + 1]), upperSecond = Point(side + 1, radii[row + 1], y[row + 1]);
                    Triangle(first, upperFirst, upperSecond); Triangle(first, upperSecond, second);
                }
            for (int side = 0; side < 8; side++)
            {
                Triangle(new Vector3(0, y[0], 0), Point(side, radii[0], y[0]), Point(side + 1, radii[0], y[0]));
                // The top cap reverses the bottom cap's winding, so the two caps face opposite
                // ways.
                int last = y.Length - 1; Triangle(new Vector3(0, y[last], 0), Point(side + 1, radii[last], y[last]), Point(side, radii[last], y[last]));
            }
            Mesh mesh = new Mesh { name = pine ? "DorteRel folded pine" : "DorteRel carved canopy" };
            mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            if (pine) villagePine = mesh; else villageCrown = mesh;
            return mesh;
        }

        /// <summary>
        /// Starts roaming at the current focus, 0.62 above the terrain, facing the camera's yaw
        /// with a level pitch. Follow is switched off so it cannot pull focus back, and
        /// EnsureRoamSafe061 may still relocate the start.
        /// </summary>
        void BeginFreeRoam()
        {
            InitializeImmersion061();
            follow = false;
            float floor = world.Height(world.GridCell(focus.x, focus.z)) + 0.62f; roamPosition = new Vector3(focus.x, floor, focus.z);
            roamYaw = cam.transform.eulerAngles.y; roamPitch = 0; EnsureRoamSafe061(); cameraReady061 = false; EndStroke(); HideGhost();
        }

        /// <summary>
        /// held marks a look begun by holding right mouse, which TickFreeRoam releases on
        /// button-up. A look toggled by key stays on until toggled again or Escape.
        /// </summary>
        void CaptureFreeLook(bool held)
        {
            EndStroke(); freeLooking = true; holdFreeLook = held; Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false;
        }

        void ReleaseFreeLook()
        {
            if (!freeLooking) return; freeLooking = false; holdFreeLook = false; Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
        }

        /// <summary>
        /// Losing window focus unlocks the cursor so it is not trapped.
        /// </summary>
        void OnApplicationFocus(bool focused) { if (!focused) { ReleaseFreeLook(); ReleaseVillageOrbitLook(); } }

        void OnDisable()
        {
            ReleaseFreeLook(); ReleaseVillageOrbitLook();
            if (photoMode061) ExitPhotoModeNow061();
        }

        /// <summary>
        /// Runs each frame in free roam; without camera input it only releases the look.
        /// </summary>
        void TickFreeRoam()
        {
            bool keyboardFreeRoam = freeRoam && CameraInputAllowed061();
            if (!keyboardFreeRoam) { ReleaseFreeLook(); return; }
            if (Input.GetKeyDown(KeyCode.Escape) || (holdFreeLook && Input.GetMouseButtonUp(1))) ReleaseFreeLook();
            if (VillageKey("Mouse look")) { if (freeLooking) ReleaseFreeLook(); else CaptureFreeLook(false); }
            if (!freeLooking && (photoMode061 || selected == Tool.None) && Input.GetMouseButtonDown(1) && !OverPhotoControls061()
                && (photoMode061 || (RectTransformUtility.RectangleContainsScreenPoint(viewport, Input.mousePosition, null) && !Blocking(experienceBar, Input.mousePosition) && !Blocking(inspectRoot, Input.mousePosition) && !Blocking(logRoot, Input.mousePosition) && !OverlayBlocksPointer063(Input.mousePosition) && !OverDockToggle(Input.mousePosition)))) CaptureFreeLook(true);
            if (freeLooking)
            {
                // Yaw wraps to 0..360 and pitch stays within plus or minus 78 degrees.
                roamYaw = Mathf.Repeat(roamYaw + Input.GetAxisRaw("Mouse X") * roamLookSensitivity * cameraLook061, 360f);
                roamPitch = Mathf.Clamp(roamPitch - Input.GetAxisRaw("Mouse Y") * roamLookSensitivity * cameraLook061, -78f, 78f);
            }
            // Each axis is -1, 0 or 1 from the held bindings; opposite keys cancel.
            float dx = (VillageKey("Move right", true) ? 1f : 0) - (VillageKey("Move left", true) ? 1f : 0);
            float dz = (VillageKey("Move forward", true) ? 1f : 0) - (VillageKey("Move back", true) ? 1f : 0);
            float turn = (VillageKey("Orbit right", true) ? 1f : 0) - (VillageKey("Orbit left", true) ? 1f : 0);
            // Unscaled time keeps the camera moving while paused, and the 0.05 cap stops a long
            // frame from jumping far.
            float dt = Mathf.Min(Time.unscaledDeltaTime, .05f);
            // When walking, the orbit keys turn at 52 degrees per second; when flying, they become
            // the vertical component below.
            if (groundRoam061) roamYaw = Mathf.Repeat(roamYaw + turn * dt * 52f * cameraLook061, 360f);
            ImmersionMath061.RelativeMove(dx, dz, roamYaw, out float mx, out float mz);
            // The clamp keeps diagonal movement as fast as straight movement: input (1,0,1) is
            // scaled to length 1.
            Vector3 direction = Vector3.ClampMagnitude(new Vector3(mx, groundRoam061 ? 0 : turn, mz), 1f);
            float boost = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || BoundKey(experienceKeys061, "Fast movement", true) ? 2.25f : 1;
            RoamPoint061 moved = RoamMotion061.Move(roamSurface061, new RoamPoint061(roamPosition.x, roamPosition.y, roamPosition.z),
                direction.x * roamSpeed * boost * dt, direction.y * roamSpeed * boost * dt, direction.z * roamSpeed * boost * dt, groundRoam061);
            roamPosition = new Vector3(moved.x, moved.y, moved.z);
            // Focus tracks the roam x/z so systems centred on focus follow the camera.
            focus = new Vector3(roamPosition.x, 0, roamPosition.z); follow = false;
        }

        /// <summary>
        /// Holds x and z within 0..GridSize-1. When walking, y is pinned to the floor (terrain +
        /// 0.62). When flying, y is bounded by the floor and max(floor, 120).
        /// </summary>
        void ClampRoamPosition()
        {
            if (world == null) return;
            roamPosition.x = ImmersionMath061.Clamp(roamPosition.x, 0, world.GridSize - 1, 0); roamPosition.z = ImmersionMath061.Clamp(roamPosition.z, 0, world.GridSize - 1, 0);
            float floor = world.Height(world.GridCell(roamPosition.x, roamPosition.z)) + 0.62f;
            roamPosition.y = groundRoam061 ? floor : ImmersionMath061.Clamp(roamPosition.y, floor, Mathf.Max(floor, 120), floor);
        }

        void EnsureRoamSafe061()
        {
            InitializeImmersion061(); ClampRoamPosition();
            // Nothing moves when the current spot is clear at radius 0.16.
            if (!roamSurface061.Blocks(roamPosition.x, roamPosition.y, roamPosition.z, 0.16f, groundRoam061)) return;
            int cx = Mathf.RoundToInt(roamPosition.x), cz = Mathf.RoundToInt(roamPosition.z);
            // Searches square rings 1 to 12 around the rounded position, nearest first, checking
            // only each ring's border. Ring 1 tests the 8 neighbours and ring 2 tests 16. The
            // outermost grid cells are skipped.
            for (int ring = 1; ring <= 12; ring++) for (int dz = -ring; dz <= ring; dz++) for (int dx = -ring; dx <= ring; dx++) if (Mathf.Abs(dx) == ring || Mathf.Abs(dz) == ring)
                    {
                        int x = cx + dx, z = cz + dz;
                        if (x < 1 || z < 1 || x >= world.GridSize - 1 || z >= world.GridSize - 1) continue;
                        float floor = world.Height(world.GridId(x, z)) + 0.62f;
                        if (!roamSurface061.Blocks(x, floor, z, 0.16f, groundRoam061)) { roamPosition = new Vector3(x, floor, z); return; }
                    }
            // With no clear cell found, switches to flying at least 8 high and tells the player.
            groundRoam061 = false; roamPosition.y = Mathf.Max(roamPosition.y, 8f);
            Say("No walkable ground nearby. Flying camera is active; choose ground walking near a clear shore or path.");
        }
    }
}
