/*
 * Lets the main player place the empty cat cage. CheckInteract offers it outside camera mode when
 * the main player exists, can use items, is not dying, and the item is the empty cage. OnInteract
 * first checks that a place-trap command could be pushed. It then checks CatService permission and
 * finally tries placement, reporting consumed only on success.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class PlaceEmptyCageInteract : ItemInteractBase
    {
        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            if (GameStateService.CurrentGameState == GameState.CAMERA) return (false, string.Empty);
            var mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer is null) return (false, string.Empty);
            if (!mainPlayer.CanUseItem) return (false, string.Empty);
            if (mainPlayer.IsDying) return (false, string.Empty);

            if (itemRef.ItemId == "Item_Event_CatCage_Empty_T01")
            {
                return (true, LanguageService.GetTranslation(mainPlayer.GetMemberType().ToString()) + " " +
                              LanguageService.GetTranslation("UI/Inventory/Use"));
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            // When the player is busy, a tip is shown and nothing is placed.
            if (CheckCantUseAndTip(mainPlayer, "PlaceTrapCommand"))
                return (false, false);

            var currentLevelId = LevelService.GetCurrentLevelId();
            // Without the required task, a tip is shown and the result is (false, false).
            if (!CatService.CanUseEmptyCatCage())
            {
                UIService.ShowHudTip(Language.GetTheTranslation("UI/CatCageCantUse_NeedTask"));
            }
            else
            {
                if (mainPlayer.TryUsePlacementItem(itemRef))
                {
                    return (true, true);
                }
            }

            return (false, false);
        }

        /// <summary>
        /// Tests whether the main player would accept a probe command of the given type. On
        /// refusal, it shows a busy tip chosen by member type and returns true. Member types other
        /// than Anling and Cody leave the key empty. Non-main players always return false.
        /// </summary>
        private static bool CheckCantUseAndTip(IPlayer player, string cmdType)
        {
            if (player is IMainPlayer mainPlayer)
            {
                if (!mainPlayer.CheckCanPushCommand(new InterruptableGeneralCommand(null, null) { CommandType = cmdType }))
                {
                    string key = string.Empty;
                    switch (player.GetMemberType())
                    {
                        case MemberType.Anling:
                            key = "UI_Inventory_BusyTip_Anling";
                            break;
                        case MemberType.Cody:
                            key = "UI_Inventory_BusyTip_Cody";
                            break;
                    }

                    HUD_Tip.Instance.Show(Language.GetTheTranslation(key));

                    return true;
                }
            }

            return false;
        }
    }
}
