/*
 * A nested state machine that runs optional caller-supplied callbacks around the base machine's
 * enter, logic and exit steps. It resets a timer on each entry. It always registers an "Exit"
 * state, which it moves to when exited unless that state is already active.
 */
using System;
using Undying.HFSM;

namespace Undying
{
    public class CharacterStateMachine : StateMachine
    {
        public Action<StateBase<string>> onEnter;
        public Action<StateBase<string>> onLogic;
        public Action<StateBase<string>> onExit;
        public Func<StateBase<string>, bool> canExit;
        public Timer timer;

        /// <summary>
        /// Leaves every callback null, so with needsExitTime true OnExitRequest never calls
        /// StateCanExit.
        /// </summary>
        public CharacterStateMachine() : base(true, false)
        {
            AddState("Exit", new StateBase<string>(true, false));

            timer = new Timer();
        }

        public CharacterStateMachine(Action<StateBase<string>> onEnter = null,
                                     Action<StateBase<string>> onLogic = null,
                                     Action<StateBase<string>> onExit = null,
                                     Func<StateBase<string>, bool> canExit = null,
                                     bool needsExitTime = true,
                                     bool isGhostState = false) : base(needsExitTime, isGhostState)
        {
            this.onEnter = onEnter;
            this.onLogic = onLogic;
            this.onExit = onExit;
            this.canExit = canExit;

            AddState("Exit", new StateBase<string>(needsExitTime, isGhostState));

            timer = new Timer();
        }
        
        public override void OnEnter()
        {
            base.OnEnter();
            // The timer is reset before onEnter runs, so the callback and later logic measure time
            // from this entry.
            timer.Reset();
            onEnter?.Invoke(this);
        }

        public override void OnLogic()
        {
            base.OnLogic();
            onLogic?.Invoke(this);
        }

        public override void OnExit()
        {
            base.OnExit();
            onExit?.Invoke(this);
            // After the callbacks run, the machine is switched to its Exit state unless it is
            // already there; RequestStateChange gets true as its second argument.
            if (ActiveState.name != "Exit")
            {
                RequestStateChange("Exit", true);
            }
        }

        public override void OnExitRequest()
        {
            // && binds tighter than ||, so this reads !needsExitTime || (canExit != null &&
            // canExit(this)), and a null canExit blocks the signal whenever exit time is needed.
            if (!needsExitTime || canExit != null && canExit(this))
            {
                fsm.StateCanExit();
            }
        }
        
    }
}
