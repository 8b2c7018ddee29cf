/*
 * Spaces out attacks within a shared delay group. An enemy with no group always passes. The first
 * enemy to find its group unlocked locks it for a random time drawn from AttackDelayTime and
 * passes, and others fail while the lock holds.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using UnityEngine;

namespace Undying {
    [TaskCategory("AI")]
    public class BHC_CheckAttackLock : BHC_Base
    {
        
        public override TaskStatus OnUpdate()
        {
#pragma warning disable CS0618
            IEnemyRuntimeData data = user.GetEnemyData();
#pragma warning restore CS0618
            string delayGroup = data.AttackDelayGroup;
            if (string.IsNullOrEmpty(delayGroup))
                return TaskStatus.Success;
            
            if (!AttackLock.instance.IsLock(delayGroup))
            {
                float delayTime = Utils.GameUtils.RandomRange(data.AttackDelayTime);
                AttackLock.instance.Lock(delayGroup, delayTime);
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
