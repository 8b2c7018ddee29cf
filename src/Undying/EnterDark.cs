/*
 * Action that tells the screen transition singleton to enter its dark state and succeeds on the
 * same tick.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;


namespace Undying
{
    [TaskCategory("Undying/UI")]
    public class EnterDark : Action
    {
        public override TaskStatus OnUpdate()
        {
            global::Screen_Transition.Instance.EnterDark();
            return TaskStatus.Success;
        }
    }
}
