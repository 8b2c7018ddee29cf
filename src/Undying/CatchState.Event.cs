/*
 * Declares a serializable catch-state event with typed arguments, and a collection type binding
 * such events to Character.
 */
using System;
using UnityEngine;
using SF;

namespace Undying
{	
    [Serializable]
    public class CatchStateEvent : SF.StateEvent
    {
        public CatchStateEventType _eventType;	// Event type
        public Vector3 _argVector3;
        public string _argString;
        public int _argInt;
        public bool _selected;
    }

    public class CatchStateEvents : SF.StateEvents<CatchStateEvent, Character>
    {

    }
}
