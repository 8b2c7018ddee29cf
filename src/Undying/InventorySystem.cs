/*
 * Acts as the game's inventory and item backend. On load it plugs its private methods into static
 * delegate slots on InventoryService, ItemService, BagSaveService, AnlingService, CodyService and
 * UIService, so the rest of the game reaches this logic through those services. Most methods read
 * shared state on GameWorldBase.Instance: the common inventory, the two characters, and the
 * preferred-group and discovered-item dictionaries. They also read the item, group and food
 * databases assigned on the asset. OnLoad registers the delegates, OnStartRunning loads the icon
 * atlas synchronously and rebuilds the shared bag, OnFixedUpdate applies at most one pending
 * equipment change per step, and OnUnload cancels that request and releases the atlas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.U2D;
using System.Threading;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Item;
using Undying.World;
using UnityAtoms.BaseAtoms;
using Undying.Actor;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine.SceneManagement;
using SF;
using AttributeID = Undying.CharacterAttributes.AttributeId;

namespace Undying
{
    /// <summary>
    /// The asset is created from the editor menu, and its serialized references to databases, lists
    /// and the atlas are filled in there; the system lifecycle hooks below drive it at runtime.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/Inventory/InventorySystem")]
    public class InventorySystem : GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad to the loaded asset and stays null until then.
        /// </summary>
        public static InventorySystem Instance = null;

        /// <summary>
        /// Localization term queued as a tip when a symptom medicine would have nothing to act on.
        /// </summary>
        [SerializeField] private string medicineNoEffectTipTerm = "medicineNoEffectTipTerm";

        /// <summary>
        /// Stays false until OnStartRunning has loaded the atlas and handled inherited items.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Item ids treated as symptom medication by CheckIsSymptomMedication, which sends
        /// CheckFoodHaveEffect down its symptom branch instead of the attribute checks.
        /// </summary>
        [SerializeField] private ItemList medicineList;
        /// <summary>
        /// Item ids reported as decaying food by CheckIsDecayFood.
        /// </summary>
        [SerializeField] private ItemList decayFoodList;
        /// <summary>
        /// Slots added to Anling's bag for each buff whose id is IncreaseBagCapacityBuff; two such
        /// buffs add it twice.
        /// </summary>
        [SerializeField] private IntReference buffIncreaseSlotCount;
        /// <summary>
        /// Returned unchanged through InventoryService.GetIncreaseStackCountPercent; this class
        /// does not apply it itself.
        /// </summary>
        [SerializeField] private FloatReference increaseStackCountPercent;
        /// <summary>
        /// Extra Anling bag slots granted once the common inventory's level is 1 or higher; later
        /// levels add nothing more here.
        /// </summary>
        [SerializeField] private IntReference upgradeBagIncreaseBagSlotCount;
        /// <summary>
        /// Queried first by GetSkillLimitCraftItem; the medicine provider on the next line is asked
        /// only when this one gives no skill id.
        /// </summary>
        [SerializeField] private AbilityCraftOptionProvider abilityUnlockToolProvider;
        [SerializeField] private AbilityCraftOptionProvider abilityUnlockMedicineProvider;

        [SerializeField] private InventoryService inventoryService;

        [SerializeField] private DifficultySystem difficultySystem;
        [SerializeField] private ItemGroupDatabase itemGroupDatabase;
        [SerializeField] private FoodDatabase foodDatabase;
        [SerializeField] private ItemDatabase itemDatabase;
        /// <summary>
        /// Addressable sprite atlas: OnStartRunning loads it and waits, GetIcon and
        /// GetWaterGroupIcon read its Asset, and OnUnload releases it.
        /// </summary>
        [SerializeField] private AssetReference itemIconAtlas;

        /// <summary>
        /// Cache of sprites by atlas key, so repeated icon lookups skip SpriteAtlas.GetSprite; it
        /// is emptied on every load.
        /// </summary>
        private readonly Dictionary<string, Sprite> _IconMap = new();
        private readonly Dictionary<string, Sprite> _iconMap256px = new();

        /// <summary>
        /// Created in OnLoad, then cancelled and disposed in OnUnload.
        /// </summary>
        private CancellationTokenSource _tokenSource = null;

        /// <summary>
        /// The single pending equipment change. Adding a new request cancels any earlier one, and
        /// OnFixedUpdate runs it once its condition holds.
        /// </summary>
        private IChangeEquipmentRequest _request = null;

        /// <summary>
        /// Indexed by bag level: entry N holds the upgrade data for a bag at level N, and upgrading
        /// is possible while the level is below the array length.
        /// </summary>
        [SerializeField] InventoryUpgradeCell[] _upgradeCells;

        /// <summary>
        /// The declared order here starts with SpeedUp, while GetUpgradeInventoryTitle and
        /// GetUpgradeInventoryTitleTerm map index 0 to slot count and 2 to speed-up.
        /// </summary>
        public enum InventoryUpgradeType
        {
            BagUpgrade_SpeedUp,
            BagUpgrade_StackCount,
            BagUpgrade_SlotCount
        }

        /// <summary>
        /// Serializable so the upgrade table can be edited on the asset in the inspector.
        /// </summary>
        [Serializable]
        public struct InventoryUpgradeCell
        {
            public InventoryUpgradeType _type;
            public InventoryUpgradeData _upgradeData;
        }

        // Unity生命周期方法
        protected override void OnLoad()
        {
            Instance = this;
            Initialized = false;
            // After this call the services' delegates point at this instance's methods; callers
            // outside reach them only that way.
            RegisterServiceImpl();
            // Created fresh on each load, since OnUnload disposes the previous one.
            _tokenSource = new CancellationTokenSource();

            // Emptied on every load so sprites cached from an earlier atlas handle are not reused.
            _IconMap.Clear();
            _iconMap256px.Clear();
        }

        protected override void OnMonoStart()
        {
        }

        protected override void OnStartRunning()
        {
            // wait for icon atlas loading
            var atlas = itemIconAtlas.LoadAssetAsync<SpriteAtlas>();
            // Blocks until the atlas is ready, because GetIcon and GetWaterGroupIcon read
            // itemIconAtlas.Asset synchronously with no null check on the atlas.
            atlas.WaitForCompletion();

            // The shared bag is not rebuilt in a dream or in the AnLing_Choice level; elsewhere
            // the characters' stored slots are merged into it and its capacity is reset.
            if ( !LevelService.CheckInDream() && LevelService.GetCurrentLevelId() != "AnLing_Choice" )
            {
                RefreshInventorySlotCount();
            }

            // 继承Bag物品
            if ( GameWorldBase.Instance.InheritItems != null )
            {
                // Each carried-over item is dropped on the ground in a radius of 1 around the main
                // player, and InheritItems is then set to null so the same items are not dropped
                // on a later start.
                foreach ( var item in GameWorldBase.Instance.InheritItems )
                {
                    ItemService.DropItemAtCircleRandom( item, CharacterService.GetMainPlayer().Position, 1f, true );
                    GameWorldBase.Instance.InheritItems = null;
                }
            }

            Initialized = true;
        }

        protected override void OnPreUpdate()
        {
            // Skips the frame while no world or common inventory exists yet.
            if ( InventoryService.CommonInventory == null )
            {
                return;
            }

            // MarkDirty is called only while the inventory already reports itself dirty; a clean
            // inventory is left untouched.
            if ( InventoryService.CommonInventory.IsDirty )
            {
                InventoryService.CommonInventory.MarkDirty();
            }
        }

        protected override void OnFixedUpdate()
        {
            // The request is polled every physics step and runs exactly once when its condition
            // becomes true. The field is then cleared so a new request can be queued.
            if ( _request != null && _request.CheckDoCondition() )
            {
                _request.Do();
                _request = null;
            }
        }

        protected override void OnUnload()
        {
            // A request that is still pending at unload is cancelled, not silently dropped.
            if ( _request != null )
            {
                _request.Cancel();
                _request = null;
            }

            _tokenSource?.Cancel();
            _tokenSource?.Dispose();
            // The asset is released only when a handle exists, because IsValid is false if the
            // atlas was never loaded.
            if ( itemIconAtlas.IsValid() )
            {
                itemIconAtlas.ReleaseAsset();
            }
        }

        // 私有方法
        private void RegisterServiceImpl()
        {
            // Each assignment binds a static service delegate to a method of this instance, so a
            // later load replaces them with the newer instance's methods.
            InventoryService.AddChangeEquipmentRequestImpl = AddChangeEquipmentRequest;
            InventoryService.GetCommonInventoryImpl = GetCommonInventory;
            InventoryService.GetCommonInventoryItemCountWithGroupIdImpl = GetCommonInventoryItemCountWithGroupId;
            InventoryService.GetCommonInventoryItemCountWithGroupIdConsiderEnduranceImpl =
                GetCommonInventoryItemCountWithGroupIdConsiderEndurance;
            InventoryService.GetStorageBoxItemCountWithGroupIdImpl = GetStorageBoxItemCountWithGroupId;
            InventoryService.ProvideTeamItemImpl = ProvideTeamItem;
            InventoryService.ProvideTeamGroupItemImpl = ProvideInventoryGroupItem;
            InventoryService.CostEnduranceTeamImpl = CostEndurenceTeam;
            InventoryService.FindFirstMostDurableItemFromTeamImpl = FindFirstMostDurableItemFromTeam;
            InventoryService.GetOneItemFromTeamImpl = GetOneItemFromTeam;
            InventoryService.GetSupplyFoodCountTeamImpl = GetSupplyFoodCountTeam;
            InventoryService.GetSupplyWaterCountTeamImpl = GetSupplyWaterCountTeam;
            InventoryService.GetSupplyMedCountTeamImpl = GetSupplyMedCountTeam;
            InventoryService.GetAnlingWeaponTotalEnduranceImpl = GetAnlingWeaponTotalEndurence;
            InventoryService.GetCodyWeaponTotalEnduranceImpl = GetCodyWeaponTotalEndurance;
            InventoryService.GetTeamSlotCountImpl = GetTeamSlotCount;
            InventoryService.GetTeamNonEmptySlotCountImpl = GetTeamNonEmptySlotCount;
            InventoryService.GetCharacterEquippedWithThisItemImpl = GetCharacterEquippedWithThisItem;
            InventoryService.RefreshInventorySlotCountImpl = RefreshInventorySlotCount;
            InventoryService.GetCanReceiveItemCountImpl = GetCanReceiveItemCount;
            InventoryService.GetIncreaseStackCountPercentImpl = GetIncreaseStackCountPercent;

            ItemService.GetItemPrototypeImpl = GetItemPrototype;
            ItemService.GetItemIconImpl = GetItemIcon;
            ItemService.GetWaterGroupIconImpl = GetWaterGroupIcon;
            ItemService.GeIconImpl = GetIcon;
            ItemService.CheckFoodHaveEffectImpl = CheckFoodHaveEffect;

            ItemService.CheckIsSymptomMedicationImpl = CheckIsSymptomMedication;
            ItemService.CheckIsWeaponImpl = CheckIsWeapon;
            ItemService.CheckIsFoodImpl = CheckIsFood;
            ItemService.CheckIsWaterImpl = CheckIsWater;
            ItemService.CheckIsDecayFoodImpl = CheckIsDecayFood;

            ItemService.GetGroupFirstItemImpl = GetGroupFirstItem;
            ItemService.GetGroupItemsImpl = GetGroupItems;
            ItemService.ItemIsInItemGroupImpl = ItemIsInItemGroup;
            ItemService.SetGroupPreferredItemImpl = SetGroupPreferredItem;
            ItemService.GetGroupPreferredItemImpl = GetGroupPreferredItem;
            ItemService.CheckIfSetGroupPreferredItemImpl = CheckIfSetGroupPreferredItem;
            ItemService.GetGroupIconImpl = GetGroupIcon;
            ItemService.GetMaxEnduranceImpl = GetItemMaxEndurance;
            ItemService.CheckWeaponWithPoisonDamageEffectImpl = CheckWeaponWithPoisonDamageEffect;
            ItemService.CheckWeaponWithParalyzedEffectImpl = CheckWeaponWithParalyzedEffect;
            ItemService.GetSkillLimitCraftItemImpl = GetSkillLimitCraftItem;
            ItemService.CheckWeaponAffectedByRainImpl = CheckWeaponAffectedByRain;

            // Bag save loading and exporting are handled here, and both cast the container to Bag.
            BagSaveService.LoadBagSaveImpl = LoadBagSave;
            BagSaveService.ExportBagSaveImpl = ExportBagSave;
            
            InventoryService.GetUpgradeConsumeMatsImpl = GetUpgradeConsumeMats;
            InventoryService.GetUpgradeInventoryStringImpl = GetUpgradeInventoryTitle;
            InventoryService.UpgradeBagImpl = UpgradeBag;
            InventoryService.GetBagLevelImpl = GetBagLevel;
            InventoryService.GetInventoryCanUpgradeImpl = GetInventoryCanUpgrade;
            InventoryService.GetUpgradeInventoryTitleTermImpl = GetUpgradeInventoryTitleTerm;

            AnlingService.AddBaseSlotCountImpl = AddBaseSlotCount;
            AnlingService.CalculateAnlingBagSlotCountImpl = CalculateAnlingBagSlotCount;
            AnlingService.GetEquipmentItemReferenceImpl = GetAnlingEquipmentItemReference;
            CodyService.GetEquipmentItemReferenceImpl = GetCodyEquipmentItemReference;
            
            InventoryService.CheckedNewDiscoveredItemImpl = CheckedNewDiscoveredItem;
            InventoryService.TryDiscoverNewItemImpl = TryDiscoverNewItem;
            InventoryService.GetItemDiscoverStatusImpl = GetItemDiscoverStatus;
            
            UIService.OpenPickItemsAroundWindowImpl = OpenPickItemsAroundWindow;
        }

        /// <summary>
        /// 获取物品组物品数量
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private int GetCommonInventoryItemCountWithGroupId(string groupId)
        {
            // Sums the common-inventory count of every item id in the group; an empty group gives
            // 0.
            string[] itemIds = itemGroupDatabase.GetGroupItems(groupId);
            var totalNum = 0;
            foreach ( string item in itemIds )
            {
                totalNum += InventoryService.GetInventoryItemCount(item);
            }

            return totalNum;
        }
        
        /// <summary>
        /// Same sum as the method above, but passes true to GetInventoryItemCount, the
        /// endurance-aware variant of the count.
        /// </summary>
        private int GetCommonInventoryItemCountWithGroupIdConsiderEndurance(string groupId)
        {
            string[] itemIds = itemGroupDatabase.GetGroupItems(groupId);
            var totalNum = 0;
            foreach ( string item in itemIds )
            {
                totalNum += InventoryService.GetInventoryItemCount(item, true);
            }

            return totalNum;
        }

        /// <summary>
        /// Counts units in the storage boxes of the given levels instead of the carried inventory.
        /// </summary>
        private int GetStorageBoxItemCountWithGroupId(string groupId, string[] storageBoxSearchLevels)
        {
            string[] itemIds = itemGroupDatabase.GetGroupItems(groupId);
            var totalNum = 0;
            foreach ( string item in itemIds )
            {
                totalNum += InventoryService.GetStorageBoxItemCount(item, storageBoxSearchLevels);
            }

            return totalNum;
        }

        private ItemInfo ProvideTeamItem(string itemId, int count)
        {
            // On success Bag_Change is triggered on the event manager; on failure no event is
            // raised and ItemInfo.Null is returned.
            if ( InventoryService.CommonInventory.TryProvideItem(itemId, count, out ItemInfo item) )
            {
                SEventManager.Instance.TriggerEvent( "Bag_Change" );

                return item;
            }

            return ItemInfo.Null;
        }

        /// <summary>
        /// Takes up to count units of a group's items, one item id after another, and returns one
        /// ItemInfo per id it drew from. For example, a need of 5 with the preferred item held 3
        /// times and another held 4 times takes 3, then 2, and returns two entries. If the group
        /// holds less than needed, all of it is taken and the result is short.
        /// </summary>
        private ItemInfo[] ProvideInventoryGroupItem(string groupId, int count, string[] storageSearchLevels)
        {
            //需要提供的物品数量
            var provideNum = count;
            var result = new List<ItemInfo>();
            var itemIdsToProvide = itemGroupDatabase.GetGroupItems(groupId).ToList();
            
            //获取偏好物品，优先选择偏好物品来消耗
            var preferredItem = ItemService.GetGroupPreferredItem(groupId);
            // The comparer ranks the preferred id ahead of any other, so it is spent first; the
            // order among the remaining ids is not defined.
            itemIdsToProvide.Sort((a, b) =>
            {
                return a == preferredItem ? -1 : 1;
            });

            foreach ( var itemId in itemIdsToProvide )
            {
                //当前物品库存数量
                var curItemCount = InventoryService.GetInventoryItemCount(itemId, storageSearchLevels);
                // Every item of the group that is held gives what it has, up to the amount still
                // needed.
                if ( curItemCount > 0 )
                {
                    var dropNum = Mathf.Min(curItemCount, provideNum);
                    InventoryService.TryProvideInventoryItem(itemId, dropNum, storageSearchLevels, out ItemInfo item);
                    result.Add(item);
                    // Each draw is capped by provideNum, so the remaining need can reach zero but
                    // never go below it, which is what the check below relies on.
                    provideNum -= dropNum;
                }

                //物品直接扣除完了，提前中断
                if ( provideNum == 0 )
                {
                    break;
                }
            }
            return result.ToArray();;
        }

        /// <summary>
        /// Takes an item from the drop containers on the two house-floor levels, first floor first,
        /// and stops early when the first floor covers the whole count.
        /// </summary>
        private ItemInfo ProvideHouseFloorItem(string itemId, int count)
        {
            int needCount = count;
            
            ItemInfo itemInfoL1 = ItemInfo.Null;
            // 1. 获取 L1 物品
            var worldService = GameWorldBase.Instance;
            if (worldService.levels.TryGetValue("AnLing_House_L1", out Level levelL1))
            {
                // Every DynamicDropContainer in the level is asked for whatever is still needed,
                // and other level objects are skipped. needCount shrinks by what each container
                // gives.
                levelL1?.ForEach(x =>
                {
                    if (x is not DynamicDropContainer dropContainerL1)
                    {
                        return;
                    }
                    

                    dropContainerL1.TryProvideDropItems(itemId, needCount, out itemInfoL1);
                    needCount -= itemInfoL1.count;
                });
            }

            if (needCount == 0)
            {
                // When the first floor alone covered the request, its ItemInfo is returned
                // directly.
                return itemInfoL1;
            }
            
            // 2. 获取 L2 物品
            ItemInfo itemInfoL2 = ItemInfo.Null;
            if (worldService.levels.TryGetValue("AnLing_House_L2", out Level levelL2))
            {
                levelL2?.ForEach(x =>
                {
                    if (x is not DynamicDropContainer dropContainerL2)
                    {
                        return;
                    }

                    dropContainerL2.TryProvideDropItems(itemId, needCount, out itemInfoL2);
                    needCount -= itemInfoL2.count;
                });
            }
            
            // Nothing was found on either floor.
            if(needCount == count)
            {
                return ItemInfo.Null;
            }
            
            // Otherwise a new ItemInfo is built for the id, using the sum of the counts held in
            // the two floor results.
            return ItemService.CreateItemInfo(itemId, itemInfoL1.count + itemInfoL2.count);
        }
        
        /// <summary>
        /// Adds up the count of matching drop items in every DynamicDropContainer on both house
        /// floors; a level missing from the world contributes 0.
        /// </summary>
        private static int GetHouseFloorItemCount(string itemId)
        {
            int itemCount = 0;
            // 1. 获取 L1 物品
            var worldService = GameWorldBase.Instance;
            if (worldService.levels.TryGetValue("AnLing_House_L1", out Level levelL1))
            {
                levelL1?.ForEach(x =>
                {
                    if (x is not DynamicDropContainer dropContainerL1)
                    {
                        return;
                    }
                    

                    var allItems = dropContainerL1.GetAllDropItems();
                    foreach (var item in allItems)
                    {
                        if (item.itemId == itemId)
                        {
                            itemCount += item.count;
                        }
                    }
                });
            }
            
            // 2. 获取 L2 物品
            if (worldService.levels.TryGetValue("AnLing_House_L2", out Level levelL2))
            {
                levelL2?.ForEach(x =>
                {
                    if (x is not DynamicDropContainer dropContainerL2)
                    {
                        return;
                    }

                    var allItems = dropContainerL2.GetAllDropItems();
                    foreach (var item in allItems)
                    {
                        if (item.itemId == itemId)
                        {
                            itemCount += item.count;
                        }
                    }
                });
            }
                   
            return itemCount;
        }

        private ItemData GetItemPrototype(string itemId)
        {
            return itemDatabase.GetPrototype(itemId);
        }

        /// <summary>
        /// Checks the cache first. On a miss it reads the sprite from the loaded atlas and caches
        /// it under that key, so the atlas must already be loaded by OnStartRunning.
        /// </summary>
        private Sprite GetIcon(string key)
        {
            
            if ( _IconMap.TryGetValue(key, out Sprite sprite) )
            {
                return sprite;
            }
            
            SpriteAtlas atlas = itemIconAtlas.Asset as SpriteAtlas;
            var spriteName = key;
            sprite = atlas.GetSprite(spriteName);
            if ( !_IconMap.ContainsKey(key) )
            {
                _IconMap.Add(key, sprite);
            }
            return sprite;
        }

        private Sprite GetItemIcon(string itemId)
        {
            if ( string.IsNullOrEmpty(itemId) )
            {
                return null;
            }

            // Item sprites are looked up under Icon_ followed by the item id, for example
            // Icon_Item_Food_Water_Potable_T01; a null or empty id returns null without touching
            // the atlas.
            var key = $"Icon_{itemId}";
            return GetIcon(key);
        }

        /// <summary>
        /// Reads the WaterGroupIcon sprite straight from the atlas on each call, bypassing the icon
        /// cache.
        /// </summary>
        private Sprite GetWaterGroupIcon()
        {
            SpriteAtlas atlas = itemIconAtlas.Asset as SpriteAtlas;
            var spriteName = "WaterGroupIcon";
            return atlas.GetSprite(spriteName);
        }

        /// <summary>
        /// Looks up the food data and defers to the overload below; tipQueue collects the reasons
        /// the item would not help.
        /// </summary>
        private bool CheckFoodHaveEffect(string itemId, MemberType memberType, List<string> tipQueue)
        {
            var foodData = foodDatabase.GetFoodData(itemId);
            return CheckFoodHaveEffect(itemId, foodData, memberType, tipQueue);
        }

        /// <summary>
        /// Symptom medicines are judged only by symptom counts. Any other item with a buff id
        /// counts as useful. Otherwise the item helps when at least one attribute it raises is not
        /// already full.
        /// </summary>
        private bool CheckFoodHaveEffect(string itemId, FoodData foodData, MemberType memberType, List<string> tipQueue)
        {
            if ( CheckIsSymptomMedication(itemId) )
            {
                // These three ids need at least one removable symptom; with none, the no-effect
                // tip is queued and false is returned.
                if ( itemId == "Item_Medicine_RemoveSymptom_Selected_T01"
                     || itemId == "Item_Medicine_RemoveSymptom_Random_T02"
                     || itemId == "Item_Medicine_RemoveSymptom_Selected_T02" )
                {
                    var symptomCount = AnlingService.GetCurrentRemovableSymptomCount();
                    if ( symptomCount == 0 )
                    {
                        tipQueue.Add(LanguageService.GetTranslation(medicineNoEffectTipTerm));
                        return false;
                    }
                }

                // This id needs at least one current symptom of any kind.
                if ( itemId == "Item_Medicine_ExtendSymptom_T01" )
                {
                    var symptomCount = AnlingService.GetCurrentSymptomCount();
                    if ( symptomCount == 0 )
                    {
                        tipQueue.Add(LanguageService.GetTranslation(medicineNoEffectTipTerm));
                        return false;
                    }
                }

                // Any other symptom medicine, or one of the above while symptoms are present, is
                // accepted without looking at attributes.
                return true;
            }
            
            
            // A food carrying a buff counts as having an effect even when every attribute is full.
            if (!string.IsNullOrEmpty(foodData.BufferId))
            {
                return true;
            }

            
            
            // Earlier tips are discarded only on this attribute path; the symptom branch above
            // appends to whatever the list already held.
            tipQueue.Clear();
            bool status = false;
            // Each entry pairs a food field with the attribute it raises and the term used to name
            // that attribute in a "full" tip.
            var checkDatas = new FoodAttributeEffectCheckData[]
            {
                new FoodAttributeEffectCheckData()
                {
                    deltaValue = foodData.HP,
                    attributeId = AttributeID.Hp,
                    attributeFullTerm = "UI/Attribute/Hp",
                },
                new FoodAttributeEffectCheckData()
                {
                    deltaValue = foodData.Satiety,
                    attributeId = AttributeID.Hunger,
                    attributeFullTerm = "UI/Attribute/Hungry",
                },
                new FoodAttributeEffectCheckData()
                {
                    deltaValue = foodData.WaterContent,
                    attributeId = AttributeID.Thirsty,
                    attributeFullTerm = "UI/Attribute/Thirsty",
                },
                new FoodAttributeEffectCheckData()
                {
                    deltaValue = foodData.Health,
                    attributeId = AttributeID.Health,
                    attributeFullTerm = "UI/Attribute/Health",
                },
            };

            // All four entries are checked with no early exit, so a tip is queued for every raised
            // attribute that is already full. Example: HP +10 with HP full and Satiety +20 with
            // hunger not full returns true and leaves one HP tip.
            foreach ( var checkData in checkDatas )
            {
                if ( CheckEffect(checkData.deltaValue, checkData.attributeId, memberType, checkData.attributeFullTerm, tipQueue) )
                {
                    status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// Only a positive delta can count. Zero or negative deltas return false and add no tip,
        /// and a positive delta into a full attribute adds a tip and returns false.
        /// </summary>
        private bool CheckEffect(float deltaValue, string attributeId, MemberType memberType,
            string attributeTerm, List<string> tipQueue)
        {
            var status = false;
            if ( deltaValue > 0 )
            {
                if ( CheckAttributeFull(attributeId, memberType, attributeTerm, out var tipContent) )
                {
                    tipQueue.Add(tipContent);
                }
                else
                {
                    status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// An attribute counts as full when it is within 1 of its range maximum; for example, 99.2
        /// against a maximum of 100 is full. The tip formats the translated attribute name into the
        /// UI/Attribute/Full template.
        /// </summary>
        private static bool CheckAttributeFull(string attributeId, MemberType memberType, string attributeTerm,
            out string tipContent)
        {
            tipContent = string.Empty;
            var attributeValue = GetAttributeValue(memberType, attributeId);
            var attributeMaxValue = GetAttributeMaxValue(memberType, attributeId);
            if ( attributeValue >= attributeMaxValue - 1 )
            {
                var term = LanguageService.GetTranslation("UI/Attribute/Full");
                var att = Language.GetTheTranslation(attributeTerm);
                tipContent = string.Format(term, att);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Member types other than Anling and Cody read as 0. With the maximum also 0,
        /// CheckAttributeFull treats them as full, since 0 &gt;= -1.
        /// </summary>
        private static float GetAttributeValue(MemberType memberType, string attributeId)
        {
            if ( memberType == MemberType.Anling )
            {
                return AnlingService.GetAttributeValue(attributeId);
            }

            if ( memberType == MemberType.Cody )
            {
                return CodyService.GetAttributeValue(attributeId);
            }

            return 0;
        }

        /// <summary>
        /// The maximum is the y component of the attribute's range vector.
        /// </summary>
        private static float GetAttributeMaxValue(MemberType memberType, string attributeId)
        {
            if ( memberType == MemberType.Anling )
            {
                return AnlingService.GetAttributeRange(attributeId).y;
            }

            if ( memberType == MemberType.Cody )
            {
                return CodyService.GetAttributeRange(attributeId).y;
            }

            return 0;
        }

        /// <summary>
        /// Rebuilds a bag from save data. The slot count is set to the saved count and all slots
        /// are cleared, then slot i is refilled with the saved item and lock flag, keeping the
        /// saved order. The container must be a Bag, or the cast throws.
        /// </summary>
        private void LoadBagSave(RTD_Bag savedBag, IItemContainer iBag)
        {
            Bag bag = (Bag)iBag;

            bag.SetBagSlotCount(savedBag._slots.Count);
            bag.ClearAllSlot();

            for ( var i = 0; i < savedBag._slots.Count; ++i )
            {
                RTD_BagSlot savedSlot = savedBag._slots[i];

                var slot = new ItemSlot();
                slot.SetItem(savedSlot.item);
                slot.SetLock(savedSlot._locked);
                bag.SetSlot(slot, i);
            }
        }

        /// <summary>
        /// Inverse of LoadBagSave: one saved entry per bag slot in the same order, empty and locked
        /// slots included, so loading the export reproduces the layout.
        /// </summary>
        private RTD_Bag ExportBagSave(IItemContainer iBag)
        {
            Bag bag = (Bag)iBag;
            var result = new RTD_Bag();
            foreach ( var itemSlot in bag.GetAllSlots() )
            {
                RTD_BagSlot savedSlot = new RTD_BagSlot()
                {
                    item = itemSlot.Item,
                    _locked = itemSlot.IsLocked
                };
                result._slots.Add(savedSlot);
            }

            return result;
        }

        /// <summary>
        /// Finds one matching item in the common inventory and subtracts the cost only if its
        /// endurance covers it; for example, 5 left with a cost of 8 stays at 5. It returns true
        /// whenever a matching item exists, whether or not endurance was taken.
        /// </summary>
        private bool CostEndurenceTeam(string itemId, float cost)
        {
            ItemReference item = InventoryService.CommonInventory.GetOneItemByItemId(itemId);
            if ( item.ItemId == itemId )
            {
                if ( item.Endurance >= cost )
                {
                    item.SetEndurance(item.Endurance - cost);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps an item only if its endurance is strictly higher, so among ties the first one
        /// found wins. It returns ItemReference.Null when the inventory is missing or holds no such
        /// item.
        /// </summary>
        private ItemReference FindFirstMostDurableItemFromTeam(string itemId)
        {
            ItemReference result = ItemReference.Null;
            var items = InventoryService.CommonInventory?.BeginQuery().Where(x => x.GetItemId() == itemId).EndQuery();
            if ( items != null && items.Any() )
            {
                foreach ( var item in items )
                {
                    if ( result.Equals(ItemReference.Null) || result.Endurance < item.Endurance )
                    {
                        result = item;
                    }
                }
            }

            return result;
        }

        private ItemReference GetOneItemFromTeam(string itemId)
        {
            return InventoryService.CommonInventory.GetOneItemByItemId(itemId);
        }

        private int GetSupplyFoodCountTeam()
        {
            var commonInventory = InventoryService.CommonInventory;
            return GetFoodItemCount(commonInventory);
        }

        private int GetSupplyWaterCountTeam()
        {
            return InventoryService.CommonInventory.GetWaterItemCount();
        }

        private int GetSupplyMedCountTeam()
        {
            var commonInventory = InventoryService.CommonInventory;
            return GetMedItemCount(commonInventory);
        }

        /// <summary>
        /// Returns -1 when Anling does not exist. Otherwise result becomes 0 and the bag's weapon
        /// endurance is added, so weapons of 30 and 20 give 50, and a bag with no counted weapon,
        /// where the helper returns -1, also ends at -1.
        /// </summary>
        private float GetAnlingWeaponTotalEndurence()
        {
            var anling = CharacterService.GetAnling();
            if ( anling == null )
            {
                return -1;
            }

            var result = -1f;
            var commonInventory = InventoryService.CommonInventory;

            var weaponEndurence = GetAnlingWeaponEndurance(commonInventory);
            if ( result < 0 )
            {
                result = 0f;
            }

            result += weaponEndurence;
            return result;
        }

        /// <summary>
        /// Returns -1 when Cody does not exist. Otherwise the inventory's own Cody weapon endurance
        /// is returned unchanged, since it is only added to 0.
        /// </summary>
        private float GetCodyWeaponTotalEndurance()
        {
            var cody = CharacterService.GetCody();
            if ( cody == null )
            {
                return -1;
            }

            var result = -1f;
            var weaponEndurence = InventoryService.CommonInventory.GetCodyWeaponEndurence();
            if ( result < 0 )
            {
                result = 0f;
            }

            result += weaponEndurence;
            return result;
        }

        /// <summary>
        /// Team capacity is the number of unlocked slots in the common inventory; locked slots are
        /// not counted.
        /// </summary>
        private int GetTeamSlotCount()
        {
            var slotCount = 0;
            var commonInventory = InventoryService.CommonInventory;
            slotCount += commonInventory.GetBagNonLockedSlotCount();

            return slotCount;
        }

        private int GetTeamNonEmptySlotCount()
        {
            return InventoryService.CommonInventory.GetBagNonEmptySlotCount();
        }

        private bool CheckIsSymptomMedication(string itemId)
        {
            return medicineList.List.Contains(itemId);
        }

        private bool CheckIsWeapon(string itemId)
        {
            var itemData = ItemService.GetItemPrototypeByItemId(itemId);
            return itemData.CheckExtType(ExtType.ExtTypes_Weapon);
        }

        /// <summary>
        /// The potable water id is excluded even if its prototype is tagged as food, which keeps
        /// the water and food checks apart.
        /// </summary>
        private bool CheckIsFood(string itemId)
        {
            if ( itemId == "Item_Food_Water_Potable_T01" )
            {
                return false;
            }

            var itemData = ItemService.GetItemPrototypeByItemId(itemId);
            return itemData.CheckExtType(ExtType.ExtTypes_Food);
        }

        /// <summary>
        /// Only this single id counts as water.
        /// </summary>
        private bool CheckIsWater(string itemId)
        {
            if (itemId == "Item_Food_Water_Potable_T01")
            {
                return true;
            }

            return false;
        }

        private bool CheckIsDecayFood(string itemId)
        {
            return decayFoodList.List.Contains(itemId);
        }

        /// <summary>
        /// Returns the group's first id, or an empty string for an empty group;
        /// GetGroupPreferredItem falls back to this.
        /// </summary>
        private string GetGroupFirstItem(string groupId)
        {
            var itemIds = itemGroupDatabase.GetGroupItems(groupId);
            if ( itemIds.Length > 0 )
            {
                return itemIds[0];
            }

            return string.Empty;
        }

        private string[] GetGroupItems(string groupId)
        {
            return itemGroupDatabase.GetGroupItems(groupId);
        }

        /// <summary>
        /// Routes to the matching character's service; MemberType.None and any other type give
        /// ItemReference.Null.
        /// </summary>
        private ItemReference GetEquipmentItemReference(MemberType memberType, EquipmentSlotType slotType)
        {
            if ( memberType == MemberType.Anling )
            {
                return AnlingService.GetEquipmentItemReference(slotType);
            }

            if ( memberType == MemberType.Cody )
            {
                return CodyService.GetEquipmentItemReference(slotType);
            }

            return ItemReference.Null;
        }

        /// <summary>
        /// Returns null before the game world exists, which is why OnPreUpdate and
        /// RefreshInventorySlotCount check the inventory for null.
        /// </summary>
        private CommonInventory GetCommonInventory()
        {
            if ( GameWorldBase.Instance == null )
            {
                return null;
            }

            return GameWorldBase.Instance.commonInventory;
        }

        /// <summary>
        /// Anling is checked before Cody, so an item both report as equipped is attributed to
        /// Anling.
        /// </summary>
        private MemberType GetCharacterEquippedWithThisItem(ItemReference itemRef)
        {
            if ( itemRef.Equals(ItemReference.Null) )
            {
                return MemberType.None;
            }

            if ( GameWorldBase.Instance.anling.CheckItemIsEquipped(itemRef) )
            {
                return MemberType.Anling;
            }

            if ( GameWorldBase.Instance.cody.CheckItemIsEquipped(itemRef) )
            {
                return MemberType.Cody;
            }

            return MemberType.None;
        }

        /// <summary>
        /// Rebuilds the shared bag. The current slots are kept in order, each included character's
        /// stored slots are appended and then cleared on that character, the list is padded or
        /// trimmed to the combined capacity, and the result is written back slot by slot.
        /// </summary>
        private void RefreshInventorySlotCount()
        {
            var commonInventory = InventoryService.CommonInventory;
            if (commonInventory == null)
            {
                return;
            }
            
            var newCommonInventorySlots = new List<InventoryItemSlot>(commonInventory.GetAllSlots());
            var anling = GameWorldBase.Instance.anling;
            var cody = GameWorldBase.Instance.cody;
            
            // By operator precedence, Cody is left out when he is sick outside the
            // take-care-partner state, or whenever he stays home or has left. His stored slots are
            // then not merged, and his capacity counts as 0.
            if (!TakeCarePartnerSystem.CheckInTakeCarePartnerState() &&
                ( cody != null && cody.IsSickness )
                || CodyService.StayHome
                || CodyService.HasLeave)
            {
                cody = null;
            }

            if ( anling != null )
            {
                // A character's stored slots are cleared only after they were copied into the new
                // list, so items move instead of being duplicated or lost.
                var anlingSlots = anling.GetStoredSlots().Cast<InventoryItemSlot>().ToArray();
                if ( anlingSlots.Count() != 0 )
                {
                    newCommonInventorySlots.AddRange(anlingSlots);
                    GameWorldBase.Instance.anling.ClearStoreSlots();
                }
            }

            if ( cody != null )
            {
                var codySlots = cody.GetStoredSlots().Cast<InventoryItemSlot>().ToArray();
                if ( codySlots.Count() != 0 )
                {
                    newCommonInventorySlots.AddRange(codySlots);
                    GameWorldBase.Instance.cody.ClearStoreSlots();
                }
            }

            var anlingCapacity = anling == null ? 0 : CalculateAnlingBagSlotCount();
            var codyCapacity = cody == null ? 0 : CodyService.CalculateCodyBagSlotCount();

            // Capacity is the sum of both bag sizes clamped to 6..99: 10 plus 0 gives 10, 0 plus 0
            // gives 6, and 60 plus 50 gives 99.
            var capacity = Mathf.Clamp(anlingCapacity + codyCapacity, 6, 99);
            
            // Slots beyond capacity are removed from the end, and their items are dropped into the
            // world.
            AdjustSlotCount(newCommonInventorySlots, capacity);

            // The slot count is set before the loop so every index written below already exists.
            commonInventory.SetSlotCount(newCommonInventorySlots.Count);
            for ( var i = 0; i < commonInventory.SlotCount; i++ )
            {
                commonInventory.SetSlot(newCommonInventorySlots[i], i);
            }

            // The argument is true exactly when that character was left out above, including Cody
            // when he was set to null for sickness, staying home or leaving.
            GameWorldBase.Instance.anling?.UnEquipItemNotAvailable(anling == null);
            GameWorldBase.Instance.cody?.UnEquipItemNotAvailable(cody == null);

            commonInventory.MarkDirty();
        }

        

        private int GetCanReceiveItemCount(string itemId)
        {
            return InventoryService.CommonInventory.GetCanReceiveCount(itemId);
        }
        
        private float GetIncreaseStackCountPercent()
        {
            return increaseStackCountPercent.Value;
        }
        
        /// <summary>
        /// Starts from Anling's base slot count, subtracts reducedSlotCount for each
        /// ReduceBagCapacityBuff, adds buffIncreaseSlotCount for each IncreaseBagCapacityBuff, adds
        /// the upgrade bonus from bag level 1 upward, and floors the total at 0. Example: base 8,
        /// one reduction of 2, one increase of 4 and a level-1 bag with bonus 3 give 13. Without
        /// Anling the base is 0, but the upgrade bonus still applies.
        /// </summary>
        private int CalculateAnlingBagSlotCount()
        {
            var count = 0;
            var anling = GameWorldBase.Instance.anling;
            if ( anling != null )
            {
                count = anling.baseBagSlotCount;
                foreach ( var buff in anling.Buffs )
                {
                    if ( buff is ReduceBagCapacityBuff reduceBagCapacityBuff )
                    {
                        count -= reduceBagCapacityBuff.reducedSlotCount;
                    }
                    else
                    {
                        if ( buff.GetBuffId() == BuffID.IncreaseBagCapacityBuff )
                        {
                            count += buffIncreaseSlotCount.Value;
                        }
                    }
                }
            }


            if ( InventoryService.GetBagLevel() >= 1 )
            {
                count += upgradeBagIncreaseBagSlotCount.Value;
            }

            if ( count < 0 )
            {
                count = 0;
            }

            return count;
        }

        /// <summary>
        /// Looks up the equipped item's Guid in the common inventory; an empty equipment slot gives
        /// ItemReference.Null. The character passed in must not be null.
        /// </summary>
        public static ItemReference GetCharacterEquipmentItemReference(
            Undying.GameCharacter.PlayerCharacter playerCharacter, EquipmentSlotType slotType)
        {
            Guid? guidValue = default;
            EquipmentInfo anlingEquipInfo = playerCharacter.GetEquipment(slotType);
            if ( anlingEquipInfo == null )
            {
                return ItemReference.Null;
            }

            guidValue = anlingEquipInfo.Guid;

            return InventoryService.CommonInventory.GetItemReference(guidValue.Value);
        }

        /// <summary>
        /// Logs an error and returns ItemReference.Null when the world or Anling is missing.
        /// </summary>
        private ItemReference GetAnlingEquipmentItemReference(EquipmentSlotType slotType)
        {
            if ( GameWorldBase.Instance == null || GameWorldBase.Instance.anling == null )
            {
                Debug.LogError("获取Anling数据失败");
                return ItemReference.Null;
            }

            return GetCharacterEquipmentItemReference(GameWorldBase.Instance.anling, slotType);
        }

        /// <summary>
        /// Changes only the base value; the bag itself is resized by RefreshInventorySlotCount,
        /// which reads this base through CalculateAnlingBagSlotCount.
        /// </summary>
        private void AddBaseSlotCount(int count)
        {
            GameWorldBase.Instance.anling.baseBagSlotCount += count;
        }

        /// <summary>
        /// Logs an error and returns ItemReference.Null when the world or Cody is missing.
        /// </summary>
        private ItemReference GetCodyEquipmentItemReference(EquipmentSlotType slotType)
        {
            if ( GameWorldBase.Instance == null || GameWorldBase.Instance.cody == null )
            {
                Debug.LogError("获取Cody数据失败");
                return ItemReference.Null;
            }

            return GetCharacterEquipmentItemReference(GameWorldBase.Instance.cody, slotType);
        }

        
        /// <summary>
        /// The bag level also serves as the index into _upgradeCells.
        /// </summary>
        public int GetInventoryLevel => GetBagLevel();
        public void UpgradeBag()
        {
            var upgradeCell = _upgradeCells[GetInventoryLevel];
            // The level change itself is left to the common inventory's Upgrade; nothing is
            // upgraded when there is no inventory.
            GameWorldBase.Instance.commonInventory?.Upgrade();
        }

        /// <summary>
        /// Lists the materials of the upgrade for the current level, each with how many the player
        /// has and how many are needed; at or past the top level the list is empty.
        /// </summary>
        private ConsumeItemData[] GetUpgradeConsumeMats()
        {
            var consumeMats = new List<ConsumeItemData>();
            var bagLevel = GetInventoryLevel;
            if (bagLevel < _upgradeCells.Length)
            {
                foreach (var mat in _upgradeCells[bagLevel]._upgradeData.GetUpgradeMaterials(0))
                {
                    string[] neededStorageBoxLevels = null;
                    // At home, the storage boxes on both house floors count toward what the player
                    // has; elsewhere only the current level's boxes do.
                    if (LevelService.CheckInHome())
                    {
                        neededStorageBoxLevels = new[]
                        {
                            "AnLing_House_L1",
                            "AnLing_House_L2",
                        };
                    } 
                    else
                    {
                        neededStorageBoxLevels = new[]
                        {
                            LevelService.GetCurrentLevelId()
                        };
                    }
                    
                    var haveNum = InventoryService.GetInventoryItemCount(mat.itemId, neededStorageBoxLevels);
                    // Each entry records the material id, the amount found in the inventory and
                    // the listed boxes, and the amount the upgrade needs.
                    var eachData = new ConsumeItemData(mat.itemId, haveNum, mat.count);
                    consumeMats.Add(eachData);
                }
            }

            return consumeMats.ToArray();
        }

        /// <summary>
        /// Indices 0, 1 and 2 give the translated slot count, stack count and speed-up texts; any
        /// other index gives two empty strings.
        /// </summary>
        private (string, string) GetUpgradeInventoryTitle(int index)
        {
            string title = string.Empty;
            string descript = string.Empty;
            switch ( index )
            {
                case 0:
                    title = LanguageService.GetTranslation("BagUpgrade_SlotCount");
                    descript = LanguageService.GetTranslation("BagUpgrade_SlotCount_des");
                    break;
                case 1:
                    title = LanguageService.GetTranslation("BagUpgrade_StackCount");
                    descript = LanguageService.GetTranslation("BagUpgrade_StackCount_des");
                    break;
                case 2:
                    title = LanguageService.GetTranslation("BagUpgrade_SpeedUp");
                    descript = LanguageService.GetTranslation("BagUpgrade_SpeedUp_des");
                    break;
            }

            return (title, descript);
        }
        
        /// <summary>
        /// Uses the same index mapping but returns the untranslated term, or an empty string for
        /// other indices.
        /// </summary>
        private string GetUpgradeInventoryTitleTerm(int index)
        {
            string title = string.Empty;
            switch ( index )
            {
                case 0:
                    title = "BagUpgrade_SlotCount";
                    break;
                case 1:
                    title = "BagUpgrade_StackCount";
                    break;
                case 2:
                    title = "BagUpgrade_SpeedUp";
                    break;
            }

            return title;
        }
        
        /// <summary>
        /// Reads the level straight from the world's common inventory, so the world and its
        /// inventory must exist.
        /// </summary>
        private int GetBagLevel()
        {
            return GameWorldBase.Instance.commonInventory.Level;
        }

        /// <summary>
        /// Pads the list with new empty slots, or removes slots from the end, until it has
        /// targetSlotCount entries. Each removed non-empty slot drops its item: to the house first
        /// floor inside a dungeon, otherwise around the main player or, without one, the last known
        /// player position. Example: 12 slots and a target of 10 drop the contents of the last two
        /// slots.
        /// </summary>
        private void AdjustSlotCount(List<InventoryItemSlot> slots, int targetSlotCount)
        {
            var slotCount = targetSlotCount;
            var originalSlotCount = slots.Count;

            if ( slotCount > originalSlotCount )
            {
                for ( var i = 0; i < slotCount - originalSlotCount; i++ )
                {
                    slots.Add(new InventoryItemSlot());
                }
            }
            else
            {
                if ( slotCount < originalSlotCount )
                {
                    var reduceCount = originalSlotCount - slotCount;
                    for ( var i = 1; i <= reduceCount; i++ )
                    {
                        // Guards the loop against an already empty list.
                        if ( slots.Count == 0 )
                        {
                            break;
                        }

                        int slotIndex = slots.Count - 1;
                        InventoryItemSlot slot = slots[slotIndex];
                        if ( !slot.IsEmpty() )
                        {
                            ItemInfo item = slot.GetItem();
                            if ( DungeonService.InDungeon )
                            {
                                ItemService.DropItemToHouseL1(item);
                            }
                            else
                            {
                                var mainPlayer = CharacterService.GetMainPlayer();
                                ItemService.DropItemAtCircleRandom(item, mainPlayer?.Position ?? CharacterService.MainPlayerLastPosition, 1f, true);
                            }
                        }

                        slots.RemoveAt(slotIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Upgrading is possible while the level still indexes an existing cell; for example, level
        /// 2 with three cells can upgrade, and level 3 cannot.
        /// </summary>
        private bool GetInventoryCanUpgrade()
        {
            return GetBagLevel() < _upgradeCells.Length;
        }
        
        /// <summary>
        /// Returns the membership flag together with the group id found by the database.
        /// </summary>
        private (bool, string) ItemIsInItemGroup(string itemId)
        {
            var result = itemGroupDatabase.ItemIsInItemGroup(itemId, out string groupId);
            return (result, groupId);
        }

        /// <summary>
        /// Creates the world's dictionary on first use and overwrites any earlier choice for the
        /// same group.
        /// </summary>
        private void SetGroupPreferredItem(string groupId, string itemId)
        {
            if ( GameWorldBase.Instance.preferredGroupItemDic == null )
            {
                GameWorldBase.Instance.preferredGroupItemDic = new Dictionary<string, string>();
            }

            GameWorldBase.Instance.preferredGroupItemDic[groupId] = itemId;
        }

        /// <summary>
        /// Falls back to the group's first item when no choice was made, so an empty group with no
        /// choice gives an empty string.
        /// </summary>
        private string GetGroupPreferredItem(string groupId)
        {
            if ( GameWorldBase.Instance.preferredGroupItemDic == null )
            {
                return GetGroupFirstItem(groupId);
            }

            if ( GameWorldBase.Instance.preferredGroupItemDic.TryGetValue(groupId, out string itemId) )
            {
                return itemId;
            }

            return GetGroupFirstItem(groupId);
        }

        /// <summary>
        /// True only for an explicit choice; the fallback in GetGroupPreferredItem does not count.
        /// </summary>
        private bool CheckIfSetGroupPreferredItem(string groupId)
        {
            if ( GameWorldBase.Instance.preferredGroupItemDic == null )
            {
                return false;
            }

            return GameWorldBase.Instance.preferredGroupItemDic.TryGetValue(groupId, out string _);
        }
        private Sprite GetGroupIcon(string groupId)
        {
            return itemGroupDatabase.GetGroupIcon(groupId);
        }
        
        /// <summary>
        /// Starts from the prototype's endurance. Non-food items are scaled by the difficulty
        /// factor and truncated to int, so 100 at 0.75 gives 75. The durability, reinforcement and
        /// delegated-task bonus properties and the IncreaseDurability weapon enhancement are then
        /// added unscaled.
        /// </summary>
        private int GetItemMaxEndurance(ItemInfo item)
        {
            var itemData = ItemService.GetItemPrototypeByItemId(item.itemId);
            int endurance = itemData._Endurance;
            if (!itemData.CheckExtType(ExtType.ExtTypes_Food))
            {
                endurance = (int)(endurance * difficultySystem.GetEnduranceScale());
            }

            if (item.TryGetMutablePropertyValue( DurabilityID.AdditionalMaxEnduranceFromDurable, out Property  addProfile))
            {
                endurance += addProfile.AsInt();
            }
            
            if (item.TryGetMutablePropertyValue(DurabilityID.MaxEnduranceFromReinforce, out Property  reinforceProfile))
            {
                endurance += reinforceProfile.AsInt();
            }
            
            if (item.TryGetMutablePropertyValue(DurabilityID.MaxEnduranceFromDelegatedTask, out Property  taskProfile))
            {
                endurance += taskProfile.AsInt();
            }

            var additionalEndurance = ItemService.GetWeaponEnhanceIntValue<IncreaseDurability>(
                WeaponEnhanceHandlerID.IncreaseDurability, item);
            endurance += additionalEndurance;

            return endurance;
        }

        /// <summary>
        /// A weapon poisons only when the property exists and is true; a missing property reads as
        /// false.
        /// </summary>
        private bool CheckWeaponWithPoisonDamageEffect(ItemInfo item)
        {
            if (item.TryGetMutablePropertyValue( PoisonEffectID.PoisonDamage, out Property property))
            {
                return property.AsBool();
            }

            return false;
        }
        
        /// <summary>
        /// A weapon paralyzes only when the property exists and is true; a missing property reads
        /// as false.
        /// </summary>
        private bool CheckWeaponWithParalyzedEffect(ItemInfo item)
        {
            if (item.TryGetMutablePropertyValue( ParasiticID.Paralyzed, out Property property))
            {
                return property.AsBool();
            }

            return false;
        }

        /// <summary>
        /// Returns the skill id that gates crafting this item, checking the tool provider before
        /// the medicine provider; when neither knows the item, the medicine provider's empty answer
        /// is returned.
        /// </summary>
        private string GetSkillLimitCraftItem(string itemId)
        {
            var abilityUnlockKey = abilityUnlockToolProvider.GetSkillIdForItem(itemId);
            if ( string.IsNullOrEmpty(abilityUnlockKey) )
            {
                abilityUnlockKey = abilityUnlockMedicineProvider.GetSkillIdForItem(itemId);
            }

            return abilityUnlockKey;
        }

        /// <summary>
        /// Indoor levels are never affected. Outdoors an item qualifies if it is one of the two
        /// listed slingshot ammo ids or its weapon data sets AffectedByRain, and it is affected
        /// only while the current level is raining.
        /// </summary>
        private bool CheckWeaponAffectedByRain(string itemId)
        {
            if (LevelService.CurrentLevelIsInDoorLevel)
            {
                return false;
            }
            // 首先检查是否是特定的投射武器（兼容旧逻辑）
            bool isProjectile = (itemId == "Item_Weapon_Ammo_Slingshot_FlourAmmo" ||
                                 itemId == "Item_Weapon_Ammo_Slingshot_IronAmmo");
            
            // 动态检查配置表
            var weaponData = SingletonData.WeaponDatabase.GetWeaponData(itemId);
            if (weaponData != null && weaponData.AffectedByRain)
            {
                isProjectile = true;
            }

            return isProjectile && WeatherService.CheckCurrentLevelIsRaining();
        }

        /// <summary>
        /// Opens the pick-items-around dialog and sends it data initialised with the given world
        /// position.
        /// </summary>
        private void OpenPickItemsAroundWindow(Vector3 center)
        {
            var dialogData = new PickItemAround();
            dialogData.Init(center);
            GameUI.Instance.Dialog.Show("Dialog_PickItemAround").SendData(dialogData);
        }

        #region 武器系统

        /// <summary>
        /// 添加换装请求实现
        /// </summary>
        /// <param name="request">换装请求</param>
        private void AddChangeEquipmentRequest(IChangeEquipmentRequest request)
        {
            // Only one request is kept, so a previous pending one is cancelled before the new one
            // is accepted.
            if ( _request != null )
            {
                _request.Cancel();
                _request = null;
            }

            _request = request;
            // OnAccept is called immediately; Do follows later from OnFixedUpdate, once the
            // request's condition passes.
            _request.OnAccept();
        }

        #endregion

        /// <summary>
        /// 食物物品数量
        /// </summary>
        /// <param name="inventory"></param>
        /// <returns></returns>
        private int GetFoodItemCount(ISlotContainer inventory)
        {
            // Counts units, not slots: every non-empty slot whose prototype is food, except
            // drinkable water, adds its stack count.
            var foodNum = 0;
            foreach ( var slotReference in inventory.GetAllSlotReference() )
            {
                var slot = (InventoryItemSlot)slotReference.GetItemSlot();
                if ( !slot.IsEmpty() && slot.GetItem().GetPrototype().CheckExtType(ExtType.ExtTypes_Food)
                                     && !ItemService.isDrinkableWater(slot.GetItemId()))
                {
                    foodNum += slot.Count;
                }
            }

            return foodNum;
        }
        /// <summary>
        /// 医疗物品数量
        /// </summary>
        /// <param name="inventory"></param>
        /// <returns></returns>
        public int GetMedItemCount(ISlotContainer inventory)
        {
            // Counts units of the three listed medicine ids only, and only among items whose base
            // type is item.
            var medNum = 0;
            foreach ( var slotReference in inventory.GetAllSlotReference() )
            {
                var slot = (InventoryItemSlot)slotReference.GetItemSlot();
                if ( !slot.IsEmpty() && slot.GetItem().GetPrototype().BASETYPE == BaseType.BaseType_Item )
                {
                    if ( slot.GetItemId() == "Item_Medicine_Cheesecloth_T01" || slot.GetItemId() == "Item_Medicine_External_T01" ||
                         slot.GetItemId() == "Item_Medicine_Pill_T01" )
                    {
                        medNum += slot.Count;
                    }
                }
            }

            return medNum;
        }
        /// <summary>
        /// 武器物品耐久总值
        /// </summary>
        /// <param name="inventory"></param>
        /// <returns></returns>
        public float GetAnlingWeaponEndurance(ISlotContainer inventory)
        {
            // Starts at -1 as a no-weapon marker and switches to 0 at the first counted weapon, so
            // no weapons give -1 while weapons with 0 endurance give 0. A weapon counts when its
            // base type is weapon, its first ext type is weapon, and it is not the listed
            // slingshot id.
            var enduranceNUm = -1f;
            foreach ( var slotReference in inventory.GetAllSlotReference() )
            {
                var slot = (InventoryItemSlot)slotReference.GetItemSlot();
                if ( !slot.IsEmpty() && slot.GetItem().GetPrototype().BASETYPE == BaseType.BaseType_Weapon &&
                     slot.GetItem().GetPrototype().ExtTypes.Length >= 1 &&
                     slot.GetItem().GetPrototype().ExtTypes[0] == ExtType.ExtTypes_Weapon &&
                     slot.GetItemId() != "Item_Weapon_Range_Slingshot_T01")
                {
                    if ( enduranceNUm == -1 )
                    {
                        enduranceNUm = 0;
                    }

                    enduranceNUm += slot.GetEndurance();
                }
            }

            return enduranceNUm;
        }

        /// <summary>
        /// Reads the item in the given slot, applies the named upgrade to that copy through
        /// ItemService, and writes the result back into the same slot.
        /// </summary>
        private void UpdateItem(int index, string upgradeOptionKey)
        {
            var slotReference = new ItemSlotReference(InventoryService.CommonInventory, index);
            ItemInfo item = slotReference.GetItemReference().GetItemInfo();
            ItemService.UpgradeItem(ref item, upgradeOptionKey);
            InventoryService.CommonInventory.SetSlotItem(slotReference, item);
        }

        /// <summary>
        /// On first discovery the id is recorded as not yet viewed, items with a Booktag raise a
        /// guide notice, and shotgun items trigger their achievement. Ids already recorded, null or
        /// empty ids, and ids with no prototype change nothing.
        /// </summary>
        private void TryDiscoverNewItem(string itemId)
        {
            if ( string.IsNullOrEmpty(itemId) )
            {
                Debug.LogWarning("itemId is null");
                return;
            }

            var discoverDic = GameWorldBase.Instance.dicoveredItem;
            if ( !discoverDic.ContainsKey(itemId) )
            {
                var itemData = ItemService.GetItemPrototypeByItemId(itemId);
                if ( itemData == null )
                {
                    return;
                }

                if ( !string.IsNullOrEmpty(itemData.Booktag) )
                {
                    UIService.ShowInformCustom("ItemDiscover",
                        string.Format(Language.GetTheTranslation("UI/Inform/NewItemInGuide"),
                            Language.GetTheTranslation("Item/" + itemId)));
                }

                // false means discovered but not yet viewed; CheckedNewDiscoveredItem later sets
                // it to true.
                discoverDic[itemId] = false;
                
                // 检测武器猎手成就------------------------------
                if (ItemService.CheckIsShotGun(itemId))
                {
                    AchievementService.TriggerAchievement(GameAchievementId.Ach_Item_GetShotgun);
                } 
            }
        }

        /// <summary>
        /// Sets the viewed flag, and adds the id when it was never recorded as discovered.
        /// </summary>
        private void CheckedNewDiscoveredItem(string itemId)
        {
            GameWorldBase.Instance.dicoveredItem[itemId] = true;
        }

        /// <summary>
        /// Returns (recorded, viewed); an unknown id gives (false, false).
        /// </summary>
        private (bool, bool) GetItemDiscoverStatus(string itemId)
        {
            bool containts = false;
            bool hasBeenViewed = false;
            var discoverDic = GameWorldBase.Instance.dicoveredItem;
            if (discoverDic.TryGetValue(itemId, out bool status))
            {
                hasBeenViewed = status;
                containts = true;
            }

            return (containts, hasBeenViewed);
        }

        /// <summary>
        /// One row of the attribute check in CheckFoodHaveEffect: the food's delta, the attribute
        /// it raises, and the term naming that attribute in a "full" tip.
        /// </summary>
        public struct FoodAttributeEffectCheckData
        {
            public float deltaValue;
            public string attributeId;
            public string attributeFullTerm;
        }
    }
}
