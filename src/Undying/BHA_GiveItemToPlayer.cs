/*
 * At task start, builds a fresh item from the configured item's id, count and endurance and opens
 * the Dialog_ItemGive dialog with it and chatId.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// 给予物品集合
    /// </summary>
    public class BHA_GiveItemToPlayer : BHMA_Base
    {
        public ItemInfo item;
        public string chatId;
        
        public override void OnStart()
        {
            // The local item shadows the field, hence this.item for the template.
            var item = ItemService.CreateItemInfo(this.item.itemId, this.item.count, this.item.endurance);
            var itemInfo = new Dialog_ItemGive.DataGiveItem(item, chatId);
            GameUI.Instance.Dialog.Show("Dialog_ItemGive").SendData(itemInfo);
        }
    }
}
