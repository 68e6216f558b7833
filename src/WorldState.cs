/*
 * Declares WorldState, the simulated world of one planet, and holds every field it saves. Field
 * names are the save keys: the legacy reader needs "schema", "life" and "rules" at the root, and
 * ChunkedSave062.WriteWorld writes each list and array apart from the rest. Collections start empty.
 * The [NonSerialized] fields are runtime state that is rebuilt after a load. The members of the
 * world sit in the other WorldState files, one file per area. ActionVisual is an effect request
 * the tick queues and the game drains every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    [Serializable]
    public partial class WorldState
    {
        public int schema = SaveValidation.CurrentWorldSchema;
        public string title = "New world";
        public int seed, mapSize = 40;
        public float time;
        public int revision;
        public bool hasPlanet, hasStar, configuredPlanet;
        public PlanetSetup planetConditions;
        public ProbabilitySettings probability;
        public Rules rules = new Rules();
        public WeatherKind weather;
        public Tile[] tiles;
        public List<Person> life = new List<Person>();
        public List<Hut> huts = new List<Hut>();
        public List<Village> villages = new List<Village>();
        public List<Nation> nations = new List<Nation>();
        public List<Treaty> treaties = new List<Treaty>();
        public List<Chronicle> news = new List<Chronicle>();
        public List<ChronicleEvent061> chronicle061 = new List<ChronicleEvent061>();
        public int nextChronicleId061 = 1, nextId = 1, nextVehicleId = 1;
        public List<LifeDesign> designs = new List<LifeDesign>();
        public List<TransportVehicle> vehicles = new List<TransportVehicle>();
        public List<EggNest> eggNests = new List<EggNest>();
        public List<WorldDisaster> disasters = new List<WorldDisaster>();
        public List<AncestorRecord> ancestry = new List<AncestorRecord>();
        public List<CivilizationCalendar> calendars = new List<CivilizationCalendar>();
        public List<CivicProject061> civicProjects061 = new List<CivicProject061>();
        public List<BusinessEconomy059> businesses059 = new List<BusinessEconomy059>();
        /// <summary>Open and recent freight orders; an open one holds its buyer's money in escrow.</summary>
        public List<FreightOrder059> freightOrders059 = new List<FreightOrder059>();
        public List<ResearchRecord> researchLedger = new List<ResearchRecord>();
        public List<FavoriteObject061> favorites061 = new List<FavoriteObject061>();
        public FaithWorldState062 faith062 = new FaithWorldState062();
        public ObjectiveProgress062 objectives062 = new ObjectiveProgress062();
        public BiologicalPacing biologicalPacing = new BiologicalPacing();
        public List<StreetLamp062> streetLamps062 = new List<StreetLamp062>();
        public bool livingSchedules062 = true, automaticStreetLighting062 = true, autonomousSpace061;
        /// <summary>Stages of the spaceflight programme completed so far.</summary>
        public int spaceStage061;
        public int born, built, lost;
        public float backgroundDebt062;
        public int backgroundBatches062;
        [NonSerialized] public bool staggerRoutineDecisions = true;
        /// <summary>Owning nation id per cell, 0 for none; null until the nations step builds it.</summary>
        [NonSerialized] public int[] territory;
        [NonSerialized] public Queue<ActionVisual> actionVisuals = new Queue<ActionVisual>();

        /// <summary>
        /// kind names the action or effect: "Death" with actorId, "Tree fall" with heading as the fall
        /// direction, "Structure collapse", "Strike", or a work action.
        /// </summary>
        public sealed class ActionVisual { public string kind; public int cell; public float heading; public int actorId = -1; }
    }
}
