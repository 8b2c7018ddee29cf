// Stand-in for UnityEngine.Application: the player's paths, names, focus and quit, for a build that runs without the engine.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        static string persistent;
        static bool focused = true;

        // A folder under the temp folder, or the one named by UNDYING_DATA_PATH.
        public static string persistentDataPath
        {
            get
            {
                if (persistent != null) return persistent;
                var env = Environment.GetEnvironmentVariable("UNDYING_DATA_PATH");
                persistent = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "Undying", "persistent") : env;
                Directory.CreateDirectory(persistent);
                return persistent;
            }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// Fixed values here, where Unity reads them from the player settings.
        /// </summary>
        public static string companyName => "DefaultCompany";
        public static string productName => "Undying";
        public static string version => "1.0";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Always English here; Unity reports the language of the operating system.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        public static bool isFocused
        {
            get => focused;
            internal set
            {
                if (focused == value) return;
                focused = value;
                focusChanged?.Invoke(value);
                foreach (var b in StandIn.Engine.Behaviours.ToArray()) b.CallMessage("OnApplicationFocus", value);
            }
        }

        public static event Action<bool> focusChanged;

        public static void Quit() => Quit(0);

        /// <summary>
        /// The process keeps running and exitCode is ignored: only QuitRequested is set,
        /// OnApplicationQuit sent and PlayerPrefs saved, whereas Unity's player exits.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (StandIn.Engine.QuitRequested) return;
            StandIn.Engine.QuitRequested = true;
            foreach (var b in StandIn.Engine.Behaviours.ToArray()) b.CallMessage("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // There is no browser here: the address is only logged.
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }
}
