/*
 * Declares the companion as both a rescue target and a player. It covers commands plus a command
 * mode with its own settable destination and move speed, and stepwise movement. It also covers
 * work info text, item and tool handling with endurance cost, buffs, and state flags such as
 * dying, stunned, sick, following, hiding or sitting on a sofa. Many members repeat IMainPlayer's,
 * so either character can be driven through the same names.
 */
using UnityEngine;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// The companion that follows the main character and works on its own.
    /// </summary>
    public interface IPartner : IRescueTarget, Undying.GameCharacter.Player.IPlayer
    {
        Vector3 Position { get; }
        bool CanHoldHands { get; }
        bool CheckCanPushCommand(ICharacterCommand command);
        void PushCommand(ICharacterCommand command);
        Transform GetTransform();
        MemberType GetMemberType();
        float GetActionSpeedRate();
        bool IsDying { get; }
        /// <summary>
        /// Takes a speed and the frame's deltaTime, so the caller advances the move one step per
        /// call.
        /// </summary>
        bool MoveToward(Vector3 destination, float speed, float deltaTime, float stopDistance);
        GameObject Entity { get; }
        bool InDanger { get; }
        void SetWorkInfo(string info);
        bool Dead { get; }
        bool TryReceiveItem(ItemInfo item, out ItemReference[] itemRef);
        bool IsHoldHands { get; }
        bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef);
        void ForceRePlan();
        bool IsSickness { get; }
        void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef);
        ICharacterCommand CurrentCommand { get; }
        void SetPosition(Vector3 targetPos);
        void RotateTo(Vector3 targetPos);
        string GetWorkInfo();
        bool IsStun { get; }
        /// <summary>
        /// Defaults to the None change type, where IMainPlayer's version defaults to GM.
        /// </summary>
        void AddAttributeValue(string attributeId, float deltaValue, AttributeChangeType attributeChangeType = AttributeChangeType.None, string detail = null);
        void ClearNeedHelp();
        float DyingProgress { get; }
        bool IsSneaking { get; }
        int GetCanReceiveCount(string itemId);
        void AfterSofaPlay(GameObject sofaGo);
        bool IsSitOnSofa { get; }
        bool IsFollow { get; }
        void PreSofaPlay();
        bool HasBuff(string buffId);
        void AddBuff(ICharacterBuff buff);
        bool CanBeCheck { get; }
        bool AllowMove { get; }
        Vector3 CommandDestination { get; set; }
        void EnterCommandMode();
        void ExitCommandMode();
        void PreChangeLevel();
        bool FindToolWithGroupId(string groupId, float endurance, out ItemReference itemRef);
        /// <summary>
        /// Reports by its bool whether endurance was taken from the tool with itemId.
        /// </summary>
        bool TryCostEndurance(string itemId, float endurance);
        bool IsAttacking();
        float CommandMoveSpeed { get; }
        bool CommandMode { get; }
        int Hp { get; }
        bool NeedHelp { get; }
        bool IsInHidePoint { get; }
        bool CheckCanArrive(Vector3 pos);
        bool IsIdle { get; }
        void Teleport(Vector3 position);
        void PreSleep();
        bool InSneakHideArea();
        bool LockHP { get; set; }
    }
}
