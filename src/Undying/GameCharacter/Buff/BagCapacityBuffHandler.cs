/*
 * Keeps the inventory slot count in step with bag-capacity buffs: adding or removing an
 * IncreaseBagCapacityBuff or ReduceBagCapacityBuff asks InventoryService to recount slots, while
 * per-tick updates do nothing.
 */
using Undying.Service;
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(BagCapacityBuffHandler))]
    public class BagCapacityBuffHandler : BuffHandlerBase
    {
        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
        {
        }

        /// <summary>
        /// Any other buff type routed here is ignored on both add and remove.
        /// </summary>
        public override void OnAddBuff(IBuffOwner buffOwner, CharacterBuffBase buff)
        {
            if (buff is ReduceBagCapacityBuff || buff is IncreaseBagCapacityBuff)
            {
                InventoryService.RefreshInventorySlotCount();
            }
        }

        public override void OnRemoveBuff(IBuffOwner buffOwner, CharacterBuffBase buff)
        {
            if (buff is ReduceBagCapacityBuff || buff is IncreaseBagCapacityBuff)
            {
                InventoryService.RefreshInventorySlotCount();
            }
        }
    }
}
