/*
 * Picks the "being cared for" animation by pressure: the care animation normally, and the hug
 * animation while CodyService reports pressure overload.
 */
using Undying.GameCharacter;
using UnityEngine;

namespace Undying
{
    public class CodyBeCareState : BeCareState
    {
        [SerializeField]
        private AnimationPlayer beCareAnimationPlayer;

        [SerializeField]
        private AnimationPlayer beHugAnimationPlayer;

        /// <summary>
        /// Read once on state entry, so a change in PressureOverload does not switch the animation
        /// mid-state.
        /// </summary>
        protected override AnimationPlayer SelectAnimationPlayer()
        {
            if (!CodyService.PressureOverload)
            {
                return beCareAnimationPlayer;
            }
            else
            {
                return beHugAnimationPlayer;
            }
        }
    }
}
