/*
 * Holds the registered systems in registration order and drives them from one hidden runner
 * object: each frame calls MonoStart, then PreUpdate, then Update on all of them, and FixedUpdate,
 * LateUpdate, OnGUI and quit are passed on likewise. Ticks only adds up what UpdateTicks is given;
 * the per-sixty hook runs only when a caller invokes UpdatePerSixtyTicks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying.GameSystem
{
    /// <summary>
    /// Keeps the loaded systems and drives them: each frame reaches their update hooks through a
    /// runner object kept across scenes; the game-time drivers pass ticks on through it.
    /// </summary>
    public static class SystemManager
    {
        private static readonly List<GameSystemBase> _systems = new List<GameSystemBase>();
        private static SystemRunner _runner;

        /// <summary>
        /// Game ticks passed on by the time drivers since start.
        /// </summary>
        public static long Ticks { get; private set; }

        /// <summary>
        /// Runs before the first scene loads, so entering play mode again with domain reload turned
        /// off begins with no systems, no runner and zero ticks.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {
            _systems.Clear();
            _runner = null;
            Ticks = 0;
        }

        internal static void Register(GameSystemBase system)
        {
            if (!_systems.Contains(system))
            {
                _systems.Add(system);
            }

            // The runner is made on the first registration and kept across scene loads; Unregister
            // leaves it in place even when the list empties.
            if (_runner == null)
            {
                var go = new GameObject("[SystemManager]");
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<SystemRunner>();
            }
        }

        internal static void Unregister(GameSystemBase system)
        {
            _systems.Remove(system);
        }

        /// <summary>
        /// The loaded system of type T, or null.
        /// </summary>
        public static T GetSystem<T>() where T : GameSystemBase
        {
            // The search goes in registration order, so if two loaded systems derive from T the
            // one loaded first is returned.
            foreach (var system in _systems)
            {
                if (system is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts every loaded system that is not running yet.
        /// </summary>
        public static void StartRunning()
        {
            // Iterates a copy, so a system that loads or unloads others while starting does not
            // break the loop; one added meanwhile is not started in this pass.
            foreach (var system in _systems.ToArray())
            {
                system.StartRunning();
            }
        }

        public static void UpdateTicks(int ticks)
        {
            Ticks += ticks;
        }

        public static void UpdatePerSixtyTicks()
        {
            foreach (var system in _systems.ToArray())
            {
                system.UpdatePerSixtyTicks();
            }
        }

        private class SystemRunner : MonoBehaviour
        {
            private void Update()
            {
                // MonoStart checks no running flag, so a loaded system that has not started
                // running still gets OnMonoStart, and it gets it before any system's PreUpdate
                // this frame.
                foreach (var system in _systems.ToArray())
                {
                    system.MonoStart();
                }

                foreach (var system in _systems.ToArray())
                {
                    system.PreUpdate();
                }

                foreach (var system in _systems.ToArray())
                {
                    system.Update();
                }
            }

            private void FixedUpdate()
            {
                foreach (var system in _systems.ToArray())
                {
                    system.FixedUpdate();
                }
            }

            private void LateUpdate()
            {
                foreach (var system in _systems.ToArray())
                {
                    system.LateUpdate();
                }
            }

            private void OnGUI()
            {
                foreach (var system in _systems.ToArray())
                {
                    system.DrawGUI();
                }
            }

            private void OnApplicationQuit()
            {
                foreach (var system in _systems.ToArray())
                {
                    system.ApplicationQuit();
                }
            }
        }
    }
}
