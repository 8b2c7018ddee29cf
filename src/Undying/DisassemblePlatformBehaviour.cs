/*
 * A workbench MonoBehaviour bound to a DisassmblePatform actor lets players disassemble, mend and
 * enhance items, and handles its own level and efficiency upgrades. Bind stores the actor, clamps
 * its level, then refreshes the break-return materials and the active model; the actor's level,
 * efficiency level and in-progress item slots are the state shared by every other member. The
 * three HandlePlayer* methods share one shape: check homePowerSource against a power cost, check
 * materials unless freeDisassemble is set, dispatch to IMainPlayer or IPartnerCody, translate the
 * returned CraftResult into failReason, and fix up equipment on success. Once the work completes,
 * GivePlayerItem, DoMend, DoEnhance, CostMaterial and WorkSuccess apply the results, and
 * MainWorkerJoin/MainWorkerExit mark the working state.
 */
using System;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using System.Collections.Generic;
using System.Numerics;
using Sirenix.Serialization;
using Undying.GameData;
using Vector3 = UnityEngine.Vector3;

namespace Undying
{
    public class DisassemblePlatformBehaviour : MonoActorBehaviour<DisassmblePatform>, IDisassemblePlatform, IItemContainer, IItemProvider, IItemReceiver, IInteractTarget, IWorkTarget, IStudyTarget, IProgressReader, IUpgradable, IDevice
    {
        [SerializeField] private string upgradeWindowTitleTerm = "UI/Diassemble/Upgrade";

        /// <summary>
        /// Set only through EnhancingItem, whose setter also copies the referenced item's info into
        /// the actor's enhancingItem.
        /// </summary>
        private ItemReference _enhancingItemRef;
        /// <summary>
        /// Sent as the argument of the "UpgradePlateform" event when SubUpgrade raises the
        /// efficiency level, in place of the level-based DisassemblePlatformId.
        /// </summary>
        public string subUpgradeDisassemblePlatformId;

        [SerializeField] private Transform anlingAnchor;
        [SerializeField] private Transform codyAnchor;
        [SerializeField] private MainCharacterAnimationPlayers animationPlayers;
        [SerializeField] private Transform dropAnchor;

        /// <summary>
        /// Every power check reads this source's RemainingPower, and HasPower, InfinitePower and
        /// CostPower forward to it, so it must be assigned in the Inspector.
        /// </summary>
        [SerializeField] private HomePowerSource homePowerSource;

        // 不同等级的车间外观模型
        [SerializeField] private GameObject[] models;

        [SerializeField] private WorkDoneFxId _workDoneFxId;
        [SerializeField] private Transform _workDoneFxPos;

        [SerializeField] private Transform studyTarget;

        [SerializeField] private UnityEvent onBind;

        //升级结事件
        [SerializeField] private UnityEvent onUpgrade;

        /// <summary>
        /// Starting level for a freshly created actor in Get_NewActor; also used as the index into
        /// models, so it must be a valid index there.
        /// </summary>
        [SerializeField] private int initLevel;

        // 效率缩减时间百分比
        [SerializeField, Header("效率缩减时间百分比")]
        private float efficencyRate;

        // 是否免费升级强化
        [SerializeField, Header("是否免费升级强化")]
        private bool freeDisassemble;


        /// <summary>
        /// GetAllItemReference turns each entry here into an ItemReference; no other member of this
        /// class reads or writes it.
        /// </summary>
        private List<Item.ItemInfo> outputs = new List<ItemInfo>();
        private DisassmblePatform disassmblePatform;


        /// <summary>
        /// Overwritten by each HandlePlayerDisassemble call and read back through
        /// DisassembleItemCount, so it always holds the count of the most recent disassemble
        /// request.
        /// </summary>
        private int disassembleItemCount = 1;

        // 1.  打断掉落物
        [Header("打断掉落物")] private int waitToGiveEndurence;
        private Item.ItemInfo _mendingItem;
        /// <summary>
        /// Public flag that CheckIsEnhanceMaterialEnough returns unchanged, so whatever sets it
        /// decides whether a non-free enhance passes the material check.
        /// </summary>
        public bool matEnough;

        /// <summary>
        /// The HandlePlayer* methods only compare against RemainingPower; this method is where
        /// power is actually deducted from the home source.
        /// </summary>
        public void CostPower(float power)
        {
            homePowerSource.CostPower(power);
        }


        /// <summary>
        /// Order matters here: the level is clamped first because RefreshBreakReturnMaterials and
        /// RefreshModel both use the level, the latter as an array index. With freeDisassemble,
        /// level 0 and max 1, the loop runs once: Upgrade moves the level to 1 and i becomes 1,
        /// which ends the loop.
        /// </summary>
        public override void Bind(DisassmblePatform actor)
        {
            disassmblePatform = actor;

            //防止超过最大等级
            int maxLevel = GetMaxLevel();

            if (disassmblePatform.level > maxLevel)
                disassmblePatform.level = maxLevel;

            // position
            disassmblePatform.Position = Anchor != null ? Anchor.position : transform.position;

            // facility name
            disassmblePatform.facilityNameTerm = FacilityNameTerm;

            // outputs
            RefreshBreakReturnMaterials();

            // model
            RefreshModel();


            //免费升级
            if (IsFreeDisassemble)
                for (var i = GetCurrentLevel(); i < GetMaxLevel(); i++)
                    Upgrade();

            onBind?.Invoke();
        }

