/*
 * Provides static helpers for creating, classifying, dropping and upgrading items. Most queries
 * forward to public static delegates such as GetItemPrototypeImpl, which other code must assign
 * before use; calling a wrapper while its delegate is null throws NullReferenceException. Item
 * creation goes through one shared ItemBuilder from StartBuild, so each builder chain must reach
 * Build before the next one starts. Enhancement levels are stored in an item's mutable properties
 * keyed by option key, and ItemUpgradeDatabase supplies each option's max level and per-level
 * values. The asset instance, reached through the static Instance, holds two serialized lists that
 * add bonus recovery for listed medicine and man-made food.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Serialization;
using DG.Tweening;
using FMODUnity;
using Undying.Actor;
using Undying.GameCharacter;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.ResourceManagement.AsyncOperations;
using Undying;
using Undying.Inventory;
using Undying.Item;
using Undying.World;
using UnityEngine.AI;
using UnityEngine.AddressableAssets;

namespace Undying.Service
{
    [CreateAssetMenu(menuName = "Undying/Services/ItemService")]
    public class ItemService : BaseService
    {
        /// <summary>
        /// Implementation hooks assigned from outside this class; each matching static wrapper
        /// below only invokes its delegate.
        /// </summary>
        public static Func<string, ItemData> GetItemPrototypeImpl;
        public static Func<string, Sprite> GetItemIconImpl;
        public static Func<Sprite> GetWaterGroupIconImpl;
        public static Func<string, Sprite> GeIconImpl;
        public static Func<ItemInfo, Vector3, bool, IItemInstance> DropItemImpl;
        public static Action<ItemInfo, Vector3> DropItemNoInstanceImpl;
        public static Func<ItemInfo, Vector3, IPlacementInstance> PlaceItemImpl;
        public static Func<string, MemberType, List<string>, bool> CheckFoodHaveEffectImpl;
        public static Func<string, bool> CheckIsSymptomMedicationImpl;
        public static Func<string, bool> CheckIsWeaponImpl;
        public static Func<string, bool> CheckIsFoodImpl;
        public static Func<string, bool> CheckIsWaterImpl;
        public static Func<string, string> GetGroupFirstItemImpl;
        public static Func<string, string[]> GetGroupItemsImpl;
        public static Func<string, bool> CheckIsDecayFoodImpl;
        public static Action<string, string> SetGroupPreferredItemImpl;
        public static Func<string, string> GetGroupPreferredItemImpl;
        public static Func<string, bool> CheckIfSetGroupPreferredItemImpl;
        public static Func<string, Sprite> GetGroupIconImpl;
        public static Func<string, bool> CheckIsSymptomMedicineImpl;
        public static Func<ItemInfo, int> GetMaxEnduranceImpl;
        public static Func<ItemInfo, bool> CheckWeaponWithPoisonDamageEffectImpl;
        public static Func<ItemInfo, bool> CheckWeaponWithParalyzedEffectImpl;
        public static Func<string, string> GetSkillLimitCraftItemImpl;
        public static Func<string, bool> CheckWeaponAffectedByRainImpl;

        /// <summary>
        /// Single builder shared by every StartBuild call; created on first use and cleared on each
        /// reuse.
        /// </summary>
        private static ItemBuilder StaticItemBuilder;
        public const string WaterGroupId = "Water";
        public const string CutWoodGroupId = "CutWood";
        public const string AdditionalMaxEnduranceFromDurable = "AdditionalMaxEnduranceFromDurable";
        public const string AdditionalMaxEnduranceFromReinforce = "AdditionalMaxEnduranceFromReinforce";
        public const string AdditionalMaxEnduranceFromDelegatedTask = "AdditionalMaxEnduranceFromDelegatedTask";
        /// <summary>
        /// {0} is filled with the prototype's _Itemid to form the Addressables key in
        /// CreateItemModel.
        /// </summary>
        public const string AddressTemplate = "Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_{0}.prefab";
        /// <summary>
        /// Item ids listed here count as normal medicine, which adds
        /// MedicineHpHealthAdditionalRecoverValue to positive HP and health recovery.
        /// </summary>
        [SerializeField]
        private ItemList normalMedicineList;
        /// <summary>
        /// Item ids listed here count as man-made food, which adds
        /// FoodHungryThirstyAdditionalRecoverValue to positive hunger and thirst recovery.
        /// </summary>
        [SerializeField]
        private ItemList manMadeFoodList;
        /// <summary>
        /// When null, the recovery helpers skip both list-based bonuses.
        /// </summary>
        public static ItemService Instance;

        /// <summary>
        /// Returns whether the id belongs to an item group and, if so, that group's id.
        /// </summary>
        public static Func<string, (bool IsInGroup, string GroupId)>
            ItemIsInItemGroupImpl;

        /// <summary>
        /// Returns whatever GetItemPrototypeImpl yields; several helpers here treat a null result
        /// as an unknown id.
        /// </summary>
        public static ItemData GetItemPrototypeByItemId(string itemId)
        {
            return GetItemPrototypeImpl(itemId);
        }

        /// <summary>
        /// Returns ItemInfo.Null for an unknown id; otherwise the item starts at maximum endurance,
        /// computed here with the requested count and then clamped by Build to the single-unit
        /// maximum.
        /// </summary>
        public static ItemInfo CreateItemInfo(string itemId, int count = 1)
        {
            ItemData prototypeByItemId = GetItemPrototypeByItemId(itemId);
            if (prototypeByItemId == null)
                return ItemInfo.Null;
            int maxEndurance = GetMaxEndurance(new ItemInfo() { itemId = prototypeByItemId._Itemid, count = count });
            return CreateItemInfo(itemId, count, maxEndurance, 0);
        }

        /// <summary>
        /// Empty ids return ItemInfo.Null before StartBuild runs; for other ids, if the prototype
        /// lookup gives null, Build returns ItemInfo.Null.
        /// </summary>
        public static ItemInfo CreateItemInfo(string itemId, int count, float endurance, uint timeStamp = 0)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return ItemInfo.Null;
            }

            return StartBuild()
                .SetItemId(itemId)
                .SetCount(count)
                .SetEndurance(endurance)
                .SetTimeStamp(timeStamp)
                .Build();
        }

        /// <summary>
        /// Same as the id overload but skips the prototype lookup; a null prototype yields
        /// ItemInfo.Null from Build.
        /// </summary>
        public static ItemInfo CreateItemInfo(ItemData prototype, int count, float endurance, uint timeStamp = 0)
        {
            return StartBuild()
                .SetPrototype(prototype)
                .SetCount(count)
                .SetEndurance(endurance)
                .SetTimeStamp(timeStamp)
                .Build();
        }

        /// <summary>
        /// 根据指定的物品信息创建新的物品信息。
        /// </summary>
        /// <param name="source">源物品信息，用于创建新物品信息。</param>
        /// <param name="count">新物品的数量。</param>
        /// <returns>返回根据源物品信息创建的新物品信息。</returns>
        public static ItemInfo CreateItemInfo(ItemInfo source, int count)
        {
            // Only id, count and endurance go into the new item, so it gets a new guid, time stamp
            // 0 and Regular quality.
            var item = CreateItemInfo(source.itemId, count, source.endurance);
            // The source's property list replaces the empty one Build created, so enhancement
            // levels carry over to the new item.
            item.mutableProperties = source.mutableProperties;
            return item;
        }

        public static Sprite GetItemIcon(string itemId)
        {
            return GetItemIconImpl(itemId);
        }

        public static Sprite GetIcon(string key)
        {
            return GeIconImpl(key);
        }

        /// <summary>
        /// Every call clears and returns the same instance, so calling StartBuild again before
        /// Build wipes the first chain's settings.
        /// </summary>
        public static ItemBuilder StartBuild()
        {
            if (StaticItemBuilder == null)
            {
                StaticItemBuilder = new ItemBuilder();
            }
            else
            {
                StaticItemBuilder.Clear();
            }

            return StaticItemBuilder;
        }

        /// <summary>
        /// 在中心点周围的随机位置掉落物品
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <param name="center">中心点</param>
        /// <param name="distance">半径</param>
        /// <param name="playAnim"></param>
        /// <returns></returns>
        public static IItemInstance DropItemAtCircleRandom(ItemInfo itemInfo, Vector3 center, float distance = 1.0f, bool playAnim = true)
        {
            // ItemInfo.Null cannot be dropped; this throws instead of returning null.
            if (itemInfo.Equals(ItemInfo.Null))
                throw new Exception("itemInfo无效");

            Vector3 position = RandomDropPosition(distance, center);
            return DropItem(itemInfo, position, playAnim);
        }

        /// <summary>
        /// Picks a random offset inside a circle of radius distance on the XZ plane, then snaps it
        /// to the nearest navmesh point within distance, searching all areas (mask -1). If no
        /// navmesh point is found, the input position is returned unchanged.
        /// </summary>
        public static Vector3 RandomDropPosition(float distance, Vector3 position)
        {
            int layerMask = -1;
            Vector2 unitCircle = UnityEngine.Random.insideUnitCircle * distance;
            NavMeshHit randomPoint;
            if (NavMesh.SamplePosition(position + new Vector3(unitCircle.x, 0, unitCircle.y), out randomPoint, distance,
                    layerMask))
                position = randomPoint.position;
            return position;
        }

        public static IItemInstance DropItem(ItemInfo item, Vector3 position, bool playDropAnim = true)
        {
            return DropItemImpl(item, position, playDropAnim);
        }

        public static void DropItemNoInstance(ItemInfo item, Vector3 position)
        {
            DropItemNoInstanceImpl(item, position);
        }

        public static IPlacementInstance PlaceItem(ItemInfo item, Vector3 position)
        {
            return PlaceItemImpl(item, position);
        }

        /// <summary>
        ///  物品ID转食物ID
        ///  需要从物品ID类似这种Item_Food_Canned_Corn_T01转换成食物数据表的Id：Canned_Corn_T01
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static string GetFoodIdByItemId(string itemId)
        {
            // Each prefix is removed wherever it occurs, so Item_Medicine_X_T01 becomes X_T01; ids
            // without these prefixes pass through unchanged.
            return itemId.Replace("Item_Food_", string.Empty)
                .Replace("Item_Medicine_", string.Empty)
                .Replace("Item_Material_", string.Empty);
        }

        /// <summary>
        /// Buffer reused by SetShiny so that GetMaterials does not allocate a new list on each
        /// call.
        /// </summary>
        static List<Material> _mats = new List<Material>();

        public static void SetShiny(bool active, GameObject itemObj)
        {
            var meshRenderer = itemObj.GetComponentInChildren<MeshRenderer>();
            if (meshRenderer == null)
                return;

            if (_mats == null)
                return;

            // GetMaterials fills the buffer with this renderer's materials; only the first one
            // gets its _UseGlow value set to 1 or 0.
            meshRenderer.GetMaterials(_mats);
            _mats[0].SetFloat("_UseGlow", (active) ? 1 : 0);
        }

        /// <summary>
        /// Weighted random pick in which each entry owns the range (last, last + weight]. With
        /// weights 2 and 3 the sum is 5; a roll of 3.5 misses (0,2] and lands in (2,5], so the
        /// second entry is created. An empty array or all-zero weights roll 0, match nothing and
        /// return ItemInfo.Null.
        /// </summary>
        public static ItemInfo GetRandomItemFromDropConfig(DropItemConfig[] itemConfig)
        {
            float sum = 0;
            for (int i = 0; i < itemConfig.Length; i++)
            {
                sum += itemConfig[i].weight;
            }

            //上一位 加上 本位 >= random ,则本位中奖
            float random = UnityEngine.Random.Range(0, sum);
            float last = 0;
            ItemInfo item = ItemInfo.Null;
            for (int i = 0; i < itemConfig.Length; i++)
            {
                var local = itemConfig[i];
                if (last < random && last + local.weight >= random)
                {
                    // The winning entry's id, count and endurance go through CreateItemInfo, so
                    // its endurance is clamped to the item's maximum.
                    item = CreateItemInfo(local.item.ItemId, local.item.Count, local.item.Endurance);
                    break;
                }

                last += local.weight;
            }

            return item;
        }

        public static bool isDrinkableWater(string itemId)
        {
            // Only these two exact ids count as drinkable; the water-check delegate is not
            // consulted here.
            return ((itemId == "Item_Food_Water_Potable_T01") || (itemId == "Item_Material_Water_Dirty_T01"));
        }

        public static bool CheckFoodHaveEffect(string itemId, MemberType memberType, List<string> tipQueue)
        {
            return CheckFoodHaveEffectImpl(itemId, memberType, tipQueue);
        }

        /// <summary>
        /// Tries the player's inventory first; when TryReceiveItem refuses the item, it is dropped
        /// at the player's position instead.
        /// </summary>
        public static void ReturnItem(ItemInfo item, Undying.GameCharacter.Player.IPlayer player)
        {
            if (!player.TryReceiveItem(item, out _))
            {
                DropItem(item, player.Position); //角色身边
            }
        }

        public static bool CheckIsSymptomMedication(string itemId)
        {
            return CheckIsSymptomMedicationImpl(itemId);
        }

        public static bool CheckIsDecayFood(string itemId)
        {
            return CheckIsDecayFoodImpl(itemId);
        }

        public static bool CheckIsSymptomMedicine(string itemId)
        {
            return CheckIsSymptomMedicineImpl(itemId);
        }

        public static (bool inGroup, string groupId) ItemInItemGroup(string itemId)
        {
            return ItemIsInItemGroupImpl(itemId);
        }

        public static Sprite GetWaterGroupIcon()
        {
            return GetWaterGroupIconImpl();
        }

        public static string GetGroupFirstItem(string groupId)
        {
            return GetGroupFirstItemImpl(groupId);
        }

        public static string[] GetGroupItems(string groupId)
        {
            return GetGroupItemsImpl(groupId);
        }

        public static void SetGroupPreferredItem(string groupId, string itemId)
        {
            SetGroupPreferredItemImpl(groupId, itemId);
        }

        public static string GetGroupPreferredItem(string groupId)
        {
            return GetGroupPreferredItemImpl(groupId);
        }

        public static bool CheckIfSetGroupPreferredItem(string groupId)
        {
            return CheckIfSetGroupPreferredItemImpl(groupId);
        }

        public static Sprite GetGroupIcon(string groupId)
        {
            return GetGroupIconImpl(groupId);
        }

        /// <summary>
        /// An item is unique when its prototype has a negative trade value; the property pattern
        /// returns false for a null prototype.
        /// </summary>
        public static bool IsUniqItem(string itemId)
        {
            var data = GetItemPrototypeByItemId(itemId);
            if (data is { Tradevalue: < 0f })
            {
                return true;
            }

            return false;
        }

        public static bool CheckIsHandGun(string itemId)
        {
            if (itemId == "Item_Weapon_Range_Handgun_T01")
            {
                return true;
            }

            return false;
        }

        public static bool CheckIsShotGun(string itemId)
        {
            if (itemId == "Item_Weapon_Range_Shotgun_T01")
            {
                return true;
            }

            return false;
        }

        public static bool CheckWeaponWithPoisonDamageEffect(ItemInfo item)
        {
            return CheckWeaponWithPoisonDamageEffectImpl(item);
        }

        public static bool CheckWeaponWithParalyzedEffect(ItemInfo item)
        {
            return CheckWeaponWithParalyzedEffectImpl(item);
        }

        public static int GetMaxEndurance(ItemInfo item)
        {
            return GetMaxEnduranceImpl(item);
        }

        /// <summary>
        /// True only when every enhancement option of the item has reached its MaxLevel, with at
        /// most five options read into the buffer. An option that was never upgraded reads -1 and
        /// fails the check; an item with no options returns true.
        /// </summary>
        public static bool CheckItemIsMaxLevel(ItemInfo item)
        {
            var res = new ItemEnhanceOption[5];
            var optionCount = SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(item.itemId, res);
            for (int i = 0; i < optionCount; i++)
            {
                var upgradeOption = res[i];
                if (GetItemEnhanceLevel(item, upgradeOption.Key) < upgradeOption.MaxLevel)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Per option slot: -1 for slots past optionCount or for options never upgraded, the
        /// current level while below MaxLevel, and 999 once the option is maxed. Two options at
        /// levels 1 and 3, both with MaxLevel 3, give {1, 999, -1, -1, -1}.
        /// </summary>
        public static int[] GetItemEnhanceLevel(ItemInfo item)
        {
            int[] res = new[] { -1, -1, -1, -1, -1 };
            var options = new ItemEnhanceOption[5];
            var optionCount = SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(item.itemId, options);
            for (int i = 0; i < optionCount; i++)
            {
                var upgradeOption = options[i];
                var value = GetItemEnhanceLevel(item, upgradeOption.Key);
                if (value < upgradeOption.MaxLevel)
                    res[i] = value;
                else
                {
                    res[i] = 999;
                }
            }

            return res;
        }

        /// <summary>
        /// True as soon as any option has a stored level; the first upgrade stores 0, and -1 means
        /// no property.
        /// </summary>
        public static bool CheckItemIsEnhanced(ItemInfo item)
        {
            var res = new ItemEnhanceOption[5];
            var optionCount = SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(item.itemId, res);
            for (int i = 0; i < optionCount; i++)
            {
                var upgradeOption = res[i];
                if (GetItemEnhanceLevel(item, upgradeOption.Key) >= 0)
                    return true;
            }

            return false;
        }

        public static bool CheckIsWeapon(string itemId)
        {
            return CheckIsWeaponImpl(itemId);
        }

        public static bool CheckIsFood(string itemId)
        {
            return CheckIsFoodImpl(itemId);
        }

        public static bool CheckIsWater(string itemId)
        {
            return CheckIsWaterImpl(itemId);
        }

        /// <summary>
        /// Returns base and bonus satiety; the base gains FoodHungryThirstyAdditionalRecoverValue
        /// only if it is positive and the item is on the man-made food list. The bonus part is
        /// never adjusted.
        /// </summary>
        public static (float, float) GetHungryRecoverValue(string itemId, FoodData foodData)
        {
            var satiety = foodData.Satiety;
            var bonusSatiety = foodData.BonusSatiety;
            if (satiety > 0
                && Instance != null
                && Instance.CheckIsManMadeFood(itemId))
            {
                satiety += CodyService.FoodHungryThirstyAdditionalRecoverValue;
            }

            return (satiety, bonusSatiety);
        }

        /// <summary>
        /// Same rule as hunger recovery, applied to water content.
        /// </summary>
        public static (float, float) GetThirstyRecoverValue(string itemId, FoodData foodData)
        {
            var waterContent = foodData.WaterContent;
            var bonus = foodData.BonusWaterContent;
            if (waterContent > 0
                && Instance != null
                && Instance.CheckIsManMadeFood(itemId))
            {
                waterContent += CodyService.FoodHungryThirstyAdditionalRecoverValue;
            }

            return (waterContent, bonus);
        }

        /// <summary>
        /// HP recovery gains MedicineHpHealthAdditionalRecoverValue only when base HP is positive
        /// and the item is listed as normal medicine; the bonus is returned as is.
        /// </summary>
        public static (float, float) GetHpRecoverValue(string itemId, FoodData foodData)
        {
            var hp = foodData.HP;
            var bonus = foodData.BonusHP;
            if (hp > 0
                && Instance != null
                && Instance.CheckIsNormalMedicine(itemId))
            {
                hp += CodyService.MedicineHpHealthAdditionalRecoverValue;
            }

            return (hp, bonus);
        }

        /// <summary>
        /// Same rule as HP recovery, applied to health.
        /// </summary>
        public static (float, float) GetHealthRecoverValue(string itemId, FoodData foodData)
        {
            var health = foodData.Health;
            var bonus = foodData.BonusHealth;
            if (health > 0
                && Instance != null
                && Instance.CheckIsNormalMedicine(itemId))
            {
                health += CodyService.MedicineHpHealthAdditionalRecoverValue;
            }

            return (health, bonus);
        }

        public static string GetSkillLimitForCraftItem(string itemId)
        {
            return GetSkillLimitCraftItemImpl(itemId);
        }

        /// <summary>
        /// Instance lookups against the serialized lists; the static recovery helpers reach them
        /// through Instance.
        /// </summary>
        public bool CheckIsNormalMedicine(string itemId)
        {
            return normalMedicineList.List.Contains(itemId);
        }

        public bool CheckIsManMadeFood(string itemId)
        {
            return manMadeFoodList.List.Contains(itemId);
        }

        /// <summary>
        /// Loads and instantiates the item's prefab synchronously, because WaitForCompletion blocks
        /// until Addressables finishes. The object is created without a parent and its scale is
        /// multiplied by _Modelscale, so a prefab scale of 2 with _Modelscale 0.5 ends at 1. It is
        /// then reparented, and its local position and rotation are reset so it sits at the
        /// parent's origin. Returns null for a null prototype or a failed load.
        /// </summary>
        public static GameObject CreateItemModel(ItemData itemData, Transform parent = null)
        {
            if (itemData != null)
            {
                var handle = Addressables.InstantiateAsync(string.Format(AddressTemplate, itemData._Itemid), null,
                    false, true);
                var gameObj = handle.WaitForCompletion();
                if (gameObj == null)
                {
                    return null;
                }

                gameObj.name = itemData.GetItemId();
                gameObj.transform.localScale *= itemData._Modelscale;
                gameObj.transform.parent = parent;
                gameObj.transform.localPosition = new Vector3(0, 0, 0);
                gameObj.transform.localRotation = Quaternion.identity;

                var collider = gameObj.GetComponentInChildren<SphereCollider>();
                if (collider != null)
                {
                    Debug.Log(collider.radius);
                }

                return gameObj;
            }

            return null;
        }

        public static bool CheckWeaponAffectedByRain(string itemId)
        {
            return CheckWeaponAffectedByRainImpl(itemId);
        }

        /// <summary>
        /// Property keys for the current and maximum values that ItemBuilder sets on one specific
        /// item id.
        /// </summary>
        public const string PROPERTY_Key_CurrentValue = "CurrentValue";
        public const string PROPERTY_Key_MaxValue = "MaxValue";

        /// <summary>
        /// 获取道具的某个强化选项的级数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="optionKey"></param>
        /// <returns></returns>
        public static int GetItemEnhanceLevel(ItemInfo item, string optionKey)
        {
            if (item.TryGetMutablePropertyValue(optionKey, out Property value))
                return value.AsInt();
            return -1;
        }

        /// <summary>
        /// 计算物品给敌人的推行系数，为攻击敌人推行敌人的力度做加成。
        /// </summary>
        /// <param name="item">游戏物品的数据信息。</param>
        /// <returns>返回一个浮点数，表示敌人被推行力度的增加系数。</returns>
        public static float CalculateToHumanIncreasedPushBackForceFactor(ItemInfo item)
        {
            return GetWeaponEnhanceFloatValue<IncreasePushForceToHuman>(
                nameof(IncreasePushForceToHuman), item);
        }

        /// <summary>
        /// 计算当物品锋利时增加的伤害系数。
        /// </summary>
        /// <param name="item">游戏物品的数据信息。</param>
        /// <returns>返回一个浮点数，表示因物品锋利而增加的伤害系数。</returns>
        public static float CalculateSharpWeaponIncreasedDamageFactor(ItemInfo item)
        {
            return GetWeaponEnhanceFloatValue<IncreaseAllDamage>(
                nameof(IncreaseAllDamage), item);
        }

        /// <summary>
        /// 计算物品的防滑系数。
        /// </summary>
        /// <param name="item">游戏物品的数据信息。</param>
        /// <returns>返回一个浮点数，表示物品的防滑系数。</returns>
        public static float CalculateAntiSlipFactor(ItemInfo item)
        {
            // Anti-slip applies only while the current level is raining; otherwise it is 0
            // whatever the enhancement.
            if (!WeatherService.CheckCurrentLevelIsRaining())
                return 0;
            return GetWeaponEnhanceFloatValue<AntiSlip>(nameof(AntiSlip), item);
        }

        /// <summary>
        /// 计算使用物品进行伐木时，额外获得的木材数量。
        /// </summary>
        /// <param name="item">游戏物品的数据信息。</param>
        /// <returns>返回一个整数，表示使用物品进行伐木时额外获得的木材数量。</returns>
        public static int CalculateLoggingAdditionalOutputCount(ItemInfo item)
        {
            // Logging and Mining use int values, so a tool with no stored level adds 0 extra
            // output.
            return GetWeaponEnhanceValue<Logging, int>(nameof(Logging), item);
        }

        /// <summary>
        /// 计算使用物品进行采矿时，额外获得的矿石数量。
        /// </summary>
        /// <param name="item">游戏物品的数据信息。</param>
        /// <returns>返回一个整数，表示使用物品进行采矿时额外获得的矿石数量。</returns>
        public static int CalculateMiningAdditionalOutputCount(ItemInfo item)
        {
            return GetWeaponEnhanceValue<Mining, int>(nameof(Mining), item);
        }

        /// <summary>
        /// 计算使用灵摆类工具时收集范围的增加系数
        /// </summary>
        /// <param name="item">游戏物品的数据信息</param>
        /// <returns>返回一个浮点数，表示使用灵摆类工具时收集范围增加的系数</returns>
        public static float CalculateOscillationIncreasedRadiusFactor(ItemInfo item)
        {
            return GetWeaponEnhanceFloatValue<Oscillation>(
                nameof(Oscillation), item);
        }

        /// <summary>
        /// 计算使用充能类道具时减速效果的增加系数
        /// </summary>
        /// <param name="item">游戏物品的数据信息</param>
        /// <returns>返回一个浮点数，表示使用充能类道具时减速效果增加的系数</returns>
        public static float CalculateSlowDownDurationIncreasedFactor(ItemInfo item)
        {
            return GetWeaponEnhanceFloatValue<DecelerationDuration>(
                nameof(DecelerationDuration), item);
        }

        /// <summary>
        /// 计算突击技能的伤害提升系数。
        /// </summary>
        /// <param name="item">游戏物品的数据信息。</param>
        /// <returns>返回一个浮点数，表示突击技能的伤害提升系数。</returns>
        public static float CalculateAssaultDamageIncreaseFActor(
            ItemInfo item)
        {
            return GetWeaponEnhanceFloatValue<IncreaseAssaultDamage>(
                nameof(IncreaseAssaultDamage), item);
        }

        /// <summary>
        /// Returns the value for the item's current level of one option: level n reads levels[n]
        /// from the option config cast to T. With no stored level the result is default(U), so an
        /// unenhanced weapon gives 0. The cast needs the option configured under that key to be of
        /// type T.
        /// </summary>
        public static U GetWeaponEnhanceValue<T, U>(string optionKey, ItemInfo item)
            where T : ItemEnhanceOption<U>
        {
            U value = default;
            var level = GetItemEnhanceLevel(item, optionKey);
            if (level >= 0)
                value = ((T)SingletonData.ItemUpgradeDatabase.GetEnhanceOption(item.itemId, optionKey)).levels[level]
                    .value;
            return value;
        }

        public static float GetWeaponEnhanceFloatValue<T>(string upgradeOptionKey,
            ItemInfo item)
            where T : ItemEnhanceOption<float>
        {
            // Fixes U to float so callers only name the option type.
            return GetWeaponEnhanceValue<T,
                float>(upgradeOptionKey, item);
        }

        public static int GetWeaponEnhanceIntValue<T>(string upgradeOptionKey,
            ItemInfo item)
            where T : ItemEnhanceOption<int>
        {
            return GetWeaponEnhanceValue<T,
                int>(upgradeOptionKey, item);
        }

        /// <summary>
        /// Checks run in this order, so an item that can be equipped as a weapon goes to the weapon
        /// slot even if it is also clothing, and the two exact ids are matched before the clothing
        /// and tool checks. Returns null when nothing matches. A prototype must exist for itemId.
        /// </summary>
        public static EquipmentSlotType? GetItemEquipSlotType(string itemId)
        {
            var itemData = GetItemPrototypeByItemId(itemId);
            if (itemData.CheckExtType(ExtType.canequip_weapon))
            {
                return EquipmentSlotType.weaponSlot;
            }
            else if (itemId == "Item_Tools_GasMask_T01")
            {
                return EquipmentSlotType.maskSlot;
            }
            else if (itemId == "Item_Event_Armband_T01")
            {
                return EquipmentSlotType.armband;
            }
            else if (itemData.CheckExtType(ExtType.Clothing))
            {
                return EquipmentSlotType.armorSlot;
            }
            else if (itemData.CheckExtType(ExtType.vehicletools))
            {
                return EquipmentSlotType.toolSlot;
            }

            return null;
        }

        /// <summary>
        /// Compares the prototype's Booktag string with the enum member's name; unknown ids return
        /// false.
        /// </summary>
        public static bool CheckBookTag(string itemId, SurvivalBookItemType tagType)
        {
            var data = ItemService.GetItemPrototypeByItemId(itemId);
            if (data == null)
            {
                return false;
            }

            return data.Booktag == tagType.ToString();
        }

        /// <summary>
        /// Total value of the stack: per-unit _Itemvalue times count.
        /// </summary>
        public static int CalculateItemItemValue(ItemInfo item)
        {
            return GetItemPrototypeByItemId(item.itemId)._Itemvalue * item.count;
        }

        /// <summary>
        /// 根据给定的堆叠数量拆分物品信息。
        /// </summary>
        /// <param name="item">要拆分的物品信息。</param>
        /// <param name="stackCount">堆叠的数量。</param>
        /// <returns>返回由拆分后的物品信息组成的列表。</returns>
        public static List<ItemInfo> SplitItem(ItemInfo item, int stackCount)
        {
            var count = item.count;
            var res = new List<ItemInfo>();
            while (count > 0)
            {
                var take = Mathf.Min(count, stackCount);
                count -= take;

                res.Add(CreateItemInfo(item.itemId, take, item.endurance));
            }

            return res;
        }

        /// <summary>
        /// Accepts only non-empty slots that hold this exact knife id with endurance above zero.
        /// </summary>
        public static bool KnifeFilter(InventoryItemSlot ItemSlot)
        {
            if (!ItemSlot.IsEmpty() && ItemSlot.GetEndurance() > 0f && ItemSlot.GetItemId() == "Item_Weapon_Melee_Knife_T01")
            {
                return true;
            }
            return false;
        }

        public static string GetItemName(string itemId)
        {
            return Language.GetTheTranslation($"Item/{itemId}");
        }

        /// <summary>
        /// Fills placeholders in the translated description: antidote, delay and herbal tea items
        /// take their numbers from config assets, and percentages are written as the value times
        /// 100 followed by %. Items with pressure data are formatted again afterwards with their
        /// percent, so 0.2 becomes 20%.
        /// </summary>
        public static string GetItemDescription(string itemId)
        {
            var translation = LanguageService.GetTranslation($"Item/{itemId}_des");
            var data = SingletonData.MedicineAntidoteConfigAsset;
            switch (itemId)
            {
                case "Item_Medicine_Antidote_Potable_T01":
                    translation = string.Format(translation, data.IncreaseHpLimit, data.WeakTimeHour);
                    break;
                case "Item_Medicine_Antidote_Potable_T02":
                    translation = string.Format(translation, data.IncreaseHpLimit, data.PauseDeclineTimeHour);
                    break;
                case "Item_Medicine_Antidote_Potable_T03":
                    translation = string.Format(translation, data.IncreaseHpLimit, data.IncreaseAttackPower,
                        data.IncreaseAttackPowerTimeHour);
                    break;
                case "Item_Medicine_Antidote_Potable_T04":
                    translation = string.Format(translation, data.IncreaseHpLimit, data.RecoverHpPerHour,
                        data.RecoverHpTimeHour);
                    break;
                case "Item_Medicine_Antidote_Potable_T05":
                    translation = string.Format(translation, data.IncreaseHpLimit,
                        $"{data.IncreaseInteractSpeedPercent * 100}%",
                        data.IncreaseInteractSpeedTimeHour);
                    break;
                case "Item_Medicine_Delay_Potable_T01":
                    translation = string.Format(translation, SingletonData.MedicineDelayConfigAsset.DelayHour,
                        SingletonData.MedicineDelayConfigAsset.DurationHour);
                    break;
                case "Item_Medicine_HerbalTea_T01":
                    translation = string.Format(translation, SingletonData.HerbalTeaConfig.ReduceHour,
                        SingletonData.HerbalTeaConfig.ReduceHour);
                    break;
            }

            var pressureData =
                SingletonData.CodyPressureItemDatabase.GetData(itemId);
            if (pressureData != null)
            {
                translation = string.Format(translation, $"{pressureData.percent * 100}%");
            }

            return translation;
        }

        /// <summary>
        /// Throws when the item has no option configured under this key.
        /// </summary>
        public static ItemInfo UpgradeItem(ref ItemInfo input, string upgradeOptionKey)
        {
            var option = SingletonData.ItemUpgradeDatabase.GetEnhanceOption(input.itemId, upgradeOptionKey);
            if (option == null)
                throw new Exception($"无法找到{input.itemId}的{upgradeOptionKey}升级项配置");
            return UpgradeItem(ref input, option);
        }

        /// <summary>
        /// Writes level 0 on the first upgrade; each later upgrade adds 1, capped at MaxLevel. With
        /// MaxLevel 3, levels go 0, 1, 2, 3 and then stay at 3. The ref argument is changed in
        /// place and also returned.
        /// </summary>
        public static ItemInfo UpgradeItem(ref ItemInfo input, ItemEnhanceOption upgradeOption)
        {
            input.SetMutablePropertyValue(upgradeOption.Key,
                input.TryGetMutablePropertyValue(upgradeOption.Key, out Property val)
                    ? Mathf.Clamp(val.AsInt() + 1, 0, upgradeOption.MaxLevel)
                    : 0);
            return input;
        }

        /// <summary>
        /// Adds the item as an ItemActor at a fixed position in the first DynamicDropContainer
        /// among that level's actors; logs an error when the level has none.
        /// </summary>
        public static void DropItemToHouseL1(ItemInfo item)
        {
            var container =
                GameWorldBase.Instance.levels["AnLing_House_L1"].Actors.Values.FirstOrDefault(x =>
                        x is DynamicDropContainer) as
                    DynamicDropContainer;
            if (container != null) container.AddActor(new ItemActor()
            {
                Position = new Vector3(5.3f, 0.4f, 6.7f), itemInfo = item
            });
            else Debug.LogError("container is null");
        }

        /// <summary>
        /// Stack value is count times per-unit _Itemvalue. Only a strictly greater value replaces
        /// the current best, so ties keep the earlier item. Returns null for an empty array or when
        /// no value exceeds 0.
        /// </summary>
        public static string GetHighestValueItemId(ItemInfo[] itemCollection)
        {
            float maxValues = 0;
            string maxValueItemId = null;

            foreach (var item in itemCollection)
            {
                var itemValue = item.count * GetItemPrototypeByItemId(item.itemId)._Itemvalue;
                if (itemValue > maxValues)
                {
                    maxValues = itemValue;
                    maxValueItemId = item.itemId;
                }
            }

            return maxValueItemId;
        }
    }
}
