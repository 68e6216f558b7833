/*
 * Keeps the zoomed-out population mesh, the planet design tabs, the build-tool pager, the wind and
 * ocean visuals and the faith-institution markers in step with the simulation. Each per-frame
 * updater first checks whether its view applies and hides its objects when it does not, then
 * creates the objects lazily on first use and reuses them afterwards. The costly rebuilds (the
 * overview mesh and the faith scan) run on unscaled-time timers, so they keep refreshing while the
 * game is paused or sped up. Generated meshes and materials go into the shared `generatedMeshes`
 * and `materials` lists, and anything replaced is destroyed so objects do not pile up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DorteRel.Reborn;
using Unity.Profiling;

namespace DorteRel.Reborn
{
    public partial class DorteRelGame : MonoBehaviour
    {
        void DrawLifeOverview()
        {
            // With nothing living and no huts the overview stays hidden, so an empty world leaves
            // no stale mesh on screen.
            if (!FarLifeView || terrainMat == null || (world.life.Count == 0 && world.huts.Count == 0))
            {
                if (lifeOverview != null) lifeOverview.SetActive(false);
                return;
            }
            if (lifeOverview != null)
            {
                lifeOverview.SetActive(true);
                // The mesh is rebuilt at most every half second unless the zoom has moved by at
                // least 12% of its current value; at zoom 100, moving to 112 forces a rebuild at
                // once, while moving to 105 waits for the timer.
                if (Time.unscaledTime < lifeOverviewNext && Mathf.Abs(lifeOverviewZoom - zoom) < zoom * 0.12f) return;
            }
            lifeOverviewNext = Time.unscaledTime + 0.5f; lifeOverviewZoom = zoom;
            SurfaceMesh m = new SurfaceMesh();
            // Marks grow with zoom so they stay readable, with 0.7 as the floor: zoom 50 gives 0.7
            // and zoom 200 gives 1.4; huts use 1.35 times this size.
            float r = Mathf.Max(0.7f, zoom * 0.007f);
            foreach (Person p in world.life)
            {
                // Dead individuals are skipped, so only living ones and standing huts are drawn.
                if (p.hp <= 0) continue;
                Color32 col = p.species == Species.Human ? C(255,222,117) : world.Profile(p).diet == Diet.Carnivore ? C(214,104,79) : C(219,244,193);
                OverviewMark(m, p.x, p.z, r, col);
            }
            foreach (Hut h in world.huts) if (h.hp > 0) OverviewMark(m, world.GridX(h.cell), world.GridZ(h.cell), r * 1.35f, C(120,195,239));
            if (lifeOverview == null)
            {
                lifeOverview = new GameObject("Living population overview");
                lifeOverview.transform.SetParent(landscape, false);
                lifeOverview.AddComponent<MeshFilter>();
                var overviewRenderer = lifeOverview.AddComponent<MeshRenderer>();
                overviewRenderer.sharedMaterial = terrainMat;
            }
            // The previous mesh is untracked and destroyed before its replacement is baked;
            // otherwise every half-second refresh would leak a mesh.
            if (lifeOverviewMesh != null) { generatedMeshes.Remove(lifeOverviewMesh); Object.Destroy(lifeOverviewMesh); }
            lifeOverviewMesh = m.Bake(); generatedMeshes.Add(lifeOverviewMesh); lifeOverview.GetComponent<MeshFilter>().sharedMesh = lifeOverviewMesh;
        }
        /// <summary>
        /// Draws one diamond per entity: first a dark backing 1.22 times larger set 0.02 lower,
        /// then the coloured diamond on top, so the dark rim acts as an outline against the
        /// terrain.
        /// </summary>
        void OverviewMark(SurfaceMesh m, float x, float z, float r, Color32 col)
        {
            float y = 0.36f; float rr = r * 1.22f;
            m.Quad(new Vector3(x-rr,y-0.02f,z), new Vector3(x,y-0.02f,z+rr), new Vector3(x+rr,y-0.02f,z), new Vector3(x,y-0.02f,z-rr), C(48,54,43));
            m.Quad(new Vector3(x-r,y,z), new Vector3(x,y,z+r), new Vector3(x+r,y,z), new Vector3(x,y,z-r), col);
        }

        /// <summary>
        /// With no universe or no planets only the active world is stepped; otherwise every planet,
        /// active or background, advances by the same dt before the space-level tick runs once.
        /// </summary>
        public static void StepAllPlanets(UniverseData u, WorldState active, float dt)
        {
            if (u == null || u.planets.Count == 0) { active?.Step(dt); return; }
            // The live active world is written back into its slot first, so the loop steps that
            // instance and not an older state; an out-of-range index skips the write.
            if (u.active >= 0 && u.active < u.planets.Count) u.planets[u.active].runtime = active;
            foreach (PlanetSlot p in u.planets)
            {
                WorldState w = p.State(); if (w == null) continue;
                // Each planet is told whether the universe has any star on every tick, so a change
                // to the star count reaches all planets on the next step.
                w.hasStar = u.stars > 0;
                w.Step(dt);
            }
            u.TickSpace061(dt);
        }
        void AdvanceUniverse(float dt)
        {
            using (TickSample.Auto())
                StepAllPlanets(universe, world, dt);
        }
        /// <summary>
        /// Labels and planets are paired by index up to the shorter list. The day is 1 + the whole
        /// number of day lengths elapsed, so time 250 with DayLength 100 shows Day 3.
        /// </summary>
        void UpdatePlanetSpaceLabels()
        {
            if (universe == null) return;
            for (int i = 0; i < planetSpaceLabels.Count && i < universe.planets.Count; i++)
            {
                Text t = planetSpaceLabels[i]; if (t == null) continue;
                PlanetSlot p = universe.planets[i]; WorldState w = p.State();
                t.text = p.setup.name + "\n" + (w == null ? "Loading" : w.life.Count + " life  ·  Day " + (1 + (int)(w.time / w.DayLength)));
            }
        }

        /// <summary>
        /// Falls back to a plain text title when the texture cannot be loaded. Otherwise the logo
        /// is fitted inside the box and centred while keeping its aspect: a 400×100 logo in a
        /// 300×100 box gets width min(300, 400) = 300 and height 75, shifted 12.5 down.
        /// </summary>
        void BrandLogo(Transform root, float x, float y, float w, float h)
        {
            Texture2D logo = Resources.Load<Texture2D>("Brand/DorteRelLogo");
            if (logo == null) { TextAt(root,"DorteRel",28,cream,x,y,w,h,TextAnchor.MiddleLeft); return; }
            float width = Mathf.Min(w, h * logo.width / logo.height);
            float height = width * logo.height / logo.width;
            RawImage image = At(root,"DorteRel logo",x+(w-width)/2f,y+(h-height)/2f,width,height).gameObject.AddComponent<RawImage>();
            image.texture = logo;
            // Raycasts are off so the logo never blocks clicks on the elements beneath it.
            image.raycastTarget = false;
        }
        void PlanetSelector()
        {
            int count = universeDraft.planets.Count;
            for (int i=0;i<count;i++)
            {
                // `index` copies the loop variable so each lambda keeps its own tab number. Tabs
                // share 1280 units with a 6-unit gap; with 4 planets each is 314 wide, starting at
                // 20, 340, 660 and 980. Clicking commits the planet being edited before switching,
                // so its edits are kept, and then rebuilds the wizard.
                int index=i;float pillarW=1280f/count-6f; B(menuBody,"Planet tab "+i,(i==wizardPlanet?"EDITING ":"PLANET ")+(i+1),20f+i*(pillarW+6f),637f,pillarW,46f,()=>{CommitPlanet();wizardPlanet=index;Wizard();},i==wizardPlanet?accent:card,17);
            }
            RectTransform status = At(menuBody, "Selected planet status", 20, 568, 1280, 63);
            AtlasArt(status, "P03_Wooden_Toolbar_Frame");
            AtlasIcon(status, "Antique_Gold/E11_Planet", 12, 13, 34, 34);
            planetStatus = TextAt(status, "", 18, cream, 55, 4, 1205, 55);
            UpdatePlanetStatus();
        }
        void UpdatePlanetStatus()
        {
            // The status always belongs to the currently displayed design tab.
            if (planetStatus == null || universeDraft == null || wizardPlanet < 0 || wizardPlanet >= universeDraft.planets.Count) return;
            PlanetSetup setup = universeDraft.planets[wizardPlanet].setup;
            int water = PlanetMaps.WaterPercent(setup);
            List<string> issues = setup.CompatibilityIssues(water);
            // At most two compatibility issues are spelled out and the rest are counted; five
            // issues show two, followed by "+3 more".
            planetStatus.text = "EDITING PLANET " + (wizardPlanet + 1) + " / " + universeDraft.planets.Count +
                "  —  " + setup.name + "\n" + (issues.Count == 0
                ? "Compatible  ·  Water " + water + "%"
                : "HOSTILE: " + string.Join("; ", issues.GetRange(0, Mathf.Min(2, issues.Count)).ToArray()) +
                  (issues.Count > 2 ? "  •  +" + (issues.Count - 2) + " more (Ecosystem / Review)" : ""));
        }

        Tool[] BuildingPage()
        {
            Tool[] all=DockCategories.BuildingTools(buildingGroup);
            // The page is clamped on every call because switching to a group with fewer tools can
            // leave the stored page past the end.
            buildingPage=Mathf.Clamp(buildingPage,0,DockCategories.PageCount(all.Length)-1);
            return DockCategories.Page(all,buildingPage);
        }
        void BuildingPager()
        {
            // The arrows and the page counter appear only when there is more than one page; the
            // Procedural/Library caption always appears.
            int pages=DockCategories.PageCount(DockCategories.BuildingTools(buildingGroup).Length);
            if(pages>1)
            {
                // Paging wraps in both directions: going back from page 0 of 3 gives (0+3−1)%3 =
                // 2. Each turn resets the tool to Inspect and rebuilds the row so the buttons
                // match the new page.
                B(toolRow,"Previous build page","<",1410,44,44,44,()=>{buildingPage=(buildingPage+pages-1)%pages;SelectTool(Tool.Inspect);RebuildTools();},card,16);
                FitLine(TextAt(toolRow,(buildingPage+1)+"/"+pages,14,ink,1454,44,36,44,TextAnchor.MiddleCenter),10,14);
                B(toolRow,"Next build page",">",1490,44,44,44,()=>{buildingPage=(buildingPage+1)%pages;SelectTool(Tool.Inspect);RebuildTools();},card,16);
            }
            TextAt(toolRow, world.ProceduralCraft ? "Procedural" : "Library", 14, dim, 1410, 0, 124, 28, TextAnchor.MiddleCenter);
        }
        void UpdateLivingWeather()
        {
            bool active = surface && menuRoot != null && !menuRoot.activeSelf && world != null && landscape != null;
            // The global wind value is zeroed whenever the scene is not showing or wind graphics
            // are off, so shaders stop swaying even when the effect objects are hidden.
            Shader.SetGlobalFloat("_SVWind", active && graphicsWind ? MotionIntensity061 : 0f);
            if (!active)
            {
                if (livingWeather != null) livingWeather.gameObject.SetActive(false);
                return;
            }
            // The ocean and twelve ribbons are built once and then reused. The primitive's
            // collider is removed so it does not catch clicks or physics, and the new materials go
            // into `materials`.
            if (livingWeather == null)
            {
                windTrails.Clear();
                livingWeather = new GameObject("Coastal water and breeze").transform;
                livingWeather.SetParent(landscape, false);
                borderOcean = GameObject.CreatePrimitive(PrimitiveType.Plane);
                borderOcean.name = "Animated ocean surround";
                borderOcean.transform.SetParent(livingWeather, false);
                Object.Destroy(borderOcean.GetComponent<Collider>());
                Material oceanMat = new Material(Resources.Load<Shader>("BorderOcean"));
                materials.Add(oceanMat);
                var oceanRenderer = borderOcean.GetComponent<Renderer>();
                oceanRenderer.sharedMaterial = oceanMat;
                oceanRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                oceanRenderer.receiveShadows = false;
                Material ribbonMat = new Material(Resources.Load<Shader>("BreezeRibbon")); materials.Add(ribbonMat);
                for (int i=0;i<12;i++)
                {
                    GameObject go=new GameObject("Breeze ribbon"); go.transform.SetParent(livingWeather,false);
                    LineRenderer l=go.AddComponent<LineRenderer>(); l.sharedMaterial=ribbonMat;
                    l.positionCount=14; l.widthMultiplier=0.018f; l.widthCurve=new AnimationCurve(new Keyframe(0,0),new Keyframe(.4f,1),new Keyframe(1,0));
                    l.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off; l.receiveShadows=false;
                    windTrails.Add(l);
                }
            }
            livingWeather.gameObject.SetActive(true);
            float grid = world.GridSize;
            RefreshCoastMask061();
            // The bounds run from −0.5 to grid−0.5 on both axes, the outer edges of cells centred
            // on whole-number coordinates.
            Shader.SetGlobalVector("_SVMapBounds", new Vector4(-0.5f, -0.5f, grid - 0.5f, grid - 0.5f));
            borderOcean.transform.localPosition = new Vector3(grid * 0.5f, -0.035f, grid * 0.5f);
            // A Unity plane primitive is 10 units wide, so this scale makes the ocean grid+1800
            // units across, centred on the map with 900 units of water beyond each edge.
            borderOcean.transform.localScale = new Vector3((grid + 1800f) / 10f, 1f, (grid + 1800f) / 10f);
            float t = environmentClock061;
            // All twelve ribbons always exist, and this budget decides how many may show: none
            // when wind is off, 4 in economical graphics, 12 otherwise.
            int budget = graphicsWind && MotionIntensity061 > 0f ? (economicalGraphics ? 4 : 12) : 0;
            Vector3 anchor = freeRoam ? cam.transform.position : focus;
            for (int i=0;i<windTrails.Count;i++)
            {
                LineRenderer l=windTrails[i];
                // Each ribbon's phase cycles from 0 to 1 at 0.11 per clock unit, offset by 0.173
                // per ribbon. It sweeps from 14 units behind the anchor to 14 ahead along x, at a
                // fixed z offset of up to ±12.
                float phase=Mathf.Repeat(t*.11f+i*.173f,1f);
                float sx=anchor.x-14f+phase*28f,sz=anchor.z+Mathf.Sin(i*12.7f)*12f;
                // Ribbons outside the map interior are hidden, which also keeps the terrain height
                // lookup below on valid cells.
                bool visible=i<budget && sx>0&&sz>0&&sx<grid-1&&sz<grid-1;
                l.gameObject.SetActive(visible);
                if(!visible)continue;
                // Alpha rises from 0 to 0.22 at mid-sweep and back to 0, so ribbons fade in and
                // out rather than pop.
                float a=Mathf.Sin(phase*Mathf.PI)*.22f; l.startColor=l.endColor=new Color(.91f,.95f,.79f,a);
                float y=world.Height(world.GridCell(sx,sz))+.9f+(i%3)*.4f;
                for(int p=0;p<14;p++)
                {
                    // Fourteen points span 1.8 units in x and 0.45 in z, with a sine ripple that
                    // moves with the phase; the height sits 0.9 above the terrain plus 0, 0.4 or
                    // 0.8 by ribbon index.
                    float u=p/13f;l.SetPosition(p,new Vector3(sx+u*1.8f,y+Mathf.Sin(u*5+phase*6)*.1f,sz+u*.45f+Mathf.Sin(u*5)*.12f));
                }
            }
        }

        void EnsureFaithLegend062()
        {
            if (faithLegend062 != null || ui == null) return;
            RectTransform root = Rect(ui, "Faith institution legend", new Vector2(0,1), new Vector2(0,1), new Vector2(12,-394), new Vector2(352,-88));
            faithLegend062 = root.gameObject; Fill(root, panel);
            // Placing the legend just after the labels object in sibling order draws it above that
            // object.
            if (labels != null) root.SetSiblingIndex(labels.GetSiblingIndex() + 1);
            TextAt(root,"Faith institutions",21,ink,15,264,310,32,TextAnchor.MiddleLeft);
            // Eight rows match the eight map colours that the marker code clamps to, spaced 25
            // units apart downward.
            for (int i=0;i<8;i++)
            {
                faithLegendSwatches062[i]=Fill(At(root,"Map key "+i,16,232-i*25,15,15),Color.white);
                faithLegendNames062[i]=TextAt(root,"",16,ink,42,226-i*25,282,26,TextAnchor.MiddleLeft);
                FitLine(faithLegendNames062[i],12,16);
            }
            faithLegendSummary062=TextAt(root,"",13,dim,15,8,310,43,TextAnchor.UpperLeft);
        }
        void OpenLivingWorld062()
        {
            RectTransform p = ExperiencePanel061("Living world and night effects");
            TextAt(p,"Lighting follows occupancy, working hours and available fuel or electricity.",19,dim,28,605,1044,42,TextAnchor.MiddleLeft);
            // Every toggle reopens the panel so the button captions and colours show the new
            // state.
            B(p,"Smoke effects","Chimney and steam smoke: "+(SmokeEnabled062?"On":"Off"),28,538,510,48,()=>{SetSmokeEnabled062(!SmokeEnabled062);OpenLivingWorld062();},SmokeEnabled062?accent:card,18);
            B(p,"Local lighting","Nearby light sources: "+(LocalLightsEnabled062?"On":"Off"),552,538,520,48,()=>{SetLocalLights062(!LocalLightsEnabled062);OpenLivingWorld062();},card,18);
            B(p,"Daily routines","Daily routines: "+(world.livingSchedules062?"On":"Off"),28,476,510,48,()=>{world.livingSchedules062=!world.livingSchedules062;OpenLivingWorld062();},card,18);
            B(p,"Automatic street lamps","Fund public lamps: "+(world.automaticStreetLighting062?"On":"Off"),552,476,520,48,()=>{world.automaticStreetLighting062=!world.automaticStreetLighting062;OpenLivingWorld062();},card,18);
            // Name modes cycle through four values and are saved to PlayerPrefs at once, so the
            // choice persists between sessions.
            B(p,"Resident names","Resident names: "+residentNames062+"  >",28,414,510,48,()=>{residentNames062=(ResidentNameMode062)(((int)residentNames062+1)%4);PlayerPrefs.SetInt("DorteRel.Names062",(int)residentNames062);PlayerPrefs.Save();OpenLivingWorld062();},card,18);
            B(p,"Graphics settings","Graphics, clouds and display",552,414,520,48,OpenGraphicsOptions,card,18);
            B(p,"Place street lamp","Build lamp on selected tile",28,346,510,48,()=>{ExperienceResult061(world.TryPlaceStreetLamp062(selectedCell,SelectedLampVillage062(),out string lampDetail),lampDetail);experienceRefreshAt061=0f;},accent,18);
            B(p,"Remove street lamp","Remove selected lamp",552,346,520,48,()=> ExperienceResult061(world.RemoveStreetLamp062(selectedCell,out string lampDetail),lampDetail),card,18);
            ExperienceReportBox061(p,92,230,()=>world.LightingSummary062(-1)+"\n\n"+LivingGraphicsSummary062()+
                "\n\nSelect a road tile near a funded settlement to build a public lamp. Households and services need real supplies; an empty reserve can leave a building dark.");
        }
        /// <summary>
        /// A selected hut decides the village directly. Otherwise the village whose anchor is
        /// nearest the selected cell by grid steps wins, with ties going to the earlier village:
        /// anchor (3,7) against cell (5,4) scores 2+3 = 5. Returns −1 for an invalid cell or when
        /// there are no villages.
        /// </summary>
        int SelectedLampVillage062()
        {
            Hut h = world.HomeById(selectedHut);
            if (h != null) return h.village;
            if (!world.GridValid(selectedCell)) return -1;
            int best=-1,distance=int.MaxValue;
            foreach(Village v in world.villages)
            {
                int d = Mathf.Abs(world.GridX(v.anchor)-world.GridX(selectedCell)) + Mathf.Abs(world.GridZ(v.anchor)-world.GridZ(selectedCell));
                if(d<distance){distance=d;best=v.id;}
            }
            return best;
        }
        void TickLivingInterface062()
        {
            // When the overlay should not show, markers are only hidden, not destroyed, so they
            // can be reused when it returns.
            if (world == null || menuRoot == null || menuRoot.activeSelf || !surface || !faithOverlay062)
            {
                foreach(var marker in faithMarkers062.Values) if(marker!=null)marker.SetActive(false);
                if(faithLegend062!=null)faithLegend062.SetActive(false);
                return;
            }
            EnsureFaithLegend062();
            // The legend gives way while settings or the chronicle are open.
            if (faithLegend062 != null) faithLegend062.SetActive(settingsRoot == null && !showChronicle);
            // The 64-marker cap still scans; limit that full-world scan to a few times a second.
            if (Time.unscaledTime < nextFaithOverlay062 || buildings == null) return;
            nextFaithOverlay062 = Time.unscaledTime + 0.4f;
            expiredFaithMarkers062.Clear();
            // Every existing marker starts as expired; each one refreshed in the loop below is
            // taken off that list, so whatever remains afterwards is out of range or gone.
            foreach(int id in faithMarkers062.Keys) expiredFaithMarkers062.Add(id);
            faithLegendKeys062.Clear();
            int shown=0,legendCount=0;
            if(world.faith062!=null)
                foreach(FaithInstitution062 institution in world.faith062.institutions)
                    {
                        if(shown>=64)break;
                        Hut h=world.HomeById(institution.building);
                        if(h==null||h.hp<=0)continue;
                        Vector3 p=world.BuildingPosition(h);
                        // Only institutions within max(20, zoom×2) of the focus are marked,
                        // compared as squared distances: at zoom 30 the radius is 60, so the
                        // squared distance must not exceed 3600.
                        if((p-focus).sqrMagnitude>Mathf.Max(20,zoom*2)*Mathf.Max(20,zoom*2))continue;
                        shown++;
                        expiredFaithMarkers062.Remove(h.id);
                        if(!faithMarkers062.TryGetValue(h.id,out GameObject marker)||marker==null)
                        {
                            marker=GameObject.CreatePrimitive(PrimitiveType.Cylinder);marker.name="Faith map marker";
                            Object.Destroy(marker.GetComponent<Collider>());marker.transform.SetParent(buildings,false);
                            faithMarkers062[h.id]=marker;
                        }
                        FaithDefinition062 profile=world.FindFaith062(institution.faithKey);
                        // A missing profile or an out-of-range palette falls back to the first
                        // colour or is clamped to the 0–7 range.
                        Color32 color=faithMapColors062[Mathf.Clamp(profile!=null?profile.palette:0,0,7)];
                        marker.GetComponent<Renderer>().sharedMaterial=Mat(color);
                        float roofY=p.y+1.8f;
                        if(homes.TryGetValue(h.id,out GameObject home)&&home!=null)
                        {
                            faithMarkerRenderers062.Clear();home.GetComponentsInChildren(false,faithMarkerRenderers062);
                            // The marker sits 0.2 above the highest active renderer of the
                            // building model, and never lower than 1.8 above the building
                            // position.
                            foreach(Renderer rendered in faithMarkerRenderers062) roofY=Mathf.Max(roofY,rendered.bounds.max.y+0.2f);
                        }
                        marker.transform.position=new Vector3(p.x,roofY,p.z);marker.transform.localScale=new Vector3(.38f,.05f,.38f);
                        marker.SetActive(true);
                        // The set's Add returns false for a profile already seen, so each profile
                        // takes one legend row, in scan order, until the eight rows are full.
                        if(profile!=null&&faithLegendKeys062.Add(profile.key)&&legendCount<faithLegendNames062.Length)
                        {
                            faithLegendNames062[legendCount].text=profile.name;faithLegendSwatches062[legendCount].color=color;
                            legendCount++;
                        }
                    }
            for(int i=0;i<faithLegendNames062.Length;i++)
            {
                faithLegendNames062[i].gameObject.SetActive(i<legendCount);
                faithLegendSwatches062[i].gameObject.SetActive(i<legendCount);
            }
            // The summary counts every marker shown, including ones without a profile, and reports
            // how many distinct profiles did not fit in the eight legend rows.
            faithLegendSummary062.text=shown==0?"No dedicated institutions nearby.":
                shown+" nearby institutions"+(faithLegendKeys062.Count>8?" · "+(faithLegendKeys062.Count-8)+" more profiles":"")+"\nMarkers show buildings; inspect residents for personal beliefs.";
            // Expired and excess markers are not players' data; unreferenced GameObjects would accumulate.
            foreach(int id in expiredFaithMarkers062)if(faithMarkers062.TryGetValue(id,out GameObject stale)&&stale!=null)stale.SetActive(false);
            // Stale markers are only hidden for reuse; they are destroyed and forgotten once the
            // dictionary holds more than 96 entries.
            if(faithMarkers062.Count>96)
            {
                foreach(int id in expiredFaithMarkers062){if(faithMarkers062.TryGetValue(id,out GameObject stale)&&stale!=null)Object.Destroy(stale);faithMarkers062.Remove(id);}
            }
        }
        /// <summary>
        /// Destroys every marker and the legend instead of hiding them, and zeroes the timer, so
        /// the next tick rebuilds the overlay at once and the legend is recreated on demand.
        /// </summary>
        void ResetFaithOverlay062()
        {
            foreach(var marker in faithMarkers062.Values)if(marker!=null)Object.Destroy(marker);
            faithMarkers062.Clear();expiredFaithMarkers062.Clear();faithMarkerRenderers062.Clear();faithLegendKeys062.Clear();
            nextFaithOverlay062=0;
            if(faithLegend062!=null)Object.Destroy(faithLegend062);
            faithLegend062=null;faithLegendSummary062=null;
        }
    }
}
