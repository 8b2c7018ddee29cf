/*
 * Declares the controlled character on top of IPlayer and ICharacterInteractOptionProvider. It
 * covers commands through CheckCanPushCommand, PushCommand, CurrentCommand and
 * CancelCurrentCommand, and movement and turning. It also covers attributes, buffs and hit points,
 * and tool lookup and item exchange. The crafting, planting, boat and upgrading calls take the
 * platform's game object. Many of its members are also declared by IPartner, so code handling
 * either character can call them by the same names.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// The character the player controls: commands, interaction, tools and crafting.
    /// </summary>
    public interface IMainPlayer : Undying.GameCharacter.Player.IPlayer, ICharacterInteractOptionProvider
    {
        MemberType GetMemberType();
        bool CanHoldHands { get; }
        bool CheckCanPushCommand(ICharacterCommand command);
        void PushCommand(ICharacterCommand command);
        Vector3 Position { get; }
        float GetActionSpeedRate();
        void CancelCurrentCommand();
        Transform GetTransform();
        ICharacterBuff GetBuff(string buffId);
        /// <summary>
        /// Both tool lookups take an endurance value and hand the found tool back through itemRef,
        /// with the bool saying whether one was found.
        /// </summary>
        bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef);
        bool TryReceiveItem(ItemInfo item, out ItemReference[] itemRef);
        ICharacterCommand CurrentCommand { get; }
        /// <summary>
        /// With the defaults it moves at 3 and stops within 0.5 of targetPos. The default token,
        /// CancellationToken.None, never cancels the returned task.
        /// </summary>
        UniTask MoveTo(Vector3 targetPos, float moveSpeed = 3f, float stopDistance = 0.5f,
            CancellationToken cancellationToken = default);
        float GetAttributeValue(string attributeId);
        /// <summary>
        /// Unless a change type is given, the change is recorded as GM, while IPartner's version
        /// defaults to None. detail stays null unless passed.
        /// </summary>
        void AddAttributeValue(string attributeId, float deltaValue,
            AttributeChangeType _attributeChangeType = AttributeChangeType.GM, string detail = null);
        bool FindToolWithGroupId(string groupId, float endurance, out ItemReference itemRef);
        bool IsDying { get; }
        void RotateTo(Vector3 targetPosition);
        GameObject Entity { get; }
        bool InDanger { get; }
        /// <summary>
        /// mainUpgrade is true unless the caller passes false.
        /// </summary>
        CraftResult UpgradeCraftPlatform(GameObject craftPlatformObj, bool mainUpgrade = true);
        bool UpgradeUpgradable(object upgradableObj);
        bool CanUseItem { get; }
        void Activate();
        bool CheckOptionProvider(IInteractOptionProvider provider);
        UniTask RotateAlignAsync(Vector3 direction, CancellationToken token);
        bool TryUsePlacementItem(ItemReference itemRef);
        int GetCanReceiveCount(string itemId);
        void PrepareBoat(GameObject boatPlatformObj);
        bool TryProvideItem(string itemId, int count, out ItemInfo result);
        bool HasInteractAbility();
        void OnInteractOptionInteract(InteractOptionInstance option,
            CancellationTokenSource tokenSource);
        bool IsSneaking { get; }
        void SetPosition(Vector3 targetPos);
        bool HasBuff(string buffId);
        void Plant(GameObject plantPlatform, string plantId);
        bool IsWeak { get; }
        Vector3 Velocity { get; }
        void AddSlot(int count);
        float GetInteractTargetFoundDistance();
        bool TryReleaseCat(ItemReference itemRef);
        float ChargeProgress { get; }
        int Hp { get; }
        void PreChangeLevel();
        bool CanHelpPartner { get; }
        void HelpPartner();
        bool CanStruggleFromCaught { get; }
        void SetSneakHideArea(bool inArea);
        bool InSneakHideArea();
        void PreSleep();
        (CraftResult, string) Craft(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount, bool ignoreAbility);
        void CraftTogether(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount);
        (CraftResult, string) Disassemble(GameObject disassemblePlatformObj, ItemReference itemRef);
        (CraftResult, string) MendItem(GameObject disassemblePlatformObj, ItemReference itemRef);
        (CraftResult, string) EnhanceItem(GameObject disassemblePlatformObj, ItemReference itemRef, string optionKey);
        /// <summary>
        /// LockHP can be read and written, unlike Hp and Dead, which are read-only.
        /// </summary>
        bool LockHP { get; set; }
        bool Dead { get; }
    }
}
