/*
 * Wires this component's enter, logic, exit and can-exit methods into a CharacterState.
 */
namespace Undying
{
    public class GeneralState : CharacterStateBehaviourBase<CharacterState>
    {
        protected override CharacterState CreateState() =>
            new CharacterState(OnEnter, OnLogic, OnExit, CanExit, NeedExitTime);
    }
}
