/*
 * Bolt wait unit that opens the trade window of the given trade type for the NPCController under
 * the npc input, waits for Dialog_Trade to report a result, then copies the dialog's static
 * last-trade flag to IsLastTradeSuccess and fires exit.
 */
using System.Collections;
using Bolt;
using Ludiq;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class OpenTradeAndWaitResult : WaitUnit
    {
        [DoNotSerialize]
        public ValueInput npc;

        [DoNotSerialize]
        public ValueInput tradeType;
        
        [DoNotSerialize]
        public ValueOutput IsLastTradeSuccess;

        protected override void Definition()
        {
            base.Definition();
            npc = ValueInput<GameObject>(nameof(npc), null);
            tradeType = ValueInput<TradeType>(nameof(tradeType), default(TradeType));
            IsLastTradeSuccess = ValueOutput<bool>(nameof(IsLastTradeSuccess));
        }

        protected override IEnumerator Await(Flow flow)
        {
            NPCController npcCom = flow.GetValue<GameObject>(npc).GetComponentInChildren<NPCController>();
            UIService.OpenTradeWindow(flow.GetValue<TradeType>(tradeType), npcCom);

            Dialog_Trade ui = GameUI.GetDialog("Dialog_Trade").GetComponent<Dialog_Trade>();

            yield return ui.WaitResultCoroutine();
            // The flag is static on Dialog_Trade rather than held per dialog, so it is read right
            // after the wait and before exit.
            flow.SetValue(IsLastTradeSuccess, Dialog_Trade.IsLastTradeSuccess);
            yield return exit;
        }
    }
}
