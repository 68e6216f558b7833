/*
 * Drives the presentation side of a running world. Lighting and sky colours follow the world's day
 * phase and weather. A water/land mask texture is built a slice at a time, rain or snow streaks
 * are rebuilt on a throttle near the view centre, and a seeded starfield with orbit rings is
 * generated. Most results go out through global shader properties or RenderSettings, so any shader
 * reading those names sees the latest values. The streak animation reads environmentClock061,
 * which the lighting step advances. The pause menu saves and restores the paused flag across open
 * and close, and inspector metrics store refresh closures in liveInspectorUpdates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Input = UnityEngine.Input;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// The presentation clock advances only on the surface while not paused, loading or behind
        /// menuRoot, so water and weather animation freeze under any overlay. Tint, night, wetness,
        /// sun and ambient colours are then published either way.
        /// </summary>
        void UpdateWorldLighting061()
        {
            if (world == null || cam == null) return;
            if (surface && !paused && !loadingActive && (menuRoot == null || !menuRoot.activeSelf))
            {
                // Frame time is capped at 0.1 s and speed at 2, so a hitch cannot jump the clock
                // by more than 0.2 times MotionIntensity061. For example, a 0.5 s stall at speed 3
                // advances it by 0.1 * 2 = 0.2 before that scaling.
                float deltaT = Mathf.Min(Time.unscaledDeltaTime, 0.1f) * Mathf.Min(speed, 2f) * MotionIntensity061;
                environmentClock061 += deltaT;
                // Wind travel uses the same step, so it freezes together with the clock.
                windTravel062 += SharedWind062 * deltaT;
            }
            // These globals are set on every call, even while the clock is frozen, so shaders keep
            // reading the last value.
            Shader.SetGlobalFloat("_SVPresentationTime", environmentClock061);
            Shader.SetGlobalFloat("_SVWaterTime", environmentClock061);
            Shader.SetGlobalFloat("_SVWorldActive", surface ? 1f : 0f);
            // Off the surface, fixed neutral lighting is applied and night and wetness are zeroed,
            // so no day-cycle state carries into other views.
            if (!surface)
            {
                Shader.SetGlobalColor("_DorteRelTint", Color.white);
                Shader.SetGlobalFloat("_SVNight", 0f);
                Shader.SetGlobalFloat("_SVWetness", 0f);
                if (worldSun != null) { worldSun.intensity = .86f; worldSun.color = new Color(1f,.94f,.84f); }
                RenderSettings.ambientSkyColor = new Color(.44f,.54f,.64f);
                RenderSettings.ambientEquatorColor = new Color(.36f,.42f,.35f);
                RenderSettings.ambientGroundColor = new Color(.26f,.28f,.22f);
                UpdateAtmosphere();
                return;
            }

            float dayFraction = world.DayPhase;
            // The sine of the phase shifted by a quarter peaks at phase 0.5 and bottoms at 0.
            // After scaling by 0.9, offsetting by 0.45 and clamping, daylight is 1 across a broad
            // midday band. Phase 0.25 gives sin 0, so daylight 0.45; phase 0.5 gives 1.35, clamped
            // to 1.
            float daylight = Mathf.Clamp01(Mathf.Sin((dayFraction - .25f) * Mathf.PI * 2f) * .9f + .45f);
            // Twilight peaks when daylight is near 0.5 and is zero at full day or full night:
            // daylight 0.45 gives (1 - 0.1) * 0.8 = 0.72, while daylight 1 gives 0.
            float twilight = Mathf.Clamp01((1f - Mathf.Abs(daylight * 2f - 1f)) * .8f);
            bool precipitation = world.weather != WeatherKind.Clear;
            Color lighting = Color.Lerp(new Color(.77f,.83f,.94f), Color.white, daylight);
            if (precipitation) lighting = Color.Lerp(lighting, new Color(.76f,.82f,.89f), .18f);
            // The flash decays toward zero at 4 per unscaled second, so a full flash fades within
            // a quarter second.
            flash = Mathf.MoveTowards(flash, 0f, Time.unscaledDeltaTime * 4f);
            lighting = Color.Lerp(lighting, Color.white, flash * MotionIntensity061);
            Shader.SetGlobalColor("_DorteRelTint", lighting);
            Shader.SetGlobalFloat("_SVNight", 1f - daylight);
            // Only rain wets surfaces; snow still dims the tint and the sun but leaves wetness at
            // zero.
            Shader.SetGlobalFloat("_SVWetness", world.weather == WeatherKind.Rain ? .7f : 0f);

            // The background is blended twice: first from night blue to day blue, then toward a
            // warm sunset colour weighted by twilight.
            cam.backgroundColor = Color.Lerp(new Color(.16f,.23f,.34f), new Color(.45f,.64f,.72f), daylight);
            cam.backgroundColor = Color.Lerp(cam.backgroundColor, new Color(.73f,.55f,.42f), twilight*.18f);
            if (worldSun != null)
            {
                // The sun holds a fixed orientation until daylight passes 0.06. It then blends
                // smoothly toward a rotation that tracks the day phase and reaches it fully at
                // daylight 0.35, so at night the light does not follow the phase angle.
                float rise = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.06f, .35f, daylight));
                worldSun.transform.rotation = Quaternion.Slerp(Quaternion.Euler(52f, 145f, 0f), Quaternion.Euler(dayFraction * 360f - 90f, -32f, 0f), rise);
                // Intensity runs from 0.4 at night to 1.05 at full day and is cut by 13% in any
                // non-clear weather.
                worldSun.intensity = Mathf.Lerp(.4f,1.05f,daylight) * (precipitation?.87f:1f);
                worldSun.color = Color.Lerp(new Color(.72f,.82f,1f), new Color(1f,.96f,.84f), daylight);
                worldSun.color = Color.Lerp(worldSun.color, new Color(1f,.65f,.38f), twilight*.45f);
            }
            RenderSettings.ambientSkyColor = Color.Lerp(new Color(.35f,.42f,.55f), new Color(.53f,.63f,.7f), daylight);
            RenderSettings.ambientEquatorColor = Color.Lerp(new Color(.3f,.34f,.4f), new Color(.4f,.46f,.37f), daylight);
            RenderSettings.ambientGroundColor = Color.Lerp(new Color(.24f,.27f,.31f), new Color(.3f,.29f,.24f), daylight);
            UpdateAtmosphere();
        }

        /// <summary>
        /// Builds the coast mask incrementally, 2048 samples per call, so the cost of a large grid
        /// spreads over several frames. coastBuildCursor061 is the next pixel index, or -1 once a
        /// build has been uploaded.
        /// </summary>
        void RefreshCoastMask061()
        {
            // The counter is reset first so it reads zero on calls that do no sampling.
            CoastSamplesThisFrame061 = 0;
            if (world == null || world.tiles == null) return;

            // The mask is the grid size capped at 256, so bigger grids are
            // downsampled.
            int resolution = Mathf.Min(256, world.GridSize);
            // A new texture is made when none exists, the resolution changed or another world is
            // loaded. The old texture is destroyed first, and sampling restarts from pixel 0.
            if (coastMask == null || coastMask.width != resolution || coastBuildWorld061 != world)
            {
                if (coastMask != null) Destroy(coastMask);
                coastMask = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false, true)
                {
                    name = "Coast mask", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear
                };
                coastPixels061 = new Color32[resolution * resolution];
                coastBuildWorld061 = world;
                coastBuildCursor061 = 0;
                // The revision is captured when a build starts, so edits made mid-build leave
                // coastRevision behind and trigger another pass later.
                coastBuildRevision061 = world.revision;
            }
            else if (coastBuildCursor061 < 0)
            {
                // After a finished build, a new pass starts only when the world revision has moved
                // and 5 seconds have passed since the last upload. Frequent edits therefore
                // refresh the mask at most every 5 seconds.
                if (coastRevision == world.revision || Time.unscaledTime < nextCoastRefresh) return;
                coastBuildCursor061 = 0;
                coastBuildRevision061 = world.revision;
            }

            // For example, a 256 by 256 mask holds 65536 pixels and takes 32 calls at 2048 each.
            int end = Mathf.Min(coastPixels061.Length, coastBuildCursor061 + 2048);
            while (coastBuildCursor061 < end)
            {
                int x = coastBuildCursor061 % resolution;
                int z = coastBuildCursor061 / resolution;
                // Each pixel samples the grid cell under its centre, clamped to the last cell.
                // With grid 300 and resolution 256, pixel 255 maps to 255.5 * 300 / 256 = 299.4,
                // so cell 299.
                int sampleX = Mathf.Min(world.GridSize - 1, (int)((x + .5f) * world.GridSize / resolution));
                int sampleZ = Mathf.Min(world.GridSize - 1, (int)((z + .5f) * world.GridSize / resolution));
                Tile tile = world.tiles[world.GridId(sampleX, sampleZ)];
                // Grass and missing tiles are land (red 0); every other ground type is written as
                // water (red 255).
                float water = tile == null || tile.ground == Ground.Grass ? 0f : 1f;
                coastPixels061[coastBuildCursor061] = new Color32((byte)(water * 255f), 0, 0, 255);
                CoastSamplesThisFrame061++;
                coastBuildCursor061++;
            }
            // The texture is uploaded only after the last pixel is written, so shaders never see a
            // half-built mask.
            if (coastBuildCursor061 < coastPixels061.Length) return;

            coastMask.SetPixels32(coastPixels061);
            // Applied without regenerating mipmaps and keeping the texture readable.
            coastMask.Apply(false, false);
            Shader.SetGlobalTexture("_SVCoastMap", coastMask);
            coastWorld = world;
            coastRevision = coastBuildRevision061;
            // The -1 cursor marks the build complete and routes later calls to the revision and
            // timer check.
            coastBuildCursor061 = -1;
            nextCoastRefresh = Time.unscaledTime + 5f;
        }

        /// <summary>
        /// Rebuilds a mesh of precipitation quads around the camera or focus at most every 1/30 s,
        /// or 1/15 s in economical mode. The object is created on first need and hidden whenever
        /// the weather is clear or the view is off the surface.
        /// </summary>
        void UpdateWeatherPresentation061()
        {
            // The world clock is published before any early exit, so shaders receive it even in
            // clear weather.
            Shader.SetGlobalFloat("_WorldClock", world == null ? 0f : world.time);
            if (!surface || world == null || landscape == null || world.weather == WeatherKind.Clear)
            {
                if (weatherObject != null) weatherObject.SetActive(false);
                return;
            }
            if (weatherObject == null)
            {
                weatherObject = new GameObject("Local weather streaks");
                weatherObject.transform.SetParent(landscape, false);
                weatherMesh = new Mesh { name = "Bounded local precipitation" };
                weatherMesh.MarkDynamic();
                weatherObject.AddComponent<MeshFilter>().sharedMesh = weatherMesh;
                weatherMat = new Material(Resources.Load<Shader>("LandscapeSurface"));
                // The material is added to materials alongside the other materials created here.
                materials.Add(weatherMat);
                MeshRenderer renderer = weatherObject.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = weatherMat;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }
            weatherObject.SetActive(true);
            // weatherFrame is the next allowed rebuild time; between rebuilds the previous mesh
            // stays on screen.
            if (Time.unscaledTime < weatherFrame) return;
            weatherFrame = Time.unscaledTime + (economicalGraphics ? .0666667f : .0333333f);
            SurfaceMesh streak = weatherGeometry061;
            // The shared weatherGeometry061 lists are cleared and reused instead of being
            // allocated each rebuild.
            streak.v.Clear(); streak.colors.Clear(); streak.tri.Clear(); streak.normals.Clear();
            bool snow = world.weather == WeatherKind.Snow;
            Vector3 center = freeRoam ? cam.transform.position : focus;
            // Streaks spread over a square of half-width period around the centre: 12 in free
            // roam, otherwise 1.2 times zoom clamped to 8..45.
            float period = freeRoam ? 12f : Mathf.Clamp(zoom * 1.2f, 8f, 45f);
            int desired = economicalGraphics ? 72 : graphicsDetail == 2 ? 200 : 144;
            float localPrecipitation = world.LocalPrecipitation061(world.GridCell(center.x, center.z));
            // The budget of 72, 144 or 200 streaks is scaled by local precipitation clamped to
            // 0..1. For example, 144 at 0.5 gives 72 streaks, and zero precipitation gives none.
            desired = Mathf.RoundToInt(desired * Mathf.Clamp01(localPrecipitation));
            Vector3 side = cam.transform.right * (snow ? .045f : .012f);
            for (int i = 0; i < desired; i++)
            {
                // Positions come from fixed multipliers wrapped into the square, so the layout is
                // the same on every rebuild and only height animates. For example, i = 3 with
                // period 10 gives Repeat(23.217, 20) - 10 = -6.783.
                float x = center.x + Mathf.Repeat(i * 7.739f, period * 2f) - period;
                float z = center.z + Mathf.Repeat(i * 13.113f, period * 2f) - period;
                // Streaks outside the grid are skipped, so fewer than desired are drawn near the
                // edges.
                if (x < 0 || z < 0 || x >= world.GridSize || z >= world.GridSize) continue;
                float ground = world.Height(world.GridCell(x, z));
                // Height cycles within 6 units above the ground, falling 5 per clock unit for rain
                // and 0.7 for snow, then wrapping back to the top.
                float y = ground + Mathf.Repeat(i * .317f - environmentClock061 * (snow ? .7f : 5f), 6f);
                float drift = snow ? Mathf.Sin(environmentClock061 + i) * .17f : 0f;
                Vector3 wind = SharedWind062;
                // The top is pushed downwind in proportion to its height above ground, so higher
                // streaks lean further.
                Vector3 top = new Vector3(x + drift, y, z) + wind * ((y - ground) * .14f);
                // Snow quads are short and follow the camera's up axis; rain quads reach half a
                // unit upward and tilt against the wind.
                Vector3 fall = snow ? cam.transform.up * .09f : Vector3.up * .5f - wind * .18f;
                streak.Quad(top - side, top + fall - side, top + fall + side, top + side,
                    snow ? C(236,242,238) : C(153,191,207));
            }
            // The mesh is cleared before new data is set, so a smaller vertex count cannot clash
            // with the old triangles.
            weatherMesh.Clear();
            weatherMesh.SetVertices(streak.v);
            weatherMesh.SetColors(streak.colors);
            weatherMesh.SetTriangles(streak.tri, 0);
            weatherMesh.SetNormals(streak.normals);
            weatherMesh.RecalculateBounds();
        }

        /// <summary>
        /// Builds the space-view decoration: 384 star quads batched into one mesh plus up to 32
        /// looping orbit lines. Nothing is created if the backdrop shader resource is missing.
        /// </summary>
        void DecorateCosmos061()
        {
            if (cosmos == null || universe == null) return;
            Shader mapShader = Resources.Load<Shader>("SpaceBackdrop061");
            if (mapShader == null) return;
            Material mat = new Material(mapShader);
            materials.Add(mat);
            SurfaceMesh stars = new SurfaceMesh();
            // The fixed seed yields the same starfield on every call.
            System.Random appearance = new System.Random(6105);
            for (int i = 0; i < 384; i++)
            {
                float longitude = (float)appearance.NextDouble() * Mathf.PI * 2f;
                // Latitude is drawn uniformly as a height in -1..1, and ring is the matching
                // horizontal radius, which spreads directions evenly over the sphere instead of
                // clustering them at the poles.
                float latitude = (float)appearance.NextDouble() * 2f - 1f;
                float ring = Mathf.Sqrt(Mathf.Max(0, 1f - latitude * latitude));
                Vector3 direction = new Vector3(Mathf.Cos(longitude) * ring, latitude, Mathf.Sin(longitude) * ring);
                // Stars sit on a shell 100 to 130 units out.
                Vector3 center = direction * (100f + (float)appearance.NextDouble() * 30f);
                // Near the poles the up vector is almost parallel to the direction, so right is
                // used as the reference to keep the cross product from collapsing.
                Vector3 a = Vector3.Cross(direction, Mathf.Abs(latitude) > .95f ? Vector3.right : Vector3.up).normalized;
                Vector3 b = Vector3.Cross(a, direction).normalized;
                float extent = .035f + (float)appearance.NextDouble() * .055f;
                // Every fifth star is warm, other multiples of three are blue and the rest are
                // pale. Star 15 is warm because the fifth check comes first.
                Color32 colour = i % 5 == 0 ? C(238,198,145) : i % 3 == 0 ? C(168,196,229) : C(209,221,230);
                stars.Quad(center - a*extent - b*extent, center - a*extent + b*extent, center + a*extent + b*extent, center + a*extent - b*extent, colour);
            }
            GameObject starObject = new GameObject("Batched distant stars");
            starObject.transform.SetParent(cosmos, false);
            Mesh starMesh = stars.Bake(); generatedMeshes.Add(starMesh);
            starObject.AddComponent<MeshFilter>().sharedMesh = starMesh;
            MeshRenderer renderer = starObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = mat; renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; renderer.receiveShadows = false;

            // At most 32 guides are drawn, however many planets exist.
            int planetGuides = Mathf.Min(32, universe.planets.Count);
            for (int p = 0; p < planetGuides; p++)
            {
                PlanetSetup setup = universe.planets[p].setup;
                // The star index is clamped to the valid range; with no stars, the ring centres on
                // the origin.
                Vector3 center = universe.stars > 0 ? StarPosition(Mathf.Clamp(setup.star, 0, universe.stars - 1)) : Vector3.zero;
                // The radius grows with orbit distance and list position, so planets on the same
                // star and orbit still get distinct rings. For example, orbitTenths 10 at p = 2
                // gives 3.5 + 1.7 + 0.9 = 6.1.
                float radius = 3.5f + setup.orbitTenths * .17f + p * .45f;
                GameObject guide = new GameObject("Planet orbit guide " + (p+1));
                guide.transform.SetParent(cosmos, false);
                LineRenderer line = guide.AddComponent<LineRenderer>();
                line.sharedMaterial = mat;
                // Points are local to the cosmos transform, and loop joins the 96-point circle
                // back to its start.
                line.useWorldSpace = false;
                line.loop = true;
                line.positionCount = 96;
                line.widthMultiplier = .018f;
                line.startColor = line.endColor = new Color(.2f,.31f,.34f,1f);
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                for (int i = 0; i < 96; i++)
                {
                    float angle = i / 96f * Mathf.PI * 2f;
                    line.SetPosition(i, center + new Vector3(Mathf.Cos(angle)*radius, -.06f, Mathf.Sin(angle)*radius));
                }
            }
        }

        /// <summary>
        /// Caches meshes by name, including failed loads stored as null. A cached null is reloaded,
        /// because a cache hit requires a non-null mesh. Names ending in _LOD fall back to the same
        /// name without the suffix.
        /// </summary>
        Mesh ImportedSceneryMesh(string name)
        {
            Mesh mesh;
            if (importedScenery.TryGetValue(name, out mesh) && mesh != null) return mesh;
            mesh = Resources.Load<Mesh>("SceneryMeshes/" + name);
            if (mesh == null && name.EndsWith("_LOD")) mesh = Resources.Load<Mesh>("SceneryMeshes/" + name.Substring(0, name.Length - 4));
            importedScenery[name] = mesh;
            return mesh;
        }

        Material ImportedSceneryMaterial()
        {
            if (sceneryMaterial == null)
            {
                // Created on first use and shared by all imported scenery.
                sceneryMaterial = new Material(Resources.Load<Shader>("ScenerySoft")); materials.Add(sceneryMaterial);
            }
            return sceneryMaterial;
        }

        /// <summary>
        /// Several rock names map to one stone mesh name; unknown names pass through unchanged.
        /// </summary>
        string SceneryAlias(string name)
        {
            switch (name)
            {
                case "Rock": case "Loose stone": case "Pebble": return "Asset Stone0";
                case "Stump": return "Asset Stump";
                default: return name;
            }
        }

        /// <summary>
        /// Runs at most every 0.15 s and is skipped for grids over 240. Each pass rebuilds only the
        /// first chunk whose low-detail flag disagrees with its distance from focus, so detail
        /// changes spread one chunk per pass.
        /// </summary>
        void RefreshSceneryLod()
        {
            if (world.GridSize > 240 || Time.unscaledTime < sceneryLodAt) return;
            sceneryLodAt = Time.unscaledTime + .15f;
            int changed = -1;
            foreach (KeyValuePair<int, TerrainChunk> pair in chunks)
            {
                int ox = world.GridX(pair.Key), oz = world.GridZ(pair.Key);
                // Distance is measured from the chunk centre, half a Chunk from its origin.
                bool needed = SceneryLowDetail(ox + Chunk*.5f, oz + Chunk*.5f);
                if (pair.Value.lowDetail != needed) { changed = pair.Key; break; }
            }
            // changed stays -1 when every chunk already matches.
            if (changed >= 0) BuildTerrainChunk(world.GridX(changed), world.GridZ(changed));
        }

        /// <summary>
        /// Detail level 0 is always low. Otherwise, points beyond 28 units (level 2) or 18 units
        /// from focus are low, compared as squared distances.
        /// </summary>
        bool SceneryLowDetail(float x, float z)
        {
            float radius = graphicsDetail == 2 ? 28f : 18f;
            return graphicsDetail == 0 || new Vector2(x-focus.x,z-focus.z).sqrMagnitude > radius*radius;
        }

        void CloseQuickMenu()
        {
            if (quickMenu == null || !quickMenu.activeSelf) return;
            // Closing restores the pause state saved when the menu opened, instead of always
            // unpausing.
            quickMenu.SetActive(false); paused = menuWasPaused;
        }

        void ToggleQuickMenu()
        {
            if (quickMenu != null && quickMenu.activeSelf) { CloseQuickMenu(); return; }
            // The prior pause state is saved before forcing a pause, so CloseQuickMenu can restore
            // it.
            menuWasPaused = paused; paused = true;
            ReleaseFreeLook();
            CancelPlacement(); AtlasHideTooltip(null);
            RenderGameMenu();
        }

        /// <summary>
        /// The menu is built and then hidden, so quickMenu exists before its first toggle.
        /// </summary>
        void BuildQuickMenu() { RenderGameMenu(); quickMenu.SetActive(false); }

        /// <summary>
        /// Every call destroys and rebuilds the whole menu. leaving selects the confirmation view,
        /// and quit chooses quitting over returning to the main menu.
        /// </summary>
        void RenderGameMenu(bool leaving = false, bool quit = false)
        {
            if (quickMenu != null) { quickMenu.SetActive(false); Destroy(quickMenu); }
            RectTransform shade = Rect(ui, "Game menu shade", Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            Fill(shade, new Color(0,0,0,.38f), true);
            quickMenu = shade.gameObject;
            RectTransform f = Rect(shade, "Game menu", new Vector2(.5f,.5f), new Vector2(.5f,.5f), new Vector2(-220,-370), new Vector2(220,370));
            Fill(f, panel, true);
            TextAt(f, leaving ? (quit ? "QUIT GAME" : "MAIN MENU") : "GAME MENU", 29, ink, 28, 669, 384, 46, TextAnchor.MiddleLeft);
            if (leaving)
            {
                TextAt(f, "Save your world before leaving?", 20, ink, 28, 346, 384, 72, TextAnchor.MiddleLeft);
                // The save request is given LeaveGameMenu as its callback, so leaving is tied to
                // the save request.
                B(f, "Save and leave", "Save and " + (quit?"quit":"leave"), 28, 263, 384, 52, () => RequestUniverseSave(() => LeaveGameMenu(quit), false), accent, 20);
                B(f, "Leave without saving", quit ? "Quit without saving" : "Leave without saving", 28, 195, 384, 52, () => LeaveGameMenu(quit), card, 19);
                // Cancel rebuilds the normal menu view.
                B(f, "Cancel", "Cancel", 28, 61, 384, 52, () => RenderGameMenu(), card, 20);
                return;
            }
            B(f, "Resume", "Resume game", 28, 594, 384, 48, CloseQuickMenu, accent, 20);
            B(f, "Explore DorteRel", L061("Explore DorteRel"), 28, 528, 384, 48, () => { CloseQuickMenu(); OpenExperienceHub061(); }, accent, 20);
            B(f, "Save", "Save slots & backups", 28, 462, 384, 48, OpenSaveManager, card, 20);
            B(f, "Settings", "Settings & key bindings", 28, 396, 384, 48, () => { CloseQuickMenu(); OpenVillageSettings(); }, card, 19);
            B(f, "Performance", "Performance & display", 28, 330, 384, 48, () => { CloseQuickMenu(); OpenFoundationSettings(); }, card, 20);
            B(f, "World systems", "World systems & biology", 28, 264, 384, 48, () => { CloseQuickMenu(); OpenWorldSystems059(0); }, card, 19);
            B(f, "Main menu", "Back to main menu", 28, 198, 384, 48, () => RenderGameMenu(true), card, 20);
            B(f, "Quit", "Quit game", 28, 132, 384, 48, () => RenderGameMenu(true, true), card, 20);
            // The button is kept in largeUndoButton so its state can be refreshed after creation.
            largeUndoButton = B(f, "Large undo", "", 28, 52, 384, 40, ToggleLargeUndo, card, 15);
            RefreshLargeUndoButton();
        }
        void LeaveGameMenu(bool quit)
        {
            // Leaving is refused while a save is busy, and the menu stays open.
            if (SaveBusy) { Say("Wait for saving to finish."); return; }
            CloseQuickMenu();
            if (quit) Application.Quit();
            else ShowMenu();
        }

        /// <summary>
        /// Tooltip text is read from value each time the pointer enters, so it shows current data;
        /// a null result shows as empty. The key is unique per target, and on buttons a click also
        /// shows the tooltip.
        /// </summary>
        void InspectorHint063(RectTransform target, Func<string> value)
        {
            Hint063(target, "");
            AtlasHoverHint hint = target.GetComponent<AtlasHoverHint>();
            string key = "inspector063:" + target.GetEntityId();
            hint.enter = () => AtlasTooltip(key, value() ?? "");
            hint.exit = () => AtlasHideTooltip(key);
            Button button = target.GetComponent<Button>();
            if (button != null) button.onClick.AddListener(() => hint.enter?.Invoke());
        }

        /// <summary>
        /// One full-width (374) action button sits in its own 44-high section.
        /// </summary>
        void InspectorAction063(string title, UISymbolKind063 icon, Action action)
        {
            RectTransform section = Section(44f, title, default(Color?));
            InspectorActionButton063(section, title, icon, 0f, 374f, action);
        }

        /// <summary>
        /// The label is left-aligned with a 43-unit inset, leaving room for the 22-unit icon placed
        /// at x 12.
        /// </summary>
        Button InspectorActionButton063(Transform parent, string title, UISymbolKind063 icon,
            float x, float width, Action action)
        {
            Button button = B(parent, title, title, x, 0f, width, 44f, action, card, 16);
            Text label = button.GetComponentInChildren<Text>();
            label.alignment = TextAnchor.MiddleLeft;
            label.rectTransform.offsetMin = new Vector2(43f, 3f);
            label.rectTransform.offsetMax = new Vector2(-10f, -3f);
            FitLine(label, 12, 16);
            Icon063(button.transform, title + " icon", icon, 12f, 11f, 22f, 22f, ink);
            return button;
        }

        /// <summary>
        /// Nothing is drawn for one page or fewer. The page is clamped first, so the counter and
        /// button states describe a valid page; the buttons pass the neighbouring index to change.
        /// </summary>
        void InspectorPager063(int page, int total, int pageSize, Action<int> change)
        {
            int pages = InspectorPresentation063.PageCount(total, pageSize);
            if (pages <= 1) return;
            page = InspectorPresentation063.ClampPage(page, total, pageSize);
            // current is the clamped page captured by both button closures.
            int current = page;
            RectTransform section = Section(44f, "Inspector pages", default(Color?));
            Button previous = B(section, "Previous page", "", 0f, 0f, 54f, 44f,
                () => change(current - 1), card, 16);
            Button next = B(section, "Next page", "", 320f, 0f, 54f, 44f,
                () => change(current + 1), card, 16);
            Icon063(previous.transform, "Previous arrow", UISymbolKind063.Left, 16f, 11f, 22f, 22f, ink);
            Icon063(next.transform, "Next arrow", UISymbolKind063.Right, 16f, 11f, 22f, 22f, ink);
            // Previous is disabled on the first page and next on the last: on 0-based page 2 of 3
            // pages, next is disabled.
            previous.interactable = current > 0;
            next.interactable = current < pages - 1;
            Hint063(previous.transform as RectTransform, "Previous page");
            Hint063(next.transform as RectTransform, "Next page");
            // The counter is 1-based and sits in the 246-wide strip between the two 54-wide
            // buttons, inset 10.
            TextAt(section, (current + 1) + " / " + pages, 16, ink,
                0f + 54f + 10f, 0f, 374f - 128f, 44f, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Shows a 90-high card section with a dim icon, a bold title and a dim explanation, each
        /// shrunk to fit its line.
        /// </summary>
        void InspectorEmpty063(UISymbolKind063 icon, string title, string explanation)
        {
            RectTransform section = Section(90f, "Empty " + title, card);
            Icon063(section, "Empty state icon", icon, 15f, 29f, 32f, 32f, dim);
            Text heading = TextAt(section, title, 17, ink, 61f, 47f, 299f, 29f,
                TextAnchor.MiddleLeft);
            heading.fontStyle = FontStyle.Bold;
            FitLine(heading, 13, 17);
            FitLine(TextAt(section, explanation, 14, dim, 61f, 9f, 299f, 38f,
                TextAnchor.MiddleLeft), 12, 14);
        }

        /// <summary>
        /// Builds a meter tile in one of two columns across the 374 width and makes a closure that
        /// rereads the value. The closure runs once now and is kept in liveInspectorUpdates for
        /// later calls.
        /// </summary>
        void InspectorMetric063(RectTransform parent, float x, string title, UISymbolKind063 icon,
            Func<float> read, string explanation, bool need = true)
        {
            float width = InspectorPresentation063.ColumnWidth(374f, 2, 8f);
            // A button with an empty action serves as the tile, so it can carry the hover hint and
            // its click handler.
            Button hit = B(parent, title + " metric", "", x, 0f, width, 74f, () => {}, card, 15);
            RectTransform root = hit.transform as RectTransform;
            Icon063(root, title + " icon", icon, 10f, 43f, 22f, 22f, ink);
            FitLine(TextAt(root, title, 14, ink, 39f, 42f, width - 48f, 24f,
                TextAnchor.MiddleLeft), 11, 14);
            Text number = TextAt(root, "", 23, ink, 10f, 18f, 80f, 29f, TextAnchor.MiddleLeft);
            number.fontStyle = FontStyle.Bold; FitLine(number, 16, 23);
            Text state = TextAt(root, "", 12, dim, 91f, 20f, width - 101f, 23f,
                TextAnchor.MiddleRight); FitLine(state, 10, 12);
            RectTransform track = At(root, "Meter track", 10f, 8f, width - 20f, 7f);
            Fill(track, new Color32(186,178,151,255), false);
            RectTransform fill = Rect(track, "Meter fill", Vector2.zero, Vector2.one,
                Vector2.zero, Vector2.zero);
            Image image = Fill(fill, accent, false);
            InspectorHint063(root, () => explanation);
            Action update = () => {
                float raw = read();
                float percent = InspectorPresentation063.Percent(raw);
                bool known = InspectorPresentation063.Finite(raw);
                // Non-finite readings show -- and Unknown, and the fill is hidden.
                number.text = known ? Mathf.RoundToInt(percent) + "%" : "--";
                // The fill width follows the percentage through its right anchor, so 45 gives
                // 0.45.
                fill.anchorMax = new Vector2(percent / 100f, 1f);
                image.enabled = known && percent > 0f;
                // need meters treat low as bad: 20 or less is Critical, 40 or less is Low,
                // otherwise Stable. Other meters only describe level: 70 or more is High, 30 or
                // less is Low, otherwise Moderate. So 35 reads Low either way, and 50 reads Stable
                // or Moderate.
                state.text = !known ? "Unknown" : need
                    ? (percent <= 20f ? "Critical" : percent <= 40f ? "Low" : "Stable")
                    : (percent >= 70f ? "High" : percent <= 30f ? "Low" : "Moderate");
                // Only need meters change colour with level; the others keep a single blue.
                image.color = need
                    ? (percent <= 20f ? new Color32(169,79,53,255)
                        : percent <= 40f ? new Color32(170,126,49,255)
                        : new Color32(74,126,82,255))
                    : new Color32(88,127,148,255);
            };
            update();
            liveInspectorUpdates.Add(update);
        }
    }
}
