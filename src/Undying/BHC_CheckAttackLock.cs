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
            // An enemy without a delay group is never locked out of attacking.
            string lck = data.AttackDelayGroup;
            if (string.IsNullOrEmpty(lck))
                return TaskStatus.Success;
            
            // The first enemy to find the group free locks it for a random delay and attacks,
            // while the others in the group fail until the lock ends.
            if (!AttackLock.instance.IsLock(lck))
            {
                float t = Utils.GameUtils.RandomRange(data.AttackDelayTime);
                AttackLock.instance.Lock(lck, t);
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
