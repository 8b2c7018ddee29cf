/*
 * Succeeds while the game object's buff owner holds a ParalyzedBuff. The owner is looked up once
 * in OnAwake; the task fails without one, and whenever TryGetBuff finds no such buff.
 */
using Undying.Buff;
using Undying.GameCharacter.Buff;

namespace Undying
{
    public class CheckHasParalyzedBuff : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        private IBuffOwner _buffOwner;
        
        public override void OnAwake()
        {
            _buffOwner = gameObject.GetComponent<IBuffOwner>();
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            if (_buffOwner == null)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            if (!_buffOwner.TryGetBuff<ParalyzedBuff>(out IBuff buff))
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
