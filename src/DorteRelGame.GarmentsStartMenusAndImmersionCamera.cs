/*
 * Builds several parts of the game's presentation layer. It rebuilds a person's period garments
 * from heritage designs, and loads and caches sliced UI sprites to skin menu images, icons and
 * buttons. It lays out the empty-start and era/theme start menus and launches a chosen start. It
 * bakes a low fence mesh around eligible homes. It also runs the immersion camera: preferences are
 * loaded once from PlayerPrefs, written back and saved after a short delay, and a per-frame tick
 * handles photo mode, orbit, cinematic rotation and keyboard travel before the focus is clamped to
 * the map grid.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        /// <summary>
        /// Replaces an actor's garment blocks to match the person's heritage garment. It returns
        /// early for people with a themeEra of 3 or more, for people who have a world design, and
        /// when the actor already shows this garment, so repeated calls do no work until the
        /// garment changes. Shape codes choose parts: 4 and above dress the torso in cloth, 1 makes
        /// a taller waist wrap, 2 and 3 add a sash, 5 and above add sleeves on odd-indexed limbs
        /// (longer for 7), and 6 and 7 add a mantle.
        /// </summary>
        private void HeritageClothes(ActorView a, Person p)
        {
            if (p.themeEra >= 3 || world.Design(p) != null) return;
            if (!world.CanDevelopClothing(p) || a.clothingId == p.garment) return;
            HeritageDesign d = WorldState.Heritage(p.garment);
            // The id is recorded before rebuilding, so the check above stops the next call from
            // doing the same work again.
            a.clothingId = p.garment;
            // Old garment objects are destroyed before new ones are added, so blocks never stack
            // up across garment changes.
            foreach (GameObject o in a.garments) if (o != null) Destroy(o);
            a.garments.Clear();
            Color32 skin = a.skin;
            Color32 cloth = HeritageColor(d);
            Transform torso = a.body.Find("Torso");
            if (torso != null) torso.GetComponent<Renderer>().sharedMaterial = Mat(d != null && d.shape >= 4 ? cloth : skin);
            // Only even-indexed entries get their Limb child reset to skin, which undoes any cloth
            // look left by the previous garment.
            for (int i = 0; i < a.legs.Count; i += 2) { var lf = a.legs[i].Find("Limb"); if (lf != null) lf.GetComponent<Renderer>().sharedMaterial = Mat(skin); }
            int shape = d == null ? 0 : d.shape;
            // Relative size of the torso against its base dimensions, used to fit layers to body
            // shape. A torso scaled (0.37, 0.47, 0.22) gives (1, 1, 1), while an x scale of 0.74
            // doubles garment width.
            Vector3 layerScale = torso == null ? Vector3.one : new Vector3(torso.localScale.x / 0.37f, torso.localScale.y / 0.47f, torso.localScale.z / 0.22f);
            Vector3 torsoCenter = torso == null ? new Vector3(0f, 0.79f, 0f) : torso.localPosition;
            a.garments.Add(Block(a.body, "Waist wrap", torsoCenter + new Vector3(0f, -0.26f * layerScale.y, 0f), Vector3.Scale(new Vector3(0.39f, shape == 1 ? 0.29f : 0.17f, 0.26f), layerScale), cloth));
            if (shape == 2 || shape == 3) a.garments.Add(Block(a.body, "Sash", torsoCenter + new Vector3(0f, 0.03f * layerScale.y, 0.13f * layerScale.z), Vector3.Scale(new Vector3(0.35f, 0.095f, 0.045f), layerScale), Dark(cloth, 0.8f)));
            if (shape >= 5) for (int i = 1; i < a.legs.Count; i += 2) a.garments.Add(Block(a.legs[i], "Fitted sleeve", new Vector3(0f, -0.10f, 0f), new Vector3(0.16f, shape == 7 ? 0.40f : 0.22f, 0.16f), cloth));
            if (shape == 6 || shape == 7)
                a.garments.Add(Block(a.body, "Mantle", torsoCenter + new Vector3(0f, -0.01f * layerScale.y, -0.14f * layerScale.z), Vector3.Scale(new Vector3(0.49f, 0.52f, 0.055f), layerScale), cloth));
        }

        /// <summary>
        /// Results are cached by key. A missing texture returns null without being cached, so it is
        /// looked up again on every call.
        /// </summary>
        Sprite SkinSprite(string key, int border)
        {
            if (heritageSprites.TryGetValue(key, out Sprite cached)) return cached;
            Texture2D t = Resources.Load<Texture2D>("HeritageUI/" + key);
            if (t == null) return null;
            t.filterMode = FilterMode.Bilinear; t.wrapMode = TextureWrapMode.Clamp;
            // The same border value on all four sides sets up nine-slice scaling for
            // Image.Type.Sliced.
            Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(.5f, .5f), 100,
                0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
            heritageSprites.Add(key, s); return s;
        }
        void Skin(UnityEngine.UI.Image im, string key, int border, Color tint)
        {
            Sprite s = SkinSprite(key, border);
            // If no texture exists, the image keeps its current sprite, type and color.
            if (s == null) return;
            im.sprite = s; im.type = UnityEngine.UI.Image.Type.Sliced; im.color = tint;
        }
        void DecorateFill(UnityEngine.UI.Image im, Color color)
        {
            // Colors are matched by exact equality against the theme colors. Any other color
            // leaves the image unchanged.
            if (color == panel) { AtlasSkin(im, "P02_Plain_Parchment_Panel"); return; }
            if (color == card) { AtlasSkin(im, "P05_Inner_Recessed_Box"); return; }
            if (color == accent) { AtlasSkin(im, "B04_Normal"); return; }
            if (color == wood) { AtlasSkin(im, "P03_Wooden_Toolbar_Frame"); }
        }
        void Icon(Transform root, string key, float x, float y, float size)
        {
            // An unknown key maps to null and draws no icon.
            string a = key == "Sun" ? "Antique_Gold/E01_Day" : key == "Save" ? "Antique_Gold/N02_Save" :
                key == "Book" ? "Antique_Gold/N09_Journal" : key == "Gear" ? "Antique_Gold/N04_Settings" :
                key == "Compass" ? "D01_Compass_Rose" : key == "Leaf" ? "D02_Leaf_Corner" : null;
            if (a != null) AtlasIcon(root, a, x, y, size, size);
        }
        void CategoryIcon(UnityEngine.UI.Button b, string key)
        {
            string a = key == "Life" ? "K01_Life" : key == "Landscape" ? "K02_Landscape" : key == "Build" ? "K03_Build" :
                key == "Powers" ? "K04_Powers" : "K05_Inspect";
            AtlasIconButton(b, a, false);
        }
        void ConfirmEmptyStart()
        {
            ResetMenuBody();
            TextAt(menuBody, "EMPTINESS", 42, ink, 20, 700, 1280, 70, TextAnchor.MiddleCenter);
            TextAt(menuBody, "Begin a new universe without stars, planets or active rules. Your current unsaved session will be replaced; your existing save will not be overwritten until you save again.", 23, dim, 220, 480, 880, 160, TextAnchor.MiddleCenter);
            // Starts a universe with zero stars and no active planet index.
            B(menuBody, "Confirm", "Begin with nothing", 440, 330, 440, 65,
                () => StartUniverse(new UniverseData { stars = 0, active = -1, name = "Emptiness" }, true), accent, 23);
            B(menuBody, "Back", "Back to main menu", 440, 244, 440, 60, MainMenu, card, 21);
        }
        void HeaderAction(UnityEngine.UI.Button b, string key)
        {
            AtlasButton(b, "B03", false, true);
            // Keys that are not listed are passed through as the atlas sprite name.
            AtlasIconButton(b, key == "Save" ? "N02_Save" : key == "Book" ? "N09_Journal" : key == "Gear" ? "N04_Settings" : key, true);
            FitLine(b.GetComponentInChildren<UnityEngine.UI.Text>(), 12, 16);
        }
        void UpdateNotice()
        {
            // The plate is visible only while the main menu is hidden, the toast time has not
            // passed and there is a status message.
            if (noticePlate != null) noticePlate.SetActive(!menuRoot.activeSelf && Time.unscaledTime < toastUntil && !string.IsNullOrEmpty(status));
        }
        string CalendarClock()
        {
            // The modulo wraps a full phase back to midnight. For example, a DayPhase of 0.5 gives
            // 720 minutes, which reads as "12:00".
            int total = Mathf.FloorToInt(world.DayPhase * 24f * 60f) % (24 * 60);
            return (total / 60).ToString("00") + ":" + (total % 60).ToString("00");
        }
        void QuickHistorical()
        {
            // Marks the menu as reached from the main menu, so its Back button returns there
            // instead of to the scenario menu.
            directHistorical = true;
            creationMapSize = 100;
            creationProbability = new ProbabilitySettings { enabled = true, seed = Random.Range(1, 999999) };
            HistoricalMenu();
        }
        string MapSizeLabel(int n) { return "Map: " + n + " × " + n + "  >"; }
        /// <summary>
        /// Steps through the size list cyclically. A size that is not in the list gives an IndexOf
        /// of -1, so it restarts at the first entry.
        /// </summary>
        int NextMapSize(int n) { int[] v = PlanetSetup.MapSizes; return v[(System.Array.IndexOf(v, n) + 1) % v.Length]; }
        void HistoricalMenu()
        {
            ResetMenuBody();
            TextAt(menuBody, "ERA & THEME STARTS", 40, ink, 20, 742, 1280, 62, TextAnchor.MiddleLeft);
            TextAt(menuBody, "A living world from the first second. Observe, intervene or let history unfold.", 20, dim, 20, 689, 1280, 48, TextAnchor.MiddleLeft);
            // Eight cards per page. The stored page is clamped because the name list length
            // decides how many pages exist.
            int pages = Mathf.CeilToInt(HistoricalStarts.Names.Length / 8f); themedPage = Mathf.Clamp(themedPage, 0, pages - 1);
            for (int i = 0; i < 8; i++)
            {
                // n is copied for each card, so each button's lambda launches its own start rather
                // than the last loop value.
                int n = themedPage * 8 + i; if (n >= HistoricalStarts.Names.Length) break;
                // Two columns by four rows. Card 0 sits at the top left, at y = 174 + 3·123 = 543.
                RectTransform c = At(menuBody, "Historical scenario", 20 + (i % 2) * 645, 174 + (3 - i / 2) * 123, 625, 111);
                UnityEngine.UI.Button b = Btn(c, "", () => LaunchHistorical(n), card, 19); AtlasLargeCard(b);
                SetupIcon(c, n >= 11 ? "Plane" : n >= 9 ? "Train" : n >= 4 ? "Horse" : n == 0 ? "Dinosaur" : "Human", 16, 35, 52);
                TextAt(c, HistoricalStarts.Names[n], 25, ink, 82, 54, 523, 47, TextAnchor.MiddleLeft);
                TextAt(c, HistoricalStarts.Descriptions[n], 18, dim, 82, 9, 523, 45, TextAnchor.MiddleLeft);
            }
            B(menuBody, "Page", "Page " + (themedPage + 1) + " / " + pages + " >", 20, 125, 300, 39, () => { themedPage = (themedPage + 1) % pages; HistoricalMenu(); }, card, 18);
            // Toggling rebuilds the whole menu, so the label and the accent color reflect the new
            // state.
            B(menuBody, "Procedural", creationProbability.AllProcedural ? "All procedural: ON" : "All procedural: OFF", 340, 125, 440, 39, () =>
            {
                creationProbability.SetAllProcedural(!creationProbability.AllProcedural);
                HistoricalMenu();
            }, creationProbability.AllProcedural ? accent : card, 18);
            // Rows are squared, so 5 rows per side would show 25 potential settlements.
            TextAt(menuBody, "Developed starts: " + (WorldState.ThemedRegionRows(creationMapSize) * WorldState.ThemedRegionRows(creationMapSize)) + " potential settlements · terrain shapes the plan",
                16, dim, 800, 125, 500, 39, TextAnchor.MiddleLeft);
            B(menuBody, "Back", directHistorical ? "< Main menu" : "< Scenarios", 20, 48, 270, 64, () => { if (directHistorical) MainMenu(); else ScenarioMenu(); }, card, 21);
            B(menuBody, "Size", MapSizeLabel(creationMapSize), 310, 48, 360, 64, () => MapSizeMenu(creationMapSize, v => creationMapSize = v, HistoricalMenu), card, 21);
            B(menuBody, "People", "People & traits", 690, 48, 290, 64, () => SocietyMenu(creationSociety, HistoricalMenu), card, 20);
            B(menuBody, "Random", "Surprise me  >", 990, 48, 310, 64, () => LaunchHistorical(Random.Range(0, HistoricalStarts.Names.Length)), accent, 22);
        }
        void LaunchHistorical(int n)
        {
            UniverseData probe = Preset(0);
            ApplyProbability(probe);
            PlanetSetup historicalSetup = HistoricalStarts.Create(n, creationMapSize, Random.Range(1, 999999), probe.probability);
            // The JSON round trip gives the setup its own copy of the society settings, so later
            // edits in the People menu do not change the launched world.
            historicalSetup.society = JsonUtility.FromJson<SocietySetup>(JsonUtility.ToJson(creationSociety)); probe.name = historicalSetup.name; probe.planets[0].setup = historicalSetup;
            // Stops before starting if the memory check for planet 0 fails.
            if (!CheckMapMemory(probe, 0)) return;
            // After start, the camera centres on the first human, or on anyone if there are no
            // humans. Zoom is capped at 24 or 60% of the grid size, whichever is smaller.
            StartUniverse(probe, false, () => { if (world.life.Count > 0) { Person p = world.life.Find(a => a.species == Species.Human) ?? world.life[0]; focus = new Vector3(p.x, 0, p.z); zoom = Mathf.Min(24, world.GridSize * .6f); UpdateCamera(); } Say("Themed start: observe the world or intervene whenever you like."); });
        }
        GameObject MakeHorseCarriage() { return CreateVehicleModel062(4, 0, 0, buildings, false); }
        /// <summary>
        /// Adds one baked fence mesh under the home. Homes are skipped when their catalog
        /// definition exists with a group other than 2, or when their tool is 45 or 46.
        /// </summary>
        void AddHouseBoundary(GameObject root, Hut home)
        {
            StructureDefinition definition = StructureCatalog.Get((Tool)home.catalogTool);
            if (definition != null && definition.group != 2)
                return;
            if (home.catalogTool == 45 || home.catalogTool == 46)
                return;
            Transform fence = new GameObject("Household garden boundary").transform;
            fence.SetParent(root.transform, false);
            Vector3 scale = root.transform.localScale;
            // Cancels the parent's scale so fence parts are sized in world units. The 0.01 floor
            // prevents division by zero.
            fence.localScale = new Vector3(1f / Mathf.Max(.01f, scale.x), 1f / Mathf.Max(.01f, scale.y), 1f / Mathf.Max(.01f, scale.z));
            // Half-extents sit just inside the footprint. The footprint floor of 1 keeps each side
            // longer than zero, so the segment count below is at least 1.
            float x = Mathf.Max(1, home.footprintWidth) * .46f, z = Mathf.Max(1, home.footprintDepth) * .46f;
            bool masonry = home.brickReinforced || home.level >= 3;
            bool modern = home.archiveModern != 0;
            Color32 posts = modern ? C(72, 86, 82) : masonry ? C(160, 151, 130) : C(153, 112, 66);
            float postHeight = modern ? .26f : masonry ? .23f : .24f;
            SurfaceMesh mesh = new SurfaceMesh();
            // The name argument is ignored. All parts go into the same mesh.
            void Part(string name, Vector3 position, Vector3 size, Color32 tint)
            {
                TerrainBox(mesh, position, size, tint);
            }
            // Low property edge only: picket or garden boundary, never a taller building wall.
            for (int side = 0; side < 3; side++)
            {
                // Sides 0, 1 and 2 are the -x edge, the +z edge and the +x edge. The -z edge is
                // left open and gets only gateposts.
                Vector3 a = side == 0 ? new Vector3(-x, 0, -z) : side == 1 ? new Vector3(-x, 0, z) : new Vector3(x, 0, z);
                Vector3 b = side == 0 ? new Vector3(-x, 0, z) : side == 1 ? new Vector3(x, 0, z) : new Vector3(x, 0, -z);
                // Posts are spaced about one interval apart, with segments+1 posts per side. A
                // side 1.84 long with an interval of 0.5 would give 4 segments and 5 posts.
                int segments = Mathf.CeilToInt(Vector3.Distance(a, b) / .18f);
                for (int p = 0; p <= segments; p++)
                {
                    Vector3 point = Vector3.Lerp(a, b, p / (float)segments);
                    Part(modern ? "Iron garden picket" : "Fence post", point + Vector3.up * postHeight * .5f, new Vector3(modern?.025f:.045f, postHeight, .045f), posts);
                    if (masonry) Part("Stone coping", point + Vector3.up * (postHeight + .02f), new Vector3(.065f, .04f, .065f), C(191, 180, 155));
                }
                Vector3 mid = (a + b) * .5f;
                // Rails run along x on the +z side and along z on the two x sides.
                Vector3 size = side == 1 ? new Vector3(x * 2f, .035f, .035f) : new Vector3(.035f, .035f, z * 2f);
                if (masonry)
                {
                    // Masonry homes get a solid low wall at 80% of post height instead of two
                    // rails.
                    Part("Garden masonry wall", mid + Vector3.up * postHeight * .4f, new Vector3(side==1 ? x*2f : .065f, postHeight * .8f, side==1 ? .065f : z*2f), posts);
                }
                else
                {
                    for (int r = 0; r < 2; r++) Part(modern ? "Iron garden rail" : "Fence cross rail", mid + Vector3.up * (.08f + r * .1f), size, posts);
                }
            }
            // g takes only -1 and 1, which places a gatepost on each side of the gap at x = ±0.18.
            for (int g = -1; g <= 1; g += 2)
            {
                Part("Gatepost", new Vector3(g * .18f, postHeight * .6f, -z), new Vector3(.06f, postHeight * 1.2f, .06f), posts);
                Part("Gatepost cap", new Vector3(g * .18f, postHeight * 1.2f, -z), new Vector3(.08f, .035f, .08f), C(197, 179, 131));
            }
            // The mesh is baked once and shared. The lifetime component keeps a reference to this
            // same mesh.
            Mesh baked = mesh.Bake(); fence.gameObject.AddComponent<MeshFilter>().sharedMesh = baked;
            fence.gameObject.AddComponent<MeshRenderer>().sharedMaterial = terrainMat != null ? terrainMat : LandscapeMaterial(false);
            fence.gameObject.AddComponent<GardenMeshLifetime>().mesh = baked;
        }
        public bool IsPhotoMode061 { get { return photoMode061; } }
        public bool IsCinematic061 { get { return cinematic061; } }
        /// <summary>
        /// The pointer belongs to immersion during photo mode and while a capture is still pending.
        /// </summary>
        public bool ImmersionOwnsPointer061 { get { return photoMode061 || capturePending061; } }
        /// <summary>
        /// Reduced motion forces zero, which also stops the cinematic auto-rotation in
        /// TickImmersion061.
        /// </summary>
        public float MotionIntensity061 { get { return reducedMotion061 ? 0f : motionAmount061; } }
        public string LastPhotoPath061 { get { return lastPhoto061; } }
        public Canvas ImmersionCanvas061 { get { return presentationCanvas061; } }
        public void InitializeImmersion061()
        {
            // Runs only once per instance. TickImmersion061 calls it every frame as a lazy
            // initializer.
            if (immersionInitialized061) return;
            immersionInitialized061 = true;
            cameraPan061 = ReadImmersion061("Pan", 1f, 0.25f, 3f);
            cameraZoom061 = ReadImmersion061("Zoom", 1f, 0.25f, 3f);
            cameraLook061 = ReadImmersion061("Look", 1f, 0.2f, 3f);
            cameraSmoothing061 = ReadImmersion061("Smoothing", 0.55f, 0f, 1f);
            motionAmount061 = ReadImmersion061("Motion", 1f, 0f, 1f);
            roamSpeed = ReadImmersion061("WalkSpeed", 4f, 1f, 20f);
            cinematicSpeed061 = ReadImmersion061("CinemaSpeed", 4f, 0.5f, 12f);
            groundRoam061 = PlayerPrefs.GetInt("DorteRel.Immersion061.GroundWalk", 1) != 0;
            proceduralMusic061 = PlayerPrefs.GetInt("DorteRel.Immersion061.ProceduralMusic", 1) != 0;
            spatialAudio061 = PlayerPrefs.GetInt("DorteRel.Immersion061.SpatialAudio", 1) != 0;
            roamSurface061 = new RoamWorldSurface061(this);
            for (int i = 0; i < cameraBookmarks061.Length; i++)
            {
                string raw = PlayerPrefs.GetString("DorteRel.Immersion061.Bookmark" + i, "");
                // An empty entry, bad JSON or a null result all fall back to a default bookmark,
                // so no slot is ever null.
                try { cameraBookmarks061[i] = string.IsNullOrEmpty(raw) ? new CameraBookmark061() : JsonUtility.FromJson<CameraBookmark061>(raw); }
                catch (System.ArgumentException) { cameraBookmarks061[i] = new CameraBookmark061(); }
                if (cameraBookmarks061[i] == null) cameraBookmarks061[i] = new CameraBookmark061();
            }
        }
        float ReadImmersion061(string key, float fallback, float min, float max)
        {
            // The stored value is clamped to the range, with the fallback passed for values the
            // clamp rejects.
            return ImmersionMath061.Clamp(PlayerPrefs.GetFloat(ImmersionPrefs061 + key, fallback), min, max, fallback);
        }
        void DirtyImmersion061()
        {
            PlayerPrefs.SetFloat("DorteRel.Immersion061.Pan", cameraPan061);
            PlayerPrefs.SetFloat("DorteRel.Immersion061.Zoom", cameraZoom061);
            PlayerPrefs.SetFloat("DorteRel.Immersion061.Look", cameraLook061);
            PlayerPrefs.SetFloat("DorteRel.Immersion061.Smoothing", cameraSmoothing061);
            PlayerPrefs.SetFloat("DorteRel.Immersion061.Motion", motionAmount061);
            PlayerPrefs.SetFloat("DorteRel.Immersion061.WalkSpeed", roamSpeed);
            PlayerPrefs.SetFloat("DorteRel.Immersion061.CinemaSpeed", cinematicSpeed061);
            PlayerPrefs.SetInt("DorteRel.Immersion061.GroundWalk", groundRoam061 ? 1 : 0);
            PlayerPrefs.SetInt("DorteRel.Immersion061.ProceduralMusic", proceduralMusic061 ? 1 : 0);
            PlayerPrefs.SetInt("DorteRel.Immersion061.SpatialAudio", spatialAudio061 ? 1 : 0);
            // The disk save is deferred 0.75 seconds, so a burst of slider changes ends in a
            // single PlayerPrefs.Save in TickImmersion061.
            immersionDirty061 = true; immersionSaveAt061 = Time.unscaledTime + 0.75f;
        }
        public void SetReducedMotion061(bool value) { reducedMotion061 = value; if (value) SetCinematic061(false); }
        public void TickImmersion061()
        {
            InitializeImmersion061();
            // Completes a save requested by DirtyImmersion061 once its delay has passed.
            if (immersionDirty061 && Time.unscaledTime >= immersionSaveAt061) { PlayerPrefs.Save(); immersionDirty061 = false; }
            // A different world instance ends photo mode at once and forces the camera to be set
            // up again.
            if (immersionWorld061 != world)
            {
                if (photoMode061) ExitPhotoModeNow061();
                immersionWorld061 = world;
                cameraReady061 = false;
            }
            // Presentation needs a surface, a world, a hidden menu and no loading in progress.
            // Without it, photo mode is exited and the overlay canvas is hidden.
            bool presentation = surface && world != null && menuRoot != null && !menuRoot.activeSelf && !loadingActive;
            bool cameraOverlay = photoMode061 || cinematic061;
            if (!presentation)
            {
                if (photoMode061) ExitPhotoMode061();
                if (presentationCanvas061 != null) presentationCanvas061.enabled = false;
                return;
            }
            if (presentationCanvas061 != null)
                presentationCanvas061.enabled = cameraOverlay;
            if (photoMode061)
            {
                if (Input.GetKeyDown(KeyCode.Escape)) { ExitPhotoMode061(); return; }
                // Wheel zoom and middle-drag pan are skipped while the pointer is over the photo
                // controls.
                if (!OverPhotoControls061())
                {
                    float wheel = Input.GetAxisRaw("Mouse ScrollWheel");
                    if (Mathf.Abs(wheel) > 0.0001f) { Zoom(-wheel * 20f); }
                    if (Input.GetMouseButton(2))
                    {
                        Vector2 delta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
                        Pan(delta * 8f);
                    }
                }
            }
            bool cameraInputAllowed = CameraInputAllowed061();
            if (!cameraInputAllowed)
                return;
            // The step is capped at 0.1 seconds, so a long frame hitch cannot swing the camera
            // far.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            if (!freeRoam)
            {
                float steer = (VillageKey("Orbit right", true) ? 1f : 0f) - (VillageKey("Orbit left", true) ? 1f : 0f);
                // Rotation is 42 degrees per second scaled by look sensitivity. With a sensitivity
                // of 1 and a step of 0.02 s, it turns 0.84 degrees. Repeat keeps the yaw in the
                // 0–360 range.
                orbitYaw = Mathf.Repeat(orbitYaw + steer * dt * 42f * cameraLook061, 360f);
                // Cinematic mode auto-rotates only when the player is neither steering nor
                // orbit-looking. Its rate drops to zero under reduced motion.
                if (cinematic061 && !orbitLooking && steer == 0f) orbitYaw = Mathf.Repeat(orbitYaw + dt * cinematicSpeed061 * MotionIntensity061, 360f);
            }
            if (photoStatus061 != null && photoMode061)
                photoStatus061.text = capturePending061 ? "Saving PNG..." : string.IsNullOrEmpty(photoNotice061) ? "Photo mode · simulation paused · camera controls remain available" : photoNotice061;
        }
        bool CameraInputAllowed061()
        {
            // Any open settings, audio, workshop or conversation root blocks camera input.
            if (!surface || loadingActive || world == null || menuRoot == null || menuRoot.activeSelf || settingsRoot != null || audioSettings != null || workshopRoot != null || conversationRoot != null) return false;
            // Photo mode keeps camera input while paused; ordinary world mode
            // uses the simulation key filter instead.
            return photoMode061 || WorldKeysAllowed();
        }
        /// <summary>
        /// Moves the orbit camera's focus from the keys and follows the selected person, then keeps
        /// the focus on the grid.
        /// </summary>
        public void TickCameraTravel061(float dt)
        {
            if (freeRoam || !CameraInputAllowed061())
                return;

            float lateral = (VillageKey("Move right", true) ? 1f : 0f) - (VillageKey("Move left", true) ? 1f : 0f);
            float forward = (VillageKey("Move forward", true) ? 1f : 0f) - (VillageKey("Move back", true) ? 1f : 0f);
            if (!Mathf.Approximately(lateral, 0f) || !Mathf.Approximately(forward, 0f))
            {
                // Any manual movement ends following.
                follow = false;
                ImmersionMath061.RelativeMove(lateral, forward, orbitYaw, out float moveX, out float moveZ);
                // Movement scales with zoom. A step of 0.02 s at zoom 10 with a pan of 1 moves
                // 0.14 units.
                focus += new Vector3(moveX, 0f, moveZ) * (Mathf.Min(dt, 0.1f) * zoom * 0.7f * cameraPan061);
            }
            if (follow)
            {
                Person p = world.FindLivingPerson(selectedPerson);
                // Following stops if the selected person is no longer found among the living.
                if (p == null) { follow = false; }
                else { float blend = ImmersionMath061.Damping(7f, Mathf.Min(dt, 0.1f)); focus = Vector3.Lerp(focus, new Vector3(p.x, 0, p.z), blend); }
            }
            // Keeps the focus inside the map for both manual travel and following.
            focus.x = Mathf.Clamp(focus.x, 0f, world.GridSize - 1f);
            focus.z = Mathf.Clamp(focus.z, 0f, world.GridSize - 1f);
        }
        public void ResetImmersionCamera061()
        {
            if (photoMode061) ExitPhotoMode061();
            cinematic061 = false; cameraReady061 = false;
            // A frame of -1 marks that no camera frame has been recorded.
            cameraFrame061 = -1;
            spaceCameraOverride061 = false;
            if (presentationCanvas061 != null) presentationCanvas061.enabled = false;
        }
        public void SetSpaceCamera061(Vector3 position, Vector3 target, float size)
        {
            // Non-finite input is ignored, which leaves any previous override in place.
            if (!ImmersionMath061.Finite(position.x) || !ImmersionMath061.Finite(position.y) || !ImmersionMath061.Finite(position.z) ||
                !ImmersionMath061.Finite(target.x) || !ImmersionMath061.Finite(target.y) || !ImmersionMath061.Finite(target.z))
                return;
            // A position on top of the target is offset so the view direction has length.
            if ((target - position).sqrMagnitude < 0.00001f)
                position += new Vector3(0f, 15f, -25f);
            spaceCameraPosition061 = position;
            spaceCameraTarget061 = target;
            // The size is kept between 2 and 10000, with 14 as the fallback.
            spaceCameraSize061 = ImmersionMath061.Clamp(size, 2f, 10000f, 14f);
            spaceCameraOverride061 = true;
        }
    }
}
