/*
 * Recycles the toy robot's collected progress into scrap items. CheckInteract offers it only when
 * RobotToyHelper reports the robot collectable. OnInteract converts the collect count into scrap
 * stacks, sends them to the team inventory or drops them, and resets progress.
 */
using Undying.GameCharacter;
using Undying.Item;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RecycleFromToyRobotInteract : ItemInteractBase
    {

        public override (bool, string) CheckInteract(ItemReference itemRef)
        {
            if (itemRef.ItemId == "Item_Tools_Toy_Robot_T01" && RobotToyHelper.IsCollectable(itemRef.GetItemInfo()))
            {
                return (true, LanguageService.GetTranslation("UI/Inventory/Recycle"));
            }

            return (false, string.Empty);
        }

        public override (bool, bool) OnInteract(ItemReference itemRef)
        {
            ItemInfo itemInfo = itemRef.GetItemInfo();
            int collectCountValue = RobotToyHelper.GetCollectCount(itemInfo);
            if (collectCountValue >= 1)
            {
                // Scrap is created in chunks no larger than its stack size.
                int ConversionStackCount = ItemDataExtension.GetStackCount(ItemService.GetItemPrototypeByItemId("Item_Material_Scrap_T01"));
                while (collectCountValue > 0)
                {
                    // For example, a collect count of 25 with stack size 10 yields stacks of 10,
                    // 10 and 5.
                    int scrapCount = collectCountValue > ConversionStackCount ? ConversionStackCount : collectCountValue;
                    ItemInfo receiveItemInfo = ItemService.CreateItemInfo("Item_Material_Scrap_T01", scrapCount);
                    // Scrap that the team inventory cannot take is dropped within radius 1.0 of
                    // the main player.
                    if (!InventoryService.TryReceiveTeamItem(receiveItemInfo))
                    {
                        IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                        ItemService.DropItemAtCircleRandom(receiveItemInfo, mainPlayer.Position, 1.0f);
                    }
                    collectCountValue -= scrapCount;
                }
                RobotToyHelper.ResetCollectionProgress(itemInfo);
            }
            // The common inventory is marked dirty even when the collect count was below 1.
            InventoryService.CommonInventory.MarkDirty();
            return (true, false);
        }
    }
}
