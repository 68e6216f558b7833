/*
 * Holds the saved state of one map tile: generated climate, transport markers, natural resource
 * stocks, crops and harvestable surface material. Fields ending in 061 follow the rules given in
 * their own comments about when they are rebuilt or saved. Integer fields such as farmHome use -1
 * for an unset value. GeographyProgress061 pairs a stage label with a completion fraction for
 * reporting map generation progress.
 */
using System;
using UnityEngine;

namespace DorteRel.Reborn
{
    [Serializable]
    public class Tile
    {
        // Compact generated climate and local surface state.
        public float runoff061; // Persistent wetness rebuilt by cells once per simulated second, not every frame.
        public float climateMoisture061;
        public float climateTemperature061;
        public float floodDepth061;
        public bool freshWater061;
        public bool climateReady061;

        public int transport; public int roadSurface;
        public bool transportBridge; // Roads remain ground routes over small local streams; rivers still need generated bridge crossings.
        public bool flyingPad;
        public float clayStock, oreStock, fishStock, tinStock;
        public float ironStock;
        /// <summary>
        /// Set alongside ironStock; the shown code gives it no other meaning.
        /// </summary>
        public bool ironSeeded;
        public float hideStock, wood, burn, meat, ash, heat;
        public bool farmReady, farm;
        public int cropKind;         // 0 grain, 1 legume, 2 root vegetable, as in CropRules059.Names
        public int biome061 = -1;    // Generated biome id; derived, so saved only with generated maps.
        public int drainage061 = -1;
        public float seedStock, fertility, moisture, crop;
        public Ground ground;
        public float food; public int elevation;
        // Natural harvest stock and path wear.
        public float stones, sticks, fibre, stump, wet;
        public bool looseReady, channel;
        public int farmHome = -1; // Household that owns a cultivated lot; -1 is shared cropland.
    }

    /// <summary>
    /// The constructor assigns both fields; fraction is not clamped here, so any range limit
    /// depends on the caller.
    /// </summary>
    public struct GeographyProgress061 { public string stage; public float fraction; public GeographyProgress061(string s,float f){stage=s;fraction=f;} }
}
