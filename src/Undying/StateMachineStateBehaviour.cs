/*
 * Makes a character state that is itself a nested state machine wired to the component's hooks; it
 * may exit only once its active child state is named "Exit".
 */
using Undying.HFSM;

namespace Undying
{
    public class StateMachineStateBehaviour : CharacterStateBehaviourBase<CharacterStateMachine>
    {
        protected override bool NeedExitTime => true;
        
        protected override CharacterStateMachine CreateState()
        {
            return new CharacterStateMachine(OnEnter, OnLogic, OnExit, CanExit);
        }
        
        protected override bool CanExit(StateBase<string> state)
        {
            return State.ActiveState.name == "Exit";
        }
    }
}
