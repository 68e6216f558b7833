/*
 * Imports a player PNG as a 64×64 design icon and builds the town's night presentation. The
 * presentation includes lit windows, chimney smoke, street lamp meshes, construction sites,
 * distant district glows and a small pool of real point lights. UpdateLivingPresentation062 is the
 * per-frame entry point: it hides everything when play is not visible, rebuilds the effects when
 * the world changes, and otherwise refreshes on a timer around a centre point. Building views,
 * lamps and distant glows all feed shared glow and smoke batches plus one list of light
 * candidates. The batches are uploaded after all three have run, and only the nearest candidates
 * become real lights.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Builds a modal import dialog. The text field writes the typed path into a local that the
        /// Import callback reads; errors are shown in the gold message line instead of closing the
        /// dialog.
        /// </summary>
        private void OpenIcon()
        {
            RectTransform box = Rect(workshopRoot.transform, "Icon import", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-420, -160), new Vector2(420, 160));
            UIModalScope063.Attach(box);
            Fill(box, panel, true);
            TextAt(box, "Import a local PNG", 26, ink, 20, 250, 800, 45, TextAnchor.MiddleLeft);
            TextAt(box, "Enter a readable PNG file path (desktop). Max 4 MB, resized to 64×64.", 18, dim, 20, 192, 800, 52, TextAnchor.MiddleLeft);
            string path = "";
            Edit(box, "", 20, 132, 800, 48, v => path = v, 500);
            Text message = TextAt(box, "", 16, gold, 20, 80, 800, 40, TextAnchor.MiddleLeft);
            B(box, "Import", "Import", 20, 20, 390, 48, () =>
            {
                try
                {
                    // Trim removes stray spaces around a pasted path before the existence, size
                    // (4194304 bytes is 4×1024×1024) and extension checks.
                    FileInfo info = new FileInfo(path.Trim());
                    if (!info.Exists || info.Length > 4194304L || !info.Extension.Equals(".png", StringComparison.OrdinalIgnoreCase)) throw new Exception("Choose a PNG under 4 MB.");
                    byte[] raw = File.ReadAllBytes(info.FullName);
                    // The first four bytes must match the PNG signature, and 24 bytes is the
                    // minimum needed to read the header's width and height below.
                    if (raw.Length < 24 || raw[0] != 137 || raw[1] != 80 || raw[2] != 78 || raw[3] != 71) throw new Exception("Not a PNG.");
                    // Width and height are read as big-endian 32-bit values from the PNG header,
                    // so bytes 0,0,1,0 give 256; the long type keeps a full 32-bit value from
                    // going negative.
                    long width = (long)raw[16] * 16777216L + raw[17] * 65536L + raw[18] * 256L + raw[19];
                    long height = (long)raw[20] * 16777216L + raw[21] * 65536L + raw[22] * 256L + raw[23];
                    // Rejecting oversized dimensions from the header happens before LoadImage, so
                    // a huge image is never decoded.
                    if (width < 1L || height < 1L || width > 2048L || height > 2048L) throw new Exception("Maximum dimensions 2048×2048.");
                    // The 2×2 size is only a placeholder; LoadImage resizes the texture to the
                    // decoded image.
                    Texture2D source = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    try
                    {
                        if (!source.LoadImage(raw)) throw new Exception("Cannot decode PNG.");
                        Texture2D resized = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                        try
                        {
                            // Each target pixel samples the source at its centre, (x + 0.5) / 64,
                            // so pixel 0 reads at 0.0078 and pixel 63 at 0.9922 in UV space.
                            for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++) resized.SetPixel(x, y, source.GetPixelBilinear((x + 0.5f) / 64f, (y + 0.5f) / 64f));
                            resized.Apply();
                            // Only the re-encoded 64×64 PNG is kept, as Base64 on the draft; both
                            // textures are destroyed by the finally blocks whether or not encoding
                            // succeeds.
                            draft.iconPng = Convert.ToBase64String(resized.EncodeToPNG());
                        }
                        finally { Destroy(resized); }
                    }
                    finally { Destroy(source); }
                    // Re-renders the workshop, the same call Cancel uses, so a successful import
                    // leaves the dialog.
                    RenderWorkshop();
                }
                catch (Exception exception) { message.text = exception.Message; }
            }, accent, 19);
            B(box, "Cancel", "Cancel", 430, 20, 390, 48, RenderWorkshop, null, 19);
        }
        /// <summary>
        /// Decodes the active design's stored icon into a point-filtered texture, or returns null
        /// when there is no world, no design, bad Base64 or an undecodable image; on success the
        /// caller owns the texture.
        /// </summary>
        private Texture2D CustomIcon()
        {
            LifeDesign design = world?.Design(activeDesign);
            if (design == null || !CustomIconBytes063.TryDecode(design.iconPng, out byte[] raw)) return null;
            Texture2D texture = null;
            try
            {
                texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(raw)) return null;
                texture.filterMode = FilterMode.Point;
                // Clearing the local before returning hands ownership to the caller, so the
                // finally block destroys the texture only on the failure paths.
                Texture2D result = texture;
                texture = null;
                return result;
            }
            catch (Exception) { return null; }
            finally { if (texture != null) Destroy(texture); }
        }

        /// <summary>
        /// Counters from the latest refresh, shown by LivingGraphicsSummary062; they are zeroed
        /// whenever the presentation is hidden or reset.
        /// </summary>
        public int ActiveLocalLights062 { get; private set; }
        public int VisibleStreetLamps062 { get; private set; }
        public int SmokePuffs062 { get; private set; }
        public int DistantCityGlows062 { get; private set; }
        public int VisibleConstructionSites062 { get; private set; }
        public bool SmokeEnabled062 => smokeEnabled062;
        public bool LocalLightsEnabled062 => localLights062;
        /// <summary>
        /// A slowly wandering horizontal wind vector used to bend chimney smoke; it is zero when
        /// wind graphics are off or there is no world.
        /// </summary>
        public Vector3 SharedWind062
        {
            get
            {
                if (!graphicsWind || world == null) return Vector3.zero;
                // seed % 628 * 0.01 spreads seeds over roughly 0 to 6.27 radians (about a full
                // turn), and the sine term sways it by at most ±0.22 rad as the environment clock
                // advances.
                float angle = world.seed % 628 * 0.01f + Mathf.Sin(environmentClock061 * 0.013f) * 0.22f;
                // Clear weather gives strength 0.32, Snow 0.48 and every other weather 0.72.
                float strength = world.weather == WeatherKind.Clear ? 0.32f : world.weather == WeatherKind.Snow ? 0.48f : 0.72f;
                return new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * strength;
            }
        }

        /// <summary>
        /// Reads the two toggles from PlayerPrefs only once per session; both default to on when no
        /// value was saved.
        /// </summary>
        public void LoadLivingGraphics062()
        {
            if (livingGraphicsLoaded062) return;
            livingGraphicsLoaded062 = true;
            smokeEnabled062 = PlayerPrefs.GetInt("DorteRel.Living062.Smoke", 1) != 0;
            localLights062 = PlayerPrefs.GetInt("DorteRel.Living062.LocalLights", 1) != 0;
        }

        public void SetSmokeEnabled062(bool enabled)
        {
            smokeEnabled062 = enabled;
            PlayerPrefs.SetInt("DorteRel.Living062.Smoke", enabled ? 1 : 0);
            PlayerPrefs.Save();
            // Setting the next refresh time to zero forces the next UpdateLivingPresentation062
            // call to rebuild at once instead of waiting for the throttle.
            nextLivingVisual062 = 0f;
            // Turning smoke off hides the batched smoke object immediately, because the refresh
            // only uploads smoke when its mesh exists.
            if (!enabled) { SmokePuffs062 = 0; if (chimneySmokeObject062 != null) chimneySmokeObject062.SetActive(false); }
        }

        public void SetLocalLights062(bool enabled)
        {
            localLights062 = enabled;
            PlayerPrefs.SetInt("DorteRel.Living062.LocalLights", enabled ? 1 : 0);
            PlayerPrefs.Save();
            nextLivingVisual062 = 0f;
            // Disabling here keeps lights from lingering until the next refresh; the pool itself
            // is kept for reuse.
            if (!enabled) { foreach (Light light in localLightPool062) if (light != null) light.enabled = false; ActiveLocalLights062 = 0; }
        }

        /// <summary>
        /// The fixed caps 128, 64 and 12 match the limits enforced in the lamp, distant-glow and
        /// construction-site code below.
        /// </summary>
        public string LivingGraphicsSummary062() => "Local lights " + ActiveLocalLights062 + "/" + LivingNightRules062.RealLightBudget(graphicsDetail, localLights062) + " · visible street lamps " + VisibleStreetLamps062 + "/128\nChimney smoke " + (smokeEnabled062 ? SmokePuffs062 + "/" + LivingNightRules062.SmokeBudget(graphicsDetail) : "off") + " · city glows " + DistantCityGlows062 + "/64 · public building sites " + VisibleConstructionSites062 + "/12";

        /// <summary>
        /// Creates a child of the effects root with a dynamic mesh that is rewritten each refresh;
        /// shadows are off because these are glow and detail layers. The root must already exist.
        /// </summary>
        private GameObject LivingMeshObject062(string name, Material material, out Mesh mesh)
        {
            GameObject obj = new GameObject(name); obj.transform.SetParent(livingEffectsRoot062.transform, false);
            mesh = new Mesh { name = name }; mesh.MarkDynamic(); obj.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = obj.AddComponent<MeshRenderer>(); renderer.sharedMaterial = material; renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; renderer.receiveShadows = false;
            return obj;
        }

        /// <summary>
        /// Creates the effects root and its batched objects once; a non-null root means everything
        /// is already built.
        /// </summary>
        private void EnsureLivingVisuals062()
        {
            if (livingEffectsRoot062 != null) return;
            livingEffectsRoot062 = new GameObject("Living town night presentation"); livingEffectsRoot062.transform.SetParent(landscape, false);
            // The glow and smoke objects exist only when their shaders load from Resources;
            // otherwise their mesh fields stay null and the refresh skips uploading them.
            Shader glow = Resources.Load<Shader>("LightGlow062"); if (glow != null) { glowMaterial062 = new Material(glow); materials.Add(glowMaterial062); lightGlowObject062 = LivingMeshObject062("Batched paid light glows", glowMaterial062, out lightGlowMesh062); }
            Shader atmosphere = Resources.Load<Shader>("SoftAtmosphere062"); if (atmosphere != null) { smokeMaterial062 = new Material(atmosphere); smokeMaterial062.SetFloat("_Cloud", 0f); materials.Add(smokeMaterial062); chimneySmokeObject062 = LivingMeshObject062("Batched occupied hearth smoke", smokeMaterial062, out chimneySmokeMesh062); }
            // The lamp mesh is always created, using the terrain material when one is set.
            lampGeometryObject062 = LivingMeshObject062("Batched street lamp posts", terrainMat != null ? terrainMat : LandscapeMaterial(false), out lampGeometry062);
        }

        /// <summary>
        /// Tears down every effect object, mesh and material and clears all caches, so the next
        /// refresh rebuilds from scratch for a new world.
        /// </summary>
        public void ResetLivingPresentation062()
        {
            // Destroying the root also takes its children, including every pooled light, which is
            // why the light pool is cleared below rather than destroyed item by item.
            if (livingEffectsRoot062 != null) { livingEffectsRoot062.SetActive(false); DestroyRenderingResource(livingEffectsRoot062); }
            // Meshes and materials are separate assets, not children of the root, so each is
            // destroyed on its own; materials are also taken out of the shared materials list they
            // were added to.
            foreach (Mesh mesh in new[] { lampGeometry062, lightGlowMesh062, chimneySmokeMesh062 }) if (mesh != null) DestroyRenderingResource(mesh);
            foreach (Material material in new[] { glowMaterial062, smokeMaterial062 }) if (material != null) { materials.Remove(material); DestroyRenderingResource(material); }
            livingEffectsRoot062 = lampGeometryObject062 = lightGlowObject062 = null; chimneySmokeObject062 = null;
            lampGeometry062 = lightGlowMesh062 = chimneySmokeMesh062 = null; glowMaterial062 = smokeMaterial062 = null;
            localLightPool062.Clear(); nearbyLamps062.Clear(); localLightCandidates062.Clear(); livingBuildingViews062.Clear(); livingViewRemoval062.Clear();
            livingPresentationWorld062 = null; ActiveLocalLights062 = VisibleStreetLamps062 = SmokePuffs062 = DistantCityGlows062 = VisibleConstructionSites062 = 0; nextLivingVisual062 = 0f;
            windTravel062 = Vector3.zero; ResetSoftClouds062();
        }

        /// <summary>
        /// Queues a possible real point light; the light pool later keeps only the nearest ones.
        /// </summary>
        private void AddLocalLightCandidate062(Vector3 position, Color color, float brightness, float range)
        {
            float distance = (position - livingVisualCenter062).sqrMagnitude;
            // Candidates farther than 25 units (625 squared) or dimmer than 0.01 are dropped, and
            // the list stops at 640 entries. Building lights are added before lamp lights, so a
            // full list drops lamps first.
            if (brightness <= 0.01f || distance > 25f * 25f || localLightCandidates062.Count >= 640) return;
            localLightCandidates062.Add(new LocalLightCandidate062 { position = position, color = color, brightness = brightness, range = range, distance = distance });
        }

        /// <summary>
        /// Gives the nearest candidates real point lights, up to the budget for the current detail
        /// level and toggle.
        /// </summary>
        private void ApplyLocalLightPool062()
        {
            int budget = LivingNightRules062.RealLightBudget(graphicsDetail, localLights062);
            // Sorting ascending by squared distance puts the nearest candidates at the start, and
            // index i below pairs pool light i with candidate i.
            localLightCandidates062.Sort((a, b) => a.distance.CompareTo(b.distance));
            ActiveLocalLights062 = Math.Min(budget, localLightCandidates062.Count);
            // The pool only grows. With budget 8 and 20 candidates, 8 lights are used; a pool that
            // already holds 12 keeps 4 lights disabled for later.
            while (localLightPool062.Count < ActiveLocalLights062)
            {
                GameObject obj = new GameObject("Pooled nearby town light"); obj.transform.SetParent(livingEffectsRoot062.transform, false);
                Light light = obj.AddComponent<Light>(); light.type = LightType.Point; light.shadows = LightShadows.None; light.renderMode = LightRenderMode.ForcePixel; localLightPool062.Add(light);
            }
            for (int i = 0; i < localLightPool062.Count; i++)
            {
                Light light = localLightPool062[i]; if (light == null) continue;
                // Lights past the active count are turned off; because i stays below
                // ActiveLocalLights062, the candidate index below is always in range.
                light.enabled = i < ActiveLocalLights062;
                if (!light.enabled) continue;
                LocalLightCandidate062 candidate = localLightCandidates062[i];
                light.transform.position = candidate.position; light.color = candidate.color; light.range = candidate.range; light.intensity = candidate.brightness;
            }
        }

        /// <summary>
        /// Called every frame. Does the cheap visibility checks each time and does the full rebuild
        /// only when the throttle time has passed.
        /// </summary>
        public void UpdateLivingPresentation062()
        {
            LoadLivingGraphics062();
            // There is nothing to show without a world, camera, surface view or landscape, or
            // while a menu or loading screen is up, so the effects are hidden and the counters
            // read zero.
            if (world == null || cam == null || !surface || landscape == null || (menuRoot != null && menuRoot.activeSelf) || loadingActive)
            {
                if (livingEffectsRoot062 != null) livingEffectsRoot062.SetActive(false);
                ActiveLocalLights062 = VisibleStreetLamps062 = SmokePuffs062 = DistantCityGlows062 = VisibleConstructionSites062 = 0;
                return;
            }
            // A different world object means all cached views and meshes belong to the old one, so
            // they are reset before rebuilding.
            if (!ReferenceEquals(livingPresentationWorld062, world))
            {
                if (livingEffectsRoot062 != null) ResetLivingPresentation062();
                livingPresentationWorld062 = world;
            }
            EnsureLivingVisuals062(); livingEffectsRoot062.SetActive(true);
            if (Time.unscaledTime < nextLivingVisual062) return;
            // Economical graphics refresh once per simulation step; otherwise the refresh runs
            // every 0.1 s of unscaled time, so pausing the game does not stop it.
            nextLivingVisual062 = Time.unscaledTime + (economicalGraphics ? 0.2f : 0.1f);
            // Distance limits and light sorting all measure from this point: the camera in free
            // roam, the focus point otherwise.
            livingVisualCenter062 = freeRoam ? cam.transform.position : focus;
            // Batches and candidates start empty each refresh. The three update steps append to
            // them in order, and the uploads and light pool below need every contribution.
            localLightCandidates062.Clear(); lightGlowData062.Clear(); smokeData062.Clear(); livingViewRemoval062.Clear();
            DistantCityGlows062 = SmokePuffs062 = 0;
            float night = LivingNightRules062.NightAmount(world.DayPhase);
            UpdateLivingBuildingViews062(night);
            UpdateStreetLampVisuals062(night);
            UpdateDistantCityGlow062(night);
            // Each batch object is shown only when it has something to draw; smoke also needs the
            // toggle on and at least one puff.
            if (lightGlowMesh062 != null) { lightGlowData062.Upload(lightGlowMesh062); lightGlowObject062.SetActive(lightGlowData062.vertices.Count > 0); }
            if (chimneySmokeMesh062 != null) { smokeData062.Upload(chimneySmokeMesh062); chimneySmokeObject062.SetActive(smokeEnabled062 && SmokePuffs062 > 0); }
            // Runs last because building and lamp updates must have queued all their light
            // candidates first.
            ApplyLocalLightPool062();
        }

        /// <summary>
        /// Updates each tracked building view: wear, window colours, entry light, glow, and up to
        /// four smoke puffs. Views whose object or home is gone are dropped.
        /// </summary>
        private void UpdateLivingBuildingViews062(float night)
        {
            foreach (KeyValuePair<int, LivingBuildingView062> pair in livingBuildingViews062)
            {
                LivingBuildingView062 view = pair.Value;
                // Removals are collected and applied after the loop, because removing from the
                // dictionary while enumerating it would throw.
                if (view.root == null) { livingViewRemoval062.Add(pair.Key); continue; }
                // Hidden views are skipped but kept, so they resume when shown again.
                if (!view.root.activeInHierarchy) continue;
                Hut home = world.HomeById(pair.Key);
                if (home == null || home.hp <= 0f) { livingViewRemoval062.Add(pair.Key); continue; }
                // The wear overlay appears once hit points fall below 65.
                if (view.wear != null) view.wear.SetActive(home.hp < 65f);
                float light = world.BuildingLightLevel062(home);
                BuildingPresence062 presence = world.PresenceForBuilding062(home);
                // At least one window is lit. Awake occupants each light one and any workers add
                // two; for example awake 3 with workers gives 5, capped to a 4-window building as
                // 4.
                int lit = Math.Min(view.windows.Length, Math.Max(1, presence.awake + (presence.workers > 0 ? 2 : 0)));
                // Energy kind 2 uses a paler, whiter window colour; every other kind uses warm
                // orange.
                Color color = home.windowEnergyKind062 == 2 ? new Color(0.98f, 0.87f, 0.62f) : new Color(1f, 0.64f, 0.27f);
                for (int i = 0; i < view.windows.Length; i++)
                {
                    Renderer renderer = view.windows[i]; if (renderer == null) continue;
                    // Windows past the lit count keep 10% of the building's light level.
                    float amount = light * (i < lit ? 1f : 0.1f);
                    // The shared property block is filled from the renderer first so its other
                    // per-renderer values are kept when the two colours are written back.
                    renderer.GetPropertyBlock(livingWindowProperties062);
                    livingWindowProperties062.SetColor("_Color", Color.Lerp(new Color(0.15f, 0.22f, 0.26f), color, amount * 0.55f));
                    livingWindowProperties062.SetColor("_EmissionColor", color * (amount * 0.85f));
                    renderer.SetPropertyBlock(livingWindowProperties062);
                }
                view.lastLevel = light;
                if (light > 0.01f)
                {
                    Vector3 entry = view.root.transform.TransformPoint(view.entryLocal);
                    AddLocalLightCandidate062(entry + Vector3.up * 0.25f, color, light * 0.8f, 3.2f);
                    // Entry glow quads face the camera and appear only once night passes 0.15 and
                    // the view is zoomed in below 100.
                    if (night > 0.15f && zoom < 100f) lightGlowData062.Quad(entry, cam.transform.right * 0.32f, cam.transform.up * 0.26f, new Color(color.r, color.g, color.b, light * 0.15f));
                }
                // Smoke stops for all later buildings once the puff budget is reached, since the
                // counter is only reset once per refresh.
                if (!smokeEnabled062 || SmokePuffs062 >= LivingNightRules062.SmokeBudget(graphicsDetail)) continue;
                float activity = world.BuildingSmokeActivity062(home); if (activity <= 0f) continue;
                Vector3 hearth;
                // Views without a chimney point fall back to an active "Hearth glow" child and a
                // fixed local offset; without either, no smoke is drawn.
                if (view.chimney) hearth = view.root.transform.TransformPoint(view.chimneyLocal);
                else { Transform legacyHearth = view.root.transform.Find("Hearth glow"); if (legacyHearth == null || !legacyHearth.gameObject.activeInHierarchy) continue; hearth = view.root.transform.TransformPoint(new Vector3(0.72f, 0.3f, 0f)); }
                // Smoke is limited to 35 units in free roam, otherwise to zoom × 1.3 clamped to
                // 18–65; zoom 30 gives 39 units.
                if ((hearth - livingVisualCenter062).sqrMagnitude > Mathf.Pow(freeRoam ? 35f : Mathf.Clamp(zoom * 1.3f, 18f, 65f), 2f)) continue;
                for (int q = 0; q < 4 && SmokePuffs062 < LivingNightRules062.SmokeBudget(graphicsDetail); q++)
                {
                    // life cycles 0 to 1. The four puffs are a quarter cycle apart, and home.id ×
                    // 0.173 shifts each home so neighbours do not puff in step.
                    float life = Mathf.Repeat(environmentClock061 * 0.32f + q * 0.25f + home.id * 0.173f, 1f);
                    // A puff rises from 0.1 to 1.9 units over its life while wind drift grows with
                    // life squared; at life 0.5 it is 1.0 up and 0.45 × wind sideways.
                    Vector3 smokePosition = hearth + Vector3.up * (0.1f + life * 1.8f) + SharedWind062 * (life * life * 1.8f);
                    float size = 0.11f + life * 0.48f;
                    // Opacity fades linearly to zero as the puff ages, and is scaled by the home's
                    // smoke activity.
                    float alpha = (1f - life) * (q == 0 ? 0.18f : 0.13f) * activity;
                    Color smokeColor = Color.Lerp(new Color(0.45f, 0.47f, 0.45f), new Color(0.72f, 0.74f, 0.72f), life); smokeColor.a = alpha;
                    smokeData062.Quad(smokePosition, cam.transform.right * size, cam.transform.up * size * 0.76f, smokeColor); SmokePuffs062++;
                }
            }
            // Removal happens here so the dictionary is no longer being enumerated.
            foreach (int removed in livingViewRemoval062) livingBuildingViews062.Remove(removed);
        }

        /// <summary>
        /// Rebuilds the lamp and construction-site mesh from scratch, and adds lamp lights and
        /// glows.
        /// </summary>
        private void UpdateStreetLampVisuals062(float night)
        {
            nearbyLamps062.Clear();
            // Free roam uses a 42-unit radius; otherwise zoom × 1.4 clamped to 24–110, so zoom 50
            // gives 70.
            float radius = freeRoam ? 42f : Mathf.Clamp(zoom * 1.4f, 24f, 110f);
            foreach (StreetLamp062 lamp in world.streetLamps062)
            {
                // Lamps on invalid cells, on non-land cells or under a building are not drawn.
                if (lamp == null || !world.GridValid(lamp.cell) || !world.Land(lamp.cell) || world.BuildingAt(lamp.cell) != null) continue;
                float dx = world.GridX(lamp.cell) - livingVisualCenter062.x, dz = world.GridZ(lamp.cell) - livingVisualCenter062.z;
                if (dx * dx + dz * dz > radius * radius) continue;
                nearbyLamps062.Add(lamp);
            }
            // Sorting by squared distance means the 128-lamp cap below keeps the nearest lamps.
            nearbyLamps062.Sort((a, b) => LampDistance062(a).CompareTo(LampDistance062(b)));
            // The geometry buffers are cleared here, and construction sites are appended to the
            // same buffers later, so both share one mesh.
            VisibleStreetLamps062 = Math.Min(LivingNightRules062.VisibleLampLimit, nearbyLamps062.Count); lampGeometryData062.v.Clear(); lampGeometryData062.normals.Clear(); lampGeometryData062.colors.Clear(); lampGeometryData062.tri.Clear();
            for (int i = 0; i < VisibleStreetLamps062; i++)
            {
                StreetLamp062 lamp = nearbyLamps062[i];
                bool electric = lamp.kind == StreetLampKind062.Electric;
                Vector3 pos = new Vector3(world.GridX(lamp.cell) + 0.3f, world.Height(lamp.cell) + 0.03f, world.GridZ(lamp.cell) + 0.3f);
                // Electric lamps are 1.45 tall and Oil lamps 1.2; every other kind is 0.85.
                float height = electric ? 1.45f : lamp.kind == StreetLampKind062.Oil ? 1.2f : 0.85f;
                Color32 iron = electric ? C(68, 81, 76) : C(116, 84, 54);
                ArchitectureBox062(lampGeometryData062, pos + Vector3.up * 0.055f, new Vector3(0.17f, 0.11f, 0.17f), C(143, 143, 126));
                ArchitectureBox062(lampGeometryData062, pos + Vector3.up * height * 0.5f, new Vector3(0.045f, height, 0.045f), iron);
                Vector3 lantern = pos + Vector3.up * height;
                ArchitectureBox062(lampGeometryData062, lantern + Vector3.up * 0.055f, new Vector3(0.15f, 0.045f, 0.15f), iron);
                ArchitectureBox062(lampGeometryData062, lantern - Vector3.up * 0.1f, new Vector3(0.12f, 0.035f, 0.12f), iron);
                float level = world.StreetLampLightLevel062(lamp);
                // The lantern box uses a lit colour only while the lamp gives light, so unlit
                // lamps still show as dark posts.
                ArchitectureBox062(lampGeometryData062, lantern - Vector3.up * 0.025f, new Vector3(0.085f, 0.13f, 0.085f), level > 0f ? C(217, 191, 111) : C(74, 87, 85));
                if (level <= 0f) continue;
                Color warm = electric ? new Color(1f, 0.88f, 0.57f) : new Color(1f, 0.62f, 0.24f);
                AddLocalLightCandidate062(lantern, warm, level * 1.15f, electric ? 4.7f : 3.5f);
                // Camera-facing halo around the lantern.
                lightGlowData062.Quad(lantern, cam.transform.right * 0.32f, cam.transform.up * 0.35f, new Color(warm.r, warm.g, warm.b, 0.36f * level));
                float pool = electric ? 2f : 1.5f;
                // Flat ground pool built from world X and Z axes just above the lamp base;
                // electric pools are 2 units across, others 1.5.
                lightGlowData062.Quad(pos + Vector3.up * 0.018f, Vector3.right * pool, Vector3.forward * pool, new Color(warm.r, warm.g, warm.b, 0.11f * level));
            }
            // Sites use the same radius as lamps and write into the lamp buffers before the upload
            // below.
            AppendConstructionSites062(lampGeometryData062, radius);
            // The mesh is cleared before assigning new data so old triangles never point past the
            // new vertex count; bounds are recomputed because the geometry moves with the view.
            lampGeometry062.Clear(); lampGeometry062.SetVertices(lampGeometryData062.v); lampGeometry062.SetNormals(lampGeometryData062.normals); lampGeometry062.SetColors(lampGeometryData062.colors); lampGeometry062.SetTriangles(lampGeometryData062.tri, 0); lampGeometry062.RecalculateBounds();
            lampGeometryObject062.SetActive(VisibleStreetLamps062 > 0 || VisibleConstructionSites062 > 0);
        }

        /// <summary>
        /// Draws simple scaffolding for civic projects near the view centre. At most 128 projects
        /// are examined and at most 12 are drawn, each needing timber or stone on site.
        /// </summary>
        private void AppendConstructionSites062(SurfaceMesh geometry, float radius)
        {
            VisibleConstructionSites062 = 0;
            if (world.civicProjects061 == null) return;
            int examined = 0;
            foreach (CivicProject061 project in world.civicProjects061)
            {
                // The post-increment means exactly the first 128 projects are examined, whether or
                // not they are drawn.
                if (examined++ >= 128) break;
                if (VisibleConstructionSites062 >= 12) return;
                // Only phases whose numeric value is 0 or 1 are drawn, on valid, empty land cells.
                if (project == null || (int)project.phase > 1 || !world.GridValid(project.cell) || world.BuildingAt(project.cell) != null || !world.Land(project.cell)) continue;
                float cx = world.GridX(project.cell), cz = world.GridZ(project.cell);
                if ((cx - livingVisualCenter062.x) * (cx - livingVisualCenter062.x) + (cz - livingVisualCenter062.z) * (cz - livingVisualCenter062.z) > radius * radius) continue;
                // Material slots 1 and 2 are read as timber and stone; shorter or missing arrays
                // count as zero.
                float timber = project.materials != null && project.materials.Length > (int)MarketGood.Timber ? project.materials[(int)MarketGood.Timber] : 0f;
                float stone = project.materials != null && project.materials.Length > (int)MarketGood.Stone ? project.materials[(int)MarketGood.Stone] : 0f;
                if (timber <= 0f && stone <= 0f) continue;
                Vector2Int size = WorldState.BuildingSize((Tool)project.tool);
                // Offsetting by (size − 1) / 2 centres the site over a multi-cell footprint; a 3×2
                // building shifts by 1 in x and 0.5 in z.
                Vector3 center = new Vector3(cx + (size.x - 1) * 0.5f, world.Height(project.cell) + 0.05f, cz + (size.y - 1) * 0.5f);
                float width = size.x * 0.8f, depth = size.y * 0.8f;
                // With no required work, progress is treated as zero rather than dividing by zero.
                float progress = project.requiredWork > 0f ? Mathf.Clamp01(project.progress / project.requiredWork) : 0f;
                if (stone > 0f) ArchitectureBox062(geometry, center, new Vector3(width, 0.1f, depth), C(151, 146, 126));
                if (timber > 0f)
                {
                    // Corner posts grow by up to 1.1 units as progress reaches 1.
                    float wallHeight = .18f + progress * 1.1f;
                    for (int sx = -1; sx <= 1; sx += 2) for (int sz = -1; sz <= 1; sz += 2) ArchitectureBox062(geometry, center + new Vector3(sx * width * 0.45f, wallHeight * 0.5f, sz * depth * 0.45f), new Vector3(0.055f, wallHeight, 0.055f), C(166, 126, 74));
                    // The Building phase adds two side beams along the depth and one cross beam at
                    // the back, all at post height.
                    if (project.phase == CivicProjectPhase061.Building) { for (int sx = -1; sx <= 1; sx += 2) ArchitectureBox062(geometry, center + new Vector3(sx * width * 0.45f, wallHeight, 0f), new Vector3(0.055f, 0.055f, depth * 0.9f), C(175, 139, 83)); ArchitectureBox062(geometry, center + new Vector3(0f, wallHeight, depth * 0.45f), new Vector3(width * 0.9f, 0.055f, 0.055f), C(175, 139, 83)); }
                    ArchitectureBox062(geometry, center + new Vector3(width * 0.28f, 0.13f, -depth * 0.25f), new Vector3(0.18f, 0.16f, 0.3f), C(146, 106, 66));
                }
                VisibleConstructionSites062++;
            }
        }

        /// <summary>
        /// Squared horizontal distance to the view centre, used only for sorting lamps.
        /// </summary>
        private float LampDistance062(StreetLamp062 lamp) { float dx = world.GridX(lamp.cell) - livingVisualCenter062.x, dz = world.GridZ(lamp.cell) - livingVisualCenter062.z; return dx * dx + dz * dz; }

        /// <summary>
        /// Adds faint orange glows over populated 16-unit sectors around the focus when zoomed out
        /// at night, nearest sectors first.
        /// </summary>
        private void UpdateDistantCityGlow062(float night)
        {
            // Skipped in free roam, below zoom 38, and when night is under 0.15.
            if (freeRoam || zoom < 38f || night < 0.15f) return;
            // FloorToInt keeps sector indices correct for negative coordinates; negative sectors
            // are skipped below.
            int cx = Mathf.FloorToInt(focus.x / 16f), cz = Mathf.FloorToInt(focus.z / 16f);
            // The search goes outward ring by ring up to ceil(zoom / 16) clamped to 2–16; zoom 50
            // gives 4 rings, a 9×9 block of sectors. It stops at 64 glows.
            for (int maxRadius = Mathf.Clamp(Mathf.CeilToInt(zoom / 16f), 2, 16), radius = 0; radius <= maxRadius && DistantCityGlows062 < 64; radius++)
            for (int dz = -radius; dz <= radius && DistantCityGlows062 < 64; dz++)
            for (int dx = -radius; dx <= radius && DistantCityGlows062 < 64; dx++)
            {
                // Beyond the centre ring, only cells on the ring's border are visited, so each
                // sector is checked once.
                if (radius > 0 && Math.Abs(dx) != radius && Math.Abs(dz) != radius) continue;
                int sectorX = cx + dx, sectorZ = cz + dz; if (sectorX < 0 || sectorZ < 0 || !world.TryCityLightSector062(sectorX, sectorZ, out CityLightSector062 sector) || sector.buildings == 0) continue;
                // The sector stores sums, so dividing by its building count gives the average
                // building position and height.
                Vector3 center = new Vector3(sector.x / sector.buildings, sector.height / sector.buildings + 0.12f, sector.z / sector.buildings);
                // 16 buildings give 2 + 4 × 0.9 = 5.6; the size is always kept within 2–7.
                float size = Mathf.Clamp(2f + Mathf.Sqrt(sector.buildings) * 0.9f, 2f, 7f);
                // Alpha rises with sector strength (full at 40) and with night, and fades in from
                // zoom 38 to 85; the 0.12 factor keeps the glow faint.
                float alpha = Mathf.Clamp01(sector.strength * 0.025f) * night * Mathf.InverseLerp(38f, 85f, zoom) * 0.12f;
                lightGlowData062.Quad(center, Vector3.right * size, Vector3.forward * size, new Color(1f, 0.65f, 0.25f, alpha)); DistantCityGlows062++;
            }
        }

        /// <summary>
        /// True only on large maps (grid over 240) when zoomed out, or when a wide aspect makes the
        /// visible width exceed 100.
        /// </summary>
        private bool FarLifeView => world.GridSize > 240 && (zoom > 55f || cam.aspect * zoom > 100f);
        /// <summary>
        /// Dropping the cached overview and zeroing its timer and zoom makes the next overview
        /// update rebuild immediately.
        /// </summary>
        private void ResetLifeOverview() { lifeOverview = null; lifeOverviewMesh = null; lifeOverviewNext = 0f; lifeOverviewZoom = 0f; }
    }
}
