/*
 * Offers the push option, on the shoot button, for pushable items and for NPCs carrying one.
 * OnInteract gets the item from either kind of target and gives up if the item cannot be caught.
 * Pushing starts only when the main player is the Anling controller; other characters get no
 * effect.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class PushInteract : InteractOptionProvider
    {
        public override string Description { get => LanguageService.GetTranslation("Interact_PushableActor"); }


        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractOptionButtonString.Shoot.ToString();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // An NPC counts only while its pushable-item field is set.
            if ((interactTarget is PushableItemBase) || (interactTarget is NPCControllerNormalAI normalAI && normalAI._hasPushableItem != null))
                return true;

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            //判定推動的目標對象類型
            PushableItemBase pushItem = null;

            if (interactTarget is PushableItemBase i)
            {
                pushItem = i;
            }
            else if (interactTarget is NPCControllerNormalAI normalAI && normalAI._hasPushableItem != null)
            {
                pushItem = normalAI._hasPushableItem;
            }

            if (pushItem == null)
                return;

            //取得主角
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

            //檢查是否可推動
            if (!pushItem.CanBeCatch())
                return;

            //安靈時進入推動狀態
            if (mainPlayer is AnlingMainCharacterController anlingController)
            {
                // Only this controller type enters the push state; for other main players the call
                // does nothing.
                anlingController.PushCar(pushItem);
            }

        }
    }
}