        /// <summary>
        /// Builds the default actor with all three work slots set to ItemInfo.Null and the level
        /// set to initLevel.
        /// </summary>
        public override DisassmblePatform Get_NewActor()
        {
            return new DisassmblePatform()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                disassemblingItem = Item.ItemInfo.Null,
                mendingItem = Item.ItemInfo.Null,
                enhancingItem = Item.ItemInfo.Null,
                level = initLevel,
            };
        }

        #region 视觉表现

        #region 出入口

        public Transform StudyAnchor
        {
            get => studyTarget;
        }


        public GameObject GameObject => gameObject;

        public InteractCategory StudyType => InteractCategory.InspectContent;

        #endregion
        

        /// <summary>
        /// Level-suffixed key for CraftPlatformDatabase lookups, e.g.
        /// "craft_platform_disassemble_1" at level 1. Upgrade materials, downgrade materials, UI
        /// text and the upgrade event all use it, so they follow the current level.
        /// </summary>
        public string DisassemblePlatformId => $"craft_platform_disassemble_{disassmblePatform.level}";

        public string DisassembleEfficiencyId => "craft_platform_disassemble_Efficiency";

        /// <summary>
        /// 正在分解的物品
        /// </summary>
        public Item.ItemInfo DisassemblingItem
        {
            get => disassmblePatform.disassemblingItem;
            set => disassmblePatform.disassemblingItem = value;
        }
        
        /// <summary>
        /// 获得分解一件物品的能源扣除数量
        /// </summary>
        public float GetDisassemblePowerCost(string itemId)
        {
            // The power cost comes from the disassemble recipe for the item;
            // HandlePlayerDisassemble multiplies it by the requested count.
            return DisassembleService.GetRecipe(itemId).GetPowerCost();
        }

        /// <summary>
        /// 正在修复的物品
        /// </summary>
        public Item.ItemInfo MendingItem
        {
            get => disassmblePatform.mendingItem;
            set => disassmblePatform.mendingItem = value;
        }

        /// <summary>
        /// 正在被修复的物品信息
        /// </summary>
        public Item.ItemInfo MendingItemInfo => disassmblePatform.mendingItem;

        /// <summary>
        /// 获得修复一件物品的能源扣除数量
        /// </summary>
        /// <param name="itemId">物品Id</param>
        /// <param name="itemEndurance">当前耐久度</param>
        /// <param name="maxEndurance">最大耐久度</param>
        /// <returns></returns>
        public float GetMendPowerCost(string itemId, float itemEndurance, float maxEndurance)
        {
            // When the item id has no mend entry, the lookup falls back to the prototype's
            // broken-form id. Example: max 100 and current 40 pass 60 lost points to GetPowerCost.
            var database = SingletonData.MendableItemDatabase;
            var data = database.GetData(itemId);
            if (data == null)
            {
                // 获取该物品的破损态Id
                var brokenId = ItemService.GetItemPrototypeByItemId(itemId)._ItemBrokenId;
                data = database.GetData(brokenId);
            }

            var enduranceLost = maxEndurance - itemEndurance;
            return data.GetPowerCost(enduranceLost);
        }

        /// <summary>
        /// 正在强化的物品
        /// </summary>
        public ItemReference EnhancingItem
        {
            get => _enhancingItemRef;
            // Mirrors the reference into the actor so that EnhancingItemInfo and saved state show
            // the same item as the reference.
            set
            {
                _enhancingItemRef = value;
                disassmblePatform.enhancingItem = _enhancingItemRef.GetItemInfo();
            }
        }

        /// <summary>
        /// 正在被强化的物品信息
        /// </summary>
        public Item.ItemInfo EnhancingItemInfo => disassmblePatform.enhancingItem;

        /// <summary>
        /// 实体对象
        /// </summary>
        public GameObject Entity => gameObject;

        /// <summary>
        /// 大机器旁边的停放点
        /// </summary>
        public Transform Anchor => anlingAnchor;

        public string UpgradeWindowTitleTerm => upgradeWindowTitleTerm;

        /// <summary>
        /// 工作台全局修理的交互ID
        /// </summary>
        public string FixInteractId => "InteractData_Repair_Plat_Disassemble";
        public string UpgradeInteractId => "InteractData_Upgrade_Plat_Disassemble";

        #endregion
        


        #region IUpgradable

        /// <summary>
        /// 当前升级等级
        /// </summary>
        /// <returns></returns>
        public int GetCurrentLevel()
        {
            return disassmblePatform.level;
        }

        /// <summary>
        /// The level cap is fixed at 1. Bind clamps stored levels to it, and Upgrade at this level
        /// turns into an efficiency upgrade.
        /// </summary>
        public int GetMaxLevel()
        {
            return 1;
        }

        public int GetEfficencyLevel()
        {
            return disassmblePatform.efficiencyLevel;
        }

        /// <summary>
        /// 执行升级
        /// </summary>
        public void Upgrade()
        {
            // At the level cap, Upgrade delegates to SubUpgrade and does not raise the level.
            if (disassmblePatform.level == GetMaxLevel())
            {
                SubUpgrade();
                return;
            }

            int nextLevel = disassmblePatform.level + 1;
            if (nextLevel > GetMaxLevel())
                return;

            // The level is set before the refreshes and the event, so DisassemblePlatformId and
            // the model index already point to the new level when they are read.
            disassmblePatform.level = nextLevel;
            RefreshBreakReturnMaterials();
            RefreshModel();
            //升级结事件
            onUpgrade?.Invoke();
            EventService.Trigger("UpgradePlateform",DisassemblePlatformId);
            UpgradePlatform_Effect effect;
           
            // Plays the upgrade animation on the newly activated model if it carries
            // UpgradePlatform_Effect; nextLevel must be a valid index into models.
            if (models[nextLevel].TryGetComponent(out effect)) {
                effect.StartUpgradeAnimation();
            }
            
        }
        /// <summary>
        /// 是否可降级 (可拆除)
        /// </summary>
        public bool CanDowngrade => true;

