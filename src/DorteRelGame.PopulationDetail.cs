/*
 * Chooses which residents, animals and homes inside the camera frustum get full 3D models, and
 * draws everything else as a single batched proxy mesh. RefreshPopulationCandidates does a coarse
 * ground-rectangle query followed by exact frustum tests, sorts the results with the selection
 * first and then by distance, and fills the wanted-detail sets under per-kind caps.
 * BuildPopulationDetails then builds a few missing or outdated models per call, and
 * RebuildPopulationProxies records which candidates actually have a matching model and batches the
 * rest. AnimateDetailedPopulation and RefreshDetailedHomes show only the ids recorded there.
 * PruneRenderingCaches evicts stale or dead models and trims both caches to the graphics budget,
 * least recently visible first.
 */
using System.Collections.Generic;

namespace DorteRel.Reborn {
    public partial class DorteRelGame : UnityEngine.MonoBehaviour {
        /// <summary>
        /// Runs the full visibility pass and fills the candidate lists and wanted-id sets that the
        /// build, proxy, animate and prune steps all read, so it must run before them.
        /// </summary>
        private void RefreshPopulationCandidates() {
            float now = UnityEngine.Time.unscaledTime;
            populationViewNext = now + PopulationViewInterval;
            populationViewEarliest = now + 0.08f;
            // A revision change while world.time stayed the same means the world changed without a
            // time step, so the life spatial index is invalidated before QueryLifeBounds below
            // uses it.
            if (populationWorldTime == world.time && populationRevision != world.revision) {
                world.InvalidateLifeSpatialIndex();
            }
            // Records every input this pass depended on: world counts, revision, selections,
            // graphics mode and camera pose and projection.
            populationWorldTime = world.time;
            populationLifeCount = world.life.Count;
            populationHomeCount = world.huts.Count;
            populationRevision = world.revision;
            populationSelection = selectedPerson;
            populationHomeSelection = selectedHut;
            populationEconomical = economicalGraphics;
            populationCameraPosition = cam.transform.position;
            populationCameraRotation = cam.transform.rotation;
            populationZoom = cam.orthographicSize;
            populationAspect = cam.aspect;
            populationOrthographic = cam.orthographic;
            populationFieldOfView = cam.fieldOfView;
            populationFarClip = cam.farClipPlane;
            // Distance ordering is measured from the focus point in orthographic view and from the
            // camera itself in perspective view.
            renderingDistanceOrigin = cam.orthographic ? focus : populationCameraPosition;
            ++RenderingCandidateRefreshes;
            // The frustum planes must be filled before the bounds computation and the per-object
            // tests below, which all read populationFrustum.
            UnityEngine.GeometryUtility.CalculateFrustumPlanes(cam, populationFrustum);
            PopulationGroundBounds(out float minX, out float minZ,
                                   out float maxX, out float maxZ);
            world.QueryLifeBounds(minX, minZ, maxX, maxZ, visibleLifeCandidates);
            // Filters the broadphase results in place: kept entries are packed toward the front
            // and the tail is trimmed, so no second list is needed.
            int candidate = 0;
            for (int i = 0; i < visibleLifeCandidates.Count; ++i) {
                Person worldPerson = visibleLifeCandidates[i];
                if (PopulationPersonInView(worldPerson))
                    visibleLifeCandidates[candidate++] = worldPerson;
            }
            if (candidate < visibleLifeCandidates.Count)
                visibleLifeCandidates.RemoveRange(candidate, visibleLifeCandidates.Count - candidate);
            // The selected person is added separately because the padded ground rectangle can
            // still miss it. It is added only if it truly passes the frustum test, and Contains
            // prevents a duplicate entry.
            if (selectedPerson >= 0) {
                Person selected = world.FindLivingPerson(selectedPerson);
                if (selected != null && PopulationPersonInView(selected
                    ) && !visibleLifeCandidates.Contains(selected)) {
                    visibleLifeCandidates.Add(selected);
                }
            }
            if (lifeRenderComparison == null)
                lifeRenderComparison = CompareRenderedLife;
            // After sorting, the selected person comes first and the rest follow nearest first, so
            // the caps below drop the farthest candidates.
            visibleLifeCandidates.Sort(lifeRenderComparison);
            detailedLifeCandidates.Clear();
            wantedActorDetails.Clear();
            int ordinaryPeople = 0, ordinaryAnimals = 0;
            foreach (Person worldPerson in visibleLifeCandidates) {
                bool selected = worldPerson.id == selectedPerson;
                // The selected person always gets a slot and does not count toward a cap. Humans
                // and animals have separate caps; for example, with economical graphics off, the
                // 129th nearest unselected animal is still accepted (cap 192), while the 129th
                // unselected human is not (cap 128).
                bool capacity = selected
                    || (worldPerson.species == Species.Human
                        ? ordinaryPeople < (economicalGraphics ? 64 : 128)
                        : ordinaryAnimals < (economicalGraphics ? 96 : 192));
                if (!capacity) continue;
                if (!selected) {
                    if (worldPerson.species == Species.Human) ++ordinaryPeople; else ++ordinaryAnimals;
                }
                detailedLifeCandidates.Add(worldPerson);
                wantedActorDetails.Add(worldPerson.id);
                // Only models that already exist get a fresh last-visible time, which protects
                // them from stale pruning and eviction. Missing models are created later by
                // BuildPopulationDetails.
                if (visuals.ContainsKey(worldPerson.id))
                    actorLastVisible[worldPerson.id] = now;
            }
            RefreshRenderingHomeIndex();
            QueryRenderingHomes(minX, minZ, maxX, maxZ);
            if (homeRenderComparison == null)
                homeRenderComparison = CompareRenderedHomes;
            visibleHomeCandidates.Sort(homeRenderComparison);
            detailedHomeCandidates.Clear();
            wantedHomeDetails.Clear();
            // Home cap is 192 with economical graphics and 384 otherwise. The selected hut is
            // accepted even after the cap is reached.
            int limit = economicalGraphics ? 192 : 384;
            foreach (Hut hut in visibleHomeCandidates) {
                if (detailedHomeCandidates.Count >= limit && hut.id != selectedHut)
                    continue;
                detailedHomeCandidates.Add(hut);
                wantedHomeDetails.Add(hut.id);
                if (homes.ContainsKey(hut.id)) homeLastVisible[hut.id] = now;
            }
            // Models that are no longer wanted are only hidden here and stay cached.
            // PruneRenderingCaches and the slot reservation decide when they are destroyed.
            foreach (var pair in visuals) {
                if (!wantedActorDetails.Contains(pair.Key))
                    HideActorView(pair.Value);
            }
            foreach (var pair in homes) {
                if (!wantedHomeDetails.Contains(pair.Key) && pair.Value != null)
                    pair.Value.SetActive(false);
            }
        }
        /// <summary>
        /// Sort comparison for residents: the selected resident first, then by squared ground
        /// distance from renderingDistanceOrigin (which avoids a square root), with the id as a
        /// tiebreak so equal distances always sort in the same order.
        /// </summary>
        private int CompareRenderedLife(Person a, Person b) {
            // The selected resident may be far from the current
            // camera target, but it is the object the controls act on,
            // so it needs the body-level detail state even when every
            // slot is occupied.
            if (a.id == selectedPerson) return b.id == selectedPerson ? 0 : -1;
            if (b.id == selectedPerson) return 1;

            float ax = a.x - renderingDistanceOrigin.x;
            float az = a.z - renderingDistanceOrigin.z;
            float bx = b.x - renderingDistanceOrigin.x;
            float bz = b.z - renderingDistanceOrigin.z;
            int order = (ax * ax + az * az).CompareTo(bx * bx + bz * bz);
            return order != 0 ? order : a.id.CompareTo(b.id);
        }
        /// <summary>
        /// Same ordering as CompareRenderedLife, using each home's grid cell position and
        /// selectedHut.
        /// </summary>
        private int CompareRenderedHomes(Hut a, Hut b) {
            if (a.id == selectedHut) return b.id == selectedHut ? 0 : -1;
            if (b.id == selectedHut) return 1;
            float ax = world.GridX(a.cell) - renderingDistanceOrigin.x;
            float az = world.GridZ(a.cell) - renderingDistanceOrigin.z;
            float bx = world.GridX(b.cell) - renderingDistanceOrigin.x;
            float bz = world.GridZ(b.cell) - renderingDistanceOrigin.z;
            int order = (ax * ax + az * az).CompareTo(bx * bx + bz * bz);
            return order != 0 ? order : a.id.CompareTo(b.id);
        }
        // Grid bounds of the frustum's part between the terrain base
        // and the top height, widened by a margin before the
        // broadphase visibility test.
        private void PopulationGroundBounds(out float minX, out float minZ,
                                            out float maxX, out float maxZ) {
            // Starting at the infinities makes the first included point set all four bounds.
            minX = minZ = float.PositiveInfinity;
            maxX = maxZ = float.NegativeInfinity;

            // The three low bits of i choose left or right, bottom or top, and near or far plane,
            // which gives the eight frustum corners. The viewport range -0.1 to 1.1 widens the
            // view by a tenth on each side.
            for (int i = 0; i < 8; ++i) {
                var corner = cam.ViewportToWorldPoint(new UnityEngine.Vector3(
                    (i & 1) == 0 ? -0.1f : 1.1f,
                    (i & 2) == 0 ? -0.1f : 1.1f,
                    (i & 4) == 0 ? cam.nearClipPlane : cam.farClipPlane));
                populationFrustumCorners[i] = corner;
                // Only corners that lie within the height band are used directly. Corners far
                // above or below the ground would stretch the rectangle.
                if (corner.y >= -1f && corner.y <= 28f)
                    IncludePopulationBound(corner, ref minX, ref minZ, ref maxX, ref maxZ);
            }
            // Any edge crossing the lowest terrain height or the top
            // height contributes its clipped ground span.
            for (int a = 0; a < 8; ++a) {
                // Flipping one bit of a gives a corner that differs along a single axis, so a and
                // b form a frustum edge. Skipping b < a visits each of the 12 edges exactly once.
                for (int bit = 1; bit <= 4; bit *= 2) {
                    int b = a ^ bit;
                    if (b < a) continue;
                    var from = populationFrustumCorners[a];
                    var to = populationFrustumCorners[b];
                    float dy = to.y - from.y;
                    // A horizontal edge never crosses either height plane, and skipping it avoids
                    // dividing by zero.
                    if (UnityEngine.Mathf.Abs(dy) < 0.00001f)
                        continue;
                    // t is where the edge crosses y = -1. For example, with from.y = 20 and to.y =
                    // -4, dy = -24 and t = 21/24 = 0.875, which lies on the edge, so that point is
                    // included.
                    float t = (-1f - from.y) / dy;
                    if (t >= 0f && t <= 1f)
                        IncludePopulationBound(UnityEngine.Vector3.LerpUnclamped(from, to, t),
                            ref minX, ref minZ, ref maxX, ref maxZ);
                    t = (28f - from.y) / dy;
                    if (t >= 0f && t <= 1f)
                        IncludePopulationBound(UnityEngine.Vector3.LerpUnclamped(from, to, t),
                            ref minX, ref minZ, ref maxX, ref maxZ);
                }
            }
            // If nothing was included, the frustum never touches the height band. Returning min 1
            // and max 0 makes an inverted rectangle, which QueryRenderingHomes rejects at once.
            if (float.IsInfinity(minX)) {
                minX = minZ = 1f; maxX = maxZ = 0f; return;
            }
            // Pads the rectangle by 12 cells for objects whose bodies reach into view from outside
            // it, then clamps it to the grid range -0.5 to GridSize - 0.5.
            minX = UnityEngine.Mathf.Max(-0.5f, minX - 12f);
            minZ = UnityEngine.Mathf.Max(-0.5f, minZ - 12f);
            maxX = UnityEngine.Mathf.Min(world.GridSize - 0.5f, maxX + 12f);
            maxZ = UnityEngine.Mathf.Min(world.GridSize - 0.5f, maxZ + 12f);
        }
        /// <summary>
        /// Grows the running ground rectangle to contain p's x and z. The height is ignored.
        /// </summary>
        private static void IncludePopulationBound(UnityEngine.Vector3 p,
                                                  ref float minX, ref float minZ, ref float maxX, ref float maxZ) {
            minX = UnityEngine.Mathf.Min(minX, p.x);
            minZ = UnityEngine.Mathf.Min(minZ, p.z);
            maxX = UnityEngine.Mathf.Max(maxX, p.x);
            maxZ = UnityEngine.Mathf.Max(maxZ, p.z);
        }
        /// <summary>
        /// Exact frustum test for one living creature that is not riding a vehicle. The creature is
        /// treated as a box around its scaled body; for example, scale 1 gives radius 0.8 and a box
        /// 1.6 wide, 2.6 tall and 1.6 deep.
        /// </summary>
        private bool PopulationPersonInView(Person p) {
            if (p == null || p.hp <= 0f || p.ridingVehicle >= 0) return false;
            float scale = UnityEngine.Mathf.Max(0.3f, AdultVisualHeight(p.species)
                * world.Trait(p, "Size") * (world.Design(p)?.size ?? 1f));
            float radius = UnityEngine.Mathf.Max(0.4f, scale * 0.8f);
            // The box centre is half a body height above the terrain cell, raised by
            // InhabitantScale when the creature is being carried and by altitude062.
            var center = new UnityEngine.Vector3(p.x, world.Height(world.GridCell(p.x, p.z))
                + scale * 0.5f + (p.carriedBy >= 0 ? InhabitantScale : 0f) + p.altitude062, p.z);
            var bounds = new UnityEngine.Bounds(center,
                new UnityEngine.Vector3(radius * 2, scale * 2 + 0.6f, radius * 2));
            return UnityEngine.GeometryUtility.TestPlanesAABB(populationFrustum, bounds);
        }
        /// <summary>
        /// Homes are tested as a box 8 tall, centred 2 above the building position, with two cells
        /// of padding beyond the footprint (a footprint of at least 1 is assumed).
        /// </summary>
        private bool PopulationHomeInView(Hut h) {
            if (h == null || h.hp <= 0f || !world.GridValid(h.cell)) return false;
            var center = world.BuildingPosition(h) + UnityEngine.Vector3.up * 2f;
            var bounds = new UnityEngine.Bounds(center, new UnityEngine.Vector3(
                UnityEngine.Mathf.Max(1, h.footprintWidth) + 2f, 8f, UnityEngine.Mathf.Max(1, h.footprintDepth) + 2f));
            return UnityEngine.GeometryUtility.TestPlanesAABB(populationFrustum, bounds);
        }
        /// <summary>
        /// Row-major sector key. The row width is GridSize divided by HomeSectorSize, rounded up;
        /// for example, GridSize 100 and sector size 16 give 7 sectors per row, so sector (2,3) has
        /// key 23.
        /// </summary>
        private int RenderingHomeSector(int x, int z) {
            return z * ((world.GridSize + HomeSectorSize - 1) / HomeSectorSize) + x;
        }
        /// <summary>
        /// Rebuilds the sector index of homes. The rebuild is skipped while the hut count and
        /// revision are unchanged and the 0.9-second timer has not expired, so the index is rebuilt
        /// at least that often even without changes.
        /// </summary>
        private void RefreshRenderingHomeIndex() {
            if (indexedRenderingHomes == world.huts.Count && indexedRenderingHomeRevision == world.revision
                && UnityEngine.Time.unscaledTime < populationHomeIndexNext) {
                return;
            }
            // Sector lists are cleared rather than discarded, so their storage is reused. Lists
            // left empty are removed after the fill.
            foreach (var sector in renderingHomeSectors.Values) sector.Clear();
            renderingHomesById.Clear();
            int sectorSize = HomeSectorSize;
            foreach (var home in world.huts) {
                if (home == null || !world.GridValid(home.cell)) continue;
                // renderingHomesById also acts as the set of live homes that PruneRenderingCaches
                // checks cached models against.
                renderingHomesById[home.id] = home;
                int minSector = world.GridX(home.cell) / sectorSize;
                int minZSector = world.GridZ(home.cell) / sectorSize;
                // A home is registered in every sector its footprint overlaps, with the far edge
                // clamped to the grid. As a result, one home can appear in several sector lists.
                int maxSector = UnityEngine.Mathf.Min(world.GridSize - 1,
                    world.GridX(home.cell) + UnityEngine.Mathf.Max(1, home.footprintWidth) - 1) / sectorSize;
                int maxZSector = UnityEngine.Mathf.Min(world.GridSize - 1,
                    world.GridZ(home.cell) + UnityEngine.Mathf.Max(1, home.footprintDepth) - 1) / sectorSize;
                for (int zSector = minZSector; zSector <= maxZSector; ++zSector)
                    for (int xSector = minSector; xSector <= maxSector; ++xSector) {
                        int key = RenderingHomeSector(xSector, zSector);
                        List<Hut> sector;
                        if (!renderingHomeSectors.TryGetValue(key, out sector)) {
                            sector = new List<Hut>();
                            renderingHomeSectors.Add(key, sector);
                        }
                        sector.Add(home);
                    }
            }
            // Keys are gathered first because entries cannot be removed from a dictionary while it
            // is being enumerated.
            renderingRemove.Clear();
            foreach (var pair in renderingHomeSectors)
                if (pair.Value.Count == 0) renderingRemove.Add(pair.Key);
            foreach (int key in renderingRemove) renderingHomeSectors.Remove(key);
            indexedRenderingHomes = world.huts.Count;
            indexedRenderingHomeRevision = world.revision;
            populationHomeIndexNext = UnityEngine.Time.unscaledTime + 0.9f;
        }
        /// <summary>
        /// Gathers the frustum-visible homes in the sectors covered by the ground rectangle. The
        /// results are unsorted until RefreshPopulationCandidates sorts them.
        /// </summary>
        private void QueryRenderingHomes(float minX,float minZ,float maxX,float maxZ){
            visibleHomeCandidates.Clear(); queriedHomeIds.Clear();
            // An inverted rectangle, such as the empty result from PopulationGroundBounds, yields
            // no homes.
            if(minX>maxX||minZ>maxZ)return;
            int sectorSize=HomeSectorSize;
            int last=(world.GridSize-1)/sectorSize;
            int minSector=UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(minX/sectorSize),0,last);
            int lastSector=UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(maxX/sectorSize),0,last);
            int minZSector=UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(minZ/sectorSize),0,last);
            int lastZSector=UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(maxZ/sectorSize),0,last);
            for(int zSector=minZSector;zSector<=lastZSector;++zSector)
                for(int xSector=minSector;xSector<=lastSector;++xSector){
                    List<Hut> sector;
                    if(!renderingHomeSectors.TryGetValue(RenderingHomeSector(xSector,zSector),out sector))continue;
                    foreach(var home in sector)
                        if(queriedHomeIds.Add(home.id)&&PopulationHomeInView(home))
                            visibleHomeCandidates.Add(home);
                }
        }
        /// <summary>
        /// A cached model is usable only if its root still exists and the design, theme era, theme
        /// role and masked bits of sectorKnown it was built with all match the person now. Any
        /// change means the model has to be rebuilt.
        /// </summary>
        private bool ActorModelMatches(ActorView view,Person p){
            return view!=null&&view.root!=null&&view.renderedDesign==p.designId&&view.renderedEra==p.themeEra
                &&view.renderedRole==p.themeRole&&view.renderedMilitary==(p.sectorKnown&0xF000);
        }
        /// <summary>
        /// Spreads model creation over calls: at most 4 actors and 2 homes are built per call, and
        /// the rest stay proxies until later calls. New models start hidden and are shown by the
        /// animate and refresh steps once RebuildPopulationProxies records them.
        /// </summary>
        private void BuildPopulationDetails() {
            int builtActors=0,builtHomes=0;
            foreach (Person p in detailedLifeCandidates) {
                if (p.hp<=0f||p.ridingVehicle>=0) continue;
                ActorView view;
                visuals.TryGetValue(p.id,out view);
                // An outdated model is removed before the slot is reserved. If reservation then
                // fails because every cached model is wanted, this person is left without a model
                // and is drawn as a proxy.
                if (!ActorModelMatches(view,p)&&builtActors<4) {
                    if(view!=null)RemoveActorView(p.id);
                    if(!ReserveRenderingActorSlot())continue;
                    view=MakeActor(p,null,false);
                    view.root.SetActive(false);
                    if(view.label!=null)view.label.gameObject.SetActive(false);
                    visuals[p.id]=view;
                    actorLastVisible[p.id]=UnityEngine.Time.unscaledTime;
                    ++builtActors;
                }
            }
            foreach (Hut b in detailedHomeCandidates) {
                if(b.hp<=0f)continue;
                // Combines the structure key and the faith key into one build key. A home is
                // rebuilt whenever this key differs from the one stored in homeLevels.
                int level=(WorldState.StructureVisualKey(b)*397)^world.FaithVisualKey062(b);
                UnityEngine.GameObject h;
                int built;
                if(homes.TryGetValue(b.id,out h)&&h!=null&&homeLevels.TryGetValue(b.id,out built)&&built==level)continue;
                // The budget check comes after the up-to-date check, so homes that are already
                // current never use up one of the two builds.
                if(builtHomes>=2)continue;
                RemoveHomeView(b.id);
                if(!ReserveRenderingHomeSlot())continue;
                h=MakeHut(b);
                h.SetActive(false);
                homes[b.id]=h;
                homeLevels[b.id]=level;
                homeLastVisible[b.id]=UnityEngine.Time.unscaledTime;
                // Child objects that change at run time are looked up once by name here, so
                // RefreshDetailedHomes does not search for them every time. Any child that cannot
                // be found stays null and is skipped there.
                var parts = new HomeViewParts {
                    hearth=h.transform.Find("Hearth glow"),
                    pantry=h.transform.Find("Shared pantry"),
                    stall=h.transform.Find("Trading stall")
                };
                if(parts.stall!=null){
                    parts.goods=parts.stall.Find("Goods");
                    if(parts.goods!=null){
                        parts.food=parts.goods.Find("Food basket");
                        parts.timber=parts.goods.Find("Timber stack");
                        parts.supplies=parts.goods.Find("Other supplies");
                    }
                }
                homeViewParts[b.id]=parts;
                ++builtHomes;
            }
        }
        private void ClearPopulationProxyGeometry() {
            populationProxyGeometry.v.Clear(); populationProxyGeometry.normals.Clear();
            populationProxyGeometry.tri.Clear(); populationProxyGeometry.colors.Clear();
        }
        /// <summary>
        /// Decides, per visible candidate, between a detailed model and a proxy.
        /// renderedActorDetails and renderedHomeDetails are refilled here and then read by
        /// AnimateDetailedPopulation and RefreshDetailedHomes.
        /// </summary>
        private void RebuildPopulationProxies() {
            ClearPopulationProxyGeometry();
            renderedActorDetails.Clear(); renderedHomeDetails.Clear();
            ProxyVisibleStructures=ProxyVisibleLife=0;
            // Proxy quads are built from the camera's right and up vectors, so they face the
            // camera as billboards.
            var right=cam.transform.right; var up=cam.transform.up;
            foreach (Person p in visibleLifeCandidates) {
                if (p.hp <= 0f || p.ridingVehicle >= 0) continue;
                ActorView current;
                // A person counts as rendered in detail only if they are wanted and their cached
                // model matches. Otherwise, including while their model is still waiting to be
                // built, they get a proxy, so nobody who is in view disappears.
                if(wantedActorDetails.Contains(p.id)&&visuals.TryGetValue(p.id,out current)&&ActorModelMatches(current,p))
                    renderedActorDetails.Add(p.id);
                else { AddPopulationProxy(p,right,up); ++ProxyVisibleLife; }
            }
            foreach (Hut h in visibleHomeCandidates) {
                if (h.hp <= 0f) continue;
                UnityEngine.GameObject home3D;
                int homeLevel;
                // The same build-key check as in BuildPopulationDetails. An outdated home model
                // falls back to two boxes: a body box and a slightly wider, thin roof box above
                // it.
                if(wantedHomeDetails.Contains(h.id)&&homes.TryGetValue(h.id,out home3D)&&home3D!=null
                    &&homeLevels.TryGetValue(h.id,out homeLevel)
                    &&homeLevel==((WorldState.StructureVisualKey(h)*397)^world.FaithVisualKey062(h))){
                    renderedHomeDetails.Add(h.id);continue;
                }
                var size=new UnityEngine.Vector3(UnityEngine.Mathf.Max(1,h.footprintWidth)*0.8f,0.8f,
                    UnityEngine.Mathf.Max(1,h.footprintDepth)*0.8f);
                var point=world.BuildingPosition(h);
                TerrainBox(populationProxyGeometry,point+UnityEngine.Vector3.up*0.4f,size,DorteRelGame.C(183,151,106));
                TerrainBox(populationProxyGeometry,point+UnityEngine.Vector3.up*0.87f,
                    new UnityEngine.Vector3(size.x*1.08f,0.16f,size.z*1.08f),DorteRelGame.C(131,83,58));
                ++ProxyVisibleStructures;
            }
            // With no proxy geometry, the batch object is only hidden and its mesh is kept for
            // reuse.
            if(populationProxyGeometry.v.Count==0) {
                if(populationProxyObject!=null)populationProxyObject.SetActive(false);
                return;
            }
            // The batch object and its dynamic mesh are created once and reused. The mesh is added
            // to generatedMeshes and parented under actors.
            if(populationProxyObject==null){
                populationProxyObject=new UnityEngine.GameObject("Visible population proxies");
                populationProxyObject.transform.SetParent(actors,false);
                populationProxyMesh=new UnityEngine.Mesh{name="Visible population batch"};
                populationProxyMesh.MarkDynamic();
                generatedMeshes.Add(populationProxyMesh);
                var filter=populationProxyObject.AddComponent<UnityEngine.MeshFilter>();
                var renderer=populationProxyObject.AddComponent<UnityEngine.MeshRenderer>();
                filter.sharedMesh=populationProxyMesh;
                renderer.sharedMaterial=terrainMat;
                renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows=true;
            }
            populationProxyMesh.Clear();
            // 16-bit indices can address only 65,536 vertices, so larger batches switch to 32-bit
            // indices before any data is set.
            populationProxyMesh.indexFormat=populationProxyGeometry.v.Count>65535
                ?UnityEngine.Rendering.IndexFormat.UInt32
                :UnityEngine.Rendering.IndexFormat.UInt16;
            // Vertices are set before triangles so that every index refers to an existing vertex.
            populationProxyMesh.SetVertices(populationProxyGeometry.v);
            populationProxyMesh.SetColors(populationProxyGeometry.colors);
            populationProxyMesh.SetTriangles(populationProxyGeometry.tri,0);
            populationProxyMesh.SetNormals(populationProxyGeometry.normals);
            populationProxyMesh.RecalculateBounds();
            populationProxyObject.SetActive(true);
        }
        /// <summary>
        /// Growth factor for creatures younger than adult age. Humans grow from 0.30 under the
        /// community rule, and everything else grows from 0.40. For example, at half the adult age
        /// a community human gets 0.30 + 0.35 = 0.65; otherwise the factor is 0.40 + 0.30 = 0.70.
        /// </summary>
        private float PopulationAgeScale(Person p) {
            float adult=world.AdultAge(p); if(adult<=0f||p.age>=adult)return 1f;
            return p.species==Species.Human&&world.rules.community?
                0.30f+0.70f*p.age/adult:0.40f+0.60f*p.age/adult;
        }
        /// <summary>
        /// Builds one camera-facing proxy from two quads. A human gets a body and a head with a
        /// skin tone; an animal gets a raised body and a darker head set off to the side.
        /// </summary>
        private void AddPopulationProxy(Person p,UnityEngine.Vector3 right,UnityEngine.Vector3 up) {
            float size=world.Trait(p,"Size")*(world.Design(p)?.size??1f)*PopulationAgeScale(p);
            // The height has a floor of 0.055. Humans are drawn narrow (0.45 of their height) and
            // animals wide (1.1 of their height).
            float h=UnityEngine.Mathf.Max(0.055f,AdultVisualHeight(p.species)*size);
            float w=h*(p.species==Species.Human?0.45f:1.1f);
            var at=new UnityEngine.Vector3(p.x,world.Height(world.GridCell(p.x,p.z))+0.025f
                +(p.carriedBy>=0?InhabitantScale:0f)+p.altitude062,p.z);
            var color=PopulationProxyColor(p.species);
            if (p.species==Species.Human) {
                ProxyQuad(at,w,h*0.71f,right,up,color);
                ProxyQuad(at+up*(h*0.72f),w*0.76f,h*0.28f,right,up,DorteRelGame.C(190,145,108));
            } else {
                ProxyQuad(at+up*(h*0.12f),w,h*0.59f,right,up,color);
                ProxyQuad(at+right*(w*0.31f)+up*(h*0.55f),w*0.43f,h*0.36f,right,up,Dark(color,0.86f));
            }
        }
        /// <summary>
        /// The quad's bottom edge is centred on at, and the quad rises height along up.
        /// </summary>
        private void ProxyQuad(UnityEngine.Vector3 at,float width,float height,UnityEngine.Vector3 right,
                               UnityEngine.Vector3 up,UnityEngine.Color32 color){
            UnityEngine.Vector3 half=right*(width*0.5f), raised=up*height;
            populationProxyGeometry.Quad(at+half,at-half,at-half+raised,at+half+raised,color);
        }
        /// <summary>
        /// Colour is chosen by the base body of the species, so species that share a body basis
        /// also share a proxy colour.
        /// </summary>
        private static UnityEngine.Color32 PopulationProxyColor(Species species) {
            switch(WorldState.BodyBasis(species)){
                case Species.Human:return DorteRelGame.C(78,140,160);
                case Species.Sheep: case Species.Chicken: return DorteRelGame.C(231,225,200);
                case Species.Wolf: return DorteRelGame.C(112,124,133);
                case Species.Dinosaur: case Species.Turtle: return DorteRelGame.C(103,146,76);
                case Species.Fox: return DorteRelGame.C(208,112,60);
                case Species.Cow: return DorteRelGame.C(216,208,184);
                case Species.Bear: return DorteRelGame.C(106,75,52);default:return DorteRelGame.C(169,128,88);}
        }

        /// <summary>
        /// Shows a cached home model only if the home is alive and RebuildPopulationProxies
        /// recorded it as detailed. It then places the model and switches its cached parts on or
        /// off to match the home's current state.
        /// </summary>
        private void RefreshDetailedHomes() {
            foreach(Hut h in detailedHomeCandidates){UnityEngine.GameObject go;
                if(!homes.TryGetValue(h.id,out go)||go==null)continue;
                bool active=h.hp>0f&&renderedHomeDetails.Contains(h.id);
                go.SetActive(active); if(!active)continue;
                go.transform.position=world.BuildingPosition(h);
                HomeViewParts parts;
                if(!homeViewParts.TryGetValue(h.id,out parts))continue;
                if(parts.hearth!=null)parts.hearth.gameObject.SetActive(h.hearth>0f);
                if(parts.pantry!=null){bool stored=false;
                    // The pantry shows only under the community rule, and only for the home that
                    // is the anchor of its village, when that village has shared food.
                    if(world.rules.community)foreach(Village v in world.villages)
                        if(v.id==h.village&&v.anchor==h.cell&&v.sharedFood>0f){stored=true;break;}
                    parts.pantry.gameObject.SetActive(stored);}
                if(parts.stall!=null)parts.stall.gameObject.SetActive(h.catalogTool==46||world.MarketOpen(h));
                if(parts.goods!=null)parts.goods.gameObject.SetActive(true);
                if(parts.food!=null)parts.food.gameObject.SetActive(h.marketFood>=1f);
                if(parts.timber!=null)parts.timber.gameObject.SetActive(h.marketWood>=1f);
                // Other supplies show once stone, sticks, wool and the number of axes add up to at
                // least 1.
                if(parts.supplies!=null)parts.supplies.gameObject.SetActive(
                    h.marketStone+h.marketSticks+h.marketWool+h.marketAxes.Count>=1f);
            }
        }
        
        /// <summary>
        /// Shows and animates detailed models that were recorded in renderedActorDetails and hides
        /// the rest. Resident label placement happens between BeginResidentLabels062 and
        /// EndResidentLabels062.
        /// </summary>
        private void AnimateDetailedPopulation(bool refreshLabels){
            BeginResidentLabels062();
            AnimatedActorsThisFrame061=0;
            DetailedVisibleLife=0;
            // Frame time is capped at 0.1 seconds, so a long frame does not make the smoothing
            // jump.
            float turn=ImmersionMath061.Damping(12f,UnityEngine.Mathf.Min(UnityEngine.Time.unscaledDeltaTime,0.1f));
            foreach(Person p in detailedLifeCandidates){ActorView v;
                if(!visuals.TryGetValue(p.id,out v))continue;
                if(p.hp<=0f||p.ridingVehicle>=0||!renderedActorDetails.Contains(p.id)){
                    HideActorView(v);
                    continue;
                }
                v.root.SetActive(true); ++DetailedVisibleLife;
                var baseAt=new UnityEngine.Vector3(p.x,
                    world.Height(world.GridCell(p.x,p.z))+(p.carriedBy>=0?InhabitantScale:0f)+p.altitude062,p.z);
                // While paused, the position snaps to the target, but the rotation still turns
                // smoothly toward the heading.
                v.root.transform.position=paused?baseAt:
                    UnityEngine.Vector3.Lerp(v.root.transform.position,baseAt,turn);
                v.root.transform.rotation=UnityEngine.Quaternion.Slerp(v.root.transform.rotation,
                    UnityEngine.Quaternion.Euler(0f,p.heading,0f),turn);
                float age=PopulationAgeScale(p);
                float size=world.Trait(p,"Size");
                v.root.transform.localScale=UnityEngine.Vector3.one*InhabitantScale*age*size;
                // A creature walks only when it has a route, the motion rule is on, and it has no
                // wait left.
                bool walking=p.route.Count>0&&world.rules.motion&&p.wait<=0f;
                AnimateActor(v,p,walking);
                PlaceResidentLabel062(p,v,refreshLabels);
            }
            EndResidentLabels062();
        }
        /// <summary>
        /// Hides a model and its label without destroying either. Null parts are ignored.
        /// </summary>
        private static void HideActorView(ActorView view){
            if(view==null)return;
            if(view.root!=null)view.root.SetActive(false);
            if(view.label!=null)view.label.gameObject.SetActive(false);
        }
        private static void DestroyRenderingResource(UnityEngine.Object resource){
            if(resource==null)return;
            UnityEngine.Object.Destroy(resource);
        }
        
        /// <summary>
        /// Destroys a cached actor model and removes every bookkeeping entry for the id. Ids with
        /// no model are still removed from the timestamp and rendered sets.
        /// </summary>
        private void RemoveActorView(int id) {
            ActorView view;
            if (visuals.TryGetValue(id,out view)) {
                // A death animation may still own the visual after the
                // Person leaves world.life, so its root is kept.
                if(!view.deathRetained061){
                    HideActorView(view);
                    if(view.root!=null)DestroyRenderingResource(view.root);
                }
                // The label is destroyed even when the root is kept for a death animation.
                if(view.label!=null)
                    DestroyRenderingResource(view.label.gameObject);
                visuals.Remove(id);
            }
            actorLastVisible.Remove(id); renderedActorDetails.Remove(id);
        }
        private void RemoveHomeView(int id) {
            UnityEngine.GameObject home;
            if (homes.TryGetValue(id,out home)) {
                if(home!=null){
                    home.SetActive(false);
                    DestroyRenderingResource(home);
                }
                homes.Remove(id);
            }
            homeLevels.Remove(id);
            homeViewParts.Remove(id); homeLastVisible.Remove(id); renderedHomeDetails.Remove(id);
        }
        /// <summary>
        /// Makes room for one more actor model. If the cache is under budget (512, or
        /// 256 with economical graphics), it returns true straight away.
        /// Otherwise it evicts the unwanted model that was seen longest ago, and models with no
        /// timestamp count as oldest. It returns false only when every cached model is wanted.
        /// </summary>
        private bool ReserveRenderingActorSlot() {
            int povertyLimit062=economicalGraphics?256:512;
            if(visuals.Count<povertyLimit062)return true;
            int oldest=-1; float oldestTime=float.PositiveInfinity;
            foreach(int id in visuals.Keys){
                if(wantedActorDetails.Contains(id))continue;
                float t;
                t=actorLastVisible.TryGetValue(id,out t)?t:float.MinValue;
                if(t<oldestTime){oldestTime=t;oldest=id;}
            }
            if(oldest<0)return false;
            RemoveActorView(oldest);
            return true;
        }
        /// <summary>
        /// Same eviction rule as ReserveRenderingActorSlot, applied to home models with a budget of
        /// 320, or 600 outside economical graphics.
        /// </summary>
        private bool ReserveRenderingHomeSlot() {
            int povertyLimit=economicalGraphics?320:600;
            if(homes.Count<povertyLimit)return true;
            int oldest=-1; float oldestTime=float.PositiveInfinity;
            foreach(int id in homes.Keys){
                if(wantedHomeDetails.Contains(id))continue;
                float t;
                t=homeLastVisible.TryGetValue(id,out t)?t:float.MinValue;
                if(t<oldestTime){oldestTime=t;oldest=id;}
            }
            if(oldest<0)return false;
            RemoveHomeView(oldest);
            return true;
        }
        /// <summary>
        /// Destroys actor models whose person is no longer living, plus unwanted models not seen in
        /// the last 12 seconds. Home models are removed the same way, with liveness taken from the
        /// indexed renderingHomesById.
        /// </summary>
        private void PruneRenderingCaches() {
            renderingRemove.Clear();
            float staleBefore=UnityEngine.Time.unscaledTime-12f;
            foreach (var pair in visuals) {
                float last;
                if (world.FindLivingPerson(pair.Key)==null
                    ||(!wantedActorDetails.Contains(pair.Key)
                        &&(!actorLastVisible.TryGetValue(pair.Key,out last)||last<staleBefore))) {
                    renderingRemove.Add(pair.Key);
                }
            }
            foreach (int id in renderingRemove) RemoveActorView(id);

            renderingRemove.Clear();
            foreach (var pair in homes) {
                Hut live;
                float last;
                bool remove = !renderingHomesById.TryGetValue(pair.Key,out live) || live.hp <= 0f
                    || (!wantedHomeDetails.Contains(pair.Key)
                        && (!homeLastVisible.TryGetValue(pair.Key,out last) || last < staleBefore));
                if (remove) renderingRemove.Add(pair.Key);
            }
            foreach (int id in renderingRemove) RemoveHomeView(id);
            // Each reservation evicts one model, so the loop repeats while the cache is over
            // budget. For example, 515 models with a limit of 512 take three evictions. The loop
            // ends early if reservation fails because every remaining model is wanted.
            int povertyActorLimit=economicalGraphics?256:512;
            int previousRenderableCount;
            do{previousRenderableCount=visuals.Count;}while(previousRenderableCount>povertyActorLimit
                &&ReserveRenderingActorSlot());
            // The same budget trimming for home models.
            while(homes.Count>(economicalGraphics?320:600)&&ReserveRenderingHomeSlot()){}
        }
    }
}
