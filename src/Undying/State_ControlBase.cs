/*
 * Base animator state for the controlled character; it routes state commands and splits each
 * update into movement or scripted performance. OnActionTrans turns state commands into named
 * state changes and passes movement commands to CanInputMovement, which subclasses use to accept
 * or refuse them. On enter, a subclass's OnEnterSetting runs before the movement multiplier is
 * written to the animator. The movement blend is played only when no performance has started. Each
 * update then runs either the movement hooks or the performance hook, depending on
 * perfermanceState.
 */
using UnityEngine;
using Undying.AI;
using SF;

using Undying.Service;

namespace Undying
{
    public class State_ControlBase : AnlingStateBase
    {
        protected enum AnimState
        {
            Normal,
            Weak,
            Zombie
        }

        protected enum PerfermanceState
        {
            None,
            Playing
        }

        protected const string animName_movement = "mom_movement";
        protected string keyPara_movementSpeed = "mm_walkOrRun";
        protected string keyPara_multi = "mm_multiFactor";
        protected string keyPara_idleIndex = "mm_idleIndex";
        protected string keyPara_runIndex = "mm_runIndex";
        protected string keyPara_lowAttIndex = "mm_lowAttIndex";
        [Header("AnimationPara")]
        private float animPara_index_run = 0.0f;
        protected float temp_movementMulti = 1.0f;
        [Header("Perfermance")]
        protected PerfermanceState perfermanceState;

        /// <summary>
        /// Returns 1 after a state command, changing state only when not already in it; for
        /// example, EnterDyingState goes to Sickness. Unlisted commands return 0.
        /// </summary>
        public override int OnActionTrans(Animator animator, AnimatorStateInfo stateInfo, int input)
        {
            switch ((CharacterAnimCmd)input)
            {
                case CharacterAnimCmd.EnterMadstate:
                    if (!CheckStateName("Madness"))
                        changeState("Madness");
                    return 1;

                case CharacterAnimCmd.EnterWeakState:
                    if (!CheckStateName("Weak"))
                        changeState("Weak");
                    return 1;
                case CharacterAnimCmd.EnterDyingState:
                    if (!CheckStateName("Sickness"))
                        changeState("Sickness");
                    return 1;
                case CharacterAnimCmd.ExitState:
                    if (!CheckStateName("Normal"))
                        changeState("Normal");
                    return 1;

                case CharacterAnimCmd.WalkTowards:
                case CharacterAnimCmd.RunTowards:
                case CharacterAnimCmd.Idle:
                case CharacterAnimCmd.FlashingTowards:
                    return CanInputMovement(input);

            }
            return 0;
        }

        /// <summary>
        /// By default accepts every movement command; subclasses override it to refuse commands or
        /// to set animator values.
        /// </summary>
        protected virtual int CanInputMovement(int cmd)
        {
            return 1;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            // Must come before the SetFloat below, since subclasses set temp_movementMulti here
            // and may switch perfermanceState to Playing.
            OnEnterSetting();
            user.AnimatorProxy.animator.SetFloat(keyPara_multi, temp_movementMulti);

            switch (perfermanceState)
            {
                case PerfermanceState.None:
                    // When a performance is already playing, the movement blend is left alone so
                    // the performance animation keeps running.
                    PlayAnimationWithRawName(animName_movement, 0.3f);
                    break;
                case PerfermanceState.Playing:
                    break;
            }
        }

        protected virtual void OnEnterSetting()
        {
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);

            switch (perfermanceState)
            {
                case PerfermanceState.None:
                    OnUpdateMovement();
                    OnUpdateMovementAnimation();
                    break;
                case PerfermanceState.Playing:
                    OnUpdatePerfermance();
                    break;
            }
        }

        protected virtual void OnUpdateMovement()
        {
        }

        protected virtual void OnUpdateMovementAnimation()
        {
        }

        protected virtual void OnUpdatePerfermance()
        {
        }
    }
}
