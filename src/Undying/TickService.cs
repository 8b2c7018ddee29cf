using System.Collections.Generic;
using System;

namespace Undying
{
    /// <summary>
    /// Ticks the registered targets at a fixed real-time interval; the runtime tick system drives
    /// it from its update.
    /// </summary>
    public class TickService
    {
        /// <summary>
        /// An interval at or above this is not throttled: the targets tick on every update.
        /// </summary>
        public const float maxFPS = 60f;

        private readonly List<Action> _targets = new List<Action>();

        /// <summary>
        /// Seconds between two ticks.
        /// </summary>
        public float tickInterval = 0.1f;

        public bool hasRegisteredTargets => _targets.Count > 0;

        public void Register(Action target)
        {
            if (!_targets.Contains(target))
            {
                _targets.Add(target);
            }
        }

        public void Unregister(Action target)
        {
            _targets.Remove(target);
        }

        public void Tick()
        {
            foreach (var target in _targets.ToArray())
            {
                target();
            }
        }
    }

    /// <summary>
    /// The game's one runtime tick service.
    /// </summary>
    public static class RuntimeTicker
    {
        public static readonly TickService service = new TickService();
    }
}
