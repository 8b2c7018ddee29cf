/*
 * Carries one equipment change from acceptance to execution. OnAccept locks the target item if it
 * is valid, and CheckDoCondition refuses while the player cannot change equipment. Do then either
 * equips that item or, with no valid item, unequips a slot, while Cancel only releases the lock.
 * OnAccept should come before Do or Cancel, since both unlock the item they expect to be locked.
 */
using Undying.Service;
using Undying.GameCharacter.Player;
using Undying.Inventory;

namespace Undying
{
    /// <summary>
    /// 请求角色更换装备
    /// </summary>
    public class ChangeEquipmentRequest : IChangeEquipmentRequest
    {
        private readonly IPlayer _targetPlayer;
        /// <summary>
        /// 目标装备物品
        /// </summary>
        private ItemReference _targetEquipmentItem;
        /// <summary>
        /// 当前的装备栏位，如果传入当前的插槽类型，
        /// 则卸下该栏位的物品。
        /// 目标装备物品优先级高
        /// </summary>
        private EquipmentSlotType? _currentSlotType;

        public ChangeEquipmentRequest(
            IPlayer player,
            ItemReference itemRef,
            EquipmentSlotType? slotType)
        {
            _targetPlayer = player;
            _targetEquipmentItem = itemRef;
            _currentSlotType = slotType;
        }

        public void OnAccept()
        {
            // 由QT系统负责锁住物品直到被使用
            if (_targetEquipmentItem.IsValid())
            {
                _targetEquipmentItem.Lock();
            }
        }

        public bool CheckDoCondition()
        {
            //玩家在LockHandle下无法更换装备
            if (!_targetPlayer.CanChangeEquipment)
            {
                return false;
            }
            return true;
        }

        public void Do()
        {
            // 实际使用装备
            if (_targetEquipmentItem.IsValid())
            {
                // Drops the lock taken in OnAccept before equipping; it is released whatever
                // TryEquip returns.
                _targetEquipmentItem.Unlock();
                // 使用装备
                _targetPlayer.TryEquip(_targetEquipmentItem);
            }
            else
            {
                // A null slot type leaves None, and that is what UnEquip then receives.
                EquipmentSlotType stype = EquipmentSlotType.None;
                if (_currentSlotType is not null)
                {
                    // Each listed slot maps to itself; any value not listed here also leaves stype
                    // as None.
                    switch (_currentSlotType)
                    {
                        case EquipmentSlotType.HAND_LEFT:
                            stype = EquipmentSlotType.HAND_LEFT;
                            break;
                        case EquipmentSlotType.FEET:
                            stype = EquipmentSlotType.FEET;
                            break;
                        case EquipmentSlotType.BODY:
                            stype = EquipmentSlotType.BODY;
                            break;
                        case EquipmentSlotType.HEAD:
                            stype = EquipmentSlotType.HEAD;
                            break;
                        case EquipmentSlotType.None:
                            stype = EquipmentSlotType.None;
                            break;
                    }
                }
                _targetPlayer.UnEquip(stype);
            }

            // Logged after either branch, whether an item was equipped or a slot emptied.
            LogService.Log("更换装备请求生效");
        }

        public void Cancel()
        {
            // Only valid items were locked in OnAccept, so only those are unlocked.
            if (_targetEquipmentItem.IsValid())
            {
                _targetEquipmentItem.Unlock();
            }
        }
    }
}
