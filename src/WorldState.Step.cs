/*
 * The simulation tick of WorldState. SimulateStep runs one tick as a resumable iterator that
 * yields after each slice of cells and of people, so the game can spread a tick over frames;
 * Step drains it in steps of at most SimulationStepSeconds. One tick changes, in order: the clock
 * and the weather; the tiles (regrowth, climate once per simulated second with irrigation, crops,
 * fire); the people (needs, goals through HumanGoalPolicy and HumanPlanRecipes, movement through
 * BudgetedGridNavigation, work and field work, births and ageing; carried timber is left at home,
 * and a predator's kill leaves its hide), with the dead moved into ancestry through
 * ResolveDeaths; egg nests, disasters, and vehicles with their riders and freight; then research,
 * civic life, faith, the living schedules, the objectives and the economy's daily review. Each
 * part runs only while its switch in rules is on. Space is not part of a tick. IsStepping is true
 * while a tick is part-way through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>The longest single tick; the game's scheduler runs one cycle per this many seconds.</summary>
        public const float SimulationStepSeconds = .2f;
        /// <summary>
        /// Raised with a sound key and the map x and z of a local sound (chopping, building,
        /// collapse, death).
        /// </summary>
        [field: NonSerialized] public event Action<string, float, float> LocalAudioEvent;
        /// <summary>
        /// Set just before the tick's try block and cleared in its finally. The finally runs when
        /// the iterator finishes or its enumerator is disposed, which foreach does, so IsStepping
        /// reads true only while a tick is part-way through.
        /// </summary>
        [NonSerialized] bool stepping;
        /// <summary>
        /// Gathers tick time so the climate work in StepTile runs at most once per simulated
        /// second. It is not serialized, so after a load it starts again from 0.
        /// </summary>
        [NonSerialized] float climateClock;
        /// <summary>
        /// Created on first use by Rng. Because it is not serialized, a loaded world reseeds from
        /// its seed and its current time.
        /// </summary>
        [NonSerialized] System.Random random;
        /// <summary>
        /// Built lazily by Travel around a WalkGrid of this world. It serves every walker that
        /// needs a land route.
        /// </summary>
        [NonSerialized] BudgetedGridNavigation navigation;
        /// <summary>
        /// Created at the start of the person phase of SimulateStep, so Plan, ReleaseClaim and
        /// NearestFood can rely on it during the loop. It is pruned once per climate second.
        /// </summary>
        [NonSerialized] HumanTaskClaims taskClaims;
        /// <summary>
        /// Rebuilt by IndexChildren each tick. It maps a parent or guardian id to the dependent
        /// child with the greatest hunger or thirst, for Situation and the Care plan.
        /// </summary>
        [NonSerialized] Dictionary<int, Person> neediestChild;
        /// <summary>
        /// A buffer shared by every NearestPerson call. Its contents hold only until the next
        /// query.
        /// </summary>
        [NonSerialized] List<Person> nearby;
        public bool IsStepping => stepping;
        /// <summary>
        /// Example seed: with seed 7 and time 12.34, (int)(123.4) is 123, and 7 ^ 123 gives 124.
        /// </summary>
        System.Random Rng => random ?? (random = new System.Random(seed ^ (int)(time * 10f)));
        /// <summary>
        /// A uniform roll in [0, 1). The tick compares it against per-second rates scaled by dt.
        /// </summary>
        float Chance => (float)Rng.NextDouble();
        /// <summary>Four seasons make a calendar year, used for ageing.</summary>
        float YearSeconds => 4f * (configuredPlanet && planetConditions != null && planetConditions.seasonSeconds > 0 ? planetConditions.seasonSeconds : 90f);
        /// <summary>
        /// Example: with 90-second seasons, time 200 gives 200 / 90 = 2.2, so season 2 (index 3
        /// counts as winter in ChangeWeather). Time 400 gives 4.4, and 4 % 4 wraps back to 0.
        /// </summary>
        int SeasonIndex => (int)(time / (YearSeconds / 4f)) % 4;

        /// <summary>Blocking tick for callers outside the frame scheduler.</summary>
        public void Step(float dt)
        {
            // The small threshold stops float remainders from running a near-empty tick. Example:
            // dt 0.5 runs ticks of 0.2, 0.2 and 0.1.
            while (dt > .00001f)
            {
                // No single tick is longer than SimulationStepSeconds. SimulateStep clamps it
                // again to BackgroundWorldRules062.MaximumBatch.
                float step = Math.Min(SimulationStepSeconds, dt);
                // Draining every yield runs the whole tick at once, so the slice sizes 12 and 512
                // only decide how often it yields, not what it does.
                foreach (int progress in SimulateStep(step, 12, 512)) { }
                dt -= step;
            }
        }

        /// <summary>
        /// Yields a phase number: 0 during the tiles, 1 during the people, then 2 after the
        /// vehicles and 3 at the end. A frame scheduler can stop between yields and resume the same
        /// tick later.
        /// </summary>
        public IEnumerable<int> SimulateStep(float dt, int actorSlice, int cellSlice)
        {
            // The negated comparison also rejects NaN, as well as zero, negative and infinite
            // steps, before any state changes.
            if (!(dt > 0) || float.IsInfinity(dt)) yield break;
            stepping = true;
            try
            {
                // Caps how much time one tick may cover, however large the step the caller asks
                // for.
                dt = Math.Min(dt, BackgroundWorldRules062.MaximumBatch);
                // Slices below 1 are raised to 1, so the modulo checks below never divide by zero.
                actorSlice = Math.Max(1, actorSlice); cellSlice = Math.Max(1, cellSlice);
                // The clock moves first, so every later part of the tick reads the new time.
                time += dt;
                // At most one climate pass runs per tick, and the backlog is capped at one second.
                // Example: a clock of 0.9 plus dt 1.5 reaches 2.4; the climate runs and the clock
                // is left at min(1, 1.4) = 1, so the next 0.2 tick runs it again and leaves 0.2.
                climateClock += dt; bool climate = climateClock >= 1f; if (climate) climateClock = Math.Min(1f, climateClock - 1f);
                // The roll happens once per climate second with odds 1/max(20, DayLength). With a
                // 120-second day that is about one weather roll every 120 seconds, and the new
                // weather may equal the old.
                if (rules.weather && climate && Chance < 1f / Math.Max(20f, DayLength)) ChangeWeather();
                int phase = 0;
                // Without a planet or tiles, only the clock, climate clock and weather advance.
                if (!hasPlanet || tiles == null) yield break;
                int season = SeasonIndex;
                // Example: 4096 tiles with a slice of 512 yield eight times during phase 0.
                for (int c = 0; c < tiles.Length; c++) { StepTile(c, dt, climate, season); if ((c + 1) % cellSlice == 0) yield return phase; }
                yield return ++phase;
                if (taskClaims == null) taskClaims = new HumanTaskClaims();
                // The claims are pruned against the new time, once per simulated second rather
                // than every tick.
                if (climate) taskClaims.Prune(time);
                // Runs before the people are stepped, so Situation and Plan read this tick's
                // neediest children.
                IndexChildren();
                // The count is taken before the loop, so children born or hatched during it wait
                // until the next tick. The second bound guards against a shorter list.
                int count = life.Count;
                for (int i = 0; i < count && i < life.Count; i++)
                {
                    Person p = life[i];
                    // Anyone at or below zero hp, including prey killed earlier in this loop, is
                    // skipped here but stays in life until ResolveDeaths.
                    if (p != null && p.hp > 0) StepPerson(p, dt);
                    if ((i + 1) % actorSlice == 0) yield return phase;
                }
                // Deaths from the person phase are moved out before nests, disasters and vehicles
                // run. Deaths caused by a disaster pulse in this tick are resolved in the next
                // one.
                ResolveDeaths();
                StepNests(dt); StepDisasters(dt); StepVehicles(dt);
                yield return ++phase;
                // Research, civic life, faith, the living schedules, the objectives and the economy
                // have their own parts and check their own switches.
                StepResearch(dt); StepCivic(dt); StepFaith(dt); StepLiving(dt); StepObjectives(); StepEconomy(dt);
                yield return ++phase;
            }
            finally { stepping = false; }
        }

        /// <summary>
        /// A calm world may be stepped in coarse batches: every living creature is calm, and no
        /// disaster, fire or flight is under way.
        /// </summary>
        public bool CanBatchBackground062
        {
            get
            {
                // An active disaster or any airborne vehicle rules out coarse batching.
                if (disasters.Count > 0 || vehicles.Exists(v => v.airborne)) return false;
                // A single burning tile is enough to keep the fine ticks.
                if (tiles != null) foreach (Tile t in tiles) if (t != null && t.burn > 0) return false;
                // BackgroundWorldRules062.Calm judges each living creature from hp, needs, whether
                // it is moving or riding, whether it has work under way, and whether it is
                // pregnant, carried or under adult age. Any creature it rejects makes the whole
                // answer false.
                foreach (Person p in life)
                    if (p != null && p.hp > 0 && !BackgroundWorldRules062.Calm(p.hp, p.hunger, p.thirst, p.fatigue, p.route.Count > 0 || p.ridingVehicle >= 0,
                        p.careerWorkRemaining > 0 || p.workRemaining > 0 || !string.IsNullOrEmpty(p.workAction), p.pregnancy > 0 || p.carriedBy >= 0 || p.age < AdultAge(p))) return false;
                return true;
            }
        }

        /// <summary>
        /// Moves everyone with hp at or below zero into ancestry, clears the links others keep to
        /// them, lets mourners grieve and records the death. Runs in every tick and after edits.
        /// </summary>
        public void ResolveDeaths()
        {
            // The dead are collected before removal, because the loops below still need their ids,
            // names and positions.
            List<Person> dead = life.FindAll(p => p != null && p.hp <= 0);
            if (dead.Count == 0) return;
            // Null entries are dropped from life in the same pass.
            life.RemoveAll(p => p == null || p.hp <= 0);
            // Built from the survivors and the dead. It supplies the mourners, the orphaned
            // children and the living map used below, filtered by the mind and community switches.
            var notice = new DeathNotificationIndex(life, dead, rules.mind, rules.community);
            var ids = new HashSet<int>();
            foreach (Person d in dead)
            {
                ids.Add(d.id); lost++;
                // A specific cause such as "Died of thirst", set earlier as the action, is kept as
                // the ancestry status. Any other action is recorded as plain "Died".
                ancestry.Add(new AncestorRecord { person = d, status = d.action != null && d.action.StartsWith("Died") ? d.action : "Died", time = time });
                int cell = GridCell(d.x, d.z);
                Visual("Death", cell, d.heading, d.id); Sound("death", d.x, d.z);
                if (d.species == Species.Human) RecordChronicle061(ChronicleKind061.Death, d.name + " died.", d.id, cell: cell);
                // Each mourner gains 30 sadness, capped at 100. The newest story line goes first,
                // and the story is trimmed back to 128 entries.
                if (notice.mourners.TryGetValue(d.id, out HashSet<Person> mourners))
                    foreach (Person m in mourners) { if (m.mind != null) m.mind.sadness = Mathf.Min(100, m.mind.sadness + 30); m.story.Insert(0, "Mourned " + d.name + "."); if (m.story.Count > 128) m.story.RemoveAt(m.story.Count - 1); }
            }
            foreach (Person p in life)
            {
                // A dead partner becomes the former partner, so a widowed human is free to pair
                // again in StepBirths.
                if (ids.Contains(p.partner)) { p.formerPartner = p.partner; p.partner = -1; }
                if (ids.Contains(p.carriedBy)) p.carriedBy = -1;
                if (ids.Contains(p.careInfant)) p.careInfant = -1;
                if (ids.Contains(p.attackVictim)) p.attackVictim = -1;
                if (ids.Contains(p.socialTarget)) p.socialTarget = -1;
                if (ids.Contains(p.tameOwner)) p.tameOwner = -1;
            }
            // A child is skipped when it already has a guardian, is grown, or HumanFamilyPolicy
            // refuses adoption given which parents are still living.
            foreach (List<Person> orphans in notice.children.Values)
                foreach (Person c in orphans)
                {
                    if (c.adoptiveGuardian >= 0 || c.age >= AdultAge(c) || !HumanFamilyPolicy.CanAdopt(notice.living.ContainsKey(c.parent), notice.living.ContainsKey(c.otherParent), true)) continue;
                    // The guardian is the nearest adult human within 12 who is not an invader.
                    // With none in range, the child stays without one.
                    Person guardian = NearestPerson(c, 12, o => o.species == Species.Human && o.age >= AdultAge(o) && !o.alienInvader);
                    if (guardian == null) continue;
                    // The child takes the guardian's home only if it has none of its own.
                    c.adoptiveGuardian = guardian.id; if (c.home < 0) c.home = guardian.home; c.story.Insert(0, "Taken in by " + guardian.name + ".");
                }
            foreach (TransportVehicle v in vehicles)
            {
                // Dead riders leave every vehicle, and the vehicle's assignment and ownership ids
                // that pointed at them are cleared.
                v.passengers.RemoveAll(ids.Contains);
                if (ids.Contains(v.assignedPerson)) v.assignedPerson = -1;
                if (ids.Contains(v.ownerPerson)) v.ownerPerson = -1;
            }
            // Life changed membership, so the spatial index behind NearestPerson and the household
            // index must be rebuilt.
            InvalidateLifeSpatialIndex(); InvalidateHouseholdIndex();
        }

        void Sound(string key, float x, float z) { LocalAudioEvent?.Invoke(key, x, z); }
        /// <summary>
        /// The visual queue holds at most 64 entries; the oldest are dropped before a new one is
        /// added.
        /// </summary>
        void Visual(string kind, int cell, float heading = 0, int actor = -1)
        {
            if (actionVisuals == null) actionVisuals = new Queue<ActionVisual>();
            while (actionVisuals.Count >= 64) actionVisuals.Dequeue();
            actionVisuals.Enqueue(new ActionVisual { kind = kind, cell = cell, heading = heading, actorId = actor });
        }

        void ChangeWeather()
        {
            // Winter (season 3) counts as cold, and so does a configured planet below 3 degrees.
            float roll = Chance; bool cold = SeasonIndex == 3 || planetConditions != null && configuredPlanet && planetConditions.temperature < 3;
            // 60% of rolls give clear weather. The rest give snow when cold, otherwise rain.
            weather = roll < .6f ? WeatherKind.Clear : cold ? WeatherKind.Snow : WeatherKind.Rain;
        }

        void StepTile(int c, float dt, bool climate, int season)
        {
            Tile t = tiles[c]; if (t == null) return;
            bool land = t.ground != Ground.Water, rain = weather == WeatherKind.Rain;
            if (rules.regrowth)
            {
                if (land && t.burn <= 0)
                {
                    // Food caps by ground: grass 6, forest 4, sand 1, any other land 0.5.
                    float cap = t.ground == Ground.Grass ? 6 : t.ground == Ground.Forest ? 4 : t.ground == Ground.Sand ? 1 : .5f;
                    // Example: fertility 1 regrows 0.02 × 1.5 = 0.03 food a second, so bare grass
                    // reaches its cap of 6 in 200 seconds. Fertility 0 gives a third of that.
                    if (t.food < cap) t.food = Math.Min(cap, t.food + dt * .02f * (.5f + Mathf.Clamp01(t.fertility)));
                    if (t.ground == Ground.Forest && t.wood < 12) t.wood += dt * .01f;
                    // Ash fades at 0.01 a second and raises fertility by 0.002 a second while it
                    // lasts.
                    if (t.ash > 0) { t.ash = Math.Max(0, t.ash - dt * .01f); t.fertility = Math.Min(1, t.fertility + dt * .002f); }
                }
                else if (!land && t.fishStock < 8) t.fishStock += dt * .01f;
            }
            // This block runs once per climate second, and its changes are not scaled by dt.
            if (climate)
            {
                // Target wetness: 1 under rain, 0.5 under snow, 0 in clear weather.
                float fall = rain ? 1 : weather == WeatherKind.Snow ? .5f : 0;
                // A channel, or an irrigated farm, keeps the target at least 0.5 even in clear
                // weather.
                if (t.channel || t.farm && Irrigated(c)) fall = Math.Max(fall, .5f);
                // Wetness moves 10% of the way to the target each second. Example: a dry tile in
                // rain goes 0, 0.1, 0.19 and so on.
                t.wet = Mathf.Clamp01(t.wet * .9f + fall * .1f);
                // Clear weather dries moisture by 0.004 a second, while rain adds a net 0.016.
                t.moisture = Mathf.Clamp01(t.moisture + fall * .02f - .004f);
                t.runoff061 = Mathf.Lerp(t.runoff061, t.climateMoisture061 * .5f + fall * .5f, .1f);
                t.floodDepth061 *= .9f;
            }
            if (rules.agriculture && t.farm && !t.farmReady && t.burn <= 0 && t.cropKind >= 0 && t.cropKind < 3)
            {
                // Growth per second is 1/GrowthSeconds times the crop's seasonal factor. That is
                // scaled from half speed on a dry tile up to full speed once moisture plus wetness
                // reaches 1.
                t.crop += dt / CropRules059.GrowthSeconds[t.cropKind] * CropRules059.Growth(t.cropKind, season) * (.5f + .5f * Mathf.Clamp01(t.moisture + t.wet));
                if (t.crop >= 1) { t.crop = 1; t.farmReady = true; }
            }
            if (t.burn > 0)
            {
                // A dry fire loses 0.08 a second, so it burns about 12.5 seconds from 1. Rain, or
                // wetness above 0.5, puts it out at 0.6 a second, in under 2 seconds.
                t.burn -= dt * (rain || t.wet > .5f ? .6f : .08f);
                t.heat = Math.Max(t.heat, t.burn); t.wood = Math.Max(0, t.wood - dt * .5f); t.food = Math.Max(0, t.food - dt); t.ash = Math.Min(3, t.ash + dt * .05f);
                Hut h = BuildingAt(c);
                // A building loses 6 hp a second while its tile burns. Over a 12.5-second dry fire
                // that is 75 hp, and it collapses once hp reaches 0.
                if (h != null && h.hp > 0 && (h.hp -= dt * 6) <= 0) Collapse(h);
                // Spread is tried only on climate seconds. Each of the four neighbours catches
                // with 15% odds if it is dry land with fuel or a building and is not burning
                // already.
                if (climate) for (int k = 0; k < 4; k++)
                {
                    int n = Neighbour(c, k); if (n < 0) continue; Tile o = tiles[n];
                    // Bumping revision marks the world as changed; Travel passes revision to the
                    // navigation search.
                    if (o.ground != Ground.Water && o.burn <= 0 && o.wet < .3f && (o.wood > 1 || o.food > 2 || BuildingAt(n) != null) && Chance < .15f) { o.burn = 1; revision++; }
                }
                // A burnt-out forest with less than one wood left turns to grass.
                if (t.burn <= 0) { t.burn = 0; if (t.ground == Ground.Forest && t.wood < 1) t.ground = Ground.Grass; revision++; }
            }
            else if (t.heat > 0) t.heat = Math.Max(0, t.heat - dt * .1f);
        }

        /// <summary>Neighbour k of a cell: 0 = +z, 1 = +x, 2 = −z, 3 = −x; -1 off the grid.</summary>
        int Neighbour(int c, int k)
        {
            // Example: with GridSize 64, cell 130 is x 2, z 2; k = 3 gives 129. At x 0, the same k
            // returns -1.
            int side = GridSize, x = c % side + (k == 1 ? 1 : k == 3 ? -1 : 0), z = c / side + (k == 0 ? 1 : k == 2 ? -1 : 0);
            return x < 0 || z < 0 || x >= side || z >= side ? -1 : z * side + x;
        }

        void Collapse(Hut h)
        {
            h.hp = 0; revision++; Visual("Structure collapse", h.cell); Sound("stone", GridX(h.cell), GridZ(h.cell));
            Evict(h);
        }

        /// <summary>Residents and workers of h lose it as home and workplace.</summary>
        void Evict(Hut h)
        {
            foreach (Person p in life) { if (p.home == h.id) p.home = -1; if (p.employmentBuilding == h.id) p.employmentBuilding = -1; }
            InvalidateHouseholdIndex();
        }

        /// <summary>The nearest cell within radius (searched ring by ring) that passes the test, or -1.</summary>
        int Nearest(int from, int radius, Func<int, bool> ok)
        {
            // An invalid start cell finds nothing.
            if (!GridValid(from)) return -1;
            int side = GridSize, fx = from % side, fz = from / side;
            // Rings are square (Chebyshev), and ring 0 is the start cell itself. Within a ring,
            // cells are tried row by row from the lowest z, so the first match in the nearest ring
            // wins.
            for (int r = 0; r <= radius; r++)
                for (int dz = -r; dz <= r; dz++)
                    for (int dx = -r; dx <= r; dx++)
                    {
                        // Interior cells were already tried in smaller rings, so only the ring's
                        // border is tested. A radius of 8 tests up to 17 × 17 = 289 cells.
                        if (Math.Abs(dx) != r && Math.Abs(dz) != r) continue;
                        int x = fx + dx, z = fz + dz; if (x < 0 || z < 0 || x >= side || z >= side) continue;
                        int c = z * side + x; if (ok(c)) return c;
                    }
            return -1;
        }

        void IndexChildren()
        {
            if (neediestChild == null) neediestChild = new Dictionary<int, Person>(); else neediestChild.Clear();
            // With community off the map stays empty, so familyNeed is 0 and a Care goal plans no
            // steps.
            if (!rules.community) return;
            foreach (Person p in life)
            {
                // Only living human children are offered, each under its parent, other parent and
                // adoptive guardian.
                if (p == null || p.hp <= 0 || p.species != Species.Human || p.age >= AdultAge(p)) continue;
                Offer(p.parent, p); Offer(p.otherParent, p); Offer(p.adoptiveGuardian, p);
            }

            void Offer(int parentId, Person child)
            {
                // A child replaces the current entry only when its worse need is strictly higher,
                // so a tie keeps the earlier child. Example: hunger 70 and thirst 20 (70) beats 40
                // and 60 (60).
                if (parentId >= 0 && (!neediestChild.TryGetValue(parentId, out Person old) || Math.Max(old.hunger, old.thirst) < Math.Max(child.hunger, child.thirst))) neediestChild[parentId] = child;
            }
        }

        sealed class WalkGrid : INavigationGrid
        {
            readonly WorldState w; public WalkGrid(WorldState world) { w = world; }
            public int Side => w.GridSize;
            public bool CanStart(int cell) => w.GridValid(cell);
            /// <summary>
            /// Walkers may enter any valid cell that is not water, or a water cell with a transport
            /// bridge.
            /// </summary>
            public bool CanEnter(int cell) => w.GridValid(cell) && (w.tiles[cell].ground != Ground.Water || w.tiles[cell].transportBridge);
            /// <summary>
            /// A step is allowed only when the height difference is at most 2.
            /// </summary>
            public bool CanTraverse(int from, int to) => Math.Abs(w.tiles[from].elevation - w.tiles[to].elevation) <= 2;
        }

        /// <summary>
        /// Walks p toward goal: 1 when p stands there (or beside it for a cell that cannot be
        /// entered), 0 while on the way or waiting for a route, -1 when no route exists.
        /// </summary>
        int Travel(Person p, int goal, float dt, float speed)
        {
            int here = GridCell(p.x, p.z);
            // A cell where Land is false is reached from any cell at Manhattan distance 1. This
            // lets a walker stand beside water to use it.
            if (here == goal || (Distance(here, goal) == 1 && !Land(goal))) { p.route.Clear(); p.target = -1; p.waitingForRoute = false; return 1; }
            // With motion off, nothing moves, and every trip that has not already arrived reports
            // 0.
            if (!rules.motion) return 0;
            // A route is planned only when the goal changes or the old route is used up.
            if (p.target != goal || p.route.Count == 0)
            {
                p.target = goal;
                bool free = CreatureMobilityRules062.FlyingSpecies(p.species) || CreatureMobilityRules062.SwimmingSpecies(p.species);
                // Fliers and swimmers, and any trip to a cell where Land is false, take a direct
                // line instead of the walk grid.
                if (free || !Land(goal)) p.route = CreatureMobilityRules062.DirectRoute(here, goal, GridSize);
                else
                {
                    if (navigation == null) navigation = new BudgetedGridNavigation(new WalkGrid(this));
                    List<int> path = navigation.Find(here, goal, revision, time, 512);
                    // A deferred search gives up this tick but records the goal. Clearing target
                    // forces a new request on the next call.
                    if (navigation.LastStatus == NavigationStatus.Deferred) { p.waitingForRoute = true; p.routeRequestTarget = goal; p.target = -1; return 0; }
                    p.waitingForRoute = false;
                    // Any status other than Found or Deferred means no route, so the step fails.
                    if (navigation.LastStatus != NavigationStatus.Found) { p.target = -1; return -1; }
                    p.route = path;
                }
                // A walker's route never ends on a cell where Land is false; it stops one cell
                // short.
                if (!free && p.route.Count > 0 && !Land(p.route[p.route.Count - 1])) p.route.RemoveAt(p.route.Count - 1);
                // An empty route counts as already there.
                if (p.route.Count == 0) { p.target = -1; return 1; }
            }
            // The walker spends speed × dt along the route and may pass several waypoints in one
            // tick. Example: a human at 1.3 with a 0.2 tick covers 0.26 cells.
            float left = speed * dt;
            while (left > 0 && p.route.Count > 0)
            {
                int next = p.route[0]; float dx = GridX(next) - p.x, dz = GridZ(next) - p.z, d = Mathf.Sqrt(dx * dx + dz * dz);
                // Atan2(dx, dz) makes heading 0 face +z.
                if (d > .001f) p.heading = Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;
                if (d <= left) { p.x = GridX(next); p.z = GridZ(next); p.route.RemoveAt(0); left -= d; }
                else { p.x += dx / d * left; p.z += dz / d * left; left = 0; }
            }
            // With the route used up, arrival counts only on the goal cell, or beside a cell where
            // Land is false. Otherwise 0, and the empty route is replanned on the next call.
            if (p.route.Count == 0) { p.target = -1; return GridCell(p.x, p.z) == goal || !Land(goal) ? 1 : 0; }
            return 0;
        }

        void StepPerson(Person p, float dt)
        {
            bool human = p.species == Species.Human;
            AnimalProfile profile = Profile(p);
            // Age is measured in years, at 1/YearSeconds per second before biologicalPacing
            // adjusts it.
            p.age += biologicalPacing.AgingPerSecond(1f / YearSeconds) * dt;
            float lifespan = human ? 80f : profile.lifespan;
            // Past its lifespan times the Lifespan trait, a creature loses 2 hp a second, so 100
            // hp lasts 50 seconds. The ImmortalTrait stops this.
            if (lifespan > 0 && p.age > lifespan * Trait(p, "Lifespan") && !HasTrait(p, ImmortalTrait) && (p.hp -= dt * 2f) <= 0) { p.action = "Died of old age"; return; }
            if (p.wait > 0) p.wait -= dt;
            // Carried and riding creatures still age and may die of old age, but their needs,
            // fire, mind, births and movement are skipped.
            if (p.carriedBy >= 0 || p.ridingVehicle >= 0) return;
            if (rules.needs)
            {
                // Humans gain hunger at 0.25 a second; animals at their profile rate, clamped to
                // 0.05 to 2, times 0.25.
                float rate = human ? .25f : Mathf.Clamp(profile.hungerRate, .05f, 2f) * .25f;
                // With trait factors of 1, a human goes from 0 to 100 hunger in 400 seconds, and
                // to full thirst at 1.2 times that rate in about 333 seconds. Fatigue at 0.12 a
                // second takes about 833 seconds.
                if (!HasTrait(p, EverfedTrait)) p.hunger = Math.Min(100, p.hunger + rate * Trait(p, "Hunger") * dt);
                if (!HasTrait(p, WaterlessTrait)) p.thirst = Math.Min(100, p.thirst + rate * 1.2f * Trait(p, "Thirst") * dt);
                if (!HasTrait(p, SleeplessTrait)) p.fatigue = Math.Min(100, p.fatigue + .12f * Trait(p, "Fatigue") * dt);
                // A full need costs 1.5 hp a second. Thirst is named as the cause when both are
                // full.
                if ((p.hunger >= 100 || p.thirst >= 100) && !HasTrait(p, InvulnerableTrait)) { if ((p.hp -= dt * 1.5f) <= 0) { p.action = p.thirst >= 100 ? "Died of thirst" : "Died of hunger"; return; } }
                else if (p.hp < 100 && p.hunger < 60 && p.thirst < 60) p.hp = Math.Min(100, p.hp + dt * .3f);
                // A creature whose origin needs this planet cannot support loses 0.5 hp a second.
                if (!PlanetSupportsLife(p.originNeeds) && (p.hp -= dt * .5f) <= 0) { p.action = "Died of exposure"; return; }
            }
            Tile here = tiles[GridCell(p.x, p.z)];
            // A burning tile costs 10 hp a second, times the Fire damage trait, unless the
            // creature is fireproof.
            if (here.burn > 0 && !HasTrait(p, FireproofTrait) && (p.hp -= dt * 10 * Trait(p, "Fire damage")) <= 0) { p.action = "Died in a fire"; return; }
            if (rules.mind && p.mind != null)
            {
                MindState m = p.mind;
                m.loneliness = Math.Min(100, m.loneliness + dt * .08f); m.boredom = Math.Min(100, m.boredom + dt * .06f);
                // Standing in fire holds fear at 80 or more. Otherwise fear fades by 0.5 a second.
                m.fear = Math.Max(here.burn > 0 ? 80 : 0, m.fear - dt * .5f); m.anger = Math.Max(0, m.anger - dt * .3f); m.sadness = Math.Max(0, m.sadness - dt * .1f);
                // Happiness eases 1% a second toward 70 when hunger and thirst are both below 50,
                // otherwise 30, minus half the sadness. Example: fed with sadness 30 gives a
                // target of 55.
                m.happiness = Mathf.Clamp(m.happiness + ((p.hunger < 50 && p.thirst < 50 ? 70 : 30) - m.sadness * .5f - m.happiness) * .01f * dt, 0, 100);
            }
            // Births run before the wait check, so a waiting creature's pregnancy still
            // progresses.
            if (rules.births) StepBirths(p, dt, human, profile);
            if (p.wait > 0) return;
            float speed = (human ? 1.3f : Mathf.Clamp(profile.speed, .3f, 4f)) * Trait(p, "Speed");
            // Invaders use the animal logic, where they count as carnivores that hunt humans.
            if (human && !p.alienInvader) StepHuman(p, dt, speed); else StepAnimal(p, dt, speed, profile);
        }

        /// <summary>Builds the snapshot HumanGoalPolicy reads.</summary>
        HumanSituation Situation(Person p)
        {
            int cell = GridCell(p.x, p.z); Hut home = p.home >= 0 ? HomeById(p.home) : null; MindState m = p.mind;
            neediestChild.TryGetValue(p.id, out Person child);
            return new HumanSituation
            {
                hunger = p.hunger, thirst = p.thirst, fatigue = p.fatigue, health = p.hp,
                loneliness = m?.loneliness ?? 0, boredom = m?.boredom ?? 0, fear = m?.fear ?? 0, courage = m?.courage ?? 50, curiosity = m?.curiosity ?? 30,
                generosity = m?.generosity ?? 30, ambition = m?.ambition ?? 30, sociability = m?.sociability ?? 30,
                homeFood = home?.food ?? 0, familyNeed = child != null ? Math.Max(child.hunger, child.thirst) : 0, workUtility = p.employmentBuilding >= 0 ? 25 : 16,
                dayPhase = DayPhase, needs = rules.needs, towns = rules.towns, community = rules.community, adult = p.age >= AdultAge(p),
                hasHome = home != null && home.hp > 0, danger = tiles[cell].burn > 0 || DisasterRisk061(cell) >= .3f
            };
        }

        void StepHuman(Person p, float dt, float speed)
        {
            // A reserved space traveller walks to the launch site before anything else.
            if (p.spaceMission061 >= 0 && p.routeRequestTarget >= 0) { p.action = "Walking to the launch site"; Travel(p, p.routeRequestTarget, dt, speed); return; }
            if (p.humanIntent == null) p.humanIntent = new HumanIntent();
            HumanIntent intent = p.humanIntent;
            HumanSituation s = Situation(p);
            // Busy means a goal with steps still left to perform.
            bool busy = intent.goal != HumanGoal.None && intent.step < intent.steps.Count;
            // A new choice is made when idle, when the policy calls for an interrupt, or when the
            // decision time has come.
            if (!busy || HumanGoalPolicy.ShouldInterrupt(s, intent) || time >= intent.decisionAt)
            {
                HumanGoal goal = HumanGoalPolicy.Choose(s, intent, time);
                // Staggered decisions wait 2 + (id % 7) × 0.25 seconds. Example: id 10 waits 2.75
                // seconds. Otherwise they wait 1 second.
                intent.decisionAt = time + (staggerRoutineDecisions ? 2f + p.id % 7 * .25f : 1f);
                // Choosing the goal already under way keeps the current plan and its progress.
                if (goal != intent.goal || !busy) Plan(p, intent, goal, s);
            }
            if (intent.goal == HumanGoal.None || intent.step >= intent.steps.Count) { p.action = "Looking around"; p.workAction = ""; return; }
            HumanPlanStep step = intent.steps[intent.step];
            int result = Perform(p, step, dt, speed);
            // 0 means the step is still going on.
            if (result == 0) return;
            HumanGoal done = intent.goal;
            // Success moves to the next step, which runs on the next tick.
            if (result > 0 && ++intent.step < intent.steps.Count) return;
            if (result > 0) intent.completedPlans++; else intent.failedPlans++;
            // Failure, or completing the last step, records the outcome and then clears the plan.
            HumanGoalPolicy.Record(intent, done, -1, -1, result > 0, time, step.label);
            intent.lastOutcome = (result > 0 ? "Done: " : "Failed: ") + step.label;
            intent.goal = HumanGoal.None; intent.steps.Clear(); intent.step = 0; p.workAction = "";
            // The claim is released last, so the target can be planned by others from the next
            // decision on.
            ReleaseClaim(p, intent);
        }

        /// <summary>Gives up the task target the plan holds, if any.</summary>
        void ReleaseClaim(Person p, HumanIntent intent)
        {
            // Clearing claimTarget stops a second release of the same claim.
            if (intent.claimTarget >= 0) { taskClaims.Release(intent.claimKind, intent.claimTarget, p.id); intent.claimTarget = -1; }
        }

        /// <summary>Turns a chosen goal into plan steps; the household recipes come from HumanPlanRecipes.</summary>
        void Plan(Person p, HumanIntent intent, HumanGoal goal, HumanSituation s)
        {
            // Any claim from the old plan is dropped before the new plan is built.
            ReleaseClaim(p, intent);
            intent.goal = goal; intent.steps.Clear(); intent.step = 0; intent.startedAt = time; intent.replans++;
            int cell = GridCell(p.x, p.z); Hut home = p.home >= 0 ? HomeById(p.home) : null;
            p.goal = goal == HumanGoal.None ? "" : goal.ToString(); intent.reason = p.goal;
            // Only eating, supplying the home and feeding a child look for food on the ground.
            int NearestFood() => Nearest(cell, 8, c => (tiles[c].food >= 1 || tiles[c].farmReady) && Land(c) && taskClaims.CanTake(1, c, p.id, time));
            HumanPlanStep single = null;
            switch (goal)
            {
                case HumanGoal.Eat:
                    // Carried food comes first, then home stores of at least 1, then foraging. No
                    // food in range gives cell -1, and Perform then fails the step.
                    single = p.food > 0 ? new HumanPlanStep { action = HumanPlanAction.EatCarried, cell = cell, label = "Eat carried food" }
                        : s.hasHome && home.food >= 1 ? new HumanPlanStep { action = HumanPlanAction.EatAtHome, cell = home.cell, home = home.id, label = "Eat at home" }
                        : new HumanPlanStep { action = HumanPlanAction.ForageMeal, cell = NearestFood(), label = "Find something to eat" }; break;
                case HumanGoal.Drink:
                    single = p.water > 0 ? new HumanPlanStep { action = HumanPlanAction.DrinkCarried, cell = cell, label = "Drink carried water" }
                        : new HumanPlanStep { action = HumanPlanAction.DrinkSource, cell = Nearest(cell, 12, c => Land(c) && WaterBeside(c)), label = "Drink at a water source" }; break;
                // Sleep at home only when home is fewer than 10 steps away (Manhattan); otherwise
                // where the person stands.
                case HumanGoal.Rest: single = new HumanPlanStep { action = HumanPlanAction.Sleep, cell = s.hasHome && Distance(cell, home.cell) < 10 ? home.cell : cell, label = "Sleep" }; break;
                // Without a home this adds no steps, so the goal ends as None below.
                case HumanGoal.SupplyHome: if (s.hasHome) HumanPlanRecipes.SupplyHome(intent, p.food, NearestFood(), home.cell, home.id); break;
                case HumanGoal.Care:
                    if (neediestChild.TryGetValue(p.id, out Person child))
                    {
                        // Water is fetched when thirst is higher than hunger; a tie goes to food.
                        bool water = child.thirst > child.hunger; int childCell = GridCell(child.x, child.z);
                        // Home food serves only when the home holds at least 2. Otherwise the
                        // nearest food on the ground is used.
                        int source = water ? Nearest(cell, 12, c => Land(c) && WaterBeside(c)) : s.hasHome && home.food >= 2 ? home.cell : NearestFood();
                        HumanPlanRecipes.Care(intent, water, water ? p.water : p.food, source, water || !s.hasHome || home.food < 2 ? -1 : home.id, childCell, child.id, child.name);
                    }
                    break;
                case HumanGoal.Shelter:
                    // With 6 timber carried, the step goes straight to a hut site. Otherwise it
                    // goes to the nearest cell with 2 wood whose kind-2 claim is free.
                    single = new HumanPlanStep { action = HumanPlanAction.ShelterWork, cell = p.wood >= HutTimber ? HutSite(cell) : Nearest(cell, 10, c => tiles[c].wood >= 2 && taskClaims.CanTake(2, c, p.id, time)), label = "Build a home" }; break;
                case HumanGoal.Work:
                    Hut work = p.employmentBuilding >= 0 ? HomeById(p.employmentBuilding) : null;
                    // A worker of a kiln, workshop or industry first fetches the raw material the workplace holds least of.
                    int material = work != null && work.hp > 0 && Makes(work) ? MaterialSource(work, p) : -1;
                    if (material >= 0) intent.steps.Add(new HumanPlanStep { action = HumanPlanAction.UsefulWork, cell = material, label = "Fetch materials" });
                    // Without a standing workplace, the work is gathering at the nearest cell with
                    // wood, stones or sticks that can be claimed.
                    single = new HumanPlanStep { action = HumanPlanAction.UsefulWork, cell = work != null && work.hp > 0 ? work.cell : Nearest(cell, 10, c => (tiles[c].wood >= 2 || tiles[c].stones >= 1 || tiles[c].sticks >= 1) && taskClaims.CanTake(2, c, p.id, time)), home = work?.id ?? -1, label = "Work" }; break;
                case HumanGoal.Social:
                    Person friend = NearestPerson(p, 10, o => o.species == Species.Human && o.id != p.id);
                    single = new HumanPlanStep { action = HumanPlanAction.Visit, cell = friend != null ? GridCell(friend.x, friend.z) : -1, person = friend?.id ?? -1, label = "Visit someone" }; break;
                case HumanGoal.Learn: single = new HumanPlanStep { action = HumanPlanAction.Learn, cell = cell, label = "Practise and learn" }; break;
                case HumanGoal.Explore: single = new HumanPlanStep { action = HumanPlanAction.Explore, cell = WanderCell(cell, 6), label = "Explore nearby" }; break;
                case HumanGoal.ReturnHome: if (s.hasHome) single = new HumanPlanStep { action = HumanPlanAction.ReturnHome, cell = home.cell, home = home.id, label = "Go home" }; break;
                case HumanGoal.Safety: single = new HumanPlanStep { action = HumanPlanAction.ReachSafety, cell = Nearest(cell, 10, c => Land(c) && tiles[c].burn <= 0 && DisasterRisk061(c) < .3f), label = "Reach safety" }; break;
            }
            // Work without a building may be redirected by FieldWork to a lot, which takes the
            // field label that Perform checks for tending.
            if (goal == HumanGoal.Work && single != null && single.home < 0 && FieldWork(p, home) is int lot && lot >= 0) { single.cell = lot; single.label = FieldLabel; }
            if (single != null) intent.steps.Add(single);
            // A goal that produced no steps is dropped, so the person looks around until the next
            // decision.
            if (intent.steps.Count == 0) intent.goal = HumanGoal.None;
            else if (intent.steps[0].cell >= 0 && (intent.steps[0].action == HumanPlanAction.ForageMeal || intent.steps[0].action == HumanPlanAction.GatherFood || intent.steps[0].action == HumanPlanAction.UsefulWork && intent.steps[0].home < 0))
            { intent.claimKind = intent.steps[0].action == HumanPlanAction.UsefulWork ? 2 : 1; intent.claimTarget = intent.steps[0].cell; taskClaims.Take(intent.claimKind, intent.claimTarget, p.id, time); }
        }

        const float HutTimber = 6f;
        /// <summary>Ids in Traits of the traits the tick obeys.</summary>
        const int ImmortalTrait = 18, InvulnerableTrait = 19, FireproofTrait = 20, EverfedTrait = 73, WaterlessTrait = 74, SleeplessTrait = 75;
        /// <summary>
        /// Manhattan distance in cells.
        /// </summary>
        int Distance(int a, int b) => Math.Abs(GridX(a) - GridX(b)) + Math.Abs(GridZ(a) - GridZ(b));
        /// <summary>The nearest cell within 6 where a hut fits, or -1.</summary>
        int HutSite(int cell) => Nearest(cell, 6, c => FootprintIssue(Tool.Hut, c) == null);
        /// <summary>
        /// A land cell counts as beside water when a non-land neighbour is a drinking source, or
        /// when it is one itself.
        /// </summary>
        bool WaterBeside(int c) { for (int k = 0; k < 4; k++) { int n = Neighbour(c, k); if (n >= 0 && !Land(n) && DrinkingSource(n)) return true; } return DrinkingSource(c); }
        int WanderCell(int cell, int radius)
        {
            // Next's upper bound is exclusive, so radius + 1 lets the offset reach +radius. The
            // result is clamped to the grid.
            int x = Mathf.Clamp(GridX(cell) + Rng.Next(-radius, radius + 1), 0, GridSize - 1), z = Mathf.Clamp(GridZ(cell) + Rng.Next(-radius, radius + 1), 0, GridSize - 1);
            // A non-land pick keeps the creature on its own cell.
            int c = GridId(x, z); return Land(c) ? c : cell;
        }
        Person NearestPerson(Person p, float radius, Predicate<Person> ok)
        {
            // The squared radius is the starting best, so only creatures strictly inside the
            // radius, by straight-line distance, can be chosen.
            Person best = null; float bestD = radius * radius;
            if (nearby == null) nearby = new List<Person>();
            // The query fills the shared buffer with creatures in the bounding square. The
            // distance test below keeps only those inside the circle.
            QueryLifeBounds(p.x - radius, p.z - radius, p.x + radius, p.z + radius, nearby);
            foreach (Person o in nearby) { if (o == p || !ok(o)) continue; float d = (o.x - p.x) * (o.x - p.x) + (o.z - p.z) * (o.z - p.z); if (d < bestD) { bestD = d; best = o; } }
            return best;
        }

        /// <summary>Carries out one plan step: 1 done, 0 still going, -1 failed.</summary>
        int Perform(Person p, HumanPlanStep step, float dt, float speed)
        {
            // A missing target, such as -1 from a failed search, fails the step at once.
            if (step.cell < 0 || !GridValid(step.cell)) return -1;
            int arrived = Travel(p, step.cell, dt, speed);
            if (arrived < 0) return -1;
            if (arrived == 0) { p.action = step.label; p.workAction = ""; return 0; }
            Tile t = tiles[step.cell]; Hut home = step.home >= 0 ? HomeById(step.home) : null;
            // Arriving to eat or gather at a ripe farm reaps it first, so the harvest becomes tile
            // food that this step can take.
            if (t.farmReady && (step.action == HumanPlanAction.ForageMeal || step.action == HumanPlanAction.GatherFood)) Harvest(step.cell, t);
            // Wood is unloaded whenever a step ends on the person's home cell, whatever the step.
            if (p.wood > 0 && step.cell == HomeCell(p)) { HomeById(p.home).wood += p.wood; p.wood = 0; }
            switch (step.action)
            {
                // One unit of carried food removes 40 hunger.
                case HumanPlanAction.EatCarried: { float bite = Math.Min(p.food, 1); p.food -= bite; p.hunger = Math.Max(0, p.hunger - bite * 40); p.action = "Eating"; return 1; }
                case HumanPlanAction.EatAtHome: if (home == null || home.food < 1) return -1; home.food -= 1; p.hunger = Math.Max(0, p.hunger - 40); p.action = "Eating at home"; return 1;
                case HumanPlanAction.ForageMeal:
                    if (t.food < .5f) return -1;
                    { float bite = Math.Min(t.food, 1.5f); t.food -= bite; p.hunger = Math.Max(0, p.hunger - bite * 30); p.action = "Eating"; Visual("Eating", step.cell, p.heading, p.id); return 1; }
                case HumanPlanAction.GatherFood: case HumanPlanAction.CollectHomeFood:
                    {
                        // The amount comes from the home's store when the step names a home, and
                        // from the tile otherwise. Nothing to take fails the step.
                        float take = Math.Min(step.amount, home != null ? home.food : t.food); if (take <= 0) return -1;
                        if (home != null) home.food -= take; else t.food -= take;
                        p.food += take; p.action = p.workAction = "Gathering food"; Visual("Gathering food", step.cell, p.heading, p.id); return 1;
                    }
                // All carried food is stored at once.
                case HumanPlanAction.DeliverFood: if (home == null || home.hp <= 0) return -1; home.food += p.food; p.food = 0; p.action = "Storing food"; return 1;
                // One unit of water removes 50 thirst.
                case HumanPlanAction.DrinkCarried: { float sip = Math.Min(p.water, 1); p.water -= sip; p.thirst = Math.Max(0, p.thirst - sip * 50); p.action = "Drinking"; return 1; }
                // A water source always quenches thirst fully.
                case HumanPlanAction.DrinkSource: p.thirst = 0; p.action = "Drinking"; Visual("Drinking", step.cell, p.heading, p.id); return 1;
                case HumanPlanAction.FillWater: p.water += step.amount; p.action = "Filling water"; return 1;
                case HumanPlanAction.ShareMeal: case HumanPlanAction.ShareWater:
                    {
                        Person d = FindLivingPerson(step.person); if (d == null) return -1;
                        // Up to 2 units are given at once. Each unit removes 50 thirst or 40
                        // hunger from the receiver.
                        bool water = step.action == HumanPlanAction.ShareWater; float give = Math.Min(water ? p.water : p.food, 2); if (give <= 0) return -1;
                        if (water) { p.water -= give; d.thirst = Math.Max(0, d.thirst - give * 50); } else { p.food -= give; d.hunger = Math.Max(0, d.hunger - give * 40); }
                        p.action = "Caring for " + d.name; p.humanIntent.familyHelped++; Visual("Caring", step.cell, p.heading, p.id); return 1;
                    }
                case HumanPlanAction.Sleep:
                    // Sleeping recovers 10 fatigue a second at home and 6 elsewhere. Example: 80
                    // fatigue at home reaches 5 in 7.5 seconds.
                    p.action = "Sleeping"; p.fatigue = Math.Max(0, p.fatigue - dt * (home != null || step.cell == HomeCell(p) ? 10 : 6));
                    return p.fatigue <= 5 ? 1 : 0;
                case HumanPlanAction.ShelterWork:
                    if (p.wood < HutTimber)
                    {
                        if (t.wood < 1) return -1;
                        // Chopping takes 1.5 wood a second and marks the tile with a stump. The
                        // visual and sound roll has odds of dt, about once a second.
                        float chop = Math.Min(t.wood, dt * 1.5f); t.wood -= chop; p.wood += chop; t.stump = Math.Max(t.stump, 1); p.action = p.workAction = "Chopping wood";
                        if (Chance < dt) { Visual("Chopping wood", step.cell, p.heading, p.id); Sound("wood", p.x, p.z); }
                        if (p.wood < HutTimber) return 0;
                        // With 6 timber in hand, the same step retargets to a hut site near the
                        // chopping cell; none within 6 fails it.
                        step.cell = HutSite(step.cell); return step.cell < 0 ? -1 : 0;
                    }
                    {
                        // A failed build returns -1 and keeps the timber.
                        Hut hut = Build(step.cell, false, Tool.Hut); if (hut == null) return -1;
                        p.wood -= HutTimber; p.home = hut.id; p.action = "Built a home"; p.story.Insert(0, "Built a home."); Sound("build", p.x, p.z); Visual("Building", step.cell, p.heading, p.id);
                        // A living partner without a home moves into the new hut.
                        Person partner = FindLivingPerson(p.partner); if (partner != null && partner.home < 0) partner.home = hut.id;
                        return 1;
                    }
                case HumanPlanAction.UsefulWork:
                    {
                        if (home == null && step.label == FieldLabel && Tend(p, step.cell, t)) return 1;
                        // A fetch for the workplace ends with four units of material in hand; the shift there then lasts its twelve seconds.
                        HumanIntent intent = p.humanIntent; bool fetch = home == null && intent.step + 1 < intent.steps.Count;
                        p.workAction = p.action = home != null ? "Working at " + home.name : t.wood >= 2 ? "Chopping wood" : "Gathering materials";
                        if (home == null)
                        {
                            // One unit a second is taken from the first of these the tile has:
                            // wood (when at least 2), clay, copper ore, tin, iron, stones, then
                            // sticks. An empty tile ends the step.
                            float got = Math.Min(dt, 1);
                            if (t.wood >= 2) { t.wood -= got; p.wood += got; } else if (t.clayStock >= got) { t.clayStock -= got; p.clay += got; } else if (t.oreStock >= got) { t.oreStock -= got; p.copperOre += got; }
                            else if (t.tinStock >= got) { t.tinStock -= got; p.tinOre += got; } else if (t.ironStock >= got) { t.ironStock -= got; p.ironOre += got; }
                            else if (t.stones >= got) { t.stones -= got; p.stone += got; } else if (t.sticks >= got) { t.sticks -= got; p.sticks += got; } else return 1;
                        }
                        else if (rules.economy) Work(home, dt, p);
                        if (Chance < dt * .5f) { Visual(p.workAction, step.cell, p.heading, p.id); Sound(home == null && t.wood >= 2 ? "wood" : "stone", p.x, p.z); }
                        if (p.mind != null) p.mind.boredom = Math.Max(0, p.mind.boredom - dt);
                        // Only wood, clay and the three ores count toward the four units; stone
                        // and sticks do not. Setting lastProgressAt restarts the shift timer for
                        // the work step that follows.
                        if (fetch && p.wood + p.clay + p.copperOre + p.tinOre + p.ironOre >= 4) { intent.lastProgressAt = time; return 1; }
                        // A shift lasts 12 seconds from the later of plan start or last progress.
                        // Only then is it paid.
                        if (time - Math.Max(intent.startedAt, intent.lastProgressAt) <= 12) return 0;
                        if (home != null && rules.economy) PayShift(p, home);
                        return 1;
                    }
                case HumanPlanAction.Visit:
                    {
                        Person o = FindLivingPerson(step.person); if (o == null) return -1;
                        p.socialTarget = o.id; p.action = "Talking with " + o.name;
                        if (p.mind != null) p.mind.loneliness = Math.Max(0, p.mind.loneliness - dt * 6);
                        // Without a mind, the visit ends on the first tick of arrival; otherwise
                        // it ends once loneliness is down to 5.
                        if (p.mind == null || p.mind.loneliness <= 5) { p.socialTarget = -1; return 1; }
                        return 0;
                    }
                // The 8 seconds count from the plan's start, so time spent walking counts too.
                case HumanPlanAction.Learn: p.action = "Practising skills"; p.researchExperience += dt * .05f; if (p.mind != null) p.mind.boredom = Math.Max(0, p.mind.boredom - dt * 3); return time - p.humanIntent.startedAt > 8 ? 1 : 0;
                case HumanPlanAction.Explore: p.action = "Exploring"; if (p.mind != null) { p.mind.boredom = Math.Max(0, p.mind.boredom - 20); p.mind.curiosity = Math.Max(0, p.mind.curiosity - 5); } return 1;
                case HumanPlanAction.ReturnHome: p.action = "At home"; return 1;
                case HumanPlanAction.ReachSafety: p.action = "Safe"; if (p.mind != null) p.mind.fear = Math.Max(0, p.mind.fear - 30); return 1;
            }
            return 1;
        }

        /// <summary>Reaps a ripe farm into tile food and sows the next crop of the rotation.</summary>
        void Harvest(int cell, Tile t)
        {
            int kind = Mathf.Clamp(t.cropKind, 0, 2);
            // The yield goes to the tile's food, and the crop's soil cost lowers fertility, never
            // below 0.
            t.food += CropRules059.HarvestYield(kind, t.fertility, 1, false); t.fertility = Mathf.Clamp01(t.fertility - CropRules059.SoilCost[kind]);
            // The next crop of the rotation is sown at once, from 0 growth.
            t.crop = 0; t.farmReady = false; t.cropKind = CropRules059.NextCrop(kind, true, cell, t.farmHome);
            Visual("Harvesting", cell);
        }

        int HomeCell(Person p) { Hut h = p.home >= 0 ? HomeById(p.home) : null; return h != null ? h.cell : -1; }

        /// <summary>
        /// One working moment of worker at a business: a workplace that makes things takes in the
        /// materials the worker carries, and every six seconds runs the next recipe, in turn, that its
        /// stock, its knowledge (the recipe's modern topic, known by the worker or archived there) and
        /// its power allow. A recipe that burns or makes charcoal needs a kiln or an industry, any
        /// other a workshop or an industry. A Power House burns its fuel into power first; a
        /// workplace connected to one draws from its reserve the power of one electric run.
        /// </summary>
        void Work(Hut site, float dt, Person worker)
        {
            BusinessEconomy059 b = Business(site, false);
            if (b == null) return;
            // Every working moment records activity and service time, even at places that make
            // nothing.
            b.lastActive = time; b.services += dt;
            if (!Makes(site)) return;
            // Carried materials are handed in only up to each good's free capacity; the rest stays
            // with the worker.
            Deliver(ref worker.wood, MarketGood.Timber); Deliver(ref worker.clay, MarketGood.Clay); Deliver(ref worker.copperOre, MarketGood.CopperOre);
            Deliver(ref worker.tinOre, MarketGood.TinOre); Deliver(ref worker.ironOre, MarketGood.IronOre); Deliver(ref worker.stone, MarketGood.Stone);
            // Production runs at most once every 6 seconds for each business, however many workers
            // are there.
            if (time - b.lastEconomyAt059 < 6) return;
            b.lastEconomyAt059 = time;
            // A Power House generates electricity from a unit of its stocked charcoal, else biofuel.
            if (site.catalogTool == (int)Tool.StructurePowerHouse && (Burn(MarketGood.Charcoal) || Burn(MarketGood.Biofuel)))
            { b.powerReserve += PowerPerFuel; b.lastUtilityAt059 = time; b.bottleneck = "Generating electricity"; return; }
            // A connected consumer draws what one electric run takes from its Power House's reserve.
            BusinessEconomy059 grid = b.utilitySource >= 0 && HomeById(b.utilitySource) is Hut plant && plant.hp > 0 ? Business(plant, false) : null;
            // The draw only tops the reserve up to one run's worth. It takes nothing when the
            // plant is missing, broken or empty.
            float draw = grid != null ? Math.Min(grid.powerReserve, PowerPerRun - b.powerReserve) : 0;
            if (draw > 0) { grid.powerReserve -= draw; b.powerReserve += draw; b.lastUtilityAt059 = time; }
            // The site's own stores and its business inventory together are the stock a recipe reads.
            var stock = new float[FunctionalEconomyRules059.GoodsCount]; var capacity = new float[stock.Length];
            // The stock and capacity arrays are copies for the recipe check. The site's real
            // stores change only through the take and add calls below.
            for (int g = 0; g < stock.Length; g++) { stock[g] = Stock(site, (MarketGood)g); capacity[g] = FacilityStockCapacity(site, (MarketGood)g); }
            ProductionRecipe059[] recipes = FunctionalEconomyRules059.Recipes;
            FacilityRole role = Role(site);
            for (int k = 0; k < recipes.Length; k++)
            {
                // The round-robin starts at produced % count, so after a success the next run
                // tries the following recipe first. Example: 5 recipes and 7 produced start at
                // recipe 2.
                ProductionRecipe059 r = recipes[(k + (int)b.produced) % recipes.Length];
                // A topic recipe needs its bit in the worker's or the site's modern knowledge. An
                // electric recipe needs a positive reserve.
                if (r.modernTopic >= 0 && ((worker.modernKnown | site.archiveModern) & 1 << r.modernTopic) == 0 || r.electricity && b.powerReserve <= 0) continue;
                bool fired = Array.Exists(r.inputs, a => a.good == MarketGood.Charcoal) || Array.Exists(r.outputs, a => a.good == MarketGood.Charcoal);
                // Charcoal in or out marks a fired recipe, which needs a kiln or an industry. Any
                // other recipe needs a workshop or an industry.
                if (fired ? !site.kiln && role != FacilityRole.Industry : role != FacilityRole.Workshop && role != FacilityRole.Industry) continue;
                // A kiln at home fires nothing from the household's food.
                if (IsResidential(site) && Array.Exists(r.inputs, a => a.good == MarketGood.Food) || !FunctionalEconomyRules059.Produce(stock, capacity, r)) continue;
                // The site's stores take the change the recipe made to their sum.
                var cost = new float[stock.Length];
                foreach (EconomicAmount a in r.inputs) cost[(int)a.good] += a.amount;
                // Only the inputs are taken and only the outputs added, matching what Produce
                // accepted on the copies.
                TryTakeFacilityStock(site, cost);
                foreach (EconomicAmount a in r.outputs) TryAddFacilityStock(site, a.good, a.amount);
                b.produced++; site.facilityProduced++; b.bottleneck = "Producing " + r.name;
                // An electric run uses one run's worth of reserve, never going below 0.
                if (r.electricity) b.powerReserve = Math.Max(0, b.powerReserve - PowerPerRun);
                if (site.kiln || site.bloomery) { site.productionHeatUntil062 = time + 10; Fired(site, b, r, worker); }
                return;
            }
            // Reached when no recipe could run this cycle; the next try is 6 seconds later.
            b.bottleneck = "Awaiting materials";

            // Hands in as much of one carried good as the site has room for, and lowers the
            // carried amount only if the add succeeds.
            void Deliver(ref float carried, MarketGood good) { float n = Math.Min(carried, FacilityStockCapacity(site, good) - Stock(site, good)); if (n > 0 && TryAddFacilityStock(site, good, n)) carried -= n; }
            // Takes exactly one unit of the fuel, all or nothing.
            bool Burn(MarketGood fuel) { var unit = new float[FunctionalEconomyRules059.GoodsCount]; unit[(int)fuel] = 1; return TryTakeFacilityStock(site, unit); }
        }

        void StepAnimal(Person p, float dt, float speed, AnimalProfile profile)
        {
            int cell = GridCell(p.x, p.z);
            bool carnivore = profile.diet == Diet.Carnivore || p.alienInvader;
            // Thirst of 60 or more overrides everything else. The animal walks to water and is
            // fully quenched on arrival.
            if (rules.needs && p.thirst >= 60)
            {
                int water = Nearest(cell, 10, c => Land(c) && WaterBeside(c));
                if (water >= 0 && Travel(p, water, dt, speed) == 1) { p.thirst = 0; p.action = "Drinking"; } else p.action = "Looking for water";
                return;
            }
            // Invaders hunt whenever they are stepped. Other carnivores hunt only with needs and
            // predators on, at hunger of at least 30 or the profile's threshold if higher.
            if (rules.needs && carnivore && (rules.predators || p.alienInvader) && p.hunger >= Math.Max(30, profile.huntAt) || p.alienInvader)
            {
                // Invaders hunt non-invader humans. Predators hunt other non-human species that
                // are not carnivores.
                Person prey = NearestPerson(p, 10, o => p.alienInvader ? o.species == Species.Human && !o.alienInvader : o.species != p.species && o.species != Species.Human && Profile(o).diet != Diet.Carnivore);
                if (prey != null)
                {
                    p.action = "Hunting"; int at = GridCell(prey.x, prey.z);
                    // The chase runs at 1.2 times speed. A strike needs arrival and a one-second
                    // cooldown.
                    if (Travel(p, at, dt, speed * 1.2f) == 1 && time >= p.attackReady)
                    {
                        p.attackVictim = prey.id; p.attackStarted = time; p.attackReady = time + 1f;
                        // Each strike does at least 5 damage.
                        prey.hp -= Math.Max(5, profile.damage); Visual("Strike", at, p.heading, p.id);
                        // A kill leaves one hide on the prey's tile and cuts hunger by 20, or 10
                        // per unit of prey meat if that is more.
                        if (prey.hp <= 0) { prey.action = "Died in an attack"; tiles[at].hideStock += 1; p.hunger = Math.Max(0, p.hunger - Math.Max(20, Profile(prey).meat * 10)); p.attackVictim = -1; }
                    }
                    // A hunter with prey in range does nothing else this tick, even before it
                    // arrives.
                    return;
                }
            }
            if (rules.needs && !carnivore && p.hunger >= 40)
            {
                Tile t = tiles[cell];
                // Grazing eats up to dt food a second at 30 hunger per unit, so it takes several
                // ticks.
                if (t.food >= .5f) { float bite = Math.Min(t.food, dt); t.food -= bite; p.hunger = Math.Max(0, p.hunger - bite * 30); p.action = "Grazing"; return; }
                int food = Nearest(cell, 8, c => tiles[c].food >= 1 && Land(c));
                if (food >= 0) { Travel(p, food, dt, speed); p.action = "Looking for food"; return; }
            }
            // Rest recovers 8 a second. Once fatigue is 20 or below, the animal goes on to wander
            // in the same tick.
            if (rules.needs && p.fatigue >= 80) { p.action = "Resting"; p.fatigue = Math.Max(0, p.fatigue - dt * 8); if (p.fatigue > 20) return; }
            // A wander starts with odds 0.2 × dt a tick, about once every 5 seconds.
            if (p.target < 0 && Chance < dt * .2f) p.target = WanderCell(cell, 4);
            // Wandering is at 0.6 speed. Arrival, or no route, ends it.
            if (p.target >= 0) { p.action = "Wandering"; if (Travel(p, p.target, dt, speed * .6f) != 0) p.target = -1; }
            else p.action = "Looking around";
        }

        /// <summary>
        /// Pairing, pregnancy and birth. Humans pair with a free adult of the other sex nearby;
        /// animals conceive with an adult male of their kind nearby and give birth after the
        /// profile's birth interval, scaled by biologicalPacing.
        /// </summary>
        void StepBirths(Person p, float dt, bool human, AnimalProfile profile)
        {
            // Only healthy, not very hungry adult females take part. Males are reached as mates or
            // partners.
            if (!p.female || p.age < AdultAge(p) || p.hp < 50 || p.hunger > 70) return;
            if (PastFertility(p)) return;
            float term = PregnancyTerm(human, profile);
            if (p.pregnancy > 0)
            {
                // The pregnancy advances by paced time.
                p.pregnancy += biologicalPacing.ReproductiveElapsed(dt);
                if (p.pregnancy < term) return;
                // Birth starts a nursing pause as long as the term, which counts down in unpaced
                // seconds.
                p.pregnancy = 0; p.nursing = term;
                // At the life limit the pregnancy ends without a child.
                if (life.Count >= LifeLimit) return;
                Person father = FindLivingPerson(p.expectantPartner); p.expectantPartner = -1;
                Person child = new Person
                {
                    id = nextId++, species = p.species, designId = NewbornDesign(p.designId), female = Rng.Next(2) == 0, age = 0, x = p.x, z = p.z, hp = 100,
                    parent = p.id, parentName = p.name, otherParent = father?.id ?? -1, otherParentName = father?.name ?? "", home = p.home, themeEra = p.themeEra,
                    humanIntent = human ? new HumanIntent() : null, mind = human ? new MindState() : null
                };
                child.name = GeneratedName(child); life.Add(child); born++;
                p.story.Insert(0, "Gave birth to " + child.name + ".");
                if (human) RecordChronicle061(ChronicleKind061.Birth, child.name + " was born to " + p.name + ".", child.id, p.id, cell: GridCell(p.x, p.z));
                InvalidateLifeSpatialIndex(); InvalidateHouseholdIndex();
                return;
            }
            if (p.nursing > 0) { p.nursing -= dt; return; }
            // Conception or pairing is tried with odds 0.002 × dt for humans, so on average once
            // per 500 seconds, and 0.004 × dt for animals.
            if (p.hunger > 50 || Chance >= dt * (human ? .002f : .004f)) return;
            Person mate = human ? FindLivingPerson(p.partner) : NearestPerson(p, 4, o => o.species == p.species && !o.female && o.designId == p.designId && o.age >= AdultAge(o));
            if (human && mate == null)
            {
                mate = NearestPerson(p, 4, o => o.species == Species.Human && !o.female && o.partner < 0 && o.age >= AdultAge(o) && !o.alienInvader);
                // A human with a partner id who is not found living does not pair with someone
                // new.
                if (mate == null || p.partner >= 0) return;
                p.partner = mate.id; mate.partner = p.id; p.partnerName = mate.name; mate.partnerName = p.name;
                // Partners share a home: the one without a home takes the other's.
                if (mate.home < 0) mate.home = p.home; else if (p.home < 0) p.home = mate.home;
                p.story.Insert(0, "Partnered with " + mate.name + "."); mate.story.Insert(0, "Partnered with " + p.name + ".");
                return;
            }
            // Conception needs the mate within 6 cells, Manhattan.
            if (mate == null || Math.Abs(mate.x - p.x) + Math.Abs(mate.z - p.z) > 6) return;
            // Any positive value starts the pregnancy branch on the next tick.
            p.pregnancy = .001f; p.expectantPartner = mate.id;
        }

        /// <summary>
        /// How long a pregnancy lasts: three days for humans, and for animals the profile's birth
        /// interval but at least a day.
        /// </summary>
        float PregnancyTerm(bool human, AnimalProfile profile) => human ? 3f * DayLength : Math.Max(DayLength, profile.birthInterval);
        /// <summary>Humans older than 45 neither conceive nor carry a pregnancy further.</summary>
        static bool PastFertility(Person p) => p.species == Species.Human && p.age > 45;

        void StepNests(float dt)
        {
            // The list is walked backwards, so removing a hatched nest does not skip the next.
            for (int i = eggNests.Count - 1; i >= 0; i--)
            {
                EggNest n = eggNests[i]; n.remaining -= biologicalPacing.ReproductiveElapsed(dt);
                if (n.remaining > 0) continue;
                eggNests.RemoveAt(i);
                // Eggs past the life limit, or in a nest on an invalid cell, are lost; the nest is
                // removed anyway.
                for (int e = 0; e < n.eggs && life.Count < LifeLimit && GridValid(n.cell); e++)
                {
                    life.Add(new Person { id = nextId++, species = n.species, designId = NewbornDesign(n.designId), female = Rng.Next(2) == 0, x = GridX(n.cell), z = GridZ(n.cell), parent = n.mother, otherParent = n.father, parentName = n.motherName ?? "", otherParentName = n.fatherName ?? "", tameOwner = n.tameOwner });
                    life[life.Count - 1].name = GeneratedName(life[life.Count - 1]); born++;
                }
                InvalidateLifeSpatialIndex();
            }
        }

        void StepDisasters(float dt)
        {
            for (int i = disasters.Count - 1; i >= 0; i--)
            {
                WorldDisaster d = disasters[i]; d.age += dt; d.pulse += dt;
                // A kind-3 disaster lands once, two seconds after it starts.
                if (d.kind == 3 && !d.landed && d.age > 2 && GridValid(d.cell))
                {
                    d.landed = true;
                    // Up to three raiders are placed 0.3 cells apart; the second one is female.
                    for (int k = 0; k < 3 && life.Count < LifeLimit; k++)
                        life.Add(new Person { id = nextId++, species = Species.Human, alienInvader = true, female = k == 1, age = 30, x = GridX(d.cell) + k * .3f, z = GridZ(d.cell), name = "Raider", humanIntent = new HumanIntent() });
                    InvalidateLifeSpatialIndex();
                }
                // Kinds 0 to 2 strike once a second. Each hazard unit costs 8 hp for people and 6
                // hp for standing buildings.
                if (d.pulse >= 1 && d.kind <= 2)
                {
                    d.pulse = 0;
                    // A pulse strikes with its own disaster's hazard alone.
                    foreach (Person p in life) { float risk = DisasterHazard(d, GridCell(p.x, p.z)); if (risk > 0 && (p.hp -= risk * 8) <= 0) p.action = "Died in a disaster"; }
                    foreach (Hut h in huts) if (h.hp > 0) { float risk = DisasterHazard(d, h.cell); if (risk > 0) { h.disasterDamaged061 = true; if ((h.hp -= risk * 6) <= 0) Collapse(h); } }
                    // A kind-2 pulse also sets its centre cell alight if it is not already
                    // burning.
                    if (d.kind == 2 && GridValid(d.cell) && tiles[d.cell].burn <= 0) { tiles[d.cell].burn = 1; revision++; }
                }
                // An expired disaster is removed in the same pass, after its last pulse.
                if (d.age >= d.duration) disasters.RemoveAt(i);
            }
        }

        /// <summary>The hazard of one disaster at the cell; DisasterRisk061 takes the highest of these.</summary>
        float DisasterHazard(WorldDisaster d, int cell) => !GridValid(cell) ? 0 : ResilienceRules061.Hazard((DisasterCenter(d) - new Vector2(GridX(cell), GridZ(cell))).sqrMagnitude, 6 - d.kind, d.duration - d.age, d.kind, tiles[cell].elevation);

        /// <summary>
        /// Vehicles with a route drive it back and forth along road, rail or air, carrying their
        /// riders. A cut route is shortened first; freight vehicles keep their orders and a truck
        /// stays parked without one; horses rest when tired; a passenger service waits at each
        /// terminal for its timetabled departure.
        /// </summary>
        void StepVehicles(float dt)
        {
            if (!rules.motion) return;
            foreach (TransportVehicle v in vehicles)
            {
                // A negative epoch means the stops must be checked again before the vehicle moves.
                if (v.validatedStopEpoch < 0) RevalidateRoute(v);
                // A vehicle with fewer than two stops stays put. A waiting one only counts down
                // its wait.
                if (v.route == null || v.route.Count < 2 || v.wait > 0) { if (v.wait > 0) v.wait -= dt; continue; }
                // Passengers board once when a scheduled terminal dwell ends.
                if (v.terminalDwellScheduled) { v.terminalDwellScheduled = false; BoardPassengers(v); }
                if (FreightVehicle(v.kind) && !StepFreight(v)) continue;
                // A resting horse recovers 5 a second and goes back to work once its fatigue is 20
                // or below.
                if (v.horseResting) { v.horseFatigue = Math.Max(0, v.horseFatigue - dt * 5); v.horseResting = v.horseFatigue > 20; v.status = "Horse resting"; continue; }
                v.routeIndex = Mathf.Clamp(v.routeIndex, 0, v.route.Count - 1);
                int next = v.route[v.routeIndex]; if (!GridValid(next)) continue;
                // Air vehicles move 4 cells a second, kind 2 moves 3, and all others move 2.
                float dx = GridX(next) - v.x, dz = GridZ(next) - v.z, d = Mathf.Sqrt(dx * dx + dz * dz), move = (AirVehicle(v.kind) ? 4f : v.kind == 2 ? 3f : 2f) * dt;
                // Aircraft are airborne only between the first and last stops.
                v.airborne = AirVehicle(v.kind) && v.routeIndex > 0 && v.routeIndex < v.route.Count - 1;
                if (d > .001f) v.heading = Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;
                if (d <= move)
                {
                    v.x = GridX(next); v.z = GridZ(next); v.distanceTravelled += d;
                    FreightStop(v, next);
                    // Stepping past either end reverses direction. Example: on a 5-stop route at
                    // index 4 going +1, the direction becomes -1 and the next stop is index 3.
                    if (v.routeIndex + v.direction < 0 || v.routeIndex + v.direction >= v.route.Count) { v.direction = -v.direction; v.passengerTrips++; v.status = "At the terminal"; ReachTerminal(v); }
                    v.routeIndex += v.direction;
                }
                else { v.x += dx / d * move; v.z += dz / d * move; v.distanceTravelled += move; if (v.freightOrder < 0 && v.kind != 9) v.status = "In service"; }
                // Fuel drops by 0.02 for each cell of the tick's full move, not stopping at 0 for
                // movement.
                v.fuel = Math.Max(0, v.fuel - move * .02f);
                // Kinds 4 and 7 gain one horse fatigue per cell and rest at 100. At 2 cells a
                // second that is 50 seconds of driving.
                if (v.kind == 4 || v.kind == 7) v.horseResting = (v.horseFatigue = Math.Min(100, v.horseFatigue + move)) >= 100;
                v.flightProgress = v.route.Count > 1 ? (float)v.routeIndex / (v.route.Count - 1) : 0;
                // Riders are placed on the vehicle's position each tick; any rider who has died is
                // skipped.
                foreach (int id in v.passengers) { Person p = Living(id); if (p != null) { p.x = v.x; p.z = v.z; } }
            }
        }
    }
}
