/*
 * Serializable data records for the faith system: profile definitions, each person's faith state,
 * institutions with timed seat holds, memorials, marriages, and the world-level container that
 * lists them all. They hold only fields and their starting values, and behaviour lives in the rule
 * classes. Initialisers matter, because objects built in code start from them. The collections
 * start empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    [Serializable]
    public sealed class FaithDefinition062
    {
        public string key, name, description, institutionName, stewardTitle, teaching1, teaching2, teaching3, festivalName, parentKey;
        public FaithProfileKind062 kind;
        public FaithSymbol062 symbol;
        public FaithArchitecture062 architecture;
        public int palette, foundingDay;
        /// <summary>
        /// Real presets rely on these defaults for festivalLength and the three flags. Procedural
        /// profiles set festivalLength to 2, and JSON import overwrites every field except key,
        /// parentKey, foundingDay and revision.
        /// </summary>
        public int gatheringDays = 7, festivalDay = 1, festivalLength = 1, revision = 1;
        public bool study = true, sharedMeals = true, remembrance = true;
    }
    [Serializable]
    public sealed class FaithPersonState062
    {
        public string affiliation = "", considered = "", workAction;
        public FaithTask062 task;
        public FaithDefinition062 travellingProfile;
        public float observance = .5f, conviction, belonging, nextPlan, nextReview, lastVisit, lastChange, workRemaining, startedAt;
        public bool decline, choiceFixed;
        /// <summary>
        /// building, memorial and marriage start at -1, and lastPilgrimageDay starts at -365. All
        /// other counters and cursors start at 0.
        /// </summary>
        public int visits, services, changes, pilgrimages, consideredVisits, siteCursor, memoryCursor, marriageCursor, building = -1, memorial = -1, marriage = -1, lastPilgrimageDay = -365;
    }
    [Serializable]
    public sealed class FaithSeat062 { public int person; public float expiresAt; }
    [Serializable]
    public sealed class FaithInstitution062
    {
        /// <summary>
        /// steward, preparedBy and lastFestivalYear start at -1, and revision starts at 1.
        /// </summary>
        public int building, steward = -1, visits, services, festivalEvents, remembranceEvents, preparedSeats, preparedBy = -1, residentCursor, revision = 1, lastFestivalYear = -1;
        public string faithKey;
        public float preparedUntil, lastReview, nextReform, charityFood, donatedFood, donatedCash, charityCash, materialsUsed;
        public List<FaithSeat062> seats = new List<FaithSeat062>();
    }
    [Serializable]
    public sealed class FaithMemorial062
    {
        public int id, person, day, commemorations, village = -1, cell = -1, rememberedYear = -1;
        public string name, faithKey;
        public List<int> family = new List<int>();
    }
    [Serializable]
    public sealed class FaithMarriage062 { public int id, a, b, day, observedDay = -1, building = -1; public bool closed; }
    [Serializable]
    public sealed class FaithWorldState062
    {
        /// <summary>
        /// The memorial and marriage id counters start at 1. The world mode starts as Procedural.
        /// </summary>
        public int version = 1, residentCursor, buildingCursor, institutionCursor, nextMemorial = 1, nextMarriage = 1, marriageCursor;
        public float nextReview, nextEmergence;
        public FaithMode062 mode = FaithMode062.Procedural;
        public List<FaithDefinition062> catalog = new List<FaithDefinition062>();
        public List<FaithInstitution062> institutions = new List<FaithInstitution062>();
        public List<FaithMemorial062> memorials = new List<FaithMemorial062>();
        public List<FaithMarriage062> marriages = new List<FaithMarriage062>();
    }
}
