/*
 * Hands the serialized beCareAnimationPlayer to the base BeCareState whenever it asks which
 * animation player to use.
 */
using UnityEngine;

namespace Undying
{
    public class AnlingBeCareState : BeCareState
    {
        [SerializeField]
        private AnimationPlayer beCareAnimationPlayer;

        protected override AnimationPlayer SelectAnimationPlayer()
        {
            return beCareAnimationPlayer;
        }
    }
}
