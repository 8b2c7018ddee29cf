// Stand-in for the Unity engine's player loop: one static frame loop that steps the game's objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    public static class Engine
    {
        public static event Action OnFrame;
        public static event Action OnFixedFrame;
        public static bool Started { get; private set; }
        public static int Frame { get; private set; }

        // Set once the game called Application.Quit: the host stops stepping frames.
        public static bool QuitRequested { get; internal set; }

        // The player's window gains or loses focus.
        public static void SetFocus(bool focused) => Application.isFocused = focused;

        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        // Awaits on .NET tasks made on the frame loop resume on it, on a later frame.
        static readonly FrameSynchronizationContext context = new FrameSynchronizationContext();
        internal static readonly List<GameObject> Objects = new List<GameObject>();

        // Runs the game's [RuntimeInitializeOnLoadMethod] methods in the engine's order.
        public static void Start(params Assembly[] game)
        {
            Started = true;
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            RunInitializers(game, RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
                RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static readonly Dictionary<Assembly, List<(MethodInfo m, RuntimeInitializeOnLoadMethodAttribute a)>> initializers =
            new Dictionary<Assembly, List<(MethodInfo, RuntimeInitializeOnLoadMethodAttribute)>>();

        static void RunInitializers(Assembly[] game, params RuntimeInitializeLoadType[] order)
        {
            var methods = game.SelectMany(assembly => initializers.TryGetValue(assembly, out var found) ? found
                    : initializers[assembly] = SafeTypes(assembly)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList()).ToList();
            foreach (var when in order)
            {
                foreach (var (m, _) in methods.Where(x => x.a.loadType == when))
                {
                    try
                    {
                        m.Invoke(null, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                }
            }
        }

        static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // Runs one frame: Start, FixedUpdate, Update, coroutines, the add-ons' frame work, LateUpdate.
        public static void Step(float deltaTime = 1f / 60f)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance(deltaTime);
            Frame++;
            foreach (var b in Behaviours.ToArray())
            {
                if (b.IsRunning && !b.started)
                {
                    b.started = true;
                    b.CallMessage("Start");
                }
            }
            foreach (var b in Behaviours.ToArray())
            {
                if (b.IsRunning) b.CallMessage("FixedUpdate");
            }
            OnFixedFrame?.Invoke();
            Physics.Simulate();
            Physics2D.AutoSimulate();
            foreach (var b in Behaviours.ToArray())
            {
                if (b.IsRunning) b.CallMessage("Update");
            }
            foreach (var b in Behaviours.ToArray())
            {
                if (b.IsRunning) b.StepCoroutines(false);
            }
            context.Run();
            OnFrame?.Invoke();
            foreach (var b in Behaviours.ToArray())
            {
                if (b.IsRunning) b.CallMessage("LateUpdate");
            }
            foreach (var b in Behaviours.ToArray())
            {
                if (b.IsRunning) b.StepCoroutines(true);
            }
        }

        public static void Run(int frames, float deltaTime = 1f / 60f)
        {
            for (var i = 0; i < frames; i++) Step(deltaTime);
        }

        // The add-ons drop the work they keep waiting on frames (UniTask's waits, tweens) when the engine is reset.
        public static event Action OnReset;

        // Tears everything down for tests that start over, as a new play session does: no objects, no awaits
        // or add-on waits left to resume on the frame loop, and the game's SubsystemRegistration methods run
        // again to clear the statics they own.
        public static void Reset(params Assembly[] game)
        {
            foreach (var go in Objects.ToArray()) UnityEngine.Object.DestroyImmediate(go);
            Behaviours.Clear();
            Objects.Clear();
            Time.Reset();
            Frame = 0;
            QuitRequested = false;
            Physics.ResetState();
            Physics2D.ResetState();
            CullingGroup.ResetState();
            UnityEngine.AI.NavMeshAgent.ResetState();
            Input.ResetState();
            UnityEngine.SceneManagement.SceneManager.ResetState();
            Web.Answer = null;
            context.Clear();
            OnReset?.Invoke();
            RunInitializers(game, RuntimeInitializeLoadType.SubsystemRegistration);
        }
    }
}
