/*
 * Succeeds when the user's cool timer at _index is ready; a negative index fails without reading
 * any timer.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying;


namespace Undying {
    [TaskCategory("AI")]
    public class BHC_CheckCoolTimer : BHC_Base
    {
        public int _index;

        public override TaskStatus OnUpdate()
        {
            if (_index >= 0 && user.GetCoolTimer(_index).isReady)
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