        /// <summary>
        /// 执行降级 (拆除此设施)
        /// </summary>
        public void Downgrade()
        { 
            // Level 0 has no previous level, so Downgrade does nothing there. Otherwise it reuses
            // the onUpgrade event but fires no "UpgradePlateform" event and plays no animation.
            int prevLevel = disassmblePatform.level - 1;
            if (prevLevel >= 0)
            {
                disassmblePatform.level = prevLevel;

                RefreshBreakReturnMaterials();
                RefreshModel();
                onUpgrade?.Invoke();
            }
        }
        /// <summary>
        /// 执行升级效率
        /// </summary>
        public bool SubUpgrade()
        {
            // Efficiency rises at most once: when efficiencyLevel already equals 1, this logs an
            // error and returns false without firing the event.
            var currentLevel = disassmblePatform.efficiencyLevel;
            if (disassmblePatform.efficiencyLevel == 1)
            {
                Debug.LogError("已达到最到高级");
                return false;
            }
            UpgradeEfficiency();
            //升级结事件
            EventService.Trigger("UpgradePlateform",subUpgradeDisassemblePlatformId);
            UpgradePlatform_Effect effect;
           
            // Animates the model of the current platform level, since the platform level itself
            // does not change here.
            if (models[disassmblePatform.level].TryGetComponent(out effect))
            {
               
                effect.StartUpgradeAnimation();
            }
            return true;
        }

        /// <summary>
        /// Raises the efficiency level unconditionally and always returns true; the cap is checked
        /// only in SubUpgrade.
        /// </summary>
        public bool UpgradeEfficiency()
        {
            disassmblePatform.efficiencyLevel++;
            return true;
        }


        #endregion

        #region 模型

        /// <summary>
        /// 刷新模型
        /// </summary>
        private void RefreshModel()
        {
            // Hides every non-null model, then shows the one for the current level, so exactly one
            // level model is visible. The level must index a non-null entry of models.
            if (models == null)
                return;

            for (int i = 0; i < models.Length; i++)
                if (models[i] != null)
                    models[i].SetActive(false);
            models[disassmblePatform.level].SetActive(true);
        }

        #endregion

        #region 工作台相关

        public ItemMaterial[] GetUpgradeMaterials()
        {
            return SingletonData.CraftPlatformDatabase.GetData(DisassemblePlatformId).GetUpgradeMaterials();
        }

        public ItemMaterial[] GetEfficiencyUpgradematerials()
        {
            return SingletonData.CraftPlatformDatabase.GetData(DisassembleEfficiencyId).GetUpgradeMaterials();
        }

        /// <summary>
        /// Looks up the downgrade materials for the current level in the level-specific platform
        /// entry; RefreshBreakReturnMaterials stores them on the actor.
        /// </summary>
        public ItemMaterial[] GetDowngradeMaterials()
        {
            int currentLevel = GetCurrentLevel();
            return SingletonData.CraftPlatformDatabase.GetData(DisassemblePlatformId).GetDowngradeMaterials(currentLevel).ToArray();
        }

        #endregion

        #region 行为树

        public string ActorName => GetDialogTitle();

        public bool GetUpgradeInteractNameTermByInteractId => true;

        public string UpgradeInteractNameTerm => String.Empty;

        #region UI显示

        /// <summary>
        /// The title is translated here, while the description is returned as the raw database
        /// text.
        /// </summary>
        public (string, string) GetUpgradeInfoText()
        {
            var data = SingletonData.CraftPlatformDatabase.GetData(DisassemblePlatformId);

            string titleText    = Language.GetTheTranslation(data._Name);
            string descText    = data._Describe;
            return (titleText: titleText, descText: descText);
        }

        /// <summary>
        /// 获取当前设施效率提升的相关描述名称(标题、描述)
        /// </summary>
        public (string, string) GetEfficiencyUpgradeInfoText()
        {
            var data = SingletonData.CraftPlatformDatabase.GetData(DisassembleEfficiencyId);

            string titleText    = Language.GetTheTranslation(data._Name);
            string descText    = data._Describe;
            return (titleText: titleText, descText: descText);
        }

