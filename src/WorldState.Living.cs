/*
 * The living world by day and night: the clock (DayLength, DayPhase, the calendar and the season),
 * each resident's daily routine from LivingNightRules062.Schedule, who is inside a building now,
 * window light, chimney smoke, public street lamps and the city glow of 16×16-cell sectors. A
 * resident sleeps at home in the sleep window and is at the employer in the work window; outside
 * both, or with routines off, presence follows where the person stands. StepLiving wears and fuels
 * lamps once per simulated second, keeps the hearths of occupied homes burning in the dark (hearth
 * holds the seconds of fire left, bought from the home's wood at an indoor torch's rate) and buys
 * window light for lit homes from their own stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>A new world starts at this phase of its first day, early morning.</summary>
        const float DawnOffset = .3f;
        /// <summary>
        /// Season reads this array at SeasonIndex, so that index has to stay between 0 and 3.
        /// </summary>
        static readonly string[] SeasonNames = { "Spring", "Summer", "Autumn", "Winter" };

        /// <summary>
        /// Person counts per building id, filled by PresenceForBuilding062. It is not serialized,
        /// so it is rebuilt on first use after a load.
        /// </summary>
        [NonSerialized] Dictionary<int, BuildingPresence062> presence;
        /// <summary>
        /// Together with presenceCount, this records the world time and population the presence
        /// table was built for. A change in either forces a rebuild.
        /// </summary>
        [NonSerialized] float presenceTime = -1f;
        [NonSerialized] int presenceCount = -1;
        /// <summary>
        /// City glow per 16×16-cell sector, stored row by row. TryCityLightSector062 rebuilds it
        /// whenever lightSectorStamp no longer matches.
        /// </summary>
        [NonSerialized] CityLightSector062[] lightSectors;
        /// <summary>
        /// Starts at int.MinValue so that the first query never matches a real stamp.
        /// </summary>
        [NonSerialized] int lightSectorStamp = int.MinValue;
        /// <summary>
        /// Collects frame time until StepLiving has at least one simulated second to act on.
        /// </summary>
        [NonSerialized] float livingClock;

        /// <summary>
        /// Falls back to 60 seconds when no planet is configured or daySeconds is not positive.
        /// This also keeps Days from dividing by zero.
        /// </summary>
        public float DayLength { get { return configuredPlanet && planetConditions != null && planetConditions.daySeconds > 0 ? planetConditions.daySeconds : 60f; } }
        /// <summary>
        /// Example: at time 30 with a 60-second day this is 30 / 60 + .3 = .8 days.
        /// </summary>
        float Days { get { return time / DayLength + DawnOffset; } }
        /// <summary>
        /// Truncates, so the first 0.7 day of a new world is day 0.
        /// </summary>
        int AbsoluteDay { get { return (int)Days; } }
        public float DayPhase { get { return LivingNightRules062.Phase(Days); } }
        /// <summary>
        /// Every year has exactly 365 days. AbsoluteDay 364 is day 365 of year 1; AbsoluteDay 365
        /// is day 1 of year 2.
        /// </summary>
        public int CalendarDay { get { return AbsoluteDay % 365 + 1; } }
        public int CalendarYear { get { return AbsoluteDay / 365 + 1; } }
        public string Season { get { return SeasonNames[SeasonIndex]; } }

        DailySchedule062 Schedule(Person p)
        {
            // Built on every call from the id, home, world seed, whether the person is under 18
            // and whether they are employed. Nothing is stored on the person.
            return LivingNightRules062.Schedule(p.id, p.home, seed, p.age < 18f, p.employmentBuilding >= 0);
        }

        /// <summary>
        /// Always false while daily routines are off.
        /// </summary>
        bool Asleep(Person p) { return livingSchedules062 && Schedule(p).Sleeping(DayPhase); }

        static string Clock(float phase)
        {
            // The phase is passed through Phase, so sums such as sleepStart + sleepLength are
            // reduced the same way DayPhase is. The % 1440 keeps a full-day value at 00:00 rather
            // than 24:00. Example: .75 gives 1080 minutes, which prints as "18:00".
            int minutes = Mathf.FloorToInt(LivingNightRules062.Phase(phase) * 1440f) % 1440;
            return (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00");
        }

        public string LivingScheduleSummary062(Person p)
        {
            if (p == null) return "";
            if (!livingSchedules062) return "Daily routines are off; residents keep their own pace.";
            DailySchedule062 s = Schedule(p);
            // Sleep is checked first, so a sleeper during work hours shows as asleep. Working
            // hours are reported only for people who have an employer.
            string now = s.Sleeping(DayPhase) ? "Asleep" : p.employmentBuilding >= 0 && s.Working(DayPhase) ? "Working hours" : "Free time";
            return "Sleeps " + Clock(s.sleepStart) + "–" + Clock(s.sleepStart + s.sleepLength)
                + (p.employmentBuilding >= 0 ? "\nWorks " + Clock(s.workStart) + "–" + Clock(s.workStart + s.workLength) : "\nNo workplace")
                + (s.nightShift ? "\nNight shift" : "") + "\nNow: " + now;
        }

        /// <summary>Counts are rebuilt once per world time, so per-frame calls stay cheap.</summary>
        public BuildingPresence062 PresenceForBuilding062(Hut h)
        {
            // A missing building gets zero counts.
            if (h == null) return default;
            // The table is rebuilt when world time has moved or the number of lives has changed.
            // Otherwise every building on this frame reads the same counts.
            if (presence == null || presenceTime != time || presenceCount != life.Count)
            {
                if (presence == null) presence = new Dictionary<int, BuildingPresence062>(); else presence.Clear();
                presenceTime = time; presenceCount = life.Count;
                float phase = DayPhase;
                foreach (Person p in life)
                {
                    // Dead people and non-humans are never counted in any building.
                    if (p.hp <= 0f || p.species != Species.Human) continue;
                    int building = -1; bool asleep = false, working = false;
                    if (livingSchedules062)
                    {
                        DailySchedule062 s = Schedule(p);
                        // Sleep wins over work. A homeless person in their sleep window falls
                        // through to the work check and then to their position.
                        if (p.home >= 0 && s.Sleeping(phase)) { building = p.home; asleep = true; }
                        else if (p.employmentBuilding >= 0 && s.Working(phase)) { building = p.employmentBuilding; working = true; }
                    }
                    // The fallback is the building on the cell the person stands on. They count as
                    // a worker only if it is their employer, and they count as awake because
                    // asleep stays false.
                    if (building < 0 && GridValid(GridCell(p.x, p.z)))
                    {
                        Hut at = BuildingAt(GridCell(p.x, p.z));
                        if (at != null) { building = at.id; working = at.id == p.employmentBuilding; }
                    }
                    if (building < 0) continue;
                    // A building not yet in the table reads as a zero struct. Because the value is
                    // a copy, it must be written back after counting.
                    presence.TryGetValue(building, out BuildingPresence062 b);
                    b.occupants++;
                    if (asleep) b.sleeping++; else b.awake++;
                    if (working) b.workers++;
                    presence[building] = b;
                }
            }
            presence.TryGetValue(h.id, out BuildingPresence062 result);
            return result;
        }

        /// <summary>Windows glow at night while someone is awake inside and the light is paid; a hearth alone gives a dimmer glow.</summary>
        public float BuildingLightLevel062(Hut h)
        {
            // Dead or missing buildings give no light.
            if (h == null || h.hp <= 0f) return 0f;
            float night = LivingNightRules062.NightAmount(DayPhase);
            // There is no light in daylight (night below .1) or when nobody inside is awake.
            if (night < .1f || PresenceForBuilding062(h).awake <= 0) return 0f;
            // Example: with night at .6, paid electric windows give .6, paid windows of any other
            // kind give .48, and a hearth alone gives .27.
            if (h.windowPaidUntil062 > time) return night * (h.windowEnergyKind062 == 2 ? 1f : .8f);
            return h.hearth > 0f ? night * .45f : 0f;
        }

        public float BuildingSmokeActivity062(Hut h)
        {
            if (h == null || h.hp <= 0f) return 0f;
            // Hearth smoke appears only while someone is inside. Production heat can raise it: to
            // 1 for a kiln or bloomery, .7 otherwise.
            float activity = h.hearth > 0f && PresenceForBuilding062(h).occupants > 0 ? .4f : 0f;
            if (h.productionHeatUntil062 > time) activity = Mathf.Max(activity, h.kiln || h.bloomery ? 1f : .7f);
            return activity;
        }

        public float StreetLampLightLevel062(StreetLamp062 lamp)
        {
            // A lamp stays dark when switched off, worn out or unpaid.
            if (lamp == null || !lamp.enabled || lamp.condition <= 0f || lamp.paidUntil <= time) return 0f;
            float night = LivingNightRules062.NightAmount(DayPhase);
            // The .2 threshold matches the dark test in StepLiving. Example: night .5 and
            // condition 50 give .25.
            return night < .2f ? 0f : night * Mathf.Clamp01(lamp.condition / 100f);
        }

        public bool TryPlaceStreetLamp062(int cell, int village, out string detail)
        {
            if (!GridValid(cell) || tiles == null) { detail = "Select a map tile first."; return false; }
            // Bit 1 of transport is the road layer, so lamps need a road with no building on it.
            if ((tiles[cell].transport & 1) == 0 || BuildingAt(cell) != null) { detail = "Street lamps stand on a free road tile."; return false; }
            if (streetLamps062.Exists(l => l.cell == cell)) { detail = "A lamp already stands here."; return false; }
            if (streetLamps062.Count >= LivingNightRules062.LampLimit) { detail = "The lamp limit is reached."; return false; }
            Village v = VillageById(village);
            // The service building is the first standing building of the village in list order.
            // StepLiving draws refuelling from it.
            Hut service = v == null ? null : huts.Find(x => x.village == v.id && x.hp > 0f);
            if (service == null) { detail = "Street lamps need a nearby settlement with standing buildings."; return false; }
            // The lamp kind follows the village's best standing building. Any building with
            // archiveModern bit 32 gives Electric; otherwise any building with a nonzero
            // archiveMetal gives Oil; otherwise Torch.
            StreetLampKind062 kind = huts.Exists(x => x.village == v.id && x.hp > 0f && (x.archiveModern & 32) != 0) ? StreetLampKind062.Electric
                : huts.Exists(x => x.village == v.id && x.hp > 0f && x.archiveMetal != 0) ? StreetLampKind062.Oil : StreetLampKind062.Torch;
            int id = 1;
            // The new id is one above the largest existing id, and 1 when there are no lamps.
            foreach (StreetLamp062 l in streetLamps062) id = Math.Max(id, l.id + 1);
            streetLamps062.Add(new StreetLamp062 { id = id, cell = cell, village = v.id, serviceBuilding = service.id, kind = kind });
            detail = kind + " lamp placed for " + (v.name ?? "the settlement") + ".";
            return true;
        }

        public bool RemoveStreetLamp062(int cell, out string detail)
        {
            // Removes every lamp on the cell and reports success if any were removed.
            int removed = streetLamps062.RemoveAll(l => l.cell == cell);
            detail = removed > 0 ? "Street lamp removed." : "No street lamp on the selected tile.";
            return removed > 0;
        }

        /// <summary>Sums of building positions, heights and light per 16×16-cell sector, rebuilt once per simulated second or edit.</summary>
        public bool TryCityLightSector062(int sectorX, int sectorZ, out CityLightSector062 sector)
        {
            sector = default;
            // Sectors per side, rounded up. Example: GridSize 100 gives 7.
            int side = (GridSize + 15) / 16;
            if (!hasPlanet || sectorX < 0 || sectorZ < 0 || sectorX >= side || sectorZ >= side) return false;
            // The stamp changes with each whole simulated second and with each revision bump, and
            // either change triggers a rebuild.
            int stamp = (int)time * 31 + revision;
            if (lightSectors == null || lightSectors.Length != side * side || lightSectorStamp != stamp)
            {
                // A fresh array starts every sector at zero before the sums are added.
                lightSectors = new CityLightSector062[side * side]; lightSectorStamp = stamp;
                foreach (Hut h in huts)
                {
                    if (h.hp <= 0f || !GridValid(h.cell)) continue;
                    // Example: a building at x 37, z 20 with 7 sectors per side goes to sector 20
                    // / 16 * 7 + 37 / 16 = 9.
                    int x = GridX(h.cell), z = GridZ(h.cell), i = z / 16 * side + x / 16;
                    // The fields are totals, not averages; callers divide by buildings. Each
                    // building adds its ground height plus .8.
                    lightSectors[i].x += x; lightSectors[i].z += z; lightSectors[i].height += Height(h.cell) + .8f;
                    // BuildingLightLevel062 may rebuild the presence table the first time it runs
                    // at this world time.
                    lightSectors[i].strength += BuildingLightLevel062(h); lightSectors[i].buildings++;
                }
            }
            sector = lightSectors[sectorZ * side + sectorX];
            return true;
        }

        /// <summary>
        /// Lamps wear and burn their fuel; with automatic lighting the lamp's service building refuels it.
        /// Hearths burn down; in the dark an occupied home lights its hearth again from its wood.
        /// </summary>
        void StepLiving(float dt)
        {
            // Lamps, hearths and windows all stand still unless the towns rule is on.
            if (!rules.towns) return;
            livingClock += dt;
            if (livingClock < 1f) return;
            // The full accumulated time is used, so a frame that crosses one second with 1.2
            // seconds stored applies 1.2 seconds of wear and burn.
            float elapsed = livingClock; livingClock = 0f;
            // Uses the same .2 night threshold as StreetLampLightLevel062.
            bool dark = LivingNightRules062.NightAmount(DayPhase) >= .2f;
            foreach (StreetLamp062 lamp in streetLamps062)
            {
                if (!lamp.enabled || lamp.condition <= 0f) continue;
                // At .01 per simulated second, a lamp loses one condition point every 100 seconds,
                // day or night.
                lamp.condition = Mathf.Max(0f, lamp.condition - elapsed * .01f);
                // Nothing is bought in daylight or while the lamp is still paid.
                if (!dark || lamp.paidUntil > time) continue;
                // Automatic refuelling happens only when the lamp's own fuel is empty.
                Hut service = automaticStreetLighting062 && lamp.fuel <= 0f ? HomeById(lamp.serviceBuilding) : null;
                if (service != null && service.hp > 0f)
                {
                    // An electric lamp takes up to 1 from the service building's market balance.
                    // Other kinds take up to 1 wood.
                    if (lamp.kind == StreetLampKind062.Electric) { float pay = Mathf.Min(1f, service.marketBalance); service.marketBalance -= pay; lamp.fuel += pay; }
                    else { float wood = Mathf.Min(1f, service.wood); service.wood -= wood; lamp.fuel += wood; }
                }
                // BuyInterval spends lamp.fuel by reference at the lamp's outdoor energy rate,
                // asking for at least five seconds. paidUntil moves to time plus the seconds it
                // returns.
                lamp.paidUntil = time + LivingNightRules062.BuyInterval(ref lamp.fuel, Mathf.Max(elapsed, 5f), LivingNightRules062.EnergyPerSecond(lamp.kind, false));
            }
            foreach (Hut h in huts)
            {
                // Every hearth burns down by the elapsed time, day or night, whether or not anyone
                // is home.
                h.hearth = Mathf.Max(0f, h.hearth - elapsed);
                // A hearth is relit only in the dark, once it is out, in a standing residential
                // building with someone inside. It is paid from the home's wood at the indoor
                // torch rate.
                if (dark && h.hearth <= 0f && h.hp > 0f && IsResidential(h) && PresenceForBuilding062(h).occupants > 0)
                    h.hearth = LivingNightRules062.BuyInterval(ref h.wood, Mathf.Max(elapsed, 5f), LivingNightRules062.EnergyPerSecond(StreetLampKind062.Torch, true));
            }
            // Window light is bought only in the dark.
            if (!dark) return;
            foreach (Hut h in huts)
            {
                if (h.hp <= 0f || h.windowPaidUntil062 > time || PresenceForBuilding062(h).awake <= 0) continue;
                // Kind 2 means electric, used when the building has archiveModern bit 32 and a
                // positive balance. Otherwise kind 1 is paid from wood at the indoor oil rate.
                // Either way a 30-second span is requested.
                h.windowEnergyKind062 = (h.archiveModern & 32) != 0 && h.marketBalance > 0f ? 2 : 1;
                if (h.windowEnergyKind062 == 2) h.windowPaidUntil062 = time + LivingNightRules062.BuyInterval(ref h.marketBalance, 30f, LivingNightRules062.EnergyPerSecond(StreetLampKind062.Electric, true));
                else h.windowPaidUntil062 = time + LivingNightRules062.BuyInterval(ref h.wood, 30f, LivingNightRules062.EnergyPerSecond(StreetLampKind062.Oil, true));
            }
        }
    }
}
