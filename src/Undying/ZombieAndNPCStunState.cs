/*
 * Freezes a stunned character: on entry it sets the character's leg control weight to zero and
 * plays its stop clip, after Init has supplied the character.
 */
using SF;
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class ZombieAndNPCStunState : GeneralState
    {
        private LegacyZombieAndNPCCharacter _character;

        public void Init(LegacyZombieAndNPCCharacter character)
        {
            _character = character;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            // disable control leg

            _character.legControl.SetWeight(0f);
            _character.AnimatorProxy.Play(_character.GetAnimName("stop"));
        }
    }
}
