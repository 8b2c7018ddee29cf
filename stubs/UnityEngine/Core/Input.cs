// Stand-in for the engine's old input manager: keys, mouse buttons, axes and the mouse position, played through StandIn.OldInput.
using System.Collections.Generic;

namespace StandIn
{
    // What a player does to the old input manager, played by the host or a test.
    public static class OldInput
    {
        // A press counts as "down" during the frame it happens in (mouse buttons are KeyCode.Mouse0 and on).
        public static void Press(UnityEngine.KeyCode key) => UnityEngine.Input.SetKey(key, true);
        public static void Release(UnityEngine.KeyCode key) => UnityEngine.Input.SetKey(key, false);
        public static void Axis(string axisName, float value) => UnityEngine.Input.SetAxis(axisName, value);
        public static void MouseAt(UnityEngine.Vector3 position) => UnityEngine.Input.mousePosition = position;
    }
}

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }

        internal static void ResetState()
        {
            held.Clear();
            downFrame.Clear();
            upFrame.Clear();
            axes.Clear();
        }

        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) downFrame[key] = Time.frameCount;
            if (!pressed && held.Remove(key)) upFrame[key] = Time.frameCount;
        }

        internal static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out var f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => upFrame.TryGetValue(key, out var f) && f == Time.frameCount;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis not set up in its input manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        public static bool anyKeyDown
        {
            get
            {
                foreach (var f in downFrame.Values)
                {
                    if (f == Time.frameCount) return true;
                }
                return false;
            }
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Space = 32,
        O = 111,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F8 = 289,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
