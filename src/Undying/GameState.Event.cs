/*
 * Declares a serializable game-state event with typed arguments and an Action callback, plus a
 * collection type binding such events to Character.
 */
using System;
using UnityEngine;
using SF;

namespace Undying
{
    [Serializable]
    public class GameStateEvent : SF.StateEvent
    {
        public GameStateEventType _eventType;	// Event type
        public int _argInt;
        public string _argString;
        public float _argFloat;
        public bool _selected;
        public Action actionCall;
    }

    public class StateEvents : SF.StateEvents<GameStateEvent, Character>
    {

    }
}
