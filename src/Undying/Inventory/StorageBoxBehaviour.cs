/*
 * Connects a scene object to its `HomeStorageBox` actor: it keeps the actor's slot list sized to
 * the upgrade level, decays edible items, controls fridge power, and passes most item calls
 * through to the actor or its slot list. `Bind` copies the inspector settings onto a loaded actor,
 * waits until the game has started, and then trims slots beyond what the current level allows.
 * `Upgrade` and `Downgrade` change `currentLevel` and store it in the blackboard under one key.
 * They also rebuild the materials returned on breaking and grow or trim the slot list using
 * `defaultSlotCount + level * extraSlotEachLv`. `ChangeBegin` and `Recover` take a snapshot of the
 * slot list and later restore it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;
using Undying.Actor;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;

namespace Undying.Inventory
{
    public class StorageBoxBehaviour : MonoActorBehaviour<HomeStorageBox>, IInteractTarget, IUpgradable, IToggleDevice,
        IStorageBox<HomeStorageBoxSlot>, IStudyTarget, IProgressReader
    {
        /// <summary>
        /// Blackboard key that holds the level after each upgrade or downgrade; `GetUpgradeDataId`
        /// also returns it.
        /// </summary>
        private const string BlackboardKey = "upgrade_storage_0";

        public float _Progress { get; set; }

        [SerializeField] private Transform anchor;
        [SerializeField] private Transform studyAnchor;
        [SerializeField] private GameObject models;
        [SerializeField] private StorageType storageType;
        [SerializeField] private string titleTerm;
        [FormerlySerializedAs("rateOfDecayInColdSlot")] [SerializeField] private float rateOfDecayWhenCooling;
        /// <summary>
        /// Kept on the actor, but `UpdateEndurance` uses a rate of 1 for slots that are not cooling
        /// rather than reading this field.
        /// </summary>
        [SerializeField] private float rateOfDecayWhenNotCooling = 1f;
        [FormerlySerializedAs("needPower")] [SerializeField] private bool isFridge;
        [SerializeField] private float powerCostPerHour = 1f;
        [SerializeField] private HomePowerSource homePowerSoruce;

        /// <summary>
        /// Slot count at level 0; each level adds `extraSlotEachLv`. With 32 and 12, level 2 gives
        /// 32 + 2 * 12 = 56 slots.
        /// </summary>
        [SerializeField] private int defaultSlotCount = 32;
        [SerializeField] private int extraSlotEachLv = 12;
        [SerializeField] private StorageBoxUpgradeData upgradeData;

        private HomeStorageBox storageBox;
        /// <summary>
        /// Snapshot taken by the parameterless `ChangeBegin` and restored by `Recover()`.
        /// </summary>
        private List<HomeStorageBoxSlot> savedSlots;

        #region Actor

        /// <summary>
        /// Runs `async void`, so the caller resumes at the first await. Everything before the wait
        /// loop takes effect at once, and the slot trim happens on a later frame.
        /// </summary>
        public override async void Bind(HomeStorageBox actor)
        {
            storageBox = actor;

            storageBox.isFridge = isFridge;
            // Recomputed on every bind, so changes to `isFridge` or `powerCostPerHour` in the
            // inspector also reach actors loaded from a save.
            storageBox.powerCostPerTick = GetPowerCostPerTick();

            storageBox.rateOfDecayWhenCooling = rateOfDecayWhenCooling;
            storageBox.rateOfDecayWhenNotCooling = rateOfDecayWhenNotCooling;

            // Falls back to the object's own position when no interaction anchor is assigned.
            storageBox.Position = Anchor != null ? Anchor.position : transform.position;
            storageBox.facilityNameTerm = FacilityNameTerm;

            // Goes through `GetCurrentLevel`, which also clamps the saved level into range before
            // anything else reads it.
            RefreshBreakReturnMaterials();

            TryChangeSlotCountDynamic();

            // Polls once per frame, through `Task.Yield`, until the game state is `Started`; only
            // then are surplus slots removed.
            while (GameStateService.CurrentGameState != GameState.Started)
            {
                await Task.Yield();
            }

            RemoveUselessSlots();
        }

        /// <summary>
        /// Builds a fresh level-0 actor with `defaultSlotCount` empty slots. They are cold slots
        /// only when the storage type is `Fridge`.
        /// </summary>
        public override HomeStorageBox Get_NewActor()
        {
            List<HomeStorageBoxSlot> slots = new List<HomeStorageBoxSlot>();
            for (int i = 0; i < defaultSlotCount; i++)
            {
                HomeStorageBoxSlot slot = new HomeStorageBoxSlot();
                slot.SetItem(ItemInfo.Null);
                slot.isColdSlot = storageType == StorageType.Fridge;
                slots.Add(slot);
            }

            var result = new HomeStorageBox()
            {
                ActorIdHash = GetActorId(), SerializeIdBytes = GetSerializedId(),
                slots = slots,
                isFridge = isFridge, isOn = isFridge,
                powerCostPerTick = GetPowerCostPerTick(),
                rateOfDecayWhenCooling = rateOfDecayWhenCooling,
                rateOfDecayWhenNotCooling = rateOfDecayWhenNotCooling
            };

            return result;
        }

        #endregion

        #region IItemSlotContainer

        public IItemSlot GetSlot(int index)
        {
            return storageBox.slots[index];
        }

        public HomeStorageBoxSlot GetSlotStrongType(int i)
        {
            return storageBox.slots[i];
        }

        /// <summary>
        /// Sets the item and then calls `MarkDirty`, so whoever checks `IsDirty` sees the change.
        /// </summary>
        public void SetSlotItem(ItemSlotReference slotReference, ItemInfo itemInfo)
        {
            GetSlot(slotReference.SlotIndex).SetItem(itemInfo);

            HomeStorageBoxSlot slot = storageBox.slots[slotReference.SlotIndex];
            slot.SetItem(itemInfo);
            storageBox.slots[slotReference.SlotIndex] = slot;
            MarkDirty();
        }
        #endregion

        #region IItemReceiver

        public ItemInfo GetItemInfo(ItemReference itemRef)
        {
            return storageBox.GetItemInfo(itemRef);
        }

        public ItemReference GetItemReference(Guid guid) => storageBox.GetItemReference(guid);

        #endregion

        #region IInventory

        /// <summary>
        /// Applies food decay only to non-empty slots that hold edible items. A slot decays at
        /// `rateOfDecayWhenCooling * globalRate` only when it is a cold slot and the box is
        /// `Cooling`; otherwise it decays at `globalRate`. For example, with a cooling rate of 0.2
        /// and a global rate of 2, a cooled slot decays at 0.4 and any other slot at 2.
        /// </summary>
        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
            for (int i = 0; i < storageBox.slots.Count; i++)
            {
                HomeStorageBoxSlot slot = storageBox.slots[i];
                if (slot.IsEmpty()) continue;
                if (slot.GetItem().GetPrototype().CheckExtType(ExtType.Edible))
                {
                    float rateOfDecay = Cooling && slot.IsColdSlot ? rateOfDecayWhenCooling : 1f;
                    slot.SetItem(
                        FreshnessService.UpdateFoodDecay(slot.GetItem(), timeStamp, rateOfDecay * globalRate));
                    storageBox.slots[i] = slot;
                }
            }
        }

        /// <summary>
        /// Compares each slot item's GUID as a string with `itemRef.Guid` and stops at the first
        /// match; with no match it returns false.
        /// </summary>
        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            bool result = false;
            for (int i = 0; i < storageBox.slots.Count; i++)
            {
                ItemInfo item = storageBox.slots[i].Item;
                if (item.serializableGuid.ToString() == itemRef.Guid)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        #endregion

        #region IItemProvider

        public int GetCanReceiveCount(string itemId)
        {
            return storageBox.slots.GetInsertIndexArray(itemId).Length;
        }

        public ItemInfo[] GetAllItem()
        {
            return storageBox.slots.Where(x => !x.IsEmpty()).Select(x => x.GetItem()).ToArray();
        }

        [Preserve]
        public bool TryProvidePeachWoodSword(out ItemInfo item)
        {
            return storageBox.TryProvidePeachWoodSword(out item);
        }

        public bool TryProvideItemAtSlot(ItemSlotReference slotRef, int count, out ItemInfo item)
        {
            return storageBox.TryProvideItemAtSlot(slotRef, count, out item);
        }

        public bool TryReceiveItemAt(ItemInfo item, int slotIndex, out ItemReference itemRef)
        {
            return storageBox.TryReceiveItemAt(item, slotIndex, out itemRef);
        }

        /// <summary>
        /// Reads the count from the shared common inventory, not from this box's slots.
        /// </summary>
        public int GetStackCount(string itemId)
        {
            return InventoryService.CommonInventory.GetStackCount(itemId);
        }

        public bool TryReceiveItem(ItemInfo itemInfo, out ItemReference[] result)
        {
            return storageBox.TryReceiveItem(itemInfo, out result);
        }

        #endregion

        #region ISlotContainer

        public int GetSlotCount()
        {
            return storageBox.slots.Count;
        }

        /// <summary>
        /// Counts the slots whose `IsLocked` is false.
        /// </summary>
        public int GetUnlockedSlotCount()
        {
            int result = 0;
            for (int i = 0; i < storageBox.slots.Count; i++)
            {
                if (storageBox.slots[i].IsLocked)
                {
                    continue;
                }

                result += 1;
            }

            return result;
        }

        public int GetCanProvideCount(string itemId)
        {
            return storageBox.slots.GetCanProvideCount(itemId);
        }

        public bool TryProvideItem(string itemId, int count, out ItemInfo item)
        {
            return storageBox.slots.TryProvideItem(itemId, count, out item);
        }

        #endregion

        #region SlotBackup

        /// <summary>
        /// Fills the caller's list with the current slots; when `data` is null it does nothing.
        /// </summary>
        public void ChangeBegin(List<HomeStorageBoxSlot> data)
        {
            data?.Clear();
            data?.AddRange(storageBox.slots);
        }

        public void ChangeBegin()
        {
            savedSlots = new List<HomeStorageBoxSlot>(storageBox.slots);
        }

        public void Recover(List<HomeStorageBoxSlot> data)
        {
            storageBox.slots = new List<HomeStorageBoxSlot>(data);
        }

        /// <summary>
        /// Relies on an earlier call to the parameterless `ChangeBegin`. While `savedSlots` is
        /// still null, the `List` constructor throws `ArgumentNullException`.
        /// </summary>
        public void Recover()
        {
            storageBox.slots = new List<HomeStorageBoxSlot>(savedSlots);
        }

        #endregion

        #region IInteractTarget

        public GameObject Entity => gameObject;
        public Transform Anchor => anchor;
        #endregion

        #region IUpgradable

        public string UpgradeWindowTitleTerm => "UI/Storagebox/UpdateBox";

        public string FixInteractId => "InteractData_Upgrade_Plat_StorageBox";
        public string UpgradeInteractId => FixInteractId;

        /// <summary>
        /// Clamps the stored level to the range 0 to `GetMaxLevel()` and writes the clamped value
        /// back to the actor, so reading the level can change it.
        /// </summary>
        public int GetCurrentLevel()
        {
            if (storageBox.currentLevel < 0)
            {
                storageBox.currentLevel = 0;
            }

            if (storageBox.currentLevel > GetMaxLevel())
            {
                storageBox.currentLevel = GetMaxLevel();
            }

            return storageBox.currentLevel;
        }

        /// <summary>
        /// Without upgrade data the maximum is 0, so `GetCurrentLevel` forces the level to 0. With
        /// upgrade data there is no cap.
        /// </summary>
        public int GetMaxLevel()
        {
            if (upgradeData != null)
            {
                return int.MaxValue;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Raises the level, records it, and appends empty slots up to the new count. For example,
        /// going from level 1 (44 slots) to level 2 adds indices 44 to 55. Every slot below the new
        /// count is then unlocked.
        /// </summary>
        public void Upgrade()
        {
            storageBox.currentLevel++;
            BlackboardService.SetInt(BlackboardKey, storageBox.currentLevel);

            RefreshBreakReturnMaterials();

            int oldCount = storageBox.slots.Count;
            int newCount = defaultSlotCount + storageBox.currentLevel * extraSlotEachLv;
            for (int i = oldCount; i < newCount; i++)
            {
                HomeStorageBoxSlot slot = new HomeStorageBoxSlot();
                slot.SetItem(ItemInfo.Null);
                slot.isColdSlot = storageType == StorageType.Fridge;
                storageBox.slots.Add(slot);
            }

            for (int s = 0; s < newCount; s++)
            {
                storageBox.slots[s].SetLock(false);
            }

            // Fires the platform event, then plays the upgrade effect when the model carries
            // `UpgradePlatform_Effect`; both steps need `models` to be assigned.
            if (models != null)
                EventService.Trigger("UpgradePlateform", GetPlatformId());


            if (models != null && models.TryGetComponent(out UpgradePlatform_Effect effect))
            {
                effect.StartUpgradeAnimation();
            }
        }
        public bool CanDowngrade => true;
        /// <summary>
        /// Does nothing at level 0. Otherwise it lowers the level, rebuilds the break-return
        /// materials, and trims the slots past the new count, handing their items back to the
        /// player.
        /// </summary>
        public void Downgrade()
        {
            int level = storageBox.currentLevel - 1;
            if (level < 0)
                return;
            storageBox.currentLevel = level;
            RefreshBreakReturnMaterials();
            RemoveUselessSlots();
            BlackboardService.SetInt(BlackboardKey, level);
        }

        public ItemMaterial[] GetDowngradeMaterials()
        {
            var currLevel = GetCurrentLevel();
            return upgradeData.GetDowngradeMaterials(currLevel).ToArray();
        }

        public string ActorName => GetDialogTitle();
        public bool GetUpgradeInteractNameTermByInteractId => true;
        public string UpgradeInteractNameTerm => "";

        public string GetUpgradeDataId()
        {
            return BlackboardKey;
        }

        public ItemMaterial[] GetUpgradeMaterials()
        {
            // Asks for the materials of the level being upgraded to, one above the current level.
            var nextLevel = GetCurrentLevel() + 1;
            return upgradeData.GetUpgradeMaterials(nextLevel);
        }

        public (string, string) GetUpgradeInfoText()
        {
            // Shows the next level number, returned together with the description element id.
            var value = string.Format("StorageBox_Level".GetTheTranslation(), GetCurrentLevel() + 1);
            string eleId = "StorageBox_Level_des";
            return (value, eleId);
        }

        public string GetTitleTerm()
        {
            return string.Format("StorageBox_Level".GetTheTranslation(), GetCurrentLevel() + 1);
        }

        public string GetPlatformId()
        {
            // Uses the current level, whereas `GetTitleTerm` uses the next one; at level 1 this
            // formats 1 and the title formats 2.
            return string.Format("StorageBox_Level".GetTheTranslation(), GetCurrentLevel());
        }

        public void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0)
        {
            if (play)
            {
                SoundService.PlaySFXInstance("StorageBox", "event:/SFX/AnlingCody/Crafting", pos, progress);
            }
            else
            {
                SoundService.DropSFXInstance("StorageBox", "event:/SFX/AnlingCody/Crafting");
            }
        }

        public bool Available => true;

        public float InteractDistance => 10.0f;
        public int Priority => 0;

        private string FacilityNameTerm => titleTerm;
        public string GetDialogTitle()
        {
            return FacilityNameTerm.GetTheTranslation();
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Always returns false with a null target.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        /// <summary>
        /// Uses the transform itself when no study anchor is set.
        /// </summary>
        public Transform StudyAnchor => studyAnchor ? studyAnchor : transform;
        public GameObject GameObject => gameObject;

        #endregion

        #region IStorageBoxControllerEntity

        public void CostPower(float power)
        {
            homePowerSoruce.CostPower(power);
        }

        public StorageType StorageType => storageType;

        public bool IsDirty => storageBox.IsDirty;

        public void ClearDirtyFlag()
        {
            storageBox.ClearDirtyFlag();
        }

        public void MarkDirty()
        {
            storageBox.MarkDirty();
        }

        /// <summary>
        /// Level number appended to the object name; "Box" at level 2 gives "Box2".
        /// </summary>
        public string StorageBoxId => name + storageBox.currentLevel;
        /// <summary>
        /// True only for a fridge that has power and is switched on; this is what enables the
        /// cooled decay rate.
        /// </summary>
        public bool Cooling => isFridge && HasPower && IsOn;
        public bool IsOn => storageBox.isOn;
        public bool HasPower => homePowerSoruce != null && homePowerSoruce.CanProvidePower;

        /// <summary>
        /// Refuses to switch on without power and instead shows a dialogue bubble from the main
        /// player's member. Switching off is always allowed.
        /// </summary>
        public void Toggle()
        {
            if (!storageBox.isOn && !HasPower)
            {
                DialogueService.ShowMemberDialogueBubble(
                    CharacterService.GetMainPlayer().GetMemberType(),
                    "没有电力"
                );
                return;
            }
            
            storageBox.isOn = !storageBox.isOn;
        }

        public string TurnOnInteractId => "InteractData_Common_TurnOn_Fridge";
        public string TurnOffInteractId => "InteractData_Common_TurnOff_Fridge";
        public bool CanToggle => isFridge;

        #endregion

        private void Start()
        {
            // Registered here and removed in `OnDestroy`, so a destroyed box no longer receives
            // "RefreshFacilities".
            EventService.Register("RefreshFacilities", OnRefreshFacilities);
        }

        private void OnDestroy()
        {
            EventService.UnRegister("RefreshFacilities", OnRefreshFacilities);
        }

        public IEnumerable<ItemSlotReference> GetAllSlotReference()
        {
            return storageBox.GetAllSlotReference();
        }

        /// <summary>
        /// Integer division gives the level that unlocks a slot beyond the default ones. With 32
        /// and 12, index 40 gives 1 + 8 / 12 = 1 and index 44 gives 1 + 12 / 12 = 2.
        /// </summary>
        public int GetSlotRequiredStorageLevel(int slotIndex)
        {
            return 1 + (slotIndex - defaultSlotCount) / extraSlotEachLv;
        }

        public void SortStorage()
        {
            storageBox.slots.PileItem(storageBox);
        }

        /// <summary>
        /// Zero for boxes that are not fridges; otherwise the hourly cost spread over 3600 ticks,
        /// so 1 per hour is about 0.000278 per tick.
        /// </summary>
        private float GetPowerCostPerTick()
        {
            if (!isFridge)
            {
                return 0.0f;
            }

            return powerCostPerHour / 3600.0f;
        }

        public bool IsEmpty()
        {
            return storageBox.IsEmpty();
        }

        private void TryChangeSlotCountDynamic()
        {
        }

        private void OnRefreshFacilities(object[] args)
        {
        }

        /// <summary>
        /// Sets what breaking the box returns, using the downgrade materials for the current level
        /// turned into item infos. It skips this entirely when there is no upgrade data.
        /// </summary>
        private void RefreshBreakReturnMaterials()
        {
            if (upgradeData == null)
                return;

            var currLevel = GetCurrentLevel();
            var breakReturnMaterials = upgradeData.GetDowngradeMaterials(currLevel).Select(x =>
                ItemService.CreateItemInfo(x.itemId, x.count)).ToArray();
            storageBox.returnMaterialsWhenBroken = breakReturnMaterials;
        }

        /// <summary>
        /// Walks from the last slot down to the required count and removes every slot beyond it. An
        /// item in a removed slot is cleared and returned to the main player before the slot goes.
        /// At level 1 with 56 slots, indices 55 to 44 are removed.
        /// </summary>
        private void RemoveUselessSlots()
        {
            int currentLevel = GetCurrentLevel();
            int requiredSlotCount = defaultSlotCount + currentLevel * extraSlotEachLv;

            for (int i = storageBox.slots.Count - 1; i >= requiredSlotCount; i--)
            {
                HomeStorageBoxSlot slot = storageBox.slots[i];
                if (!slot.IsEmpty())
                {
                    ItemInfo item = slot.Item;
                    slot.SetItem(ItemInfo.Null);
                    ItemService.ReturnItem(item, CharacterService.GetMainPlayer());
                }

                storageBox.slots.Remove(slot);
            }
        }
    }
}
