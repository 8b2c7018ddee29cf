/*
 * A state whose enter, logic and exit work is supplied as callbacks that each receive the state
 * itself, plus a string-keyed form for the string-named machine. A pending change away from it
 * goes ahead at once unless it needs exit time, and then only when canExit returns true.
 */
using System;

namespace Undying.HFSM
{
    /// <summary>
    /// A state built from callbacks. Its timer restarts on each entry; when it needs exit time the
    /// canExit callback decides when a pending change may happen.
    /// </summary>
    public class State<TStateId, TEvent> : StateBase<TStateId>
    {
        public Action<State<TStateId, TEvent>> onEnter;
        public Action<State<TStateId, TEvent>> onLogic;
        public Action<State<TStateId, TEvent>> onExit;
        public Func<State<TStateId, TEvent>, bool> canExit;

        public Timer timer;

        public State(Action<State<TStateId, TEvent>> onEnter = null,
            Action<State<TStateId, TEvent>> onLogic = null,
            Action<State<TStateId, TEvent>> onExit = null,
            Func<State<TStateId, TEvent>, bool> canExit = null,
            bool needsExitTime = false,
            bool isGhostState = false) : base(needsExitTime, isGhostState)
        {
            this.onEnter = onEnter;
            this.onLogic = onLogic;
            this.onExit = onExit;
            this.canExit = canExit;
            timer = new Timer();
        }

        public override void OnEnter()
        {
            // Reset comes before onEnter so the callback already sees zero elapsed time for this
            // visit.
            timer.Reset();
            onEnter?.Invoke(this);
        }

        public override void OnLogic()
        {
            onLogic?.Invoke(this);
        }

        public override void OnExit()
        {
            onExit?.Invoke(this);
        }

        public override void OnExitRequest()
        {
            // When exit time is needed but no canExit callback is set, this method never reports
            // that the state can exit; a forced change still leaves it.
            if (!needsExitTime || (canExit != null && canExit(this)))
            {
                // Before AddState has set the machine, nothing is told.
                fsm?.StateCanExit();
            }
        }
    }

    /// <summary>
    /// A callback state with string names and events.
    /// </summary>
    public class State : State<string, string>
    {
        public State(Action<State<string, string>> onEnter = null,
            Action<State<string, string>> onLogic = null,
            Action<State<string, string>> onExit = null,
            Func<State<string, string>, bool> canExit = null,
            bool needsExitTime = false,
            bool isGhostState = false) : base(onEnter, onLogic, onExit, canExit, needsExitTime, isGhostState)
        {
        }
    }
}
