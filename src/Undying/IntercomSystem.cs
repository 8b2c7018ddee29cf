/*
 * Holds a first-in, first-out list of intercom event strings in a game-system asset. Callers take
 * events from the front either with DequeueIntercomEvent, which throws when the list is empty, or
 * with TryGetIntercomEvent, which reports emptiness instead.
 */
using UnityEngine;
using Undying.GameSystem;
using System.Collections.Generic;
using Undying.Service;
using System;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/IntercomSystem")]
    public class IntercomSystem: GameSystemBase
    {
        /// <summary>
        /// Index 0 is the oldest event, so adding appends and taking removes from the front.
        /// </summary>
        private List<string> _waitForTriggeredIntercomEvents = new List<string>();

        protected override void OnLoad()
        {
            base.OnLoad();
        }

        private void EnqueueIntercomEvent(string intercomEvent)
        {
            _waitForTriggeredIntercomEvents.Add(intercomEvent);
        }

        public string DequeueIntercomEvent()
        {
            if(_waitForTriggeredIntercomEvents.Count == 0)
            {
                throw new System.Exception("没有对讲机事件可以获取");
            }
            // Reads index 0 before removing it, so the returned event is the one added earliest.
            string evt = _waitForTriggeredIntercomEvents[0];
            _waitForTriggeredIntercomEvents.RemoveAt(0);

            return evt;
        }

        public bool TryGetIntercomEvent(out string intercomEvent)
        {
            // Set to null first so the out value is defined on the false path.
            intercomEvent = null;
            if(_waitForTriggeredIntercomEvents.Count == 0)
            {
                return false;
            }

            // The count check above guarantees this call will not throw.
            intercomEvent = DequeueIntercomEvent();

            return true;
        }
    }
}
