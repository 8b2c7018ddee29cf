// Stand-in for the engine's old input manager: keys, mouse buttons, axes and the mouse position, set by the host or a test.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        // The host or a test presses and releases keys (mouse buttons are KeyCode.Mouse0 and on); a press counts as "down" for the frame it happens in.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) downFrame[key] = Time.frameCount;
            if (!pressed && held.Remove(key)) upFrame[key] = Time.frameCount;
        }

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out var f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => upFrame.TryGetValue(key, out var f) && f == Time.frameCount;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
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
