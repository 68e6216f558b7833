/*
 * Names the transport family numbers that VehiclePlan062.kind holds as a plain int. The numbers
 * follow the family order of VehicleCatalog062 (Cars 0, Buses 1, Trains 2, ...).
 */
namespace DorteRel.Reborn
{
    public static class VehicleKind062
    {
        public const int Train = 2;
    }
}
