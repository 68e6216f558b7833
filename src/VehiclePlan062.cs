/*
 * Describes transport models as a family, a generation and one of 20 variants, and turns each
 * choice into names, descriptions and a geometry plan. The variant index splits into a body form
 * (variant % 5) and a configuration (variant / 5). A deterministic hash assigns a variant to each
 * vehicle from the world seed, and research bits decide which generation is available. Geometry is
 * stored as a VehiclePlan062 tree of nodes, where each node refers to its parent by index into the
 * plan's list.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    public static class VehicleCatalog062
    {
        public const int FamilyCount = 11;
        public const int GenerationCount = 4;
        public const int VariantsPerGeneration = 20;
        static readonly string[] Families = { "Cars", "Buses", "Trains", "Aircraft", "Horse carts", "Bicycles", "Motorcycles", "Riding horses", "Flying cars", "Freight trucks", "Ferries" };
        /// <summary>
        /// Rows follow the order of Families, so row k names the four generations of family k.
        /// </summary>
        static readonly string[,] Generations = {
            { "1990s", "2010s", "2020s", "Future" }, { "1990s", "2010s", "2020s", "Future" },
            { "Steam", "Diesel", "Electric", "Future" }, { "Propeller", "Jet", "Contemporary jet", "Future" },
            { "Wooden working", "Sprung coach", "Utility", "Modern touring" }, { "1990s", "2010s", "2020s", "Future" },
            { "1990s", "2010s", "2020s", "Future" }, { "Working tack", "Travel tack", "Sport tack", "Modern tack" },
            { "Prototype", "Urban VTOL", "Advanced VTOL", "Future" }, { "1990s", "2010s", "2020s", "Future" },
            { "Heritage", "2010s", "2020s", "Future" }
        };
        static readonly string[,] Forms = {
            { "Saloon", "Hatchback", "Estate", "Coupe", "Utility" }, { "City", "Coach", "Shuttle", "Double deck", "Articulated" },
            { "Switcher", "Passenger", "Freight", "Express", "Mountain" }, { "Regional", "Commuter", "Cargo", "Long wing", "Executive" },
            { "Open dray", "Farm wagon", "Covered wagon", "Passenger coach", "Market cart" }, { "Road", "Step through", "Cargo", "Trail", "Touring" },
            { "Roadster", "Tourer", "Scrambler", "Sport", "Courier" }, { "Pony", "Cob", "Ranger", "Warmblood", "Draft" },
            { "Quad lift", "Tilt wing", "Twin duct", "Six lift", "Lift cruise" }, { "Box van", "Flatbed", "Tanker", "Tipper", "Container" },
            { "River", "Coastal", "Catamaran", "Vehicle deck", "Island" }
        };
        static readonly string[] Configurations = { "Compact", "Long", "Raised", "Touring" };

        public static bool Valid(int kind, int generation, int variant)
        {
            return kind >= 0 && kind < FamilyCount && generation >= 0 && generation < GenerationCount &&
                   variant >= 0 && variant < VariantsPerGeneration;
        }
        public static string FamilyName(int kind) => kind >= 0 && kind < FamilyCount ? Families[kind] : "Unknown transport";
        /// <summary>
        /// Variant 0 is passed only so that Valid checks the family and generation.
        /// </summary>
        public static string GenerationName(int kind, int generation) => Valid(kind, generation, 0) ? Generations[kind, generation] : "Unknown generation";
        /// <summary>
        /// For example, kind 0, generation 1 and variant 13 take Forms[0,3] and Configurations[2],
        /// giving "2010s Coupe · Raised".
        /// </summary>
        public static string ModelName(int kind, int generation, int variant)
        {
            return Valid(kind, generation, variant)
                ? Generations[kind, generation] + " " + Forms[kind, variant % 5] + " · " + Configurations[variant / 5]
                : "Unknown model";
        }
        public static string Description(int kind, int generation, int variant)
        {
            if (!Valid(kind, generation, variant)) return "Invalid model selection.";
            string role;
            switch (kind)
            {
                case 10: role = "Waterborne hull, deck and cabin arrangements with generation-specific superstructure."; break;
                case 8: role = "Dedicated aircraft using the existing flying-car pad network; fan placement and wing layout vary."; break;
                case 7: role = "Proportioned horse with separate upper and lower leg joints, hooves, neck, muzzle, mane and tail."; break;
                case 4: role = "Articulated draft horse, connected harness, axles, spoked wheels and a purpose-built cart body."; break;
                case 3: role = "Fuselage, wing planform, engine layout and tail geometry vary; landing gear follows actual flight state."; break;
                case 2: role = "Rail-guided consist with generation-specific traction housing, bogies and coach silhouette."; break;
                default: role = "Distinct body arrangement, wheelbase, roof profile and equipment; wheels follow actual travelled distance."; break;
            }
            return ModelName(kind, generation, variant) + ". " + role + " Model identity remains saved until an explicit depot refit.";
        }
        /// <summary>
        /// Cars and most other families map to generation 0. Kind 8 maps to 2 and kind 3 to 1.
        /// </summary>
        public static int LegacyGeneration(int kind)
        {
            return kind == 8 ? 2 : kind == 3 ? 1 : 0;
        }
        /// <summary>
        /// The same inputs always give the same variant from 0 to 19. Each input is multiplied by
        /// its own constant before the XORs, and the unsigned shifts and final unsigned modulus
        /// keep negative values out of the result.
        /// </summary>
        public static int Variant(int worldSeed, int vehicleId, int kind, int generation)
        {
            unchecked
            {
                int hash = worldSeed ^ vehicleId * 747796405 ^ kind * unchecked((int)0xAC564B05) ^ generation * 277803737;
                hash = (hash ^ ((int)((uint)hash >> 16))) * unchecked((int)0x85EBCA77);
                hash = (hash ^ ((int)((uint)hash >> 13))) * unchecked((int)0xC2B2AE3D);
                hash ^= (int)((uint)hash >> 16);
                return (int)((uint)hash % VariantsPerGeneration);
            }
        }

        /// <summary>
        /// A light research bit combined with spaceStage 2 or higher unlocks generation 3 for every
        /// family. Otherwise, each family has its own ladder. Trains step up through combustion,
        /// then solar with power. Carts and horses step up through bit 4, then solar, then light.
        /// Bicycles step up through power, then light. The rest step up through solar, then light.
        /// </summary>
        public static int AvailableGeneration(int kind, int researchBits, int spaceStage)
        {
            bool solar = (researchBits & 1024) != 0;
            bool light = (researchBits & 2048) != 0;
            bool power = (researchBits & 32) != 0;
            bool combustion = (researchBits & 64) != 0;
            if (light && spaceStage >= 2) return 3;
            if (kind == 2)
            {
                if (solar && power) return 2;
                return combustion ? 1 : 0;
            }
            if (kind == 4 || kind == 7)
            {
                if (light) return 3;
                return solar ? 2 : (researchBits & 4) != 0 ? 1 : 0;
            }
            if (kind == 5)
            {
                if (light) return 2;
                return power ? 1 : 0;
            }
            if (light) return 2;
            return solar ? 1 : 0;
        }

        /// <summary>
        /// Rejects invalid selections here, so the geometry builder only receives indices inside
        /// the catalog tables.
        /// </summary>
        public static VehiclePlan062 Build(int kind, int generation, int variant)
        {
            if (!Valid(kind, generation, variant)) throw new ArgumentOutOfRangeException("Invalid vehicle family, generation or variant.");
            return VehicleGeometry062.Build(kind, generation, variant);
        }
    }

    public struct VehicleVector062
    {
        public float x, y, z;
        public VehicleVector062(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static VehicleVector062 operator +(VehicleVector062 a, VehicleVector062 b) => new VehicleVector062(a.x + b.x, a.y + b.y, a.z + b.z);
        public static VehicleVector062 operator -(VehicleVector062 a, VehicleVector062 b) => new VehicleVector062(a.x - b.x, a.y - b.y, a.z - b.z);
        public static VehicleVector062 operator *(VehicleVector062 a, float b) => new VehicleVector062(a.x * b, a.y * b, a.z * b);
        public float Length => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// Lengths at or below 1e-6 return unit up instead of dividing by a near-zero value.
        /// </summary>
        public VehicleVector062 Normalized { get { float l = Length; return l > 0.000001f ? this * (1f / l) : new VehicleVector062(0, 1, 0); } }
        public static VehicleVector062 Cross(VehicleVector062 a, VehicleVector062 b) => new VehicleVector062(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        /// <summary>
        /// Angles are in degrees and are applied about X first, then Y, then Z.
        /// </summary>
        public static VehicleVector062 Rotate(VehicleVector062 value, VehicleVector062 degrees)
        {
            double rx = degrees.x * Math.PI / 180.0, ry = degrees.y * Math.PI / 180.0, rz = degrees.z * Math.PI / 180.0;
            float y = value.y * (float)Math.Cos(rx) - value.z * (float)Math.Sin(rx);
            float z = value.y * (float)Math.Sin(rx) + value.z * (float)Math.Cos(rx);
            float x = value.x * (float)Math.Cos(ry) + z * (float)Math.Sin(ry);
            z = -value.x * (float)Math.Sin(ry) + z * (float)Math.Cos(ry);
            return new VehicleVector062(x * (float)Math.Cos(rz) - y * (float)Math.Sin(rz), x * (float)Math.Sin(rz) + y * (float)Math.Cos(rz), z);
        }
    }

    public struct VehicleColor062
    {
        public byte r, g, b, surface;
        /// <summary>
        /// Each int is cast to byte, so values outside 0–255 keep only their low eight bits.
        /// </summary>
        public VehicleColor062(int r, int g, int b, int surface = 0) { this.r = (byte)r; this.g = (byte)g; this.b = (byte)b; this.surface = (byte)surface; }
    }

    public sealed class VehicleNode062
    {
        public string name;
        /// <summary>
        /// Index of the parent node in the owning plan's list, where -1 means a root.
        /// </summary>
        public int parent = -1;
        public int limb = -1;
        public VehicleJoint062 joint;
        public VehicleVector062 position, rotation;
        public float radius;
        public readonly List<VehicleShape062> parts = new List<VehicleShape062>();
    }

    public sealed class VehiclePlan062
    {
        public int kind, generation, variant;
        public string name;
        public VehicleVector062 exhaust;
        public bool steam;
        public readonly List<VehicleNode062> nodes = new List<VehicleNode062>();
        /// <summary>
        /// Returns the new node's index, which later AddNode calls pass as their parent to build
        /// the tree.
        /// </summary>
        public int AddNode(string name, int parent, VehicleJoint062 joint, VehicleVector062 position, float radius = 0f, int limb = -1, VehicleVector062 rotation = default(VehicleVector062))
        {
            nodes.Add(new VehicleNode062 { name = name, parent = parent, joint = joint, position = position, rotation = rotation, radius = radius, limb = limb });
            return nodes.Count - 1;
        }
        public int PartCount { get { int count = 0; foreach (var n in nodes) count += n.parts.Count; return count; } }
    }
}
