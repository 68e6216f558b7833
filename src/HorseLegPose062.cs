/*
 * Holds one horse leg's pose as a hip value and a knee value.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public struct HorseLegPose062
    {
        public float hip;
        public float knee;
    }
}
