/*
 * Action that tells the screen transition singleton to leave its dark state and succeeds on the
 * same tick.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
     [TaskCategory("Undying/UI")]
    public class ExitDark : Action
    {
        public override TaskStatus OnUpdate()
        {
            global::Screen_Transition.Instance.ExitDark();
            return TaskStatus.Success;
        }
    }
}
