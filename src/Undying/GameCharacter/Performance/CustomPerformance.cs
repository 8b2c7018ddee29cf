/*
 * Performance step built from delegates that are set through the constructor or through the
 * chained On methods, each of which returns the same instance. The queue calls Start once, then
 * Update each frame until the completion check returns true. Stop and Skip run their delegates
 * only when they are present. A completion delegate must be set before the first Update, because
 * it is invoked without a null check; every other delegate may be null.
 */
using System;
using UnityEngine;

namespace Undying.GameCharacter.Performance
{
    [Serializable]
    public class CustomPerformance : IPerformance
    {
        public bool Started { get; private set; }
        public bool Completed { get; private set; }
        /// <summary>
        /// With no skip-check delegate, the step reports that it cannot be skipped.
        /// </summary>
        public bool CanSkip => _checkCanSkip != null && _checkCanSkip();

        public GameObject Target { get; private set; }

        private Action _onStart;
        private Func<bool> _checkComplete;
        private Func<bool> _checkCanSkip;
        private Action _skip;
        private Action _stop;

        /// <summary>
        /// Leaves every delegate unset, so OnCheckComplete must be chained before the step is
        /// queued.
        /// </summary>
        public CustomPerformance() { }

        /// <summary>
        /// The constructor has no stop delegate; use OnStop to add one.
        /// </summary>
        public CustomPerformance(Action onStart, Func<bool> checkComplete, Func<bool> checkCanSkip = null, Action skip = null)
        {
            _onStart = onStart;
            _checkComplete = checkComplete;
            _checkCanSkip = checkCanSkip;
            _skip = skip;
        }

        public CustomPerformance WithTarget(GameObject target)
        {
            Target = target;
            return this;
        }

        public void Start()
        {
            Started = true;
            _onStart?.Invoke();
        }

        public void Update()
        {
            // Completed latches: once the check returns true, later false results do not clear it.
            if (_checkComplete())
                Completed = true;
        }

        public void Stop()
        {
            _stop?.Invoke();
        }

        public void Skip()
        {
            _skip?.Invoke();
        }

        public CustomPerformance OnStart(Action onStart)
        {
            _onStart = onStart;
            return this;
        }

        public CustomPerformance OnCheckComplete(Func<bool> checkComplete)
        {
            _checkComplete = checkComplete;
            return this;
        }

        public CustomPerformance OnCheckCanSkip(Func<bool> checkCanSkip)
        {
            _checkCanSkip = checkCanSkip;
            return this;
        }

        public CustomPerformance OnSkip(Action skip)
        {
            _skip = skip;
            return this;
        }

        /// <summary>
        /// The same instance is returned so calls can be chained, for example new
        /// CustomPerformance().OnStart(a).OnCheckComplete(c).OnStop(s).
        /// </summary>
        public CustomPerformance OnStop(Action stop)
        {
            _stop = stop;
            return this;
        }
    }
}
