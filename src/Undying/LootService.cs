/*
 * Moves the player's matching items into an NPC. It scans the common inventory and skips three
 * fixed item ids. Items whose base type passes the flag filter have their whole stack taken out.
 * Every taken item is then given to the NPC.
 */
using System.Collections.Generic;
using System.Linq;
using Undying;
using Undying.Item;
using Undying.Service;

namespace Undying
{
	/// <summary>
	/// 搜刮Npc逻辑
	/// </summary>
	public static class LootService
	{
		/// <summary>
		/// 搜刮Npc角色逻辑
		/// </summary>
		public static void LootPlayerItem(BaseTypeWrapper typeFilter, NPCController npc)
		{
			// 扣除玩家需要的物品，
			List<ItemInfo> moveItems = new List<ItemInfo>();
			var slots = InventoryService.CommonInventory.GetAllSlotReference().ToArray();
			foreach (var item in slots)
			{
				var itemSlot = item.GetItemSlot();
				if (!itemSlot.IsEmpty())
				{
					var itemID = itemSlot.GetItemId();
					// 跳过玩家的水和空瓶
					if (itemID != "Item_Food_Water_Potable_T01" && itemID != "Item_Material_Water_Dirty_T01" && itemID != "Item_Material_EmptyBottle_T01")
					{
						var moveItemInfo = itemSlot.GetItem();
						var itemPrototype = ItemService.GetItemPrototypeByItemId(moveItemInfo.itemId);
						// A nonzero AND means the item's type flag is among the flags set in
						// typeFilter.
						if ((BaseTypeToWrapper(itemPrototype.BASETYPE) & typeFilter) != 0)
						{
							InventoryService.CommonInventory.TryProvideItemAtSlot(item, itemSlot.GetCount(), out var newItemInfo);
							moveItems.Add(newItemInfo);
						}
					}
				}
			}

			foreach (var item in moveItems)
			{
				npc.TryReceiveItem(item, out _);
			}
		}

		private static BaseTypeWrapper BaseTypeToWrapper(BaseType baseType)
		{
			// Converts by enum member name, so BaseTypeWrapper needs a member named like each
			// BaseType value; Enum.Parse throws for a missing name.
			return (BaseTypeWrapper)System.Enum.Parse(typeof(BaseTypeWrapper), baseType.ToString());
		}
	}
}
