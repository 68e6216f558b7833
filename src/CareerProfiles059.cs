/*
 * Builds one CareerProfile059 for each entry of CareerCatalog.All, using the index as the career
 * code. The constructor splits the code into a group and a specialty, eight specialties per group.
 * From the group it sets a minimum IQ and a modern topic. PrimaryFacility replaces the catalog
 * facility for listed codes, and Responsibilities supplies a duty text for each code. The table is
 * built once, at static initialization, and shared through All.
 */
namespace DorteRel.Reborn
{
    /// <summary>Concrete per-archetype education profile, facility, and week content.</summary>
    public sealed class CareerProfile059
    {
        /// <summary>
        /// All fields are readonly and set only by the constructor.
        /// </summary>
        public readonly int code, group, specialty, minimumIQ, modernTopic;
        public readonly Tool facility;
        public readonly string responsibility;

        public CareerProfile059(
            int code, Tool facility, string responsibility)
        {
            this.code = code;
            // Code 107 gives group 13 and specialty 3.
            group = code / 8;
            specialty = code % 8;
            this.facility = facility;
            this.responsibility = responsibility;
            // Groups from 13 up need 65 plus the specialty, groups 9 to 12 need 48 plus twice the
            // specialty, and lower groups need 24 plus twice it. Code 107 needs 68, code 75 needs
            // 54 and code 3 needs 30.
            minimumIQ = group >= 13 ? 65 + specialty :
                group >= 9 ? 48 + specialty * 2 : 24 + specialty * 2;
            // Only groups 10 to 14 and 16 get a topic; every other group, including 15, gets -1.
            modernTopic = group == 10 ? 5 : group == 11 ? 4 : group == 12 ? 9 :
                group == 13 ? 11 : group == 14 ? 0 : group == 16 ? 12 : -1;
        }
    }

