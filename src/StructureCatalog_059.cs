/*
 * Holds a fixed table of buildable structures and looks them up by their Tool value. Each
 * StructureDefinition bundles a tool with a name, a group number, a style number within that group
 * and a residential flag. Entries is the only source of rows. When the type initializes, MakeIndex
 * copies Entries into a dictionary keyed by tool, and Get answers every lookup from that
 * dictionary. Static field initializers run in textual order, so Entries must stay declared above
 * the index field, or MakeIndex would iterate a null array.
 */
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Immutable catalog row: every field is set once by the constructor, so a row returned by Get
    /// cannot be altered by its caller.
    /// </summary>
    public sealed class StructureDefinition
    {
        /// <summary>
        /// Lookup key. Each tool value may appear in only one row, because the index is built with
        /// Dictionary.Add.
        /// </summary>
        public readonly Tool tool;
        /// <summary>
        /// Stored exactly as given. Rows mix casing, such as "Laboratory" and "Roadside transit
        /// stop", so no casing rule holds across the table.
        /// </summary>
        public readonly string name;
        /// <summary>
        /// Group number. In this table the residential rows are exactly groups 1 and 2, and the
        /// other rows use groups 3 to 11.
        /// </summary>
        public readonly int group;
        /// <summary>
        /// Position within the group. Most groups use 0 to 11, group 7 continues with 12 to 18 and
        /// group 11 uses 0 to 3.
        /// </summary>
        public readonly int style;
        /// <summary>
        /// True only for rows of groups 1 and 2 here. The constructor does not enforce that
        /// pairing, so every new row must set the flag explicitly.
        /// </summary>
        public readonly bool residential;

        /// <summary>
        /// Arguments map by position: t to tool, n to name, g to group, s to style and r to
        /// residential. Nothing is checked, so a null name or a style reused within a group is
        /// stored as given.
        /// </summary>
        public StructureDefinition(Tool t, string n, int g, int s, bool r)
        {
            tool = t;
            name = n;
            group = g;
            style = s;
            residential = r;
        }
    }

    public static class StructureCatalog
    {
        /// <summary>
        /// Rows are not sorted by group or style, and nothing here depends on their order, because
        /// lookups go through the index. The extra group 7 camps and the group 11 rows sit at the
        /// top. Readonly fixes only the array reference, not its elements, and the index is built
        /// once, so replacing an element after startup still leaves Get returning the old row.
        /// </summary>
        public static readonly StructureDefinition[] Entries = new StructureDefinition[]
        {
            new StructureDefinition(Tool.StructureBusStop, "Roadside transit stop", 11, 3, false),
            new StructureDefinition(Tool.StructureLaboratory, "Laboratory", 11, 0, false),
            new StructureDefinition(Tool.StructureAirport, "Airport", 11, 1, false),
            new StructureDefinition(Tool.StructureRailStation, "Railway station", 11, 2, false),
            new StructureDefinition(Tool.StructureTribalCamp, "Tribal war camp", 7, 12, false),
            new StructureDefinition(Tool.StructureBronzeCamp, "Bronze-age camp", 7, 13, false),
            new StructureDefinition(Tool.StructureClassicalCamp, "Classical marching camp", 7, 14, false),
            new StructureDefinition(Tool.StructureMedievalCamp, "Medieval encampment", 7, 15, false),
            new StructureDefinition(Tool.StructureGunpowderCamp, "Gunpowder field camp", 7, 16, false),
            new StructureDefinition(Tool.StructureIndustrialCamp, "Industrial barracks camp", 7, 17, false),
            new StructureDefinition(Tool.StructureModernCamp, "Modern field base", 7, 18, false),
            new StructureDefinition(Tool.StructureMudbrickHouse, "Mudbrick House", 2, 0, true),
            new StructureDefinition(Tool.StructureAdobeHouse, "Adobe House", 2, 1, true),
            new StructureDefinition(Tool.StructureLonghouse, "Longhouse", 2, 2, true),
            new StructureDefinition(Tool.StructureStiltHouse, "Stilt House", 2, 3, true),
            new StructureDefinition(Tool.StructureCourtyardHouse, "Courtyard House", 2, 4, true),
            new StructureDefinition(Tool.StructureLogHouse, "Log House", 2, 5, true),
            new StructureDefinition(Tool.StructureStoneVilla, "Stone Villa", 2, 6, true),
            new StructureDefinition(Tool.StructureTerraceHouse, "Terrace House", 2, 7, true),
            new StructureDefinition(Tool.StructureReedBungalow, "Reed Bungalow", 2, 8, true),
            new StructureDefinition(Tool.StructureMountainChalet, "Mountain Chalet", 2, 9, true),
            new StructureDefinition(Tool.StructureTownhouse, "Townhouse", 2, 10, true),
            new StructureDefinition(Tool.StructureManorHouse, "Manor House", 2, 11, true),
            new StructureDefinition(Tool.StructureCanvasCamp, "Canvas Camp", 1, 0, true),
            new StructureDefinition(Tool.StructureDesertPavilion, "Desert Pavilion", 1, 1, true),
            new StructureDefinition(Tool.StructureSnowShelter, "Snow Shelter", 1, 2, true),
            new StructureDefinition(Tool.StructureBambooShelter, "Bamboo Shelter", 1, 3, true),
            new StructureDefinition(Tool.StructureFishingShelter, "Fishing Shelter", 1, 4, true),
            new StructureDefinition(Tool.StructureHunterLodge, "Hunter Lodge", 1, 5, true),
            new StructureDefinition(Tool.StructureShepherdHut, "Shepherd Hut", 1, 6, true),
            new StructureDefinition(Tool.StructureCliffShelter, "Cliff Shelter", 1, 7, true),
            new StructureDefinition(Tool.StructureForestCanopy, "Forest Canopy", 1, 8, true),
            new StructureDefinition(Tool.StructureNomadYurt, "Nomad Yurt", 1, 9, true),
            new StructureDefinition(Tool.StructureOutpostCabin, "Outpost Cabin", 1, 10, true),
            new StructureDefinition(Tool.StructureTravelersRest, "Travelers Rest", 1, 11, true),
            new StructureDefinition(Tool.StructureBlacksmithShop, "Blacksmith Shop", 3, 0, false),
            new StructureDefinition(Tool.StructureCarpenterShop, "Carpenter Shop", 3, 1, false),
            new StructureDefinition(Tool.StructurePotteryWorkshop, "Pottery Workshop", 3, 2, false),
            new StructureDefinition(Tool.StructureWeavingWorkshop, "Weaving Workshop", 3, 3, false),
            new StructureDefinition(Tool.StructureStoneMasonry, "Stone Masonry", 3, 4, false),
            new StructureDefinition(Tool.StructureTannery, "Tannery", 3, 5, false),
            new StructureDefinition(Tool.StructureBakery, "Bakery", 3, 6, false),
            new StructureDefinition(Tool.StructureBrewery, "Brewery", 3, 7, false),
            new StructureDefinition(Tool.StructureCooperShop, "Cooper Shop", 3, 8, false),
            new StructureDefinition(Tool.StructureToolWorkshop, "Tool Workshop", 3, 9, false),
            new StructureDefinition(Tool.StructureMarketHall, "Market Hall", 3, 10, false),
            new StructureDefinition(Tool.StructureMerchantGuild, "Merchant Guild", 3, 11, false),
            new StructureDefinition(Tool.StructureGranary, "Granary", 5, 0, false),
            new StructureDefinition(Tool.StructureBarn, "Barn", 5, 1, false),
            new StructureDefinition(Tool.StructureChickenCoop, "Chicken Coop", 5, 2, false),
            new StructureDefinition(Tool.StructureCattleShed, "Cattle Shed", 5, 3, false),
            new StructureDefinition(Tool.StructureSheepPen, "Sheep Pen", 5, 4, false),
            new StructureDefinition(Tool.StructureStable, "Stable", 5, 5, false),
            new StructureDefinition(Tool.StructureGreenhouse, "Greenhouse", 5, 6, false),
            new StructureDefinition(Tool.StructureRootCellar, "Root Cellar", 5, 7, false),
            new StructureDefinition(Tool.StructureApiary, "Apiary", 5, 8, false),
            new StructureDefinition(Tool.StructureOrchardShed, "Orchard Shed", 5, 9, false),
            new StructureDefinition(Tool.StructureGrainMill, "Grain Mill", 5, 10, false),
            new StructureDefinition(Tool.StructureFoodStore, "Food Store", 5, 11, false),
            new StructureDefinition(Tool.StructureTownHall, "Town Hall", 6, 0, false),
            new StructureDefinition(Tool.StructureCouncilHouse, "Council House", 6, 1, false),
            new StructureDefinition(Tool.StructureSchoolhouse, "Schoolhouse", 6, 2, false),
            new StructureDefinition(Tool.StructureLibraryHall, "Library Hall", 6, 3, false),
            new StructureDefinition(Tool.StructureAssemblyHall, "Assembly Hall", 6, 4, false),
            new StructureDefinition(Tool.StructureCourthouse, "Courthouse", 6, 5, false),
            new StructureDefinition(Tool.StructureClinic, "Clinic", 6, 6, false),
            new StructureDefinition(Tool.StructureHospitalHall, "Hospital Hall", 6, 7, false),
            new StructureDefinition(Tool.StructureArchiveHouse, "Archive House", 6, 8, false),
            new StructureDefinition(Tool.StructureTempleHall, "Temple Hall", 6, 9, false),
            new StructureDefinition(Tool.StructureShrine, "Shrine", 6, 10, false),
            new StructureDefinition(Tool.StructureMonument, "Monument", 6, 11, false),
            new StructureDefinition(Tool.StructureWatchtower, "Watchtower", 7, 0, false),
            new StructureDefinition(Tool.StructureGatehouse, "Gatehouse", 7, 1, false),
            new StructureDefinition(Tool.StructureStoneKeep, "Stone Keep", 7, 2, false),
            new StructureDefinition(Tool.StructureGuardhouse, "Guardhouse", 7, 3, false),
            new StructureDefinition(Tool.StructureBarracks, "Barracks", 7, 4, false),
            new StructureDefinition(Tool.StructurePalisade, "Palisade", 7, 5, false),
            new StructureDefinition(Tool.StructureStoneWall, "Stone Wall", 7, 6, false),
            new StructureDefinition(Tool.StructureSignalTower, "Signal Tower", 7, 7, false),
            new StructureDefinition(Tool.StructureFortifiedGate, "Fortified Gate", 7, 8, false),
            new StructureDefinition(Tool.StructureArmory, "Armory", 7, 9, false),
            new StructureDefinition(Tool.StructureBorderPost, "Border Post", 7, 10, false),
            new StructureDefinition(Tool.StructureCitadel, "Citadel", 7, 11, false),
            new StructureDefinition(Tool.StructureWaterWell, "Water Well", 8, 0, false),
            new StructureDefinition(Tool.StructureWaterTower, "Water Tower", 8, 1, false),
            new StructureDefinition(Tool.StructureAqueductSegment, "Aqueduct Segment", 8, 2, false),
            new StructureDefinition(Tool.StructureWaterMill, "Water Mill", 8, 3, false),
            new StructureDefinition(Tool.StructurePumpHouse, "Pump House", 8, 4, false),
            new StructureDefinition(Tool.StructureReservoir, "Reservoir", 8, 5, false),
            new StructureDefinition(Tool.StructureDockHouse, "Dock House", 8, 6, false),
            new StructureDefinition(Tool.StructureBoatShed, "Boat Shed", 8, 7, false),
            new StructureDefinition(Tool.StructureBridgeSegment, "Bridge Segment", 8, 8, false),
            new StructureDefinition(Tool.StructureCaravanStop, "Caravan Stop", 8, 9, false),
            new StructureDefinition(Tool.StructureLighthouse, "Lighthouse", 8, 10, false),
            new StructureDefinition(Tool.StructureHarborOffice, "Harbor Office", 8, 11, false),
            new StructureDefinition(Tool.StructureFoundry, "Foundry", 9, 0, false),
            new StructureDefinition(Tool.StructureBloomeryHall, "Bloomery Hall", 9, 1, false),
            new StructureDefinition(Tool.StructureBrickworks, "Brickworks", 9, 2, false),
            new StructureDefinition(Tool.StructureGlassworks, "Glassworks", 9, 3, false),
            new StructureDefinition(Tool.StructureSawmill, "Sawmill", 9, 4, false),
            new StructureDefinition(Tool.StructureCharcoalWorks, "Charcoal Works", 9, 5, false),
            new StructureDefinition(Tool.StructureMetalWorkshop, "Metal Workshop", 9, 6, false),
            new StructureDefinition(Tool.StructureMineEntrance, "Mine Entrance", 9, 7, false),
            new StructureDefinition(Tool.StructureQuarryShed, "Quarry Shed", 9, 8, false),
            new StructureDefinition(Tool.StructureWarehouse, "Warehouse", 9, 9, false),
            new StructureDefinition(Tool.StructureFactoryHall, "Factory Hall", 9, 10, false),
            new StructureDefinition(Tool.StructurePowerHouse, "Power House", 9, 11, false),
            new StructureDefinition(Tool.StructureGardenPavilion, "Garden Pavilion", 10, 0, false),
            new StructureDefinition(Tool.StructurePublicFountain, "Public Fountain", 10, 1, false),
            new StructureDefinition(Tool.StructureBathhouse, "Bathhouse", 10, 2, false),
            new StructureDefinition(Tool.StructurePublicSquare, "Public Square", 10, 3, false),
            new StructureDefinition(Tool.StructureAmphitheatre, "Amphitheatre", 10, 4, false),
            new StructureDefinition(Tool.StructureMemorialArch, "Memorial Arch", 10, 5, false),
            new StructureDefinition(Tool.StructureClockTower, "Clock Tower", 10, 6, false),
            new StructureDefinition(Tool.StructureBellTower, "Bell Tower", 10, 7, false),
            new StructureDefinition(Tool.StructureObservatory, "Observatory", 10, 8, false),
            new StructureDefinition(Tool.StructureFestivalStage, "Festival Stage", 10, 9, false),
            new StructureDefinition(Tool.StructureStatueCourt, "Statue Court", 10, 10, false),
            new StructureDefinition(Tool.StructureParkShelter, "Park Shelter", 10, 11, false)
        };

        /// <summary>
        /// Built once while the class initializes, after Entries has been assigned, and never
        /// rebuilt afterwards.
        /// </summary>
        private static readonly Dictionary<Tool, StructureDefinition> index = MakeIndex();

        /// <summary>
        /// Builds the tool-to-row dictionary that Get reads, with one dictionary entry per element
        /// of Entries.
        /// </summary>
        private static Dictionary<Tool, StructureDefinition> MakeIndex()
        {
            Dictionary<Tool, StructureDefinition> m = new Dictionary<Tool, StructureDefinition>();
            // Add is used rather than the indexer. A second row with the same tool throws
            // ArgumentException here, which surfaces as a TypeInitializationException on the first
            // use of StructureCatalog. A duplicate therefore stops the class from loading instead
            // of one row quietly replacing the other.
            foreach (StructureDefinition d in Entries) m.Add(d.tool, d);
            return m;
        }

        /// <summary>
        /// Constant-time lookup by tool. For example, Get(Tool.StructureBarn) returns the row with
        /// group 5, style 1 and residential false.
        /// </summary>
        public static StructureDefinition Get(Tool t)
        {
            StructureDefinition d;
            // Returns null for any tool that has no row in Entries, so callers must check the
            // result before reading its fields.
            return index.TryGetValue(t, out d) ? d : null;
        }
    }
}
