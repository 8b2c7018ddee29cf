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
        ICharacterCommand CurrentCommand { get; }
        float GetAttributeValue(string attributeId);
        bool CheckCanPushCommand(ICharacterCommand command);
        void PushCommand(ICharacterCommand command);
        bool TryReceiveItem(ItemInfo item, out ItemReference[] itemRef);
        GameObject Entity { get; }
        void AddAttributeValue(string attributeId,float deltaValue, AttributeChangeType _attributeChangeType = AttributeChangeType.Default, string detail = null);
        float GetActionSpeedRate();
        bool IsSneaking { get; }
        ICharacterBuff GetBuff(string buffId);
        bool IsWeak { get; }
        bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef);
        bool IsDying { get; }
        void UnEquip(EquipmentSlotType slot);
        bool Dead { get; }
        Vector3 CommandDestination { get; set; }
        int Hp { get; }
        void CancelCurrentCommand();
        bool InDanger { get; }
        void RotateTo(Vector3 targetPosition);
        void SetPosition(Vector3 targetPos);
        void ExitCommandMode();
        bool FindToolWithGroupId(string groupId, float endurance, out ItemReference itemRef);
        ItemReference GetEquipment(EquipmentSlotType slotType);
        bool CheckItemIsEquipped(ItemReference itemRef);
        bool CanUseItem { get; }
        CatchContextBase CatchContext { get; }
        bool HasBuff(string buffId);
        void EnterCommandMode();
        bool TryEquip(ItemReference itemRef);
        bool IsSickness { get; }
        void AddBuff(ICharacterBuff buff);
        UniTask MoveTo(Vector3 targetPosition, float moveSpeed, float stopDistance, CancellationToken token);
        bool IsStun { get; }
        bool InSneakHideArea();
        bool TryUsePlacementItem(ItemReference itemRef);
        void PreChangeLevel();
        GameObject LastAttacker { get; }
        bool IsIdle { get; }
        bool CheckCanArrive(Vector3 pos);
        float CommandMoveSpeed { get; set; }
        int GetCanReceiveCount(string itemId);
        void ReceiveItemAsMuchAsPossible(ItemInfo item,out ItemInfo restItem);
        void SetAttributeValue(string attributeId, float value);
        bool CommandMode { get; }
        bool TryEatFood(ItemReference itemRef);
        bool CheckCanEatFood(ItemReference itemRef);
        ICharacterBuff[] GetAllBuffs();
        ICarrier RidingCarrier { get; }
        bool IsAttacking();
        bool CanChangeEquipment { get; }
        void RefreshHpRange();
        bool IsCrafting { get; }
        void RecoverHp(float deltaValue);
        bool LockHP { get; set; }
        void PreSleep();
        bool CanHoldHands { get; }
        void Teleport(Vector3 position);
        bool IsStinky { get; }
        bool IsPoisoned { get; }
        bool TryCostEndurance(string itemId,float endurance);
        void Deactivate();
        void Destroy();
        void Move(Vector3 offset);
        float GetMovementSpeedAdjustPercent();
        Transform GetEnemyTarget();
        Vector3 Velocity { get; }
        Vector3 HandPosition { get; }
        void OnDamage(IAttackDamage damage);
        bool CheckCanUnEquipItem(ItemReference itemRef);
        bool CheckCanEquipItem(ItemReference itemRef);
        bool CalculatePath(Vector3 destination, NavMeshPath path);
        void RemoveBuff(string buffId);
        void AddSlot(int count);
        SearchTargetUser GetSearchTargetUser();
        float DyingProgress { get; }
        bool CanCreateSound { get; }
        void InvokeUseItemAnimation(string itemId);
        void HpRestoreToFull();
        bool IsRunning { get; }
        void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef);
        void TakeItemFromMailbox(object dropData, ItemReference itemRef);
        void OnAddBuff(ICharacterBuff buff);
        bool TryProvideItem(string itemId, int count, out ItemInfo result);
    }
}
