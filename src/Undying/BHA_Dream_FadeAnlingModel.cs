/*
 * A behavior-tree action that calls Vanish on the serialized model setting once, at task start,
 * and reports success on each update after that.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHA_Dream_FadeAnlingModel : Action
    {
        [SerializeField]
        Dream_ModelAnlingSetting _anlingModel;

        TaskStatus result;

        public override void OnStart()
        {
            result = TaskStatus.Running;

            _anlingModel.Vanish();

           result = TaskStatus.Success; 
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }


    }
}
