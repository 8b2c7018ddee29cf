/*
 * Compares the distance from the user to targetTrans with a threshold taken from enemy data. It
 * succeeds when the user is closer or, with _greater set, when it is not closer.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying {
    [TaskCategory("AI")]
    public class BHC_CheckDistance : BHC_Base
    {
        public SharedTransform targetTrans;

        public bool _greater;


        [SerializeField]
        private bool _useAttackRange = true;


        [SerializeField]
        private bool _useMinimumDistance = false;


        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            Transform target = targetTrans.Value;
            // A missing or inactive target counts as passing.
            if (target == null || !target.gameObject.activeSelf)
                return TaskStatus.Success;
            var dist = 0f;
            if (_useAttackRange)
                dist = user.GetEnemyData().AttackRange;
            // This is applied after the attack range, so with both flags on the minimum distance
            // wins; with neither flag, the threshold is 0.
            if (_useMinimumDistance)
                dist = user.GetEnemyData().DistanceCtrl.x;
            // Adds a 0.1 margin: AttackRange 2 gives 2.1, so a distance of 2.05 passes without
            // _greater and fails with it.
            if (SF.SUtils.GetDistance(target, user.transform) < dist + 0.1f)
            {
                if (!_greater)
                    return TaskStatus.Success;
            }
            else if (_greater)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
