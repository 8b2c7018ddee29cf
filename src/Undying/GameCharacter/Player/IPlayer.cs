using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Item;

namespace Undying.GameCharacter.Player
{
    /// <summary>
    /// A character of the player's family (the main character or the partner): commands, attributes,
    /// buffs, equipment and inventory, movement.
    /// </summary>
    public interface IPlayer
    {
        MemberType GetMemberType();
        Vector3 Position { get; }
        Transform GetTransform();
        float GetAttributeValue(string attributeId);
        bool TryReceiveItem(ItemInfo item, out ItemReference[] itemRef);
        // Receives into the team inventory as much of item as fits; restItem is what is left over.
        void ReceiveItemAsMuchAsPossible(ItemInfo item, out ItemInfo restItem)
        {
            Undying.Service.InventoryService.CommonInventory.ReceiveItemAsMuchAsPossible(item, out restItem);
        }
        GameObject Entity { get; }
        Animator Animator { get; }
        void OnDamage(IAttackDamage attackDamage);
        void AddAttributeValue(string attributeId,float deltaValue, AttributeChangeType _attributeChangeType = AttributeChangeType.Default, string detail = null);
        float GetActionSpeedRate();
        bool IsSneaking { get; }
        ICharacterBuff GetBuff(string buffId);
        bool IsWeak { get; }
        bool IsDying { get; }
        void UnEquip(EquipmentSlotType slot);
        // Takes off the slot that holds itemRef; an item that is not equipped is left alone.
        void UnEquip(ItemReference itemRef)
        {
            foreach (EquipmentSlotType slot in System.Enum.GetValues(typeof(EquipmentSlotType)))
            {
                if (GetEquipment(slot) == itemRef)
                {
                    UnEquip(slot);
                    return;
                }
            }
        }
        bool Dead { get; }
        Vector3 CommandDestination { get; set; }
        int Hp { get; }
        bool InDanger { get; }
        void SetPosition(Vector3 targetPos);
        ItemReference GetEquipment(EquipmentSlotType slotType);
        bool CheckItemIsEquipped(ItemReference itemRef);
        bool CheckCanArrive(Vector3 pos);
        bool IsAttacking();
        bool CanUseItem { get; }
        bool HasBuff(string buffId);
        bool IsSickness { get; }
        void AddBuff(ICharacterBuff buff);
        bool IsStun { get; }
        bool InSneakHideArea();
        bool TryUsePlacementItem(ItemReference itemRef);
        void PreChangeLevel();
        void PostChangeLevel(bool isFromWorldMap);
        // A player that cannot aim (the sick partner) has no enemy target.
        Transform GetEnemyTarget() => null;
        GameObject LastAttacker { get; }
        bool IsIdle { get; }
        float CommandMoveSpeed { get; set; }
        int GetCanReceiveCount(string itemId);
        void SetAttributeValue(string attributeId, float value);
        bool CommandMode { get; }
        bool TryEatFood(ItemReference itemRef);
        bool CheckCanEatFood(ItemReference itemRef);
        ICharacterBuff[] GetAllBuffs();
        bool CanChangeEquipment { get; }
        void RefreshHpRange();
        bool IsCrafting { get; }
        void RecoverHp(float deltaValue);
        bool LockHP { get; set; }
        void PreSleep();
        bool IsStinky { get; }
        bool IsPoisoned { get; }
        void Deactivate();
        void Destroy();
        float GetMovementSpeedAdjustPercent();
        Vector3 HandPosition { get; }
        bool CheckCanUnEquipItem(ItemReference itemRef);
        bool CheckCanEquipItem(ItemReference itemRef);
        float DyingProgress { get; }
        bool CanCreateSound { get; }
        void InvokeUseItemAnimation(string itemId);
        void HpRestoreToFull();
        bool IsRunning { get; }
        void OnAddBuff(ICharacterBuff buff);
        bool TryProvideItem(string itemId, int count, out ItemInfo result);
        void EnterCommandMode();
        void ExitCommandMode();
        bool CanTeleport { get; }
        void Teleport(Vector3 position);
        bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef);
        bool TryEquip(ItemReference itemRef);
        bool CalculatePath(Vector3 destination, NavMeshPath path);
        void RotateTo(Vector3 targetPosition);
        void Move(Vector3 offset);
        void RemoveBuff(string buffId);
        void TryFogCough();
        void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef);
        void TakeItemFromMailbox(object dropData, ItemReference itemRef);
        void CancelCurrentCommand();
    }
}
