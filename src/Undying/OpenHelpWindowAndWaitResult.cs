/*
 * Bolt unit with its own coroutine entry that opens the help window for an NPC, waits for the
 * Dialog_Help result, and branches: success after writing the NPC actor's helped wealth value to
 * helpedValue, fail otherwise.
 */
using System.Collections;
using Bolt;
using Ludiq;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class OpenHelpWindowAndWaitResult : Unit
    {
        [DoNotSerialize]
        public ControlInput enter { get; set; }

        [DoNotSerialize]
        public ControlOutput exit { get; set; }
        [DoNotSerialize]
        public ControlOutput success { get; set; }
        [DoNotSerialize]
        public ControlOutput fail { get; set; }
        
        [DoNotSerialize]
        public ValueOutput helpedValue { get; set; }
        
        [DoNotSerialize]
        public ValueInput npc { get; set; }
        [DoNotSerialize]
        public ValueInput type { get; set; }

        protected override void Definition()
        {
            enter = ControlInputCoroutine("enter", OpenAndWait);
            exit = ControlOutput("exit");
            success = ControlOutput("success");
            fail = ControlOutput("fail");
            helpedValue = ValueOutput<int>("helpedValue");
            npc = ValueInput<GameObject>(nameof(npc), null);
            type = ValueInput<string>(nameof(type), null);
        }

        private IEnumerator OpenAndWait(Flow flow)
        {
            GameObject npcObject = flow.GetValue(npc) as GameObject;
            NPCController npcCom = npcObject.GetComponentInChildren<NPCController>();
            
            string helpType = flow.GetValue(type) as string;
            // With no HelpData the window is not opened and only exit fires; exit fires on no
            // other path, so graphs must wire success and fail as well.
            if (npcCom.HelpData == null)
            {
                Debug.LogError($"{npcCom} HelpData is null",npcCom);
                yield return exit;
                
                yield break;
            }
            UIService.OpenHelpWindow(npcCom,helpType);
            // The dialog is looked up right after opening, with no per-frame wait.
            Dialog_Help ui = GameUI.GetDialog("Dialog_Help").GetComponent<Dialog_Help>();

            yield return ui.WaitResultCoroutine();

            // Any result other than true takes the fail branch, leaving helpedValue unset.
            if (ui.Result == true)
            {
                // Read only after the dialog returns, so helpedValue carries the actor's value at
                // that moment.
                flow.SetValue(helpedValue,npcCom.Actor._helpedWealthValue);
                yield return success;
            }
            else
            {
                yield return fail;
            }
        }
    }
}
