/*
 * Lists the ground types, the player's tools and the supplies a person can carry. Tool numbers
 * follow declaration order, so an entry inserted earlier in the list shifts every later number,
 * and any tool kept as a number would then name a different tool.
 */
namespace DorteRel.Reborn
{
    /// <summary>
    /// Ground numbers six terrain types from Water at 0 to Snow at 5; Tool has same-named entries
    /// Grass, Forest, Water, Sand and Stone at 13 to 17 in another order, and Snow at 23, so a cast
    /// between the two does not keep the name.
    /// </summary>
    public enum Ground
    {
        Water,
        Sand,
        Grass,
        Forest,
        Stone,
        Snow
    }

    /// <summary>
    /// Inspect is 0, so a default or zero-initialised Tool is Inspect; None sits far down the list,
    /// just before Road, and is not the zero value.
    /// </summary>
    public enum Tool
    {
        /// <summary>
        /// The animal entries here and from Horse onward carry the same names in the same order as
        /// Species, but at other numbers, because the ground, weather and shelter tools sit between
        /// the two runs: Tool.Human is 1 while Species.Human is 0, and Tool.Horse is 47 while
        /// Species.Horse is 12. Casting Tool.Horse to Species therefore gives Penguin, the Species
        /// entry at 47, so convert between them by name.
        /// </summary>
        Inspect, Human, Deer, Wolf, Sheep, Chicken, Rabbit, Bear, Boar, Dinosaur, Turtle, Fox, Cow,
        Grass, Forest, Water, Sand, Stone,
        Hut, Food, Heal, Lightning, Erase, Snow, Raise, Lower, Smooth, Rain, Snowfall, Sunshine, Fire, Bloom,
        CustomLife, GrassMat, ReedBed, Windbreak, LeanTo, BrushShelter, RockAlcove, HideTent, HideDome, ReedHut, Roundhouse,
        TimberCabin, StoneCottage, ClayKiln, TradingPost,
        Horse, Goat, Elephant, Giraffe, Zebra, Bison, Lion, Tiger, Leopard, Hyena, Mammoth, Smilodon, Ostrich, Duck, Goose,
        Eagle, Owl, Raven, Parrot, Triceratops, Stegosaurus, Brachiosaurus, Velociraptor, Allosaurus, Ankylosaurus,
        Tyrannosaurus, Archaeopteryx, Rhinoceros, Hippopotamus, Camel, Moose, Antelope, Cheetah, Jaguar, RedPanda,
        Penguin, Flamingo, Peacock, Falcon, Pelican, Woodpecker, Diplodocus, Parasaurolophus, Pachycephalosaurus,
        Carnotaurus, Spinosaurus, Iguanodon,
        Soothe, RestoreNeeds, Extinguish, Repair, GiftMaterials, Inspire, Meteor, Tremor,
        StructureMudbrickHouse, StructureAdobeHouse, StructureLonghouse, StructureStiltHouse, StructureCourtyardHouse,
        StructureLogHouse, StructureStoneVilla, StructureTerraceHouse, StructureReedBungalow, StructureMountainChalet,
        StructureTownhouse, StructureManorHouse, StructureCanvasCamp, StructureDesertPavilion, StructureSnowShelter,
        StructureBambooShelter, StructureFishingShelter, StructureHunterLodge, StructureShepherdHut, StructureCliffShelter,
        StructureForestCanopy, StructureNomadYurt, StructureOutpostCabin, StructureTravelersRest, StructureBlacksmithShop,
        StructureCarpenterShop, StructurePotteryWorkshop, StructureWeavingWorkshop, StructureStoneMasonry, StructureTannery,
        StructureBakery, StructureBrewery, StructureCooperShop, StructureToolWorkshop, StructureMarketHall,
        StructureMerchantGuild, StructureGranary, StructureBarn, StructureChickenCoop, StructureCattleShed,
        StructureSheepPen, StructureStable, StructureGreenhouse, StructureRootCellar, StructureApiary,
        StructureOrchardShed, StructureGrainMill, StructureFoodStore, StructureTownHall, StructureCouncilHouse,
        StructureSchoolhouse, StructureLibraryHall, StructureAssemblyHall, StructureCourthouse, StructureClinic,
        StructureHospitalHall, StructureArchiveHouse, StructureTempleHall, StructureShrine, StructureMonument,
        StructureWatchtower, StructureGatehouse, StructureStoneKeep, StructureGuardhouse, StructureBarracks,
        StructurePalisade, StructureStoneWall, StructureSignalTower, StructureFortifiedGate, StructureArmory,
        StructureBorderPost, StructureCitadel, StructureWaterWell, StructureWaterTower, StructureAqueductSegment,
        StructureWaterMill, StructurePumpHouse, StructureReservoir, StructureDockHouse, StructureBoatShed,
        StructureBridgeSegment, StructureCaravanStop, StructureLighthouse, StructureHarborOffice,
        StructureFoundry, StructureBloomeryHall, StructureBrickworks, StructureGlassworks, StructureSawmill,
        StructureCharcoalWorks, StructureMetalWorkshop, StructureMineEntrance, StructureQuarryShed,
        StructureWarehouse, StructureFactoryHall, StructurePowerHouse, StructureGardenPavilion,
        StructurePublicFountain, StructureBathhouse, StructurePublicSquare, StructureAmphitheatre,
        StructureMemorialArch, StructureClockTower, StructureBellTower, StructureObservatory,
        StructureFestivalStage, StructureStatueCourt, StructureParkShelter,
        BlessGrowth, GrowForest, FillPond, DryGround, HarvestBlessing,
        SeedRain, FishBlessing, ClearAsh, Frost, Heatwave, Famine, Drought,
        Smite, Ruin, Rejuvenate, AgeLife, Haste, GiantBlessing, TinyBlessing,
        ImmortalBlessing, InvulnerableBlessing, FireproofBlessing, RegenerationBlessing,
        GiftFood, GiftWater, GiftTools, GiftOre, Confusion, RestBlessing, Wound,
        CourageGift, Terror, Joy, Rage, CuriosityGift, GenerosityGift,
        AmbitionGift, SociabilityGift, Mortalize, NormalSize, ColossusGift,
        EverfedGift, WaterlessGift, SleeplessGift, RestoreNeedsLaw, ClearDivine,
        StrengthGift, ScholarGift, TimberGift, StoneGift, FibreGift, ClayGift,
        TinGift, IrrigateGift, Blight, StripResources, ReforestSeed, MeatGift,
        StructureTribalCamp, StructureBronzeCamp, StructureClassicalCamp,
        StructureMedievalCamp, StructureGunpowderCamp, StructureIndustrialCamp,
        StructureModernCamp,
        /// <summary>
        /// The transport entries from Road to StructureBusStop continue past None, so None does not
        /// mark the end of the list and cannot serve as a count or upper bound.
        /// </summary>
        None, Road, RailTrack, Runway, RemoveTransport, Car, Bus, Train,
        Plane, TransportFuel,
        StructureLaboratory, StructureAirport, StructureRailStation,
        DirtRoad, StoneRoad, GravelRoad, HorseCarriage,
        Tsunami, Hurricane, VolcanicEruption, AlienInvasion,
        Bicycle, Motorcycle, RidingHorse, FlyingCar, FreightTruck, Ferry, StructureBusStop
    }

    /// <summary>
    /// Supply numbers ten carried items from Cord at 0 to ClayFlask at 9, so a default Supply is
    /// Cord.
    /// </summary>
    public enum Supply
    {
        Cord,
        Basket,
        Satchel,
        Waterskin,
        Bandage,
        DriedRation,
        FishHook,
        FishingRod,
        Fish,
        ClayFlask
    }
}
