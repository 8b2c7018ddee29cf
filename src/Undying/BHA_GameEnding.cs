/*
 * A one-shot action that calls HideAll on the dialog manager, then shows the Screen_End dialog at
 * task start, and reports success on each update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHA_GameEnding : Action
    {
        TaskStatus result;

        public override void OnStart()
        {
            result = TaskStatus.Running;

            GameUI.Instance.Dialog.HideAll();
            GameUI.Instance.Dialog.Show("Screen_End").SendData();

           result = TaskStatus.Success; 
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }


    }
}
