/*
 * Runs the normal state for the controlled character. Movement commands are always accepted; they
 * set the animator speed multiplier for walk, run or flash and cross-fade to the movement blend if
 * it is not already playing. Each update switches a run index between 0 and 1 on configured timers
 * and eases the animator's run and idle indices toward it. It also sets a low-attribute flag from
 * the main player. Exit puts both indices back to 0.
 */
using SF;
using UnityEngine;
using Undying.AI;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class State_Normal : State_ControlBase
    {
        [SerializeField] private MotherPerformStateConfig motherPerformStateConfig;


        private STimer timer_runIndex = new STimer();
        private float targetRunIndex;
        private float tempRunIndex;

        /// <summary>
        /// Walk and run speeds come from the config; idle and flash use 1. The cross-fade is
        /// skipped when _currAnima already names the movement blend.
        /// </summary>
        protected override int CanInputMovement(int cmd)
        {
            switch (cmd)
            {
                case (int)CharacterAnimCmd.Idle:
                    user.AnimatorProxy.animator.SetFloat(keyPara_multi, 1);
                    break;
                case (int)CharacterAnimCmd.WalkTowards:
                    user.AnimatorProxy.animator.SetFloat(keyPara_multi, motherPerformStateConfig.animSpeed_normal_walk);
                    if (_currAnima != animName_movement)
                    {
                        _currAnima = animName_movement;
                        AnimaController.CrossFade(animName_movement, 0.3f);
                    }

                    break;
                case (int)CharacterAnimCmd.RunTowards:
                    user.AnimatorProxy.animator.SetFloat(keyPara_multi, motherPerformStateConfig.animSpeed_normal_run);
                    if (_currAnima != animName_movement)
                    {
                        _currAnima = animName_movement;
                        AnimaController.CrossFade(animName_movement, 0.3f);
                    }

                    break;
                case (int)CharacterAnimCmd.FlashingTowards:
                    user.AnimatorProxy.animator.SetFloat(keyPara_multi, 1);
                    if (_currAnima != animName_movement)
                    {
                        _currAnima = animName_movement;
                        AnimaController.CrossFade(animName_movement, 0.3f);
                    }
                    
                    break;
                default:
                    break;
            }

            return 1;
        }

        protected override void OnEnterSetting()
        {
            var targetMulti = 1.0f;
            temp_movementMulti = targetMulti;

            perfermanceState = PerfermanceState.None;
            // The first switch, from index 0 to 1, happens after timer_Run1ToRun2.
            timer_runIndex.Restart(motherPerformStateConfig.timer_Run1ToRun2);
            tempRunIndex = targetRunIndex = 0;
        }

        protected override void OnUpdateMovementAnimation()
        {
            if (timer_runIndex.OverTime())
            {
                // Each expiry flips the target: after moving to 1 the next wait is
                // timer_Run2ToRun1, and after moving to 0 it is timer_Run1ToRun2.
                var wasRunIndexZero = targetRunIndex == 0;
                targetRunIndex = wasRunIndexZero ? 1 : 0;
                var time = wasRunIndexZero
                    ? motherPerformStateConfig.timer_Run2ToRun1
                    : motherPerformStateConfig.timer_Run1ToRun2;
                timer_runIndex.Restart(time);
            }

            // Moves at most speed_crossFadeIndex per second; for example, at 2 per second it takes
            // 0.5 s to go from 0 to 1. The same value drives both run and idle indices.
            tempRunIndex = Mathf.MoveTowards(tempRunIndex, targetRunIndex,
                Time.deltaTime * motherPerformStateConfig.speed_crossFadeIndex);
            user.AnimatorProxy.animator.SetFloat(keyPara_runIndex, tempRunIndex);
            user.AnimatorProxy.animator.SetFloat(keyPara_idleIndex, tempRunIndex);

            // Without a main player, the low-attribute parameter keeps its last value.
            if (CharacterService.GetMainPlayer() != null)
            {
                if (CharacterService.MainPlayerIsLowAttribute)
                {
                    user.AnimatorProxy.animator.SetFloat(keyPara_lowAttIndex, 1);
                }
                else
                    user.AnimatorProxy.animator.SetFloat(keyPara_lowAttIndex, 0);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            // Writing zero on exit leaves the animator on the first variant for whichever state
            // comes next.
            tempRunIndex = targetRunIndex = 0;
            user.AnimatorProxy.animator.SetFloat(keyPara_runIndex, tempRunIndex);
            user.AnimatorProxy.animator.SetFloat(keyPara_idleIndex, tempRunIndex);
        }
    }
}
