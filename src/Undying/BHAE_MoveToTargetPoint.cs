/*
 * Walks the enemy along a navmesh path to its PickableItem, reissuing the path request and the
 * wander walk animation on every update until the body is within 0.5 units, then returns Success.
 * OnEnd stops every locomotion mode.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SF;
using Undying.GameCharacter.Enemy;
using Undying.AI;

namespace Undying
{

    public class BHAE_MoveToTargetPoint : BHA_Base
    {
        IEnemyController enemyCtrl;

        EnemyEffectStateController effectStateCtrl;

        public override void OnAwake()
        {
            // The user is cast to IEnemyController without a check, and OnUpdate reads
            // PickableItem from it each frame.
            enemyCtrl = user as IEnemyController;
            effectStateCtrl = enemyCtrl.GetEffectStateController as EnemyEffectStateController;
        }

        public override void OnEnd()
        {
            user.Locomotion.StopPathFind();
            user.Locomotion.StopMoveTo();
            user.Locomotion.StopDirectXZ();
            user.Locomotion.StopRotYTo();
        }

        public override TaskStatus OnUpdate()
        {
            var targetPos = enemyCtrl.PickableItem.transform.position;
            if (Vector3.Distance(targetPos, user.transform.position) > 0.5f)
            {
                StartMove(targetPos);
            }
            else
            {

                return TaskStatus.Success;
            }
            return TaskStatus.Running;
        }

        void StartMove(Vector3 targetPos)
        {
            // Move data index 0 feeds the path settings unscaled, with a stop distance of 0.
            var data = user.GetMoveData(0);
            user.Locomotion.SetPathFind(data.x, data.y, data.z, 0);
            user.Locomotion.StartPathFind(targetPos, true, null, -1f);

            // The animator speed multiplier is set to WanderWalkAnimSpeed on every call, even when
            // the walk state is already playing.
            user.AnimatorProxy.animator.SetFloat(VariableProp.mm_multiFactor, user.GetEnemyData().WanderWalkAnimSpeed);

            var animName = user.GetEnemyData().WanderWalkAnimId;
            if (user.AnimatorProxy.IsName(user.GetAnimName(animName)) == false)
            {
                user.AnimatorProxy.CrossFade(user.GetAnimName(animName), 0.1f);
            }
        }
    }

}