    public static class CareerProfiles059
    {
        static CareerProfile059[] Create()
        {
            // Responsibilities is read with the same index, so it must hold at least as many
            // strings as the catalog. Otherwise the static initializer throws and the type cannot
            // be used.
            CareerProfile059[] result = new CareerProfile059[CareerCatalog.All.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = new CareerProfile059(
                    i, PrimaryFacility(i), Responsibilities[i]);
            return result;
        }
        /// <summary>
        /// Codes listed here override the catalog's facility, and several codes share one building.
        /// Every other code keeps CareerCatalog.All[i].facility.
        /// </summary>
        static Tool PrimaryFacility(int i)
        {
            switch (i)
            {
                case 2: return Tool.StructureOrchardShed;
                case 3: return Tool.StructureCattleShed;
                case 4: return Tool.StructureSheepPen;
                case 5: return Tool.StructureApiary;
                case 6: case 27: return Tool.StructureWaterWell;
                case 7: return Tool.StructureGrainMill;
                case 9: return Tool.StructurePotteryWorkshop;
                case 10: case 57: return Tool.StructureWeavingWorkshop;
                case 11: case 13: return Tool.StructureCooperShop;
                case 12: return Tool.StructureTannery;
                case 15: return Tool.StructureToolWorkshop;
                case 17: return Tool.StructureCaravanStop;
                case 18: return Tool.StructureFoodStore;
                case 19: case 22: case 23: return Tool.StructureWarehouse;
                case 28: return Tool.StructureCarpenterShop;
                case 29: return Tool.StructureTownHall;
                case 30: return Tool.StructureBridgeSegment;
                case 31: return Tool.StructureQuarryShed;
                case 41: case 44: case 45: case 47: return Tool.StructureSchoolhouse;
                case 42: case 46: return Tool.StructureLibraryHall;
                case 56: case 62: return Tool.StructureBoatShed;
                case 65: case 68: return Tool.StructureFoundry;
                case 66: return Tool.StructureBloomeryHall;
                case 69: return Tool.StructureCharcoalWorks;
                case 70: return Tool.StructureMineEntrance;
                default: return CareerCatalog.All[i].facility;
            }
        }
        /// <summary>
        /// There are 144 texts, read in order as 18 groups of eight, and text i belongs to career
        /// code i. Inserting or removing one shifts every later career onto the wrong duty.
        /// </summary>
        static readonly string[] Responsibilities = {
"Plant and harvest household crops","Collect and reserve viable seed","Gather finite orchard food","Feed owned livestock","Collect real wool stocks","Maintain crop pollination with stored food","Water owned crops from carried water","Mill stocked harvest into flour","Cut timber into usable stock",
"Fire clay vessels","Weave wool and fibre into textiles","Make fibre and timber containers","Process carried hide into textiles","Make reinforced timber containers","Make household furniture from timber and cloth",
"Maintain a workshop supply of forged tools","Sell stocked essentials to present customers","Carry purchased goods between settlements","Supply customers with food and meals","Sell stocked timber to builders","Sell wool and textiles to craftspeople","Inspect stock and reduce avoidable spoilage","Maintain warehouse stock quality","Carry physical market cargo",
"Repair masonry using stone or bricks","Repair occupied housing","Upgrade an existing road with stone","Supply a real water facility","Repair timber roofs","Survey local building maintenance demand","Repair bridge facilities","Extract finite local stone",
"Treat a present injured patient","Prepare medical supplies","Support a present expectant parent","Treat a dependent or recovering patient","Assist basic treatment and gain experience","Provide sanitation with water and supplies","Treat and resupply a present patient","Prepare stocked medical supplies",
"Produce paper records","Teach a present less-experienced pupil","Preserve and share local knowledge","Deposit useful discoveries in an archive","Teach a present pupil","Teach practical crafting to a pupil","Maintain usable household archives","Teach a child at school",
"Guard a local post","Scout a reachable border","Drill using actual food and equipment","Maintain ranged equipment","Maintain protective equipment","Care for a real local horse","Coordinate supplied garrison drills","Move real food into garrison stores",
"Make boat fittings","Make sails from cloth","Prepare dock cargo handling","Survey a live water transport route","Maintain dock operations","Catch finite shore fish","Repair vessel-support facilities","Trade real coastal cargo",
"Forge durable tools","Cast bronze equipment from copper and tin","Refine finite ore","Make protective equipment","Smelt copper","Produce charcoal fuel","Extract and sort finite ore","Inspect manufactured stock quality","Run a stocked factory recipe","Make mechanical components","Maintain industrial machines","Distill stocked fuel","Make steel from iron and fuel","Assemble electronic goods with electricity","Repair industrial machinery","Inspect product quality",
"Install a paid copper service connection","Generate electricity from stocked fuel","Connect a nearby consumer to a power source","Maintain a connected local service","Install copper distribution connections","Repair a generator","Allocate stored energy to connected consumers","Inspect electrical safety and condition",
"Operate staffed rail duties","Maintain station passenger service","Maintain station signalling support","Inspect rail access","Repair station machinery","Prepare real freight handling","Coordinate a connected station","Sell funded station service to a visitor",
"Operate qualified flight duties","Maintain airport dispatch support","Service flight equipment","Repair airport machinery","Inspect airport access","Transfer actual biofuel into the depot","Coordinate a usable airport","Maintain airport service capacity",
"Develop applied research using electronics","Improve local research data","Maintain industrial software support","Improve supported automation","Maintain reliable civic information","Improve connected service coordination","Preserve local research records","Improve stocked factory automation",
"Run an eligible specific experiment","Advance a supported research experiment","Observe and record a scientific experiment","Run a material-specific experiment","Test stocked industrial materials","Run a powered scientific experiment","Prepare medical and biological research","Assist a qualified experiment",
"Restore a depleted local habitat","Restore safe local vegetation","Treat real stored water","Maintain local sanitation","Plant from real seed stock","Prepare compost from actual waste inputs","Apply compost to depleted soil","Research an eligible energy technology",
"Treat a seriously injured patient with supplies","Use powered diagnostic support","Run an eligible medical experiment","Produce medical supplies","Provide funded public sanitation","Treat a present emergency patient","Repair medical equipment","Use powered diagnostics on a present patient",
"Survey local service shortages","Repair a civic structure","Administer a funded public budget","Maintain transport coordination","Repair occupied local housing","Deliver actual food relief","Record local service demand","Maintain funded water and sanitation service",
        };
        /// <summary>
        /// Built on first use of this class, which also reads CareerCatalog.All, so that catalog
        /// must already be complete.
        /// </summary>
        public static readonly CareerProfile059[] All = Create();
    }
}
