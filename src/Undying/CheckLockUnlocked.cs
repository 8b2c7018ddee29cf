/*
 * Conditional that finds an ILock on the target object, or on its own object when no target is
 * set. It succeeds while the lock is unlocked and copies the lock's just-unlocked flag into a
 * shared bool.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Actor;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Undying/Lock")]
    public class CheckLockUnlocked : Conditional
    {
        public SharedGameObject targetLock;

        public SharedBool justUnlocked;

        private ILock _lock;
        
        public override void OnAwake()
        {
            if (targetLock.Value == null)
            {
                _lock = gameObject.GetComponent<ILock>();
            }
            else
            {
                _lock = targetLock.Value.GetComponent<ILock>();
            }
        }
        
        public override TaskStatus OnUpdate()
        {
            if (_lock == null)
            {
                return TaskStatus.Failure;
            }

            // justUnlocked is written only while the lock is unlocked; while it is locked the
            // shared bool keeps its last value.
            if (_lock.Unlocked)
            {
                justUnlocked.Value = _lock.GetJustUnlock();
            }

            if (!_lock.Unlocked)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
