/*
 * Describes one shape of a vehicle model by kind, placement, size, rotation, colour, taper, sweep
 * and side count, and lists the shape kinds and the joints a part can move on.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public struct VehicleShape062
    {
        public VehicleShapeKind062 kind;
        public VehicleVector062 position;
        public VehicleVector062 size;
        public VehicleVector062 rotation;
        public VehicleColor062 color;
        public float taper;
        public float sweep;
        public int sides;
    }

    public enum VehicleShapeKind062 { Box, Rounded, Cylinder, Wedge, Hull, Wing, Ring }
    public enum VehicleJoint062 { Static, Wheel, Rotor, Propeller, HorseHip, HorseKnee, HorseHead, HorseTail, LandingGear, Crank, SteamRod, Coach, Cargo, Tack }
}
