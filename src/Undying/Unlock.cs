/*
 * Unlocks the Lock component on a shared target object. The component is fetched at start; if the
 * target has none, the task fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    public class Unlock : Action
    {
        public SharedGameObject targetLock;
        private Lock _lock;
        public override void OnStart()
        {
            _lock = targetLock.Value.GetComponent<Lock>();
        }

        public override TaskStatus OnUpdate()
        {
            if(_lock == null)
            {
                return TaskStatus.Failure;
            }

            _lock.Unlock();

            return TaskStatus.Success;
        }
    }
}
