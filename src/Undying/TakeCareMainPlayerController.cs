/*
 * Implements IMainPlayer for a main character chosen by a serialized member type. Buff, attribute
 * and food queries go to AnlingService or CodyService. Equipment lookups go to the matching world
 * character. Item receipt and endurance costs use the common inventory and fire SEventManager
 * events after a change. Commands are tracked as a single current command, which each accepted
 * push replaces. Many interface members return fixed values or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cinemachine;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using SF;
using DG.Tweening;
using Undying.GameCharacter.Buff;
using Undying.GameData;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Plants;
using Undying.Service;
using Undying.World;
using Yarn.Unity;
using UDebug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;
using Undying.UI;
using FMODUnity;
using FMOD.Studio;

#pragma warning disable 1998

namespace Undying
{
    public sealed class TakeCareMainPlayerController : MonoBehaviour, IMainPlayer
    {
        /// <summary>
        /// Selects which character this controller stands for. Buff, attribute and food members
        /// check Anling and Cody explicitly.
        /// </summary>
        [SerializeField] private MemberType memberType;
        [SerializeField] private MainPlayerInteractionHandle interactionHandle;
        /// <summary>
        /// Options come from the serialized handle. This player is passed as the actor, while the
        /// additional-options call receives only the target.
        /// </summary>
        public IEnumerable<InteractOptionInstance> GetInteractOptions(IInteractTarget interactTarget)
        {
            return interactionHandle.GetInteractOptions(this, interactTarget);
        }

        public IEnumerable<InteractOptionInstance> GetAdditionalInteractOptions(IInteractTarget interactTarget)
        {
            return interactionHandle.GetAdditionalInteractOptions(interactTarget);
        }

        /// <summary>
        /// These getter-only auto-properties are never assigned in this class, so they keep their
        /// defaults, such as false, 0 or null.
        /// </summary>
        public bool IsTrapped { get; }
        public bool IsDying { get; }
        public float DyingProgress { get; }

        public Vector3 Position
        {
            get => transform.position;
            set => SetPosition(value);
        }

        public void SetPosition(Vector3 targetPos)
        {
            throw new NotImplementedException();
        }

        public void Move(Vector3 offset)
        {
            throw new NotImplementedException();
        }

        public CharacterType CharacterType => CharacterType.MainPerson;
        public bool IsWeak => false;

        public Vector3 Velocity
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsIdle { get; }
        public bool IsRunning { get; }
        public bool IsCrafting { get; }
        public bool InDanger { get; }
        /// <summary>
        /// The hand position is the root position, with no offset.
        /// </summary>
        public Vector3 HandPosition => transform.position;
        public bool IsStinky { get; }
        public bool IsPoisoned { get; }
        public GameObject LastAttacker { get; }
        public bool LockHP { get; set; }

        public void UnEquip(EquipmentSlotType slot)
        {
        }


        public void UnEquip(ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Registration with CharacterService follows the enable state: the controller is added on
        /// enable and removed on disable.
        /// </summary>
        void OnEnable()
        {
            CharacterService.AddPlayer(this);
        }

        void OnDisable()
        {
            CharacterService.RemovePlayer(this);
        }

        public void AddBuff(ICharacterBuff buff)
        {
        }

        public ICharacterBuff GetBuff(string buffId)
        {
            // Only Anling has buffs here; every other member type gets null.
            if (memberType == MemberType.Anling)
            {
                return AnlingService.GetBuff(buffId);
            }

            return null;
        }

        public void RemoveBuff(string buffId)
        {
            throw new NotImplementedException();
        }

        public float GetAttributeValue(string attributeId)
        {
            // Reads from the service for the member type; any other member type reads 0.
            if (memberType == MemberType.Anling)
            {
                return AnlingService.GetAttributeValue(attributeId);
            }

            if (memberType == MemberType.Cody)
            {
                return CodyService.GetAttributeValue(attributeId);
            }

            return 0;
        }

        public int GetCanReceiveCount(string itemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses activeSelf, so a controller under an inactive parent still reports itself as
        /// active.
        /// </summary>
        public bool IsActive => gameObject.activeSelf;

        public MemberType GetMemberType()
        {
            return memberType;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public float ChargeProgress { get; }
        /// <summary>
        /// Only PushCommand and CancelCurrentCommand change this value.
        /// </summary>
        public ICharacterCommand CurrentCommand { get; private set; }

        public bool HasInteractAbility()
        {
            // True when there is no current command or the current one is not running.
            return CurrentCommand is not { Running: true };
        }

        public bool IsAttacking()
        {
            return false;
        }

        public UniTask MoveTo(Vector3 targetPos, float moveSpeed, float stopDistance, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public void OnDamage(IAttackDamage attackDamage)
        {
            throw new NotImplementedException();
        }

        public GameObject Entity => gameObject;

        public bool TryEquip(ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public void SetAttributeValue(string attributeId, float value)
        {
            // Writes go to the service for the member type; any other member type causes no write.
            if (memberType == MemberType.Anling)
            {
                AnlingService.SetAttributeValue(attributeId, value);
            }
            else if (memberType == MemberType.Cody)
            {
                CodyService.SetAttributeValue(attributeId, value);
            }
        }

        public bool TryProvideItem(string itemId, int count, out Item.ItemInfo result)
        {
            // Always fails and returns ItemInfo.Null, so this player never provides items.
            result = Item.ItemInfo.Null;
            return false;
        }

        public bool TryReceiveItem(Item.ItemInfo itemInfo, out ItemReference[] itemRef)
        {
            // Items go to InventoryService.CommonInventory. Bag_Change fires only when the
            // inventory accepts them.
            if (InventoryService.CommonInventory.TryReceiveItem(itemInfo, out itemRef))
            {
                SEventManager.Instance.TriggerEvent("Bag_Change");
                return true;
            }
            return false;
        }

        public void ReceiveItemAsMuchAsPossible(Item.ItemInfo item, out Item.ItemInfo restItem)
        {
            throw new NotImplementedException();
        }


        public ItemReference GetEquipment(EquipmentSlotType slotType)
        {
            // Equipment comes from the world character for the member type and is wrapped, by its
            // Guid, as a reference into the common inventory. An empty slot gives
            // ItemReference.Null.
            var equipment = Character.GetEquipment(slotType);
            if (equipment == null)
            {
                return ItemReference.Null;
            }

            var itemRef = ItemReference.CreateItemReference(InventoryService.CommonInventory, equipment.Guid);
            return itemRef;
        }

        public bool CheckItemIsEquipped(ItemReference itemRef)
        {
            // Delegates to the world character chosen by the member type.
            return Character.CheckItemIsEquipped(itemRef);
        }

        public void RotateTo(Vector3 pos)
        {
            throw new NotImplementedException();
        }

        public void Destroy()
        {
            throw new NotImplementedException();
        }

        public bool HasBuff(string buffId)
        {
            // Mirrors GetBuff: true only for Anling, and only when the service finds the buff.
            return memberType == MemberType.Anling && AnlingService.GetBuff(buffId) != null;
        }

        public ICharacterBuff[] GetAllBuffs()
        {
            throw new NotImplementedException();
        }

        public bool CheckCanArrive(Vector3 pos)
        {
            throw new NotImplementedException();
        }

        public bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public bool FindToolWithGroupId(string groupId, float endurance, out ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public bool TryCostEndurance(string itemId, float endurance)
        {
            var equipment = GetEquipment(EquipmentSlotType.BreakTool);
            // The equipped break tool pays first if it is the requested item and holds enough
            // endurance; this path fires no Refresh_Status event.
            if (equipment.ItemId == itemId && equipment.Endurance >= endurance)
            {
                equipment.ChangeEndurance(-endurance);
                return true;
            }
            // Otherwise the common inventory is queried for items with this id and at least the
            // required endurance. If the inventory is null, the whole chain yields null and the
            // method returns false.
            var enduranceItemList = InventoryService.CommonInventory?
                                                    .BeginQuery()
                                                    .Where(x => x.GetItemId() == itemId && x.Item.endurance>=endurance)
                                                    .EndQuery();
            if (enduranceItemList != null && enduranceItemList.Any())
            {
                // Sorting ascending makes the item with the lowest remaining endurance pay. For
                // example, when costing 5 with items at 3, 8 and 20, the 3 is filtered out and the
                // 8 pays, dropping to 3.
                enduranceItemList.Sort((x, y) => x.Endurance.CompareTo(y.Endurance));
                enduranceItemList[0].ChangeEndurance(-endurance);
                SEventManager.Instance.TriggerEvent("Refresh_Status");
                return true;
            }

            return false;
        }

        public bool CommandMode { get; }

        public Vector3 CommandDestination { get; set; }

        public float CommandMoveSpeed
        {
            // Fixed at 3; assignments are ignored.
            get => 3f;
            set { }
        }

        public void EnterCommandMode()
        {
            throw new NotImplementedException();
        }

        public void ExitCommandMode()
        {
            throw new NotImplementedException();
        }

        public UniTask RotateAlignAsync(Vector3 direction, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Transform GetEnemyTarget()
        {
            throw new NotImplementedException();
        }

        public void Deactivate()
        {
            // Only the first child skinned mesh renderer is toggled. The object stays active, so
            // IsActive does not change.
            GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
        }

        public void Activate()
        {
            GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
        }

        public void AddSlot(int count)
        {
            throw new NotImplementedException();
        }

        public void AddAttributeValue(string attributeId, float deltaValue,
            AttributeChangeType attributeChangeType = AttributeChangeType.None, string detail = null)
        {
        }

        public void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public void TakeItemFromMailbox(object twitchDropData, ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starts true and is never set again in this class.
        /// </summary>
        public bool CanCreateSound { get; private set; } = true;

        public (CraftResult, string) Craft(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount,
            bool ignoreAbility)
        {
            throw new NotImplementedException();
        }

        public void CraftTogether(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount)
        {
            throw new NotImplementedException();
        }

        public CraftResult UpgradeCraftPlatform(GameObject craftPlatformObj, bool mainUpgrade = true)
        {
            throw new NotImplementedException();
        }

        public bool UpgradeUpgradable(object upgradableObj)
        {
            throw new NotImplementedException();
        }

        public void PrepareBoat(GameObject boatPrepareObj)
        {
            throw new NotImplementedException();
        }

        public (CraftResult, string) Disassemble(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public (CraftResult, string) MendItem(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public (CraftResult, string) EnhanceItem(GameObject disassemblePlatformObj, ItemReference itemRef, string optionKey)
        {
            throw new NotImplementedException();
        }

        public void Plant(GameObject plantPlatform, string plantId)
        {
            throw new NotImplementedException();
        }

        public bool CanHelpPartner => false;
        public bool CheckCanPushCommand(ICharacterCommand command)
        {
            // A null command passes the check; only a command that is already running is rejected.
            if (command != null)
            {
                if (command.Running)
                {
                    return false;
                }
            }

            return true;
        }

        public void PushCommand(ICharacterCommand command)
        {
            // Throws when the pushed command is already running; the message includes the
            // command's string form.
            if (!CheckCanPushCommand(command))
            {
                throw new Exception("无法执行命令,CommandType:" + command);
            }

            // Any running command is cancelled before the new one is stored. A
            // CharacterCommandBase is then marked as accepted.
            CancelCurrentCommand();
            CurrentCommand = command;
            if (CurrentCommand is CharacterCommandBase characterCommandBase)
            {
                characterCommandBase.SetAccept();
            }
        }

        public void CancelCurrentCommand()
        {
            // Only a running command is cancelled. A CharacterCommandBase is marked aborted and
            // stays as CurrentCommand; any other command type is dropped by clearing
            // CurrentCommand.
            if (CurrentCommand is { Running: true })
            {
                if (CurrentCommand is CharacterCommandBase characterCommandBase)
                {
                    characterCommandBase.SetAborted();
                }
                else
                {
                    CurrentCommand = null;
                }
            }
        }

        public bool CanTeleport => true;

        public void HelpPartner()
        {
            throw new NotImplementedException();
        }


        public void PreChangeLevel()
        {
        }

        public void PostChangeLevel(bool isFromWorldMap)
        {
        }

        public bool TryEatFood(ItemReference itemRef)
        {
            return false;
        }

        public bool CheckCanEatFood(ItemReference itemRef)
        {
            return false;
        }

        public bool CheckCanEquipItem(ItemReference itemRef)
        {
            return false;
        }

        public bool CheckCanUnEquipItem(ItemReference itemRef)
        {
            return false;
        }

        public void OnAddBuff(ICharacterBuff buff)
        {
        }


        public Animator Animator { get; }
        public bool CanUseItem => true;
        public bool IsSneaking { get; }

        public void OnInteractOptionInteract(InteractOptionInstance option, CancellationTokenSource tokenSource)
        {
            // Runs the option's action on the option's own target and passes the caller's token
            // source through unchanged.
            option.Action.Invoke(option.Target, tokenSource);
        }

        public float GetInteractTargetFoundDistance()
        {
            // Interaction targets are searched within a fixed distance of 10 units.
            return 10f;
        }

        public bool TryReleaseCat(ItemReference itemRef)
        {
            return false;
        }

        public bool CanHoldHands => false;
        public bool CanStruggleFromCaught => false;

        public bool TryUsePlacementItem(ItemReference itemRef)
        {
            return false;
        }

        public bool MoveToward(Vector3 destination, float speed, float deltaTime, float stopDistance)
        {
            throw new NotImplementedException();
        }

        public bool CalculatePath(Vector3 destination, NavMeshPath path)
        {
            throw new NotImplementedException();
        }

        public void TryFogCough()
        {
            throw new NotImplementedException();
        }

        public bool IsStun => false;

        private GameCharacter.PlayerCharacter Character
        {
            get
            {
                // Anling maps to the world's anling, and every other member type maps to cody.
                if (memberType == MemberType.Anling)
                {
                    return GameWorldBase.Instance.anling;
                }
                else
                {
                    return GameWorldBase.Instance.cody;
                }
            }
        }

        public bool CheckOptionProvider(IInteractOptionProvider provider)
        {
            return true;
        }

        public bool InSneakHideArea()
        {
            return false;
        }

        public bool CanChangeEquipment => true;

        public void HpRestoreToFull()
        {
            // Takes the upper bound (y) of the Hp range as the full value. It writes that value
            // through SetAttributeValue, so it reaches the service for the member type.
            var maxValue = Character.GetAttributeRange("Hp").y;
            SetAttributeValue("Hp", maxValue);
        }

        public void RefreshHpRange()
        {
        }

        public void InvokeUseItemAnimation(string itemId)
        {
            throw new NotImplementedException();
        }

        public void SetSneakHideArea(bool inArea)
        {
        }

        public float GetActionSpeedRate()
        {
            // Neutral modifiers: an action speed rate of 1 and a movement adjustment of 0 percent.
            return 1;
        }

        public void PreSleep()
        {
        }

        public float GetMovementSpeedAdjustPercent()
        {
            return 0f;
        }

        public void RecoverHp(float value)
        {
        }

        public void CostHp(float value)
        {
        }

        public void Teleport(Vector3 position)
        {
        }

        public float GetFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            // Only Anling has a food-effect adjustment; Cody and every other member type get 0.
            if (memberType == MemberType.Anling)
            {
                return AnlingService.GetFoodEffectAdjustPercent(itemId, attributeId);
            }
            else if (memberType == MemberType.Cody)
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Dead is always false, so Destructed is always false too.
        /// </summary>
        public bool Destructed => Dead;   
        public float DestroyExp => 0;
        public bool CanBeAttackWhenDestructed => false;
        /// <summary>
        /// Hp truncates the attribute toward zero, so 42.9 becomes 42. HpUpperLimit stays fixed at
        /// 100, whatever the Hp range that HpRestoreToFull reads.
        /// </summary>
        public int Hp => (int)GetAttributeValue("Hp");
        public int HpUpperLimit => 100;
        public bool Dead => false;
        public bool IsSickness => false;

    }
}
