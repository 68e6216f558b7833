/*
 * Holds presentation data: interface symbols and styles, creature poses and gaits, name display,
 * weather, street lamps and voice slots. The structs are value types, so each one is copied where
 * it is passed.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    public enum UISymbolKind063
    {
        Left, Right, Up, Down, Close, Plus, Minus, Male, Female, Play, Pause,
        Check, Home, Person, Clock, Chat, Bell, Pin, Details, Grid, Heart,
        Food, Water, Energy, Leaf, Shield, Sun, Moon, Locked
    }

    /// <summary>
    /// fill, edge and caption are uint values, while radius, border and alpha are floats; a default
    /// UIStyle063 has all of them at zero and round false.
    /// </summary>
    public struct UIStyle063
    {
        public uint fill;
        public uint edge;
        public uint caption;
        public float radius;
        public float border;
        public float alpha;
        public bool round;
    }

    public struct PresentedPose061
    {
        public float leg;
        public float lift;
        public float head;
        public float bodyPitch;
        public float bodyRoll;
        public float wing;
        public float breath;
    }

    public enum PresentedGait061 { Human, Quadruped, Hop, Slow, Bird, Gliding, Swimming }

    public enum ResidentNameMode062 { Nearby, Hover, Selected, Off }
    public enum WeatherKind { Clear, Rain, Snow }
    public enum StreetLampKind062 { Torch, Oil, Electric }

    /// <summary>
    /// A default ImmersionVoice061 is inactive, with priority, gain and started all at zero.
    /// </summary>
    public struct ImmersionVoice061
    {
        public bool active;
        public bool userInterface;
        public int priority;
        public float gain;
        public float started;
    }
}
