/*
 * Shows a Yarn conversation and waits for it to close. OnStart waits until the game UI is ready
 * and no dialog is showing, picks the start node for the main player, then opens the conversation
 * and sets start. OnUpdate fails when no Yarn program was set. It returns Running until start is
 * set, then succeeds once the dialog is no longer shown.
 */
using System.Threading.Tasks;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;
using Task = System.Threading.Tasks.Task;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace Undying
{
    public class BHMA_YarnConversation : BHMA_Base
    {
        [SerializeField]
        private YarnProgram yarn;
        [SerializeField]
        private string startNode;
        [SerializeField]
        private string startNode_Cody;

        private bool start;
        private bool error;
        
        public override async void OnStart()
        {
            start = false;
            error = false;
            if (yarn == null)
            {
                error = true;
                return;
            }

            await GameUI.Instance.WaitUntilReady();

            // Keeps yielding while any dialog is showing, so this conversation does not open on
            // top of another.
            while (GameUI.Instance.Dialog.ShowingDialogCount > 0)
            {
                await Task.Yield();
            }

            string actualStartNode = startNode;
            if (WorldService.GetMainPlayerType() == MemberType.Cody)
            {
                // A Cody player uses startNode_Cody and falls back to startNode when that field is
                // empty.
                actualStartNode = string.IsNullOrEmpty(startNode_Cody) ? startNode : startNode_Cody;
            }
            
            GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(new object[] { yarn, actualStartNode });
            // start is set only after Show, so the IsShow check in OnUpdate cannot succeed before
            // the dialog has opened.
            start = true;
        }

        public override TaskStatus OnUpdate()
        {
            if (error)
            {
                return TaskStatus.Failure;
            }

            if (start && !GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"))
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }
}
