/* Stand-in for Unity's (legacy) Input: keys and mouse buttons with per-frame down/up edges, mouse position,
   scroll and the default axes, all fed by the host through EngineHost. The host has no touch screen, so
   there are no touches. */
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    /// <summary>
    /// Only position and deltaPosition exist in this stub; Unity's Touch also carries fingerId,
    /// phase, tapCount and further fields.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static Vector2 mousePos, lastMousePos, scroll;
        static readonly Touch[] touches = new Touch[0];

        internal static void Press(KeyCode k, bool isDown)
        {
            if (isDown) { if (held.Add(k)) down.Add(k); }
            else if (held.Remove(k)) up.Add(k);
        }
        internal static void EndFrame() { down.Clear(); up.Clear(); scroll = Vector2.zero; lastMousePos = mousePos; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => mousePos;
        public static Vector2 mouseScrollDelta => scroll;
        /// <summary>
        /// Fixed at true in this stub; Unity reports whether a mouse device is actually present.
        /// </summary>
        public static bool mousePresent => true;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];

        // Unity's default axes: keys give -1/0/1, the mouse gives 0.1 per pixel moved and per wheel notch.
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
                case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
                case "Mouse X": return (mousePos.x - lastMousePos.x) * 0.1f;
                case "Mouse Y": return (mousePos.y - lastMousePos.y) * 0.1f;
                case "Mouse ScrollWheel": return scroll.y * 0.1f;
                default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
    }
}
