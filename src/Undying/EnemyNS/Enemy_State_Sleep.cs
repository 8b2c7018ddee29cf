/*
 * Puts an enemy to sleep. On entry, it stops all locomotion, turns off attack and search
 * detection, the behaviour tree and the NavMesh agent, and plays the controller's sleep animation.
 * OnStateUpdate does nothing, so the enemy stays inert until the animator leaves this state.
 */
using SF;
using UnityEngine;

namespace Undying.EnemyNS
{
    public class Enemy_State_Sleep : StateBaseEnemy
    {
        string sleepAnimName;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The sleep animation name is read before base.OnStateEnter runs.
            var enemyController = user as EnemyController;
            if (enemyController != null)
            {
                sleepAnimName = enemyController.AnimNameSleep;
            }

            base.OnStateEnter(animator, stateInfo, layerIndex);
            user.Locomotion.StopDirectXZ();
            user.Locomotion.StopPathFind();

            user.AttackDetector.SetDetectorActive(false);
            // The behaviour tree is disabled only when the user is an NPCControllerNormalAI.
            NPCControllerNormalAI userNormalAI = (user as NPCControllerNormalAI);
            if (userNormalAI != null)
            {
                userNormalAI.DisableBT();
            }

            (user as EnemyController).GetSearchDetector.enabled = false;
            user.AnimatorProxy.Play(user.GetAnimName(sleepAnimName), 0f);
            user.Locomotion.navMeshAgent.enabled = false;
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
