/*
 * Offers and performs the use action for a cat cage item. CheckInteract rejects the item during
 * photo capture, when there is no main player, when that player cannot use items or is dying, and
 * for every item id except the one cage id. For the cage it also tests whether the player could
 * take a trap-placing command and shows a busy tip if not. The label joins the translated member
 * name with the translated "Use". OnInteract checks that the current level allows the cage, then
 * asks the main player to release the cat.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class ReleaseCatInteract : ItemInteractBase
    {
        /// <summary>
        /// Returns whether the action is offered together with its label; the label is empty
        /// whenever the action is refused.
        /// </summary>
        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            if (GameStateService.CurrentGameState == GameState.CapturePhotos)
            {
                return (false, string.Empty);
            }

            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

            if (mainPlayer == null)
            {
                return (false, string.Empty);
            }
            if (mainPlayer.CanUseItem == false)
            {
                return (false, string.Empty);
            }

            if (mainPlayer.IsDying)
            {
                return (false, string.Empty);
            }

            if (itemRef.ItemId == "Item_Event_CatCage_T01")
            {
                // This check has a visible side effect: the busy tip is shown while the action is
                // only being checked.
                if (CheckCantUseAndTip(mainPlayer, "PlaceTrapCommand"))
                {
                    return (false, string.Empty);
                }

                string memberName = LanguageService.GetTranslation(mainPlayer.GetMemberType().ToString());
                string useText = LanguageService.GetTranslation("UI/Inventory/Use");
                return (true, $"{memberName} {useText}");
            }

            return (false, string.Empty);
        }

        /// <summary>
        /// 检查是否打断行动进行表演
        /// </summary>
        private static bool CheckCantUseAndTip(IPlayer player, string cmdType)
        {
            // Returns true, meaning "cannot use", only for a main player whose CheckCanPushCommand
            // rejects a probe command of type cmdType; any other player returns false. For members
            // other than the two listed, the tip id stays empty.
            if (player is IMainPlayer mainPlayer)
            {
                if (mainPlayer.CheckCanPushCommand(new InterruptableGeneralCommand(null, null) { CommandType = cmdType }) ==
                    false)
                {
                    var tipTextId = string.Empty;
                    switch (player.GetMemberType())
                    {
                        case MemberType.Anling:
                            tipTextId = "UI_Inventory_BusyTip_Anling";
                            break;
                        case MemberType.Cody:
                            tipTextId = "UI_Inventory_BusyTip_Cody";
                            break;
                    }

                    HUD_Tip.Instance.Show(Language.GetTheTranslation(tipTextId));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns (true, true) only when the release succeeds. A level that disallows the cage
        /// shows a tip and returns (false, false) without calling TryReleaseCat.
        /// </summary>
        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            if (CatService.CanUseFullCatCage(LevelService.GetCurrentLevelId()) == false)
            {
                UIService.ShowHudTip(Language.GetTheTranslation("UI/CatCageCantUse_WrongLocation"));
                return (false, false);
            }
            if (CharacterService.GetMainPlayer().TryReleaseCat(itemRef))
            {
                return (true, true);
            }
            return (false, false);
        }
    }
}
