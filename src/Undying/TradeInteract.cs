/*
 * Offers a trade option for NPCs whose controller reports CanTrade. When chosen, it looks up the
 * NPC's scene proxy by NPC ID. If that proxy has no can't-trade line, the NPC looks at the main
 * player and a normal trade window opens. Otherwise the line is shown as a bubble over the NPC and
 * no window opens.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class TradeInteract : InteractOptionProvider
    {
        /// <summary>
        /// A fixed input action name, unlike the other options, which ask InteractService for the
        /// main player's button.
        /// </summary>
        protected override string ButtonString => "SecondAction";

        public override string Description => LanguageService.GetTranslation("Trade");

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            NPCController controller = interactTarget as NPCController;
            if (null != controller)
            {
                if (!controller.CanTrade)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            NPCController controller = interactTarget as NPCController;
            if (null != controller)
            {
                // A non-empty can't-trade line blocks trading even though CheckInteract already
                // passed on CanTrade.
                var cantTradeTalk = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(controller.NpcId)._cantTradeTalk;
                if (string.IsNullOrEmpty(cantTradeTalk))
                {
                    // The NPC is asked to face the player before the window opens.
                    controller.RequestLook(CharacterService.GetMainPlayer().Entity);
                    UIService.OpenTradeWindow(TradeType.Normal, controller);
                }
                else
                {
                    DialogueService.ShowDialogueBubble(controller.gameObject, cantTradeTalk, new Vector3(0, 0, 0), 3);
                }
                Debug.Log("Trade");
            }
        }
    }
}
