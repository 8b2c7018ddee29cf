// Stand-in for the Razer Chroma animation API (namespace ChromaSDK): a plain in-memory RGB device that keeps the colours set on it.
using System.Collections.Generic;

namespace ChromaSDK
{
    public static class RazerErrors
    {
        public const int RZRESULT_SUCCESS = 0;
        public const int RZRESULT_NOT_VALID_STATE = 5023;
        public const int RZRESULT_DLL_NOT_FOUND = 6023;
        public const int RZRESULT_DLL_INVALID_SIGNATURE = 6033;

        public static string GetResultString(int result)
        {
            switch (result)
            {
                case RZRESULT_SUCCESS: return "RZRESULT_SUCCESS";
                case RZRESULT_NOT_VALID_STATE: return "RZRESULT_NOT_VALID_STATE";
                case RZRESULT_DLL_NOT_FOUND: return "RZRESULT_DLL_NOT_FOUND";
                case RZRESULT_DLL_INVALID_SIGNATURE: return "RZRESULT_DLL_INVALID_SIGNATURE";
                default: return "RZRESULT_" + result;
            }
        }
    }

    /// <summary>
    /// The device: sizes of each kind of device, and the last custom effect set on each (kept
    /// as a copy of the colours, BGR-packed as the API packs them).
    /// </summary>
    public static class ChromaAnimationAPI
    {
        public enum Device1D
        {
            ChromaLink,
            Headset,
            Mousepad,
        }

        public enum Device2D
        {
            Keyboard,
            Keypad,
            Mouse,
        }

        public static string _sStreamingAssetPath;

        private static bool initialized;
        private static readonly Dictionary<string, int[]> effects = new Dictionary<string, int[]>();

        /// <summary>
        /// Always succeeds in this stub without loading any native library; the Razer API can fail
        /// here, for example with RZRESULT_DLL_NOT_FOUND.
        /// </summary>
        public static int Init()
        {
            initialized = true;
            return RazerErrors.RZRESULT_SUCCESS;
        }

        public static int Uninit()
        {
            if (!initialized) return RazerErrors.RZRESULT_NOT_VALID_STATE;
            initialized = false;
            effects.Clear();
            return RazerErrors.RZRESULT_SUCCESS;
        }

        public static void UninitAPI() => initialized = false;
        /// <summary>
        /// Empty in this stub; the Razer API stops every playing animation.
        /// </summary>
        public static void StopAll() { }
        public static void CloseAll() => effects.Clear();

        public static int GetMaxLeds(Device1D device)
        {
            switch (device)
            {
                case Device1D.ChromaLink: return 5;
                case Device1D.Headset: return 5;
                default: return 15;
            }
        }

        public static int GetMaxRow(Device2D device)
        {
            switch (device)
            {
                case Device2D.Keyboard: return 6;
                case Device2D.Keypad: return 4;
                default: return 9;
            }
        }

        public static int GetMaxColumn(Device2D device)
        {
            switch (device)
            {
                case Device2D.Keyboard: return 22;
                case Device2D.Keypad: return 5;
                default: return 7;
            }
        }

        public static int GetRGB(int red, int green, int blue) => ((blue & 0xFF) << 16) | ((green & 0xFF) << 8) | (red & 0xFF);

        /// <summary>The colours last set on a device by one of the Set* calls, or null.</summary>
        public static int[] GetEffect(string device) => effects.TryGetValue(device, out int[] colors) ? colors : null;

        private static int Set(string device, int[] colors)
        {
            if (!initialized) return RazerErrors.RZRESULT_NOT_VALID_STATE;
            effects[device] = (int[])colors.Clone();
            return RazerErrors.RZRESULT_SUCCESS;
        }

        /// <summary>
        /// These only store a copy of the colours for GetEffect in this stub, while the Razer API
        /// sends them to the device.
        /// </summary>
        public static int SetEffectCustom1D(int device, int[] colors) => Set("1D:" + (Device1D)device, colors);
        public static int SetEffectCustom2D(int device, int[] colors) => Set("2D:" + (Device2D)device, colors);
        public static int SetEffectKeyboardCustom2D(int device, int[] colors) => Set("Keyboard:" + (Device2D)device, colors);
        public static int SetCustomColorFlag2D(int device, int[] colors) => initialized ? RazerErrors.RZRESULT_SUCCESS : RazerErrors.RZRESULT_NOT_VALID_STATE;
    }
}
