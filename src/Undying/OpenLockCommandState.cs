/*
 * Connects a Cody command to the lock-opening state: it watches the command and reports
 * OpenLockState's outcome back to it. Two-person commands are left to finish on their own, and the
 * state leaves only once they stop running.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Undying
{
    public class OpenLockCommandState : StateMachineStateBehaviour
    {
        [SerializeField]
        private OpenLockState openLockState;

        private CharacterCommandBase _command;

        public void Setup(CharacterCommandBase command)
        {
            _command = command;
        }

        protected override void OnLogic(HFSM.StateBase<string> state)
        {
            base.OnLogic(state);
            // A missing or finished command lets the state machine leave.
            if (_command?.Running != true)
            {
                State.StateCanExit();
            }
        }
        
        protected override void OnStateExit(HFSM.StateBase<string> state)
        {
            base.OnStateExit(state);
            // For single-person commands still running at exit, the command is completed or
            // aborted according to OpenLockState.Result.
            if (_command is not TwoPersonOpenLockCommand)
            {
                if (_command?.Running == true)
                {
                    if (openLockState.Result)
                    {
                        _command.SetComplete();
                    }
                    else
                    {
                        _command.SetAborted();
                    }
                }
            }
           
        }

        protected override bool CanExit(HFSM.StateBase<string> state)
        {
            if (_command is TwoPersonOpenLockCommand)
            {
                return _command?.Running != true;
            }
            
            return base.CanExit(state);
        }
    }
}
