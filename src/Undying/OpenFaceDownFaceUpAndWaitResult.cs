/*
 * Bolt wait unit that opens the FaceDownFaceUp window for the NPCController found under the npc
 * input, waits for the dialog's result, and then fires cancel when there is no result or writes
 * the value to result and fires exit.
 */
using System.Collections;
using Bolt;
using Ludiq;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class OpenFaceDownFaceUpAndWaitResult : WaitUnit
    {
        [DoNotSerialize]
        public ValueInput npc;

        [DoNotSerialize]
        public ValueOutput result;

        [DoNotSerialize]
        public ControlOutput cancel{ get; set; }

        protected override void Definition()
        {
            base.Definition();
            npc = ValueInput<GameObject>(nameof(npc), null);
            result = ValueOutput<int>("result");
            cancel = ControlOutput("cancel");
        }

        protected override IEnumerator Await(Flow flow)
        {
            UIService.OpenFaceDownFaceUpWindow(flow.GetValue<GameObject>(npc).GetComponentInChildren<NPCController>());

            Dialog_FaceDownFaceUp faceDownFaceUp = null;
            // The lookup repeats every frame until GetDialog returns an object with
            // Dialog_FaceDownFaceUp; the loop has no timeout.
            while (faceDownFaceUp == null)
            {
                faceDownFaceUp = GameUI.GetDialog("Dialog_FaceDownFaceUp")?.GetComponent<Dialog_FaceDownFaceUp>();
                if (faceDownFaceUp != null)
                {
                    break;
                }
                yield return null;
            }

            yield return faceDownFaceUp.WaitResultCoroutine();

            // A null result means the player backed out: only cancel fires,
            // with result left unset.
            if (faceDownFaceUp.Result == null)
            {
                yield return cancel;
                yield break;
            }
            else
            {
                // Result is nullable, and its Value is the int written to the result port.
                flow.SetValue(result, faceDownFaceUp.Result.Value);
            }
            
            yield return exit;
        }
    }
}
