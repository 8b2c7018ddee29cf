// Stand-in for UnityEngine.Time and Debug: time advanced by the stand-in's frames, log printed to the console.
using System;

namespace UnityEngine
{
    public static partial class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        static float unscaled;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => unscaled;
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Both fixed clocks simply mirror the frame clocks in this stub, whereas Unity holds them
        /// at the start of the latest fixed step.
        /// </summary>
        public static float fixedTime => time;
        public static float fixedUnscaledTime => unscaled;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        /// <summary>
        /// Unity smooths deltaTime over recent frames; this stub returns the raw deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaled += dt;
            // maximumDeltaTime is never applied, so a large dt passes straight through, unlike
            // Unity, which caps deltaTime at that value.
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0f;
            unscaled = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            levelLoadTime = 0f;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static partial class Debug
    {
        /// <summary>
        /// Fixed at false in this stub, while Unity reports true in the Editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static event Action<string, string, LogType> Logged;

        static void Write(LogType type, object message, Object context = null)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            // An empty string goes out as the stack trace and the context argument is ignored,
            // whereas Unity supplies the trace and uses the context object.
            Logged?.Invoke(text, "", type);
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), context);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), context);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), context);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);

        public static void LogAssertion(object message) => Write(LogType.Assert, message);

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, message);
        }

        public static void Assert(bool condition, object message, Object context)
        {
            if (!condition) Write(LogType.Assert, message, context);
        }

        /// <summary>
        /// Does nothing in this stub, while Unity pauses the Editor.
        /// </summary>
        public static void Break()
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
            => logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
