/*
 * Bolt wait unit that opens the Dialog_YarnConversation dialog, sends it the machine GameObject
 * input, and fires exit once the dialog is no longer shown.
 */
using System.Collections;
using Bolt;
using Ludiq;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class CustomConversation : WaitUnit
    {
        [DoNotSerialize]
        [PortLabel("machine")]
        public ValueInput machine { get; private set; }

        protected override void Definition()
        {
            base.Definition();
            machine = ValueInput<UnityEngine.GameObject>("machine", null);
        }

        protected override IEnumerator Await(Flow flow)
        {
            GameUI.Instance.Dialog.Show("Dialog_YarnConversation")
                .SendData(flow.GetValue<GameObject>(machine));

            // Polls once per frame, so exit waits for the dialog to close however it is closed.
            while (GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"))
            {
                yield return null;
            }
            
            yield return exit;
        }
    }
}
