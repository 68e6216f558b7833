/*
 * Holds the saved records of the space programme: the universe-wide ledger (SpaceNetwork061) with
 * its missions, orbital stations and surveys, and the fixed rules UniverseData applies to them.
 * Goods arrays are indexed by (int)MarketGood and hold FunctionalEconomyRules059.GoodsCount
 * entries. Payload gives each kind's kit and LaunchCost the biofuel a launch burns; both return a
 * new array on every call, because missions store and spend them.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    [Serializable]
    public class SpaceNetwork061
    {
        public int version = 1;
        public int nextId = 1;
        public int autoCursor;
        public long assetRevision;
        public float clock, nextReview, orphanedCash;
        public List<SpaceMission061> missions = new List<SpaceMission061>();
        public List<OrbitalStation061> stations = new List<OrbitalStation061>();
        public List<SpaceSurvey061> surveys = new List<SpaceSurvey061>();
    }

    [Serializable]
    public class SpaceMission061
    {
        public int id, origin, destination, source;
        public int receiver = -1, landingCell = -1;
        public SpaceMissionKind061 kind;
        public SpaceMissionStage061 stage;
        public string status = "";
        public float createdAt, boardingDeadline, duration, elapsed;
        public bool launched, landed;
        public float[] cargo = new float[FunctionalEconomyRules059.GoodsCount];
        public float[] launchMaterials = new float[FunctionalEconomyRules059.GoodsCount];
        public float cashEscrow, goodsPayment, carriagePayment;
        public List<int> crewIds = new List<int>();
        public List<Person> crew = new List<Person>();
    }

    [Serializable]
    public class OrbitalStation061
    {
        public int planet, ownerPlanet;
        public int ownerVillage = -1;
        public string name = "";
        public float fuel, age;
        /// <summary>
        /// A station with any fuel left works; colony and freight launches need it.
        /// </summary>
        public bool Operational => fuel > 0;
    }

    [Serializable]
    public class SpaceSurvey061
    {
        public int origin, target;
        public float at;
        public string report = "";
    }

    public static class SpaceRules061
    {
        /// <summary>
        /// Accepts null, because recalls pass the result of a Find, and is used as a
        /// Predicate&lt;SpaceMission061&gt;.
        /// </summary>
        public static bool Live(SpaceMission061 m)
        {
            return m != null && m.stage != SpaceMissionStage061.Completed && m.stage != SpaceMissionStage061.Cancelled;
        }

        public static float Total(float[] goods)
        {
            float sum = 0;
            if (goods != null) foreach (float g in goods) sum += g;
            return sum;
        }

        public static bool ValidGoods(float[] goods)
        {
            if (goods == null || goods.Length != FunctionalEconomyRules059.GoodsCount) return false;
            foreach (float g in goods) if (!ExperienceRules061.Finite(g) || g < 0) return false;
            return true;
        }

        /// <summary>
        /// The kits CompleteSpaceArrival061 checks: a station needs steel 8, components 6,
        /// electronics 3 and biofuel 8 (its starting fuel); a colony timber 8, stone 6, one
        /// component and one tool, plus 20 food of which 12 stock the landing hut. A resupply
        /// carries 12 biofuel. Surveys carry nothing and freight is filled in by the caller.
        /// </summary>
        public static float[] Payload(SpaceMissionKind061 kind)
        {
            var goods = new float[FunctionalEconomyRules059.GoodsCount];
            if (kind == SpaceMissionKind061.Station)
            {
                goods[(int)MarketGood.Steel] = 8; goods[(int)MarketGood.Components] = 6; goods[(int)MarketGood.Electronics] = 3; goods[(int)MarketGood.Biofuel] = 8;
            }
            else if (kind == SpaceMissionKind061.Colony)
            {
                goods[(int)MarketGood.Timber] = 8; goods[(int)MarketGood.Stone] = 6; goods[(int)MarketGood.Components] = 1; goods[(int)MarketGood.Tools] = 1; goods[(int)MarketGood.Food] = 20;
            }
            else if (kind == SpaceMissionKind061.Resupply) goods[(int)MarketGood.Biofuel] = 12;
            return goods;
        }

        /// <summary>
        /// Biofuel burnt at launch, more for the heavier kits: survey 4, resupply 6, freight 8,
        /// station 10, colony 12.
        /// </summary>
        public static float[] LaunchCost(SpaceMissionKind061 kind)
        {
            var goods = new float[FunctionalEconomyRules059.GoodsCount];
            goods[(int)MarketGood.Biofuel] = kind == SpaceMissionKind061.Survey ? 4 : kind == SpaceMissionKind061.Resupply ? 6 : kind == SpaceMissionKind061.Freight ? 8 : kind == SpaceMissionKind061.Station ? 10 : 12;
            return goods;
        }

        /// <summary>
        /// 12 s plus 3 s per tenth of an AU between the two orbits; station and colony kits fly a
        /// quarter slower. The result stays within the 12 to 180 s the validator allows, so a hop
        /// to a world's own orbit takes 12 s (15 s for a station) and orbits 10 and 30 give 72 s.
        /// </summary>
        public static float TravelSeconds(int originOrbitTenths, int destinationOrbitTenths, SpaceMissionKind061 kind)
        {
            float seconds = 12 + 3 * Math.Abs(originOrbitTenths - destinationOrbitTenths);
            if (kind == SpaceMissionKind061.Station || kind == SpaceMissionKind061.Colony) seconds *= 1.25f;
            return Math.Max(12, Math.Min(180, seconds));
        }
    }
}
