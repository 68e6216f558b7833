/*
 * Defines a surface that is queried by float world position for ground height and for whether a
 * body of a given radius is blocked, and lists the climate biomes.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public interface IRoamSurface061
    {
        int Size { get; }
        float Height(float x, float z);
        bool Blocks(float x, float y, float z, float radius, bool groundWalk);
    }

    public enum ClimateBiome061 { Ocean, Lake, River, Desert, Grassland, Woodland, Rainforest, Wetland, Tundra, Alpine, Volcanic, Barren }
}