        /// <summary>
        /// Starts or drops the crafting sound instance keyed by "Disassemble" and the event path;
        /// progress is passed through only when starting.
        /// </summary>
        public void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0)
        {
            if (play)
                SoundService.PlaySFXInstance("Disassemble",  "event:/SFX/AnlingCody/Crafting",pos,progress);
            else
                SoundService.DropSFXInstance("Disassemble", "event:/SFX/AnlingCody/Crafting");
        }


        #endregion

        #endregion

        #region IDevice

        /// <summary>
        /// 设备是否开启
        /// </summary>
        public bool HasPower => homePowerSource.CanProvidePower;

        /// <summary>
        /// 是否有无限能源
        /// </summary>
        public bool InfinitePower => homePowerSource.InfinitePower;

        /// <summary>
        /// 剩余能源
        /// </summary>
        public float RemainingPower => homePowerSource.RemainingPower;

        #endregion

        #region CraftPlatform

        /// <summary>
        /// 主要执行角色
        /// </summary>
        public IPlayer MainWorker { get; private set; }
        /// <summary>
        /// 辅助
        /// </summary>
        public IPlayer HelpWorker { get; private set; }

        
        /// <summary>
        /// 免费分解功能
        /// </summary>
        public bool IsFreeDisassemble => freeDisassemble;

        
        /// <summary>
        /// 是否正在工作
        /// </summary>
        public bool Disassembling => MainWorker != null;
        /// <summary>
        /// 工作进度
        /// </summary>
        public float DisassembleProgress {get;}

        /// <summary>
        /// 开始工作的时间
        /// </summary>
        public uint DisassembleStartTime { get; private set; }

        /// <summary>
        /// 分解物品需要的工作台解锁等级
        /// </summary>
        public int DisassembleRequireLevel => 1;

        /// <summary>
        /// 修复物品需要的工作台解锁等级
        /// </summary>
        public int MendItemRequireLevel => 1;

        /// <summary>
        /// 强化物品需要的工作台解锁等级
        /// </summary>
        public int EnhanceItemRequireLevel => 1;

        /// <summary>
        /// Forwards DisassembleService's prefix unchanged.
        /// </summary>
        public string DisassemblePlatformIdPrefix => DisassembleService.DisassemblePlatformIdPrefix;

        public int DisassembleItemCount => disassembleItemCount;

        /// <summary>
        /// 玩家按下执行分解按钮后调用的方法
        /// </summary>
        /// <param name="player">玩家类型</param>
        /// <param name="itemRef">执行分解的物品</param>
        /// <param name="count">分解的数量</param>
        /// <returns></returns>
        public CraftResult HandlePlayerDisassemble(IPlayer player, ItemReference itemRef,int count , out string failReason)
        {
            failReason = String.Empty;

            disassembleItemCount = count;
            var itemId = itemRef.ItemId;
            
            if (homePowerSource.RemainingPower < GetDisassemblePowerCost(itemId) * DisassembleItemCount)
            {
                failReason =  LanguageService.GetTranslation("UI_Craft_NoPower");
                return CraftResult.FailReasonProcessing;
            }

            // The disassembling item is a new ItemInfo built from the referenced item with the
            // requested count.
            DisassemblingItem = ItemService.CreateItemInfo(itemRef.GetItemInfo(), DisassembleItemCount);

            // Defaults to Success, so an IPlayer that is neither IMainPlayer nor IPartnerCody
            // falls through to the success path.
            var behaviorResult = (CraftResult.Success, string.Empty);
            // 裘德执行分解
            switch (player)
            {
                case IMainPlayer playerMain: 
                    behaviorResult = playerMain.Disassemble(gameObject, itemRef); 
                    if (behaviorResult.Item1 == CraftResult.FailReasonBuffBan)
                    {
                        var reason = behaviorResult.Item2;
                        failReason = string.Format(LanguageService.GetTranslation("UI/Inform/BuffBanBehavior"), reason);
                    }
                    break;

                // 安玲呼唤赛琪分解
                case IPartnerCody playerCody:
                    behaviorResult = playerCody.BeCallToDisassemble(gameObject, itemRef);
                    break;
            }

            // These two checks sit outside the switch, so they apply whichever player type
            // produced the result.
            if(behaviorResult.Item1 == CraftResult.FailReason3)
                failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(behaviorResult.Item2));

            if (behaviorResult.Item1 == CraftResult.FailReason4)
                failReason = LanguageService.GetTranslation("UI_Inventory_BusyTip_Cody");

            // 分解执行成功
            if (behaviorResult.Item1 == CraftResult.Success)
            {
                // 如果是装备在角色上
                var charType = InventoryService.GetCharacterEquippedWithThisItem(itemRef);
                if (charType != MemberType.Unknow)
                {
                    // 要把物品从角色上摘下来
                    var character = CharacterService.GetByMemberType(charType);
                    character.TryEquip(itemRef);
                }
                itemRef.ChangeCount(-DisassembleItemCount);
            }

            return behaviorResult.Item1;
        }

        /// <summary>
        /// 玩家按下执行修复按钮后调用的方法
        /// </summary>
        /// <param name="player">玩家类型</param>
        /// <param name="itemRef">执行修复的物品</param>
        /// <returns></returns>
        public CraftResult HandlePlayerMendItem(IPlayer player, ItemReference itemRef, out string failReason)
        {
            failReason = String.Empty;
            
            // 如果能源不够
            if (homePowerSource.RemainingPower < GetMendPowerCost(itemRef.ItemId, itemRef.Endurance, itemRef.GetMaxEndurance()))
            {
                failReason = LanguageService.GetTranslation("UI_Craft_NoPower");
                return CraftResult.FailReasonProcessing;
            }

            // 检查材料是否够
            if(!IsFreeDisassemble && !CheckIsMendMaterialEnough(itemRef))
            {
                failReason = Language.GetTheTranslation("UI/Craft/NotEnoughMaterial");
                return CraftResult.FailReasonMaterial;
            }

            var behaviorResult = (CraftResult.Success, string.Empty);
            // 需要执行这个流程
            switch (player)
            {
                case IMainPlayer playerMain:
                    behaviorResult = playerMain.MendItem(gameObject, itemRef);
                    if (behaviorResult.Item1 == CraftResult.FailReasonBuffBan)
                    {
                        var reason = behaviorResult.Item2;
                        failReason = string.Format(LanguageService.GetTranslation("UI/Inform/BuffBanBehavior"), reason);
                    }
                    break;

                case IPartnerCody playerCody:
                    behaviorResult = playerCody.BeCallToMendItem(gameObject, itemRef);

                    // Here the skill and busy messages are only filled in for IPartnerCody
                    // results, unlike in HandlePlayerDisassemble.
                    if(behaviorResult.Item1 == CraftResult.FailReason3)
                        failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(behaviorResult.Item2));

                    if (behaviorResult.Item1 == CraftResult.FailReason4)
                        failReason = LanguageService.GetTranslation("UI_Inventory_BusyTip_Cody");
                    break;
            }

            // 角色身上穿着的修复中的装备
            if (behaviorResult.Item1 == CraftResult.Success)
                if(player.CheckItemIsEquipped(itemRef))
                    // 重新穿上
                    player.TryEquip(itemRef);
                

            return behaviorResult.Item1;
        }

        /// <summary>
        /// 玩家按下执行强化按钮后调用的方法
        /// </summary>
        /// <param name="player">玩家类型</param>
        /// <param name="itemRef">执行强化的物品</param>
        /// <param name="optionKey"></param>
        /// <returns></returns>
        public CraftResult HandlePlayerEnhanceItem(IPlayer player, ItemReference itemRef, out string failReason,string optionKey)
        {
            string itemId = itemRef.ItemId;
            failReason = String.Empty;

            var powerCost = GetEnhanceItemPowerCost(itemId);
            // 如果能源不够
            if (homePowerSource.RemainingPower < powerCost)
            {
                failReason = LanguageService.GetTranslation("UI_Craft_NoPower");
                return CraftResult.FailReasonProcessing;
            }

            if (!IsFreeDisassemble)
            {
                var isMatEnough = CheckIsEnhanceMaterialEnough(itemRef);
                // 检查材料是否够
                if (!isMatEnough)
                {
                    failReason = Language.GetTheTranslation("UI/Craft/NotEnoughMaterial");
                    return CraftResult.FailReasonMaterial;
                }
                
                if(string.IsNullOrEmpty(optionKey))
                    return CraftResult.FailReasonMaterial;

            }

            var behaviorResult = (CraftResult.Success, string.Empty);
            // 需要执行这个流程
            switch (player)
            {
                case IMainPlayer playerMain:
                    behaviorResult = playerMain.EnhanceItem(gameObject, itemRef, optionKey);
                    if (behaviorResult.Item1 == CraftResult.FailReasonBuffBan)
                    {
                        var reason = behaviorResult.Item2;
                        failReason = string.Format(LanguageService.GetTranslation("UI/Inform/BuffBanBehavior"), reason);
                    }
                    break;

                case IPartnerCody playerCody:
                    behaviorResult = playerCody.BeCallToEnhanceItem(gameObject, itemRef,optionKey);

                    if(behaviorResult.Item1 == CraftResult.FailReason3)
                        failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(behaviorResult.Item2));

                    if (behaviorResult.Item1 == CraftResult.FailReason4)
                        failReason = LanguageService.GetTranslation("UI_Inventory_BusyTip_Cody");
                    break;
            }
            
            // 角色身上穿着的修复中的装备
            if (behaviorResult.Item1 == CraftResult.Success)
                if(player.CheckItemIsEquipped(itemRef))
                    // 重新穿上
                    player.TryEquip(itemRef);
                


            return behaviorResult.Item1;
        }

        /// <summary>
        /// 裘德加入工作时调用当方法
        /// </summary>
        /// <param name="playerGo"></param>
        public void MainWorkerJoin(GameObject playerGo)
        {
            // Records the worker's IPlayer and the game-time start, which DisassembleStartTime
            // exposes; Disassembling and IsMendingItem become true from here until MainWorkerExit.
            var player = playerGo.GetComponent<IPlayer>();

            MainWorker = player;
            DisassembleStartTime = TimeService.GetGameTotalSeconds();
        }

        /// <summary>
        ///  获取分解效率
        /// </summary>
        public float GetDisassembleEfficencyRate()
        {
            return efficencyRate;
        }


        /// <summary>
        /// 执行者离开工作时调用当方法
        /// </summary>
        public void MainWorkerExit()
        {
            MainWorker = null;
        }

        /// <summary>
        /// 赛琪加入工作时调用当方法
        /// </summary>
        /// <param name="playerGo"></param>
        public void HelpWorkerJoin(GameObject playerGo)
        {
            // Registers only the helper; the helper does not affect Disassembling or the start
            // time.
            var player = playerGo.GetComponent<IPlayer>();

            HelpWorker = player;

        }
        /// <summary>
        /// 赛琪离开工作时调用当方法
        /// </summary>
        public void HelpWorkerExit()
        {
            HelpWorker = null;

        }

        /// <summary>
        /// 工作结束了，给玩家物品
        /// </summary>
        public void GivePlayerItem(Item.ItemInfo disassemblingItem)
        {
            // Output comes from three sources: recipe output picked by the item's endurance state,
            // enhancement materials for each enhanced option, and any bullets left in a magazine.
            // Items the team inventory refuses are dropped around GetDropCenter.
            var recipe = GetRecipe(disassemblingItem.itemId);
            var itemList = recipe.GetDisassembleOutput(GetItemEnduranceState(disassemblingItem));

            List<Item.ItemInfo> enhanceItem = new List<ItemInfo>();
            // Fixed buffer for up to five enhance options; only the first count entries returned
            // by GetEnhanceOptionsNonAlloc are read.
            var itemEnhanceOptions = new ItemEnhanceOption[5];
            var count = SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(disassemblingItem.itemId,
                itemEnhanceOptions);

            //给与强化材料
            for (int i = 0; i < count; i++)
            {
                var enhanceOption = itemEnhanceOptions[i];
                int optionLevel = ItemService.GetItemEnhanceLevel(disassemblingItem, enhanceOption.Key);

                // Options at level 0 add nothing. Otherwise this adds the materials that
                // GetEnhanceMaterialsRequired returns for the option's current level.
                if (optionLevel > 0)
                {
                    var enhanceMat = enhanceOption.GetEnhanceMaterialsRequired(optionLevel);
                    enhanceItem.AddRange(enhanceMat.Select(material =>
                        ItemService.CreateItemInfo(material.itemId, material.count)));
                }
            }



            // 获得枪械中的弹药
            var bulletItemInfos = System.Array.Empty<ItemInfo>();
            // A weapon with loaded bullets yields one stack of its bullet item id with that count;
            // otherwise the bullet source stays empty.
            var bulletCount = GeneralMagazine.GetItemBulletCount(disassemblingItem);
            if (bulletCount > 0)
                bulletItemInfos = new []{ItemService.CreateItemInfo(GeneralMagazine.GetItemBulletItemId(disassemblingItem), bulletCount)};

            // 合并所有的物品
            var allProducedItem = itemList.Union(enhanceItem).Union(bulletItemInfos);
            foreach (var itemInfo in allProducedItem)
            {
                if (!InventoryService.TryReceiveTeamItem(itemInfo))
                    ItemService.DropItemAtCircleRandom(itemInfo, GetDropCenter(), 1);
            }
        }

        public Item.ItemInfo[] GetBonusItem(Item.ItemInfo disassemblingItem)
        {
            // A recipe bonus equal to ItemInfo.Null returns null rather than an empty array, so
            // callers must check for null.
            var recipe = DisassembleService.GetRecipe(disassemblingItem.itemId);
            var item = recipe.GetBonusItem();
            return item.Equals(Item.ItemInfo.Null) ? null :new[]{ item };
        }

        /// <summary>
        /// 获得物品的耐久状态
        /// </summary>
        public static int GetItemEnduranceState(Item.ItemInfo itemInfo)
        {
            Item.ItemInfo itemReference = itemInfo;

            var itemData = ItemService.GetItemPrototypeByItemId(itemInfo.itemId);
            if (itemData == null)
                return 0;
            if (itemData.CheckWithEndurance())
            {
                // 计算耐久百分比
                var maxEndurance = itemReference.GetMaxEndurance();
                var rate = (itemReference.endurance / maxEndurance);

                if (rate >= 0.7f)
                    return 1;
                if (rate >= 0.3f)
                    return 2;
                return 3;
            }

            return 0;

        }

        public Vector3 GetDropCenter()
        {
            // Falls back to the platform's own position when dropAnchor is unset.
            return dropAnchor != null ? dropAnchor.position : transform.position;
        }

        #endregion

        public IDisassembleData GetRecipe(string itemId)
        {
            return DisassembleService.GetRecipe(itemId);
        }

        private void RefreshBreakReturnMaterials()
        {
            // Rebuilt whenever the level changes, because the downgrade materials depend on the
            // level-specific platform id.
            disassmblePatform.returnMaterialsWhenBroken = GetDowngradeMaterials()
                .Select(x => ItemService.CreateItemInfo(x.itemId, x.count)).ToArray(); // this step will create items.
        }

        /// <summary>
        /// As a provider this platform holds nothing: it never provides an item and reports a count
        /// of 0.
        /// </summary>
        public bool TryProvideItem(string itemId, int count, out ItemInfo result)
        {
            result = Item.ItemInfo.Null;
            return false;
        }

        public int GetCanProvideCount(string itemId)
        {
            return 0;
        }

        public IEnumerable<ItemReference> GetAllItemReference()
        {
            // Builds one reference per entry in outputs, in the same order, with this platform as
            // the container.
            var result = new ItemReference[outputs.Count];
            for (int i = 0; i < outputs.Count; i++)
                result[i] = ItemReference.CreateItemReference(this, outputs[i].serializableGuid);
            return result;
        }

        public ItemInfo GetItemInfo(ItemReference itemRef)
        { 
            return ItemInfo.Null;
        }

        public ItemReference GetItemReference(Guid guid)
        {
            return ItemReference.Null;
        }
        
        /// <summary>
        /// These container callbacks are no-ops, and every reference is reported as available.
        /// </summary>
        public void UpdateEndurance(uint timeStamp, float globalRate)
        {

        }

        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
        }

        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            
        }

        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {

        }

        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            return true;
        }

        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {

        }


        #region Interactions Interface

        public bool Available => true;
        /// <summary>
        /// Interaction range is fixed at 10, and TryCast always fails, leaving target null.
        /// </summary>
        public float InteractDistance => 10;
        public int Priority => 0;
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #endregion

        #region time service

        private string FacilityNameTerm
        {
            get
            {
                // Levels 0 to 3 map to their own term; any other level falls back to the level-0
                // term.
                switch (GetCurrentLevel())
                {

                    case 0: return "craft_platform_disassemble_0";
                    case 1: return "craft_platform_disassemble_1";
                    case 2: return "craft_platform_disassemble_2";
                    case 3: return "craft_platform_disassemble_3";
                    default: return "craft_platform_disassemble_0";
                }
            }
        }
        #endregion

        #region 工作台国际化

        public string GetDialogTitle() => LanguageService.GetTranslation(FacilityNameTerm);

        #endregion

        #region facility IItemContainer

        /// <summary>
        /// Always false, so nothing held here is ever reported as changed.
        /// </summary>
        public bool IsDirty => false;

        public Transform AnlingAnchor => anlingAnchor;
        public Transform CodyAnchor => codyAnchor;

        #endregion

        #region 修理行为

        
        /// <summary>
        /// 此工作台当前修理物品的进度
        /// </summary>
        public float _Progress { get; set; }

        /// <summary>
        /// 是否正在维修物品
        /// </summary>
        public bool IsMendingItem => MainWorker != null;

        /// <summary>
        /// 检查是否可修理
        /// </summary>
        public bool CheckIsMendableAndNeedMend(ItemReference itemRef)
        {
            // An item is mendable if its own id or its broken-form id has mend data, and it also
            // needs its endurance to be below its maximum.
            var database = SingletonData.MendableItemDatabase;
            var isValid = database.CheckContainData(itemRef.ItemId);
            if (!isValid)
            {
                var brokenItemId = ItemService.GetItemPrototypeByItemId(itemRef.ItemId)._ItemBrokenId;
                if(!string.IsNullOrEmpty(brokenItemId))
                    isValid = database.CheckContainData(brokenItemId);
            }

            var isReal = itemRef.Endurance < itemRef.GetMaxEndurance();
            return isValid && isReal;
        }

        /// <summary>
        /// 检查维修的材料是否满足需求
        /// </summary>
        public bool CheckIsMendMaterialEnough(ItemReference itemRef)
        {
            var database = SingletonData.MendableItemDatabase;

            var matData = database.GetData(itemRef.ItemId);
            if (matData == null)
            {
                var brokenId = ItemService.GetItemPrototypeByItemId(itemRef.ItemId)._ItemBrokenId;
                matData = database.GetData(brokenId);
            }

            // The percentage of endurance lost is the input for the material amounts, e.g. 25%
            // remaining gives 75.
            var enduranceRemain = itemRef.GetEndurancePercent();

            var levelId = LevelService.GetCurrentLevelId();
            // Inside the two AnLing_House levels, inventory counts are limited to the current
            // level id; elsewhere null is passed for that filter.
            bool inAnLingHouse=levelId=="AnLing_House_L1"||levelId=="AnLing_House_L2";

            var enduranceLost = (1 - enduranceRemain) * 100;

            // Each of the four material slots is checked only when configured; the first shortfall
            // returns false, and no configured slots means true.
            if (matData.Mat1!=null&&matData.Mat1.Length>0)
            {
                if (InventoryService.GetInventoryItemCount(matData.Mat1,inAnLingHouse?new []{LevelService.GetCurrentLevelId()}:null) <
                    matData.GetMat1Num(enduranceLost))
                    return false;
            }
            if (matData.Mat2 != null&&matData.Mat2.Length>0)
            {
                if (InventoryService.GetInventoryItemCount(matData.Mat2, inAnLingHouse?new []{LevelService.GetCurrentLevelId()}:null) <
                    matData.GetMat2Num(enduranceLost))
                    return false;
            }
            if (matData.Mat3 != null&&matData.Mat3.Length>0)
            {
                if (InventoryService.GetInventoryItemCount(matData.Mat3, inAnLingHouse?new []{LevelService.GetCurrentLevelId()}:null) <
                    matData.GetMat3Num(enduranceLost))
                    return false;
            }
            if (matData.Mat4 != null&&matData.Mat4.Length>0)
            {
                if (InventoryService.GetInventoryItemCount(matData.Mat4,inAnLingHouse?new []{LevelService.GetCurrentLevelId()}:null) <
                    matData.GetMat4Num(enduranceLost))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 获取修复所需要的物品材料
        /// </summary>
        public ItemMaterial[] GetMendItemMaterialCost(string itemId, float itemEndurance, float maxEndurance)
        {
            // Same broken-id fallback as the power cost. Example: endurance 30 of 120 leaves 0.25,
            // so 75 lost is passed to each GetMatNNum. Slots with an empty id are skipped, so the
            // array may be shorter than four.
            var database = SingletonData.MendableItemDatabase;
            var matData = database.GetData(itemId);
            // 如果此物品没有被修复配置
            if (matData == null)
            {
                // 获取该物品的破损态Id
                var brokenId = ItemService.GetItemPrototypeByItemId(itemId)._ItemBrokenId;
                matData = database.GetData(brokenId);
            }

            var enduraceRemain = itemEndurance / maxEndurance;

            var enduraceLost = (1 - enduraceRemain) * 100;
            List<ItemMaterial> materials = new List<ItemMaterial>();
            if(!string.IsNullOrEmpty(matData.Mat1))
                materials.Add(new ItemMaterial(matData.Mat1,matData.GetMat1Num(enduraceLost)));

            if(!string.IsNullOrEmpty(matData.Mat2))
                materials.Add(new ItemMaterial(matData.Mat2,matData.GetMat2Num(enduraceLost)));

            if(!string.IsNullOrEmpty(matData.Mat3))
                materials.Add(new ItemMaterial(matData.Mat3,matData.GetMat3Num(enduraceLost)));

            if(!string.IsNullOrEmpty(matData.Mat4))
                materials.Add(new ItemMaterial(matData.Mat4,matData.GetMat4Num(enduraceLost)));

            return materials.ToArray();
        }

        /// <summary>
        /// Order: endurance is restored to the maximum, the poison and paralysis flags are cleared,
        /// and then the id is replaced by the prototype's broken-form id when one exists, so later
        /// lookups use that id.
        /// </summary>
        public void DoMend(ref Item.ItemInfo item)
        {
            item.SetEndurance(item.GetMaxEndurance());
            // 清除附加状态
            ClearEnhanceStatus(ref item);

            // 如果能修复 有破损态
            var database = SingletonData.ItemDatabase;
            var brokenId = database.GetPrototype(item.itemId)._ItemBrokenId;
            if(!string.IsNullOrEmpty(brokenId))
                item.itemId = brokenId;
        }

        private static void ClearEnhanceStatus(ref Item.ItemInfo item)
        {
            // Both status flags are reset by mending and by enhancing.
            item.SetMutablePropertyValue("PoisonDamage", false);
            item.SetMutablePropertyValue("Paralyzed", false);
        }
        
        /// <summary>
        /// 检查强化的材料是否满足需求
        /// </summary>
        private bool CheckIsEnhanceMaterialEnough(ItemReference itemRef)
        {
            return matEnough;
        }

        #endregion

        #region 强化行为

        /// <summary>
        /// 消耗目标材料
        /// </summary>
        public List<Item.ItemInfo> CostMaterial(Item.ItemInfo item, string optionKey)
        {
            // The returned list holds the computed costs and is built from
            // GetEnhanceItemMaterialCost, not from what the inventory call reports. Each material
            // is requested from inventory limited to the current level id.
            List<Item.ItemInfo> costed = new List<ItemInfo>();
            foreach (var materialCost in GetEnhanceItemMaterialCost(item, optionKey))
            {
                costed.Add(materialCost);
                InventoryService.TryProvideInventoryItem(materialCost.itemId,materialCost.count,new []{LevelService.GetCurrentLevelId()},out var _);
            }
            return costed;
        }

        /// <summary>
        /// 获得强化所需要的材料花费
        /// </summary>
        public List<ItemInfo> GetEnhanceItemMaterialCost(ItemInfo itemInfo, string optionKey)
        {
            // Costs are those of the next level of the option, e.g. an option at level 2 costs the
            // materials listed for level 3.
            int currentLevel = ItemService.GetItemEnhanceLevel(itemInfo, optionKey);
            return SingletonData.ItemUpgradeDatabase.GetEnhanceOption(itemInfo.itemId, optionKey)
                .GetEnhanceMaterialsRequired(currentLevel + 1).Select(x =>
                    ItemService.CreateItemInfo(x.itemId, x.count)).ToList();
        }

        /// <summary>
        /// 获得强化一件物品的能源扣除数量
        /// </summary>
        /// <param name="itemId">物品Id</param>
        /// <returns></returns>
        public float GetEnhanceItemPowerCost(string itemId)
        {
            // Fixed at 10 for every item; itemId is not used.
            return 10;
        }

        public void DoEnhance(ref Item.ItemInfo item, string optionKey)
        {
            ItemService.UpgradeItem(ref item, optionKey);
            ClearEnhanceStatus(ref item);
            // Only an item that reaches its maximum level after this upgrade can trigger an
            // achievement, and only for the listed T01 weapon ids.
            if (ItemService.CheckItemIsMaxLevel(item))
            switch (item.itemId)
            {
                // 棒球棒强化完成
                case "Item_Weapon_Melee_Baseball_Bat_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_BaseBallBat");
                    break;
                case "Item_Weapon_Melee_Knife_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Knife");
                    break;
                case "Item_Weapon_Melee_Crowbar_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Crowbar");
                    break;
                case "Item_Weapon_Melee_Metal_Pipe_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Pipe");
                    break;
                case "Item_Weapon_Melee_Axe_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Axe");
                    break;
                case "Item_Weapon_Melee_Pickaxe_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Pickaxe");
                    break;
                case "Item_Weapon_Range_Handgun_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Handgun");
                    break;
                case "Item_Weapon_Range_Shotgun_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Shotgun");
                    break;
                case "Item_Weapon_Melee_WarSword_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Warsword");
                    break;
                case "Item_Weapon_Trap_GroundSpike_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_GroundSpike");
                    break;
                case "Item_Weapon_Trap_Mine_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Mine");
                    break;
                case "Item_Weapon_Range_Slingshot_T01":
                    AchievementService.TriggerAchievement("Ach_WeaponEnhance_Slingshot");
                    break;
                default: 
                    break;
            }
        }



        #endregion

        #region Action
        public void WorkSuccess()
        {
            // The completion effect is spawned only when a position transform is set; the mending
            // slot is cleared either way.
            if (_workDoneFxPos != null)
                FXService.CreateAnyFX(_workDoneFxId.ToString(), _workDoneFxPos.position);
            

            // 修理成功
            MendingItem = ItemInfo.Null;
        }

        #endregion

        #region 模拟

        /// <summary>
        /// Performs one Upgrade step, so at the level cap it performs an efficiency upgrade
        /// instead.
        /// </summary>
        private void InspectorUpgrade()
        {
            Upgrade();
        }
        #endregion
   
        
    }
}
