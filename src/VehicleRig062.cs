/*
 * Animates a vehicle or horse model by driving its node transforms from the distance travelled and
 * the time elapsed in each step. Configure must run first: it stores the owner, model key, plan
 * and node array and records each node's rest rotation. Every later pose is applied on top of
 * those rest rotations. Nodes[i] is always paired with Plan.nodes[i], so both arrays must share
 * one order. Step062 advances a shared phase and per-node angles, then poses the horse legs, and
 * OnDestroy returns the model key to the owner once.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Runtime rig for a vehicle model: keeps the plan bindings and node
    /// transforms together, animates them, and releases the model lease from
    /// OnDestroy.
    /// </summary>
    public sealed class VehicleRig062 : MonoBehaviour
    {
        public VehiclePlan062 Plan { get; private set; }
        public Transform[] Nodes { get; private set; }
        public bool HasLoad { get; private set; }
        private DorteRelGame owner;
        private int key;
        private bool released, preview, wild;
        /// <summary>
        /// Every rotation written later is the rest rotation multiplied by an offset, so a node's
        /// pose never drifts from frame to frame.
        /// </summary>
        private Quaternion[] rest;
        /// <summary>
        /// Accumulated angle in degrees for each node, wrapped into 0 to 360 by Mathf.Repeat.
        /// Wheels, rotors, propellers and steam rods use it.
        /// </summary>
        private float[] angles;
        private float phase, lastSpeed;
        private VehicleTrail062 trainTrail;

        public void Configure(DorteRelGame game, int modelKey, VehiclePlan062 plan, Transform[] nodes, bool isPreview)
        {
            owner = game; key = modelKey; Plan = plan; Nodes = nodes; preview = isPreview;
            rest = new Quaternion[nodes.Length]; angles = new float[nodes.Length];
            if (plan.kind == VehicleKind062.Train) trainTrail = new VehicleTrail062();
            for (int i = 0; i < nodes.Length; i++) rest[i] = nodes[i].localRotation;
            // Previews start loaded, so their cargo nodes show, while other models start empty.
            SetLoad062(isPreview);
        }

        public void SetWild062()
        {
            wild = true;
            for (int i = 0; i < Nodes.Length; i++)
                if (Plan.nodes[i].joint == VehicleJoint062.Tack) Nodes[i].gameObject.SetActive(false);
        }

        public void SetLoad062(bool loaded)
        {
            HasLoad = loaded;
            if (Nodes == null) return;
            for (int i = 0; i < Nodes.Length; i++)
                if (Plan.nodes[i].joint == VehicleJoint062.Cargo) Nodes[i].gameObject.SetActive(loaded);
        }

        public void PoseHorse062(float gaitPhase, bool moving, float movementSpeed, float fatigue, float motion)
        {
            if (Nodes == null) return;
            for (int i = 0; i < Nodes.Length; i++)
            {
                VehicleNode062 n = Plan.nodes[i];
                if (n.joint != VehicleJoint062.HorseHip && n.joint != VehicleJoint062.HorseKnee) continue;
                HorseLegPose062 pose = VehicleMotion062.HorseLeg(n.limb, gaitPhase, moving, movementSpeed, fatigue, motion);
                Nodes[i].localRotation = rest[i] * Quaternion.Euler(n.joint == VehicleJoint062.HorseHip ? pose.hip : pose.knee, 0f, 0f);
            }
        }

        public void Step062(float distance, float dt, bool airborne)
        {
            if (Nodes == null) return;
            distance = ImmersionMath061.Clamp(distance, 0f, 2f, 0f);
            dt = ImmersionMath061.Clamp(dt, 0f, 0.2f, 0f);
            // When neither distance nor time has advanced, the pose, speed and trail are all left
            // as they were.
            if (distance <= 0.0001f && dt <= 0.0001f) return;
            if (trainTrail != null)
            {
                Vector3 cp = transform.position;
                trainTrail.Push(cp.x, cp.y, cp.z);
            }
            bool moving = distance > 0.0001f;
            // A step with distance but no time keeps the previous speed instead of dividing by
            // zero.
            if (dt > 0.0001f) lastSpeed = distance / dt;
            phase = VehicleMotion062.Advance(phase, distance, 0.9f);
            for (int i = 0; i < Nodes.Length; i++)
            {
                VehicleNode062 n = Plan.nodes[i];
                Transform t = Nodes[i];
                if (n.joint == VehicleJoint062.Wheel)
                {
                    angles[i] = Mathf.Repeat(angles[i] + VehicleMotion062.WheelDegrees(distance, n.radius), 360f);
                    t.localRotation = rest[i] * Quaternion.Euler(angles[i], 0f, 0f);
                }
                else if (n.joint == VehicleJoint062.Rotor || n.joint == VehicleJoint062.Propeller)
                {
                    // Spins at 1500 degrees per second while airborne or moving, for example 30
                    // degrees in a 0.02 second step. Rotors turn about Y and propellers about Z.
                    if (airborne || moving) angles[i] = Mathf.Repeat(angles[i] + dt * 1500f, 360f);
                    t.localRotation = rest[i] * (n.joint == VehicleJoint062.Rotor ? Quaternion.Euler(0f, angles[i], 0f) : Quaternion.Euler(0f, 0f, angles[i]));
                }
                else if (n.joint == VehicleJoint062.LandingGear) t.gameObject.SetActive(!airborne);
                else if (n.joint == VehicleJoint062.Crank) t.localRotation = rest[i] * Quaternion.Euler(phase * Mathf.Rad2Deg, 0f, 0f);
                else if (n.joint == VehicleJoint062.SteamRod)
                {
                    angles[i] = Mathf.Repeat(angles[i] + VehicleMotion062.WheelDegrees(distance, n.radius), 360f);
                    // Each rod traces a circle of radius 0.055 in the Y-Z plane around its plan
                    // position. Rods with a non-negative limb run a quarter turn ahead of rods
                    // with a negative limb.
                    float a = angles[i] * Mathf.Deg2Rad + (n.limb < 0 ? 0f : Mathf.PI * 0.5f);
                    t.localPosition = new Vector3(n.position.x, n.position.y + Mathf.Sin(a) * 0.055f, n.position.z + Mathf.Cos(a) * 0.055f);
                }
                else if (n.joint == VehicleJoint062.Coach && trainTrail != null && !preview)
                {
                    VehicleVector062 p; float heading;
                    // Passes the node's radius to the trail sample. If sampling fails, the coach
                    // falls back to its plan position and rest rotation. Preview models skip this
                    // branch entirely.
                    if (trainTrail.Sample(n.radius, out p, out heading)) { t.position = new Vector3(p.x, p.y, p.z); t.rotation = Quaternion.Euler(0f, heading, 0f); }
                    else { t.localPosition = new Vector3(n.position.x, n.position.y, n.position.z); t.localRotation = rest[i]; }
                }
                else if (!wild && n.joint == VehicleJoint062.HorseHead) t.localRotation = rest[i] * Quaternion.Euler(moving ? Mathf.Sin(phase * 2f) * 3f : 0f, 0f, 0f);
                else if (!wild && n.joint == VehicleJoint062.HorseTail) t.localRotation = rest[i] * Quaternion.Euler(0f, moving ? Mathf.Sin(phase) * 12f : 0f, 0f);
            }
            // The legs use the same phase as the body, with fatigue 0 and motion 1.
            PoseHorse062(phase, moving, lastSpeed, 0f, 1f);
        }

        private void OnDestroy()
        {
            // The released flag makes sure the lease for key is returned at most once.
            if (released) return;
            released = true;
            if (owner != null) owner.ReleaseVehicleModelLease062(key);
        }
    }
}
