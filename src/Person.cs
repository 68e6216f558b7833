/*
 * Holds one simulated human or animal as the world saves it: identity, position, vitals, current
 * action and plans, family links, carried goods, routes, combat timing, space travel and speech.
 * Field names are the save keys and SaveValidation checks them by name, so keep them. Ids of other
 * records (people, huts, vehicles, cells) use -1 for none. Supply sums the carried supply stacks of
 * one kind, BehaviourMoney reads a keyed holding and ClothingStateHeld words the clothing held.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    [Serializable]
    public class Person
    {
        public int id;
        public string name = "";
        public bool givenName;
        public Species species;
        public bool female;
        public float age;
        public int designId;
        public float intelligence;
        public string personality = "";
        public int themeEra;
        public string themeRole = "";
        public int modernKnown, sectorKnown; // Known research topic bits; four per sector.
        public List<int> traits = new List<int>(); // Indices into WorldState.Traits.
        public int perk = -1; // Index into WorldState.PersonalPerks.
        public int garment;

        public float x, z, heading, altitude062;
        public CreatureMovementMode062 movementMode062;
        public int axeShape, hammerShape, vesselShape; // Procedural shape seeds, 0 for none.

        public float hp = 100, hunger, thirst, fatigue, pregnancy, nursing;
        public bool alienInvader, displaced061;
        public int evacuationTarget061 = -1, recoveryHome061 = -1, recoveryRuin061 = -1;
        /// <summary>Null means the requirements of the planet the person stands on.</summary>
        public LifeRequirements originNeeds;
        public float wildlifeExperience, animalBond, researchExperience;

        public string action = "Looking around";
        public string workAction = "", goal = "";
        public float careerWorkRemaining, civicWorkRemaining061;
        public CivicTask061 civicTask061;
        public float workRemaining;
        public int workCell = -1, employmentBuilding = -1, home = -1;
        public MindState mind;
        public FaithPersonState062 faith062;
        public HumanIntent humanIntent;

        public int parent = -1, otherParent = -1;
        public string parentName = "", otherParentName = "";
        public int partner = -1, formerPartner = -1;
        public string partnerName = "";
        public int expectantPartner = -1, adoptiveGuardian = -1, tameOwner = -1, animalCompanion = -1, socialTarget = -1, careInfant = -1, carriedBy = -1;
        public List<Bond> friends = new List<Bond>();

        public float food, meat, wood, stone, sticks, fibre, hide, wool, seed, water, clay, copperOre, charcoal, copper, tinOre, tin, bronze, bricks, ironOre, iron, steel, biofuel;
        public float axe, knife, hammer, spear, copperAxe; // Durabilities, above 0 when held.
        public bool bucket;
        public float waterCarry, pottery, insulationHeld, money, goods, tradeCargo, tradeCredit;
        public float[] economicGoods = new float[FunctionalEconomyRules059.GoodsCount];
        public List<SupplyStack> supplies = new List<SupplyStack>();

        public List<int> route = new List<int>();
        public int target = -1;
        public float wait;
        public bool waitingForRoute;
        public int routeRequestTarget = -1, ridingVehicle = -1, transitDestination = -1, transitVehicle = -1;
        public bool transitResume;
        public int transitJourneyGoal = -1;

        public int attackVictim = -1;
        public float attackStarted, attackReady, militaryCombatAt;

        public int spaceMission061 = -1, spaceDepartureHome061 = -1, originPlanetId061 = -1, originPersonId061 = -1;
        public string originWorld061;

        public List<string> story = new List<string>(); // Newest first.
        public List<PlaceMemory> memories = new List<PlaceMemory>();
        public List<VillageMessage> dialogue = new List<VillageMessage>();
        public List<string> heardDialogue = new List<string>();

        public float Supply(DorteRel.Reborn.Supply kind)
        {
            float amount = 0;
            if (supplies != null) foreach (SupplyStack stack in supplies) if (stack != null && stack.kind == kind) amount += stack.amount;
            return amount;
        }
        /// <summary>
        /// "manifest_" plus a MarketGood number reads that good's economicGoods entry; any other
        /// key, or a number outside the array, gives 0.
        /// </summary>
        public float BehaviourMoney(string key)
        {
            int good;
            if (key == null || !key.StartsWith("manifest_", StringComparison.Ordinal) || !int.TryParse(key.Substring(9), out good)) return 0;
            return economicGoods != null && good >= 0 && good < economicGoods.Length ? economicGoods[good] : 0;
        }
        public string ClothingStateHeld() { return WorldState.ToolState(insulationHeld); }
    }
}
