/*
 * Moves a newly spawned enemy to its awake position and then hands it to its AI. On entry, it
 * reads speed, animation names and the target position from the controller's enemy generator,
 * plays the move animation and faces the target. After a one-second delay, OnStateUpdate slides
 * the parent transform toward the target and optionally plays an awake animation. Finally it
 * enables navigation, attack and search detection, the behaviour tree and the Normal effect state.
 */
using SF;
using UnityEngine;

namespace Undying.EnemyNS
{
    public class Enemy_State_Awaking : StateBaseEnemy
    {
        IEnemyGenerator iEnemyGen;
        Transform enemyBase;
        Vector3 targetPos;
        float moveSpeed;
        STimer delayTimer;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            
            var enemyController = user as EnemyController;
            if (enemyController != null)
                iEnemyGen = enemyController.Enemy.iEnemyGen;
            

            // The parent transform is moved and rotated, not the animated object itself.
            enemyBase = user.transform.parent;

            moveSpeed = iEnemyGen.GetSpeed_Move;
            user.AnimatorProxy.SetAnimPara("mm_multiFactor", iEnemyGen.GetAnimSpeed_Move);
            user.AnimatorProxy.Play(user.GetAnimName(iEnemyGen.GetAnimName_Move), 0f);

            targetPos = iEnemyGen.GetPos_AwakePos;

            delayTimer = new STimer(1f);
            delayTimer.Restart(1f);

            enemyBase.transform.LookAt(targetPos);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        bool _startAwake = false;
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Latches true once the timer has run out; nothing in this class sets it back to
            // false.
            if(delayTimer.overTime)
                _startAwake = true;

            if (!_startAwake)
                return;

            // Each frame moves at most moveSpeed * deltaTime, e.g. a speed of 2 at 0.02 s per
            // frame steps 0.04 units. Within 0.1 units, the position snaps to the target and the
            // awake phase begins.
            if (Vector3.Distance(enemyBase.position, targetPos) > 0.1f)
            {
                var newPos = Vector3.MoveTowards(enemyBase.position, targetPos, moveSpeed * Time.deltaTime);
                enemyBase.position = newPos;
                return;
            }
            else
            {
                enemyBase.position = targetPos;
            }

            // With no awake animation, the enemy activates as soon as it arrives, and this block
            // runs again on each frame it stays in the state.
            if (string.IsNullOrEmpty(iEnemyGen.GetAnimName_Awake))
            {
                var enemyController = user as EnemyController;
                enemyController.GetAgent.enabled = true;
                    
                user.AttackDetector.SetDetectorActive(true);
                enemyController.EnableBT();
                enemyController.GetSearchDetector.enabled = true;
                enemyController.GetEffectStateController.TryChangeState(EnemyState.Normal);
                return;
            }
            else
            {
                if (CurrentAnimationIsName(iEnemyGen.GetAnimName_Awake))
                {
                    // Waits until 98% of the awake clip has played before activating.
                    if (user.AnimatorProxy.GetAnimationNormalizedTime() > 0.98f)
                    {
                        var enemyController = user as EnemyController;
                        enemyController.GetAgent.enabled = true;
                    
                        user.AttackDetector.SetDetectorActive(true);
                        enemyController.EnableBT();
                        enemyController.GetSearchDetector.enabled = true;
                        enemyController.GetEffectStateController.TryChangeState(EnemyState.Normal);
                    }
                }
                else
                {
                    // Starts the awake clip at normal speed, resetting the multiplier that was set
                    // for the move clip.
                    user.AnimatorProxy.SetAnimPara("mm_multiFactor", 1f);
                    user.AnimatorProxy.Play(user.GetAnimName(iEnemyGen.GetAnimName_Awake), 0f);
                }
            }
        }

        public bool CurrentAnimationIsName(string name)
        {
            return user.AnimatorProxy.IsName(user.GetAnimName(name));
        }
    }
}
