/*
 * Game system that drives the runtime tick service from real time. Each update adds the real
 * seconds since the last update and calls Tick once the total reaches the service's interval. With
 * no registered targets it keeps resetting, so idle time is not banked.
 */
using Undying.GameSystem;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/RuntimeTickSystem")]
    public class RuntimeTickSystem : GameSystemBase
    {
        /// <summary>
        /// Static fields, so every instance of this asset shares one clock.
        /// </summary>
        static double s_elapsedTime;
        static double s_lastTickTime;
        public static float timeSinceStartup => Time.realtimeSinceStartup;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reload() {
        }

        private bool initialized { get; set; }

        private void Initialize()
        {
            if (initialized) return;
            initialized = true;
            
            ResetTime();

        }

        private void ResetTime()
        {
            s_elapsedTime = 0;
            s_lastTickTime = timeSinceStartup;
        }

        public TickService TickService => RuntimeTicker.service;

        protected override void OnLoad()
        {
            Initialize();
            // Resets again after Initialize, so each load starts counting from zero.
            ResetTime();
        }

        protected override void OnUpdate()
        {
            var tickService = RuntimeTicker.service;

            if (!tickService.hasRegisteredTargets)
            {
                ResetTime();
                return;
            }

            s_elapsedTime += timeSinceStartup - s_lastTickTime;
            s_lastTickTime = timeSinceStartup;
            float tickInterval = tickService.tickInterval;
            // An interval of at least TickService.maxFPS ticks on every update. For example, an
            // interval of 0.1 with 0.03 s frames ticks on the fourth update, at 0.12, and the
            // leftover 0.02 is dropped.
            if (tickInterval < TickService.maxFPS && s_elapsedTime < tickInterval) return;


            s_elapsedTime = 0;
            tickService.Tick();
        }
    }
    
}
