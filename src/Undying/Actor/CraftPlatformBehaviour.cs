/*
 * Runs one crafting bench: it binds to a saved CraftPlatform record, builds the bench id from its
 * type string and level, and uses that id to look up upgrade data and filter recipes. Crafting
 * requests go through HandlePlayerCraft, which checks materials, power and cooperation before
 * handing off to a character. Cost, duration and output methods read the recipe list cached by
 * GetCraftOptionList, so that must run first. Level, sub level, efficiency and utilization
 * counters live on the bound record and change through Upgrade, Downgrade and SubUpgrade, which
 * also swap the visible model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Undying.Sound;
using Undying.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying.Actor
{
    /// <summary>
    /// 合成平台行为类
    /// </summary>
    public class CraftPlatformBehaviour : MonoActorBehaviour<CraftPlatform>,
       ICraftPlatform,
       IUpgradable,
       IInteractTarget,
       IWorkTarget,
       IStudyTarget,
       IProgressReader,
       IPartOwner,
       IInteractEffectReceiver,
       ICraftInfoProvider
    {
        #region Bench Upgrade

        /// <summary>
        /// Indexed by level: RefreshModel activates only the entry whose index equals Level, and
        /// upgrades play their effect on that entry, so the list needs an entry for every reachable
        /// level.
        /// </summary>
        [SerializeField] private List<GameObject> models = new List<GameObject>();
        
        #endregion

        #region SetProperty
        //用于Optionupgrade

        public string subUpgradeCraftPlatformId;

        /// <summary>
        /// Source for HasPower, InfinitePower, RemainingPower and CostPower; every power query
        /// dereferences it.
        /// </summary>
        [SerializeField] private HomePowerSource homePowerSoruce;

        /// <summary>
        /// Copied into the record's canCostPower on every Bind, so the saved toggle state is reset
        /// to this value when the bench binds.
        /// </summary>
        [SerializeField] private bool _usePower = true;

        /// <summary>
        /// Upper bound for Downgrade's clamp and for IsMaxLevel.
        /// </summary>
        [SerializeField] private int maxLevel = 5;

        [SerializeField] private Transform anlingAnchor;

        [SerializeField] private Transform codyAnchor;

        [SerializeField] private Transform studyAnchor;

        [SerializeField] private GameObject coreObj;

        /// <summary>
        /// 用于配方书籍的工作台类型
        /// </summary>
        [SerializeField] private BenchType _benchType;

        /// <summary>
        /// Compared against Tool and Med in HandlePlayerCraft to decide which extra skill a
        /// cooperative craft needs.
        /// </summary>
        [SerializeField] private CraftPlatformType platformEnumType;

        /// <summary>
        /// Prefix of CraftPlatformId and the substring recipes must mention to be offered here;
        /// FormerlySerializedAs keeps values saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("platformType")]
        [SerializeField] private string platformTypeStr;

        //暂时有初始等级
        [SerializeField] private int initLevel;

        /// <summary>
        /// Served through InteractId.
        /// </summary>
        [SerializeField] private string interactId = "InteractData_Op_Plat_Tool";

        /// <summary>
        /// Its ItemId is PartItemId; CanInstallPart reads it, so an unassigned reference fails
        /// there.
        /// </summary>
        [SerializeField] private ItemDescription recipeUnlockPartItem;

        /// <summary>
        /// Extra recipe sources merged into the list built by GetCraftOptionList.
        /// </summary>
        [SerializeField] private CraftOptionProvider[] additionalCraftOptionProviders;

        /// <summary>
        /// Material entry with this id is dropped from GetMaterials whenever the power source can
        /// supply power.
        /// </summary>
        [SerializeField] private string fuelItemId;


        /// <summary>
        /// Picks the start and finish sound event for normal crafting; upgrades always use the
        /// generic crafting event.
        /// </summary>
        [SerializeField] private CraftAnimationType craftAnimationType;

        /// <summary>
        /// Exposed through CanDowngrade.
        /// </summary>
        [SerializeField] private bool canDowngrade;

        /// <summary>
        /// Soft cap in minutes used by GetCraftDuration for multi-item crafts.
        /// </summary>
        [SerializeField] private float maxTimeCostMin = 40f;

        /// <summary>
        /// Target of interact effects; without it effects are only logged.
        /// </summary>
        [SerializeField] private InteractEffectCtrl interactEffectCtrl;

        /// <summary>
        /// Effect spawned by CraftSuccess, and only when finishFxPos is set.
        /// </summary>
        [SerializeField] private WorkDoneFxId finishFxId;

        [SerializeField] private Transform finishFxPos;

        /// <summary>
        /// Craft time multipliers, picked by the record's efficiencyLevel in
        /// GetEfficiencyCraftDurationRate.
        /// </summary>
        [SerializeField] private CraftPlatformEfficiencyStage[] efficiencyStages;

        /// <summary>
        /// Material count multipliers, picked by the record's utilizationLevel in
        /// GetUtilizationMaterialCountRate.
        /// </summary>
        [SerializeField] private CraftPlatformUtilizationStage[] utilizationStages;

        [SerializeField] private string expandInteractId = "InteractData_Expand_Plat_Tool";
        private List<string> ExpandInteractIdList = new List<string> { "InteractData_Expand_Plat_Tool", "InteractData_Expand_Plat_Med", "InteractData_Expand_Plat_Med"};
        [SerializeField] private string fixInteractId = "InteractData_Repair_Plat_Tool";
        private List<string> FixInteractIdList = new List<string>() { "InteractData_Repair_Plat_Tool", "InteractData_Repair_Plat_Med"};
        [SerializeField] private string upgradeInteractId = "InteractData_Upgrade_Plat_Tool";
        private List<string> UpgradeInteractIdList = new List<string>() { "InteractData_Upgrade_Plat_Tool", "InteractData_Upgrade_Plat_Med"};
        /// <summary>
        /// Ordered branch upgrades; the record's subLevel is the index of the next one, and the
        /// array length is the sub upgrade cap.
        /// </summary>
        [SerializeField] private UpgradeInfo[] optionUpgradeMat = null;
        #endregion

        /// <summary>
        /// When set, upgrade and sub upgrade material lists report a required count of 0.
        /// </summary>
        [SerializeField] private bool freeUpgrade;
        /// <summary>
        /// When set, GetMaterials returns nothing and CheckMaterialsEnough always passes.
        /// </summary>
        [SerializeField] private bool freeCraft;
        /// <summary>
        /// True while a main worker reports progress and no partner has joined.
        /// </summary>
        public bool NeedHelp => CraftStarted && PartnerWorker == null;
        public GameObject GameObject => gameObject;
        public bool IsMaxLevel => Level >= maxLevel;
        public bool CanCostPower => _craftPlatformActor.canCostPower;
        private int EfficiencyLevel => _craftPlatformActor.efficiencyLevel;
        private int UtilizationLevel => _craftPlatformActor.utilizationLevel;
        // 可改造次数上限
        public bool IsMaxSubLevel => GetSubLevel >= optionUpgradeMat.Length;
        /// <summary>
        /// 当前改造等级
        /// </summary>
        public int GetSubLevel => _craftPlatformActor.subLevel;
        public bool CanDowngrade => canDowngrade;
        /// <summary>
        /// Set in Bind; most members dereference it, so they must not run before Bind.
        /// </summary>
        private CraftPlatform _craftPlatformActor;
        /// <summary>
        /// Filled by GetCraftOptionList and searched with First by recipe id; a null cache or
        /// unknown id makes those lookups throw.
        /// </summary>
        private CraftOption[] craftOptionCache;
        /// <summary>
        /// Taken from coreObj in Start when coreObj is assigned.
        /// </summary>
        private IPartObject corePart;
        /// <summary>
        /// Set in OnCraftStart so OnCraftFinish picks the same sound event as the start.
        /// </summary>
        private bool isUpgrade;

        #region IUpgradable

        public void Downgrade()
        {
            // Clamping keeps the level in 0..maxLevel, so downgrading at level 0 leaves it at 0.
            // The refreshes run after SetLevel because they read the new CraftPlatformId.
            SetLevel(Mathf.Clamp(_craftPlatformActor.level - 1, 0, GetMaxLevel()));
            RefreshFacilityNameTerm();
            RefreshBreakReturnMaterials();
            RefreshModel();
        }

        public ItemMaterial[] GetDowngradeMaterials()
        {
            // Reads the downgrade list at index 0 of the data for the current bench id.
            return CraftPlatformData.GetDowngradeMaterials(0).ToArray();
        }

        public string ActorName => GetDialogTitle();

        public bool GetUpgradeInteractNameTermByInteractId => true;

        public string UpgradeInteractNameTerm => string.Empty;

        /// <summary>
        /// 播放改造音效
        /// </summary>
        /// <param name="play"></param>
        public void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0)
        {
            // Instances are keyed by the bench type string, so benches of one type share a single
            // crafting sound instance that this call starts or drops.
            if (play)
            {
                SoundService.PlaySFXInstance(_benchType.ToString(),"event:/SFX/AnlingCody/Crafting", pos, progress);
            }
            else
            {
                SoundService.DropSFXInstance(_benchType.ToString(), "event:/SFX/AnlingCody/Crafting");
            }
        }

        public int GetCurrentLevel() => _craftPlatformActor.level;

        public int GetMaxLevel() => maxLevel;

        public void Upgrade()
        {
            if (_craftPlatformActor.level >= MaxLevel)
            {
                Debug.LogError("已达到最到高级");
            }

            // Level changes first so the name term, break materials and model refreshes see the
            // new id; the effect below then plays on the newly active model.
            SetLevel(_craftPlatformActor.level + 1);
            RefreshFacilityNameTerm();
            RefreshBreakReturnMaterials();
            RefreshModel();
            if(models[Level].TryGetComponent<UpgradePlatform_Effect>(out UpgradePlatform_Effect effect))
            {
                effect.StartUpgradeAnimation();
            }
            // The payload is the id after the level change, e.g. a type string "Bench" moving from
            // level 1 to 2 sends "Bench_2".
            EventService.Trigger("UpgradePlateform", CraftPlatformId);
        }

        /// <summary>
        /// Converts GetUpgradeConsumeMats into plain item/count pairs, so a free upgrade yields
        /// entries with count 0 rather than an empty array.
        /// </summary>
        public ItemMaterial[] GetUpgradeMaterials()
            => GetUpgradeConsumeMats().Select(x => new ItemMaterial 
            {
                itemId = x.itemId,
                count = x.consumeCount
            }
        ).ToArray();
        #endregion

        #region IWorkTarget
        /// <summary>
        /// 主工作人进入工作台
        /// </summary>
        /// <param name="player"></param>
        public void MainWorkerJoin(IWorker player ,int craftCount,bool isUpgrade=false, bool isCleanWater = false)
        {
            MainWorker = player;
            // The game-time stamp is exposed as CraftStartTime.
            craftStartTimeStamp = TimeService.GetGameTotalSeconds();
            OnCraftStart(isUpgrade);
        }

        /// <summary>
        /// 主工作人离开工作台
        /// </summary>
        public void MainWorkerExit()
        {
            MainWorker = null;
            // Clearing MainWorker makes CraftProgress fall back to -1, which turns CraftStarted
            // and NeedHelp false.
            OnCraftFinish();
        }

        /// <summary>
        /// 协助工作人进入工作台
        /// </summary>
        /// <param name="player"></param>
        public void PartnerWorkerJoin(IWorker player)
        {
            PartnerWorker = player;
        }
        #endregion

        #region Improvement
        /// <summary>
        /// 改造等级加一（用于分支改造）
        /// </summary>
        public bool SubUpgrade()
        {
            if (IsMaxSubLevel)
            {
                Debug.LogError("已达到最到高级");
                return false;
            }

            // The branch is read at the current sub level before the counter moves, so the first
            // call uses entry 0 and later calls step through the array in order.
            var option = optionUpgradeMat[GetSubLevel]._option;
            _craftPlatformActor.subLevel++;

            switch (option)
            {
                case UpgradeOption.Efficiency:   //效率方案
                    UpgradeEfficiency();
                    break;
                case UpgradeOption.Utilization: //利用率方案
                    UpgradeUtilization();
                    break; 
            }
            EventService.Trigger("UpgradePlateform", subUpgradeCraftPlatformId);
            // Plays on the model of the current level, since a sub upgrade leaves the main level
            // unchanged.
            if(models[_craftPlatformActor.level].TryGetComponent<UpgradePlatform_Effect>(out UpgradePlatform_Effect effect))
            {
                effect.StartUpgradeAnimation();
            }
            return true;
        }
        #region Legacy

        /// <summary>
        /// 增加效率等级
        /// </summary>
        public bool UpgradeEfficiency()
        {
            var cur = EfficiencyLevel;
            var max = efficiencyStages.Length;
            // Allows the level to reach efficiencyStages.Length; GetEfficiencyCraftDurationRate
            // clamps that back to the last stage.
            if (cur >= max)
            {
                Debug.LogError("已达到最到高级");
                return false;
            }
            _craftPlatformActor.efficiencyLevel += 1;
            return true;
        }

        /// <summary>
        /// 增加利用等级
        /// </summary>
        private bool UpgradeUtilization()
        {
            var cur = UtilizationLevel;
            var max = utilizationStages.Length;
            // Same rule as efficiency: the level may reach utilizationStages.Length and is clamped
            // when read.
            if (cur >= max)
            {
                Debug.LogError("已达到最到高级");
                return false;
            }
            _craftPlatformActor.utilizationLevel += 1;
            return true;
        }
        #endregion

        #endregion

        #region Production


        public ItemInfo[] GetMaterials(string recipeId, int craftCount = 1)
        {
            var material = new List<ItemInfo>();
            if (freeCraft)
            {
                return material.ToArray();
            }
            // Recipe data comes from the cache, so GetCraftOptionList must have run with this
            // recipe present.
            var data = craftOptionCache.First(x=>x.craftData.CraftId==recipeId).craftData;
            var rate = GetUtilizationMaterialCountRate();
            //消耗配方中的材料
            if (!string.IsNullOrEmpty(data.Mat1))
            {
                // Each count is recipe count times craftCount times the utilization rate, rounded
                // up: 3 per craft, 2 crafts, rate 0.75 gives 4.5, so 5.
                material.Add(ItemService.CreateItemInfo(data.Mat1, Mathf.CeilToInt(data.Mat1Num*craftCount*rate), 100,0));
            }
                      
            if (!string.IsNullOrEmpty(data.Mat2))
            {
                material.Add(ItemService.CreateItemInfo(data.Mat2, Mathf.CeilToInt(data.Mat2Num*craftCount*rate), 100));
            }

            if (!string.IsNullOrEmpty(data.Mat3))
            {
                material.Add(ItemService.CreateItemInfo(data.Mat3, Mathf.CeilToInt(data.Mat3Num*craftCount*rate), 100));
            }

            if (!string.IsNullOrEmpty(data.Mat4))
            {
                material.Add(ItemService.CreateItemInfo(data.Mat4, Mathf.CeilToInt(data.Mat4Num*craftCount*rate), 100));
            }
            // With power available the fuel item is not needed, so it is filtered out of the
            // result.
            if (HasPower)
            {
                return material.Where(x => x.itemId != fuelItemId).ToArray();
            }
            return material.ToArray();
        }

        public float GetCraftDuration(string recipeId, int craftCount, bool costPower)
        {
            // Base time in minutes is recipe time times craftCount, then scaled by difficulty,
            // efficiency stage and halved when power is used.
            float originCraftingTimeMin = craftOptionCache.First(x=>x.craftData.CraftId==recipeId).craftData.TimeConsumeMin * craftCount;
            originCraftingTimeMin *= DifficultyService.GetCraftTimeScale();
            originCraftingTimeMin *= GetEfficiencyCraftDurationRate();
            originCraftingTimeMin *= costPower ? 0.5f : 1f;
            if (craftCount  > 1)
            {
                // Batches shrink toward maxTimeCostMin: with a positive cap the result stays below
                // it. Example: 10 min, 3 crafts, rate 0.8, power gives 12, then 12*40/52 ≈ 9.23
                // minutes.
                originCraftingTimeMin = originCraftingTimeMin * maxTimeCostMin / (originCraftingTimeMin+maxTimeCostMin);
            }
            // Converts minutes to seconds.
            return originCraftingTimeMin * 60f;
        }

        public void ReturnSomeMaterial(string recipeId, IPlayer player, int craftCount, float rate)
        {
            var materials = GetMaterials(recipeId, craftCount);
            for (int i = 0; i < materials.Length; i++)
            {
                var material = materials[i];
                // The int cast truncates: 5 items at rate 0.5 returns 2.
                material.count = (int)(material.count * rate);
                materials[i] = material;
            }

            foreach (var itemInfo in materials)
            {
                // Receive failures are ignored, so items that do not fit are not retried.
                player.TryReceiveItem(itemInfo, out _);
            }
        }
        public ItemInfo[] GetOutput(string craftId, int craftCount)
        {
            var data = craftOptionCache.First(x=>x.craftData.CraftId==craftId).craftData;
            var output = new List<ItemInfo>();
            for (int i = 0; i < craftCount; i++)
            {
                var targetItem = data.TargetItem;
                // One entry per craft, each carrying the recipe's target count, so 3 crafts of a
                // 2-item recipe give 3 entries of 2.
                output.Add(ItemService.CreateItemInfo(targetItem.Item1, targetItem.Item2));
            }
            return output.ToArray();
        }

        public void CostPower(float value)
        {
            homePowerSoruce.CostPower(value);
        }
        #endregion
        #region Interact 

        public bool Available => true;

        public float InteractDistance => 10;

        public int Priority => 0;
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            // Succeeds only when this bench itself implements T.
            target = default;
            if (this is T t)
            {
                target = t;
                return true;
            }
            return false;
        }
        #endregion


        #region Impl

        public override void Bind(CraftPlatform actor)
        {
            _craftPlatformActor = actor;
            // Overwrites the saved power toggle with the inspector value each time the record is
            // bound.
            _craftPlatformActor.canCostPower = _usePower;
            // Falls back to the bench transform when codyAnchor is unset.
            _craftPlatformActor.Position = Anchor != null ? Anchor.position : transform.position;
            _craftPlatformActor.facilityNameTerm = FacilityNameTerm;
            // Name term, break materials and model all depend on the level in the record just
            // bound.
            RefreshFacilityNameTerm();
            RefreshBreakReturnMaterials();
            RefreshModel();
        }

        public override CraftPlatform Get_NewActor()
        {
            // A new record starts at initLevel; sub, efficiency and utilization levels keep their
            // defaults.
            return new CraftPlatform 
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                level = initLevel
            };
        }
        #endregion
        public Transform StudyAnchor => studyAnchor;

#region IWorkTarget

            public float _Progress { get; set; }

        public string PartItemId => recipeUnlockPartItem.ItemId ;

        /// <summary>
        /// A part can be installed only when a part item id exists and the bench is above level 0.
        /// </summary>
        public bool CanInstallPart => !string.IsNullOrEmpty(PartItemId)&&Level > 0;

        public bool PartInstalled => _craftPlatformActor.partInstalled;

        public string ExpandInteractId => expandInteractId;

        public void Install()
        {
            _craftPlatformActor.partInstalled = true;
        }

        public bool IsOn => _craftPlatformActor.canCostPower;

        public bool HasPower => homePowerSoruce.CanProvidePower;

        public void Toggle()
        {
            // Flips the same flag read by IsOn and CanCostPower, so turning off makes
            // HandlePlayerCraft treat the bench as unpowered.
            _craftPlatformActor.canCostPower = !_craftPlatformActor.canCostPower;
        }

        public string TurnOnInteractId => "InteractData_Common_TurnOn";
        public string TurnOffInteractId => "InteractData_Common_TurnOff";

        void IInteractEffectReceiver.InteractEffectReceive(InteractEffectType type)
        {
            // Missing controller is logged and the effect is skipped.
            if (interactEffectCtrl == null)
            {


                UnityEngine.Debug.Log(gameObject.name + ",Did not Assign Interact Effect Ctrl");
                return;
            }
            
            interactEffectCtrl.PlayInteractEffect(type);
        }



        #endregion
        #region IStudyTarget
        private string[] InteractIdList => new[]
        {
            "InteractData_Op_Plat_Tool",
            "InteractData_Op_Plat_Food",
            "InteractData_Op_Plat_Med",
            "InteractData_Op_Plat_Picnic",
            "InteractData_Op_Plat_Bonfire",
            "InteractData_Op_Plat_Bullet",
            "InteractData_Op_Plat_Grind"
        };
        public int MaxLevel => maxLevel;
        public BenchType GetBenchType => _benchType;

        #endregion
        #region ICraftPlatform
        public bool InfinitePower => homePowerSoruce.InfinitePower;
        public float RemainingPower => homePowerSoruce.RemainingPower;
        public bool FreeCraft => freeCraft;
        public string PlatformTypeStr => platformTypeStr;
        public string CraftPlatformId{
            get
            {
                // Both checks throw instead of returning a partial id, so callers such as
                // CraftPlatformData fail loudly before Bind.
                if(platformTypeStr==null)
                {
                    throw new Exception("平台"+name+"未配置platformType");
                }
                if(_craftPlatformActor==null)
                {
                    throw new Exception("平台"+name+"存档数据为空");
                }
                // Id is type string plus level, e.g. "Bench" at level 2 gives "Bench_2"; database
                // lookups and recipe filtering use this form.
                return $"{platformTypeStr}_{_craftPlatformActor.level}";
            }
        }


        public CraftPlatformType PlatformType => platformEnumType;    

        public string InteractId => interactId;
        public GameObject Entity => gameObject;
        public Transform Anchor => codyAnchor;

        public string UpgradeWindowTitleTerm { get; }

        public string FixInteractId => fixInteractId;
        public string UpgradeInteractId => upgradeInteractId;

        #endregion
        #region IWorkTarget
        /// <summary>
        /// Reports 0 before Bind rather than throwing.
        /// </summary>
        public int Level => _craftPlatformActor==null?0:_craftPlatformActor.level;
        /// <summary>
        /// CraftProgress is -1 with no main worker, so this is true only while a worker is present
        /// and reporting progress.
        /// </summary>
        public bool CraftStarted => _craftPlatformActor != null && CraftProgress >= 0;
        public uint CraftStartTime => craftStartTimeStamp;
        public string CraftingRecipeId { get; set; }
        public int CraftingCount { get; set; }

        public float CraftProgress => MainWorker?.WorkProgress ?? -1;
        public IWorker MainWorker { get; set; }
        public IWorker PartnerWorker { get; set; }
        #endregion
        #region IRepairTarget
        /// <summary>
        /// Level 0 counts as broken.
        /// </summary>
        public bool Fixed => _craftPlatformActor.level > 0;
        public CraftAnimationType CraftAnimationType => craftAnimationType;
        public Transform AnlingAnchor => anlingAnchor;
        public Transform CodyAnchor => codyAnchor;
        private bool UpgradeDontNeedMaterials => freeUpgrade;
        #endregion
         /// <summary>
         /// Looked up on every access, so it follows level changes immediately and can be null for
         /// ids the database lacks.
         /// </summary>
         private CraftPlatformData CraftPlatformData =>SingletonData.CraftPlatformDatabase.GetData(CraftPlatformId);

        private uint craftStartTimeStamp;
        #region MonoCallback, SetLevel, RefreshModel
        private void Start()
        {
            // Each refresh broadcast re-applies the model for the current level; OnDestroy removes
            // the handler.
            EventService.Register("RefreshFacilities", OnRefreshFacilities);
            if (coreObj != null)
            {
                corePart = coreObj.GetComponent<IPartObject>();
            }
        }
        private void OnDestroy()
        {
            EventService.UnRegister("RefreshFacilities", OnRefreshFacilities);
        }
        private void OnRefreshFacilities(object[] args)
        {
            RefreshModel();
        }

        public ConsumeItemData[] GetUpgradeConsumeMats()
        {
            if (CraftPlatformData == null)
            {
                return Array.Empty<ConsumeItemData>();
            }

            var consumeItemData = new List<ConsumeItemData>();
            foreach (var mat in CraftPlatformData.GetUpgradeMaterials())
            {
                // Each entry pairs the item id with the amount held across all reachable stores
                // and the amount required, which is 0 for free upgrades.
                consumeItemData.Add(new ConsumeItemData(mat.itemId, GetHaveMaterialCount(mat.itemId), UpgradeDontNeedMaterials ? 0 : mat.count * 1 ));
            }
            return consumeItemData.ToArray();
        }

        public ConsumeItemData[] GetSubUpgradeConsumeMats()
        {
            var consumeItemData = new List<ConsumeItemData>();

            // At the sub level cap this returns an empty array.
            if (!IsMaxSubLevel)
            {
                foreach (var mat in optionUpgradeMat[GetSubLevel]._upgradeData.GetUpgradeMaterials())
                {
                    consumeItemData.Add(new ConsumeItemData(mat.itemId, GetHaveMaterialCount(mat.itemId), UpgradeDontNeedMaterials ? 0 : mat.count * 1));
                }
            }

            return consumeItemData.ToArray();
        }
        public float GetCraftPowerCost(string recipeId, int craftCount = 1)
        {
            var data = craftOptionCache.First(x=>x.craftData.CraftId==recipeId).craftData;
            // Power cost scales linearly with craftCount.
            return data.PowerCost * craftCount;
        }

        private void SetLevel(int level)
        {
            _craftPlatformActor.level = level;
        }
        
        private void RefreshModel()
        {
            if(models == null)
                return;
            for (int i = 0; i < models.Count; i++)
            {
                if(models[i] == null)
                    continue;
                // Only the model whose index matches Level stays active; null slots are skipped.
                models[i].SetActive(i == Level);
            }
        }
        public CraftOption[] GetCraftOptionList()
        {
            var result = new List<CraftOption>();
            var currentBenchId = CraftPlatformId;
            foreach (var data in SingletonData.CraftDatabase.GetAllData())
            {
                if (data._platforms == null)
                {
                    Debug.LogError($"{data._craftId}的_platforms为空");
                    continue;
                }

                // A recipe must list some platform containing the type string and also list the
                // exact current id, such as "Bench_2".
                if (!data._platforms.Any(x => x.Contains(platformTypeStr)))
                {
                    continue;
                }

                if (data._platforms.Contains(currentBenchId) == false)
                {
                    continue;
                }
                // The required level is the final character of the recipe's last platform id, e.g.
                // "Bench_3" gives 3.
                var lvl = int.Parse(data._platforms.Last().Last().ToString());
                result.Add(
                    new CraftOption
                    {
                        craftData = data,
                        requiredSkill = "",
                        requiredLevel = lvl
                    }
                );
            }

            if (additionalCraftOptionProviders != null)
            {
                var additionalOptions = additionalCraftOptionProviders.SelectMany(x => x.GetOptions(this)).ToArray();
                foreach (var option in additionalOptions)
                {
                    option.craftData.Platforms.Contains(currentBenchId);
                    // Provider options get their required level the same way as database recipes.
                    option.requiredLevel = int.Parse(option.craftData.Platforms.Last().Last().ToString());
                }

                result.AddRange(additionalOptions);
            }
            
            // Replaces the cache used by every recipe lookup on this bench.
            craftOptionCache = result.ToArray();
            return craftOptionCache;
        }

        private string FacilityNameTerm => CraftPlatformId;

        public string GetDialogTitle()
        {
            return Language.GetTheTranslation(FacilityNameTerm);
        }

        public ItemInfo[] GetGivePlayerNormalItem(string craftId, int craftCount)
        {
            var data = craftOptionCache.First(x=>x.craftData.CraftId==craftId).craftData;
            var output = new List<ItemInfo>();
            for (int i = 0; i < craftCount; i++)
            {
                (string, int) targetItem = data.TargetItem;
                var prototype = ItemService.GetItemPrototypeByItemId(targetItem.Item1);
                var itemInfo = ItemService.CreateItemInfo(targetItem.Item1, targetItem.Item2);
                //可堆叠物品直接添加
                if (prototype.GetStackCount() > 1)
                {
                    output.Add(itemInfo);
                    continue;
                }

                for (int j = 0; j < targetItem.Item2; j++)
                {
                   output.Add(ItemService.CreateItemInfo(targetItem.Item1, 1));
                }
            }
            return output.ToArray();
        }


        
        public void CraftSuccess()
        {
            if (finishFxPos != null)
            {
                FXService.CreateAnyFX(finishFxId.ToString(),finishFxPos.position);
            }
        }

        public bool CheckMaterialsEnough(string recipeId, int craftCount = 1)
        {
            if ( FreeCraft)
            {
                return true;
            }
            foreach (var itemInfo in GetMaterials(recipeId, craftCount))
            {
                // Compares against the total across all stores from GetItemProviders, not just the
                // inventory.
                if (GetHaveMaterialCount(itemInfo.itemId) < itemInfo.count)
                {
                    return false;
                }
            }

            return true;
        }

        public bool CheckPowerEnough(string recipeId, int craftCount = 1)
        {
            if (InfinitePower)
            {
                return true;
            }
            // Without infinite power the bench must be switched on, have a supplying source and
            // hold at least the recipe's cost.
            if (!InfinitePower && CanCostPower && HasPower)
            {
                var remainPower = RemainingPower;
                var compPower = GetCraftPowerCost(recipeId, craftCount);
                if (remainPower >= compPower)
                {
                    return true;
                }
            }
            return false;
        }

        public CraftResult HandlePlayerCraft( MemberType role, ICraftOption icraftOption, int craftCount, bool usePwr,out string failReason)
        {
            // Assumes the option is a CraftOption; any other ICraftOption leaves option null.
            var option = icraftOption as CraftOption;
            failReason = string.Empty;
            // Checks run in order: materials, power, cooperation rules, then the acting role; the
            // first failure sets failReason and returns.
            if (!CheckMaterialsEnough(option.craftData.CraftId, craftCount))
            {
                failReason = Language.GetTheTranslation("UI/Craft/NotEnoughMaterial");
                return CraftResult.NotEnoughItem;
            }
 
            bool usePower = false;

            // A switched-on bench with power fails only when the cost exceeds what remains;
            // otherwise the player's choice decides power use. Recipes with ForceNeedPower fail
            // whenever power is off or unavailable.
            if (CanCostPower)
            {
                if (HasPower)
                {
                    if (GetCraftPowerCost(option.craftData.CraftId, craftCount)  > RemainingPower)
                    {
                        failReason = LanguageService.GetTranslation("UI_Craft_NoPower");
                        return CraftResult.NotEnoughPower;
                    }

                    //判断玩家选择是否用电
                    usePower = usePwr;
                }
                else if(option.ForceNeedPower)
                {
                failReason = LanguageService.GetTranslation("UI_Craft_NoPower");
                    return CraftResult.NotEnoughPower;
                }
            }
            else
            {
                if (option.ForceNeedPower)
                {
                    failReason = LanguageService.GetTranslation("UI_Craft_NoPower");
                    return CraftResult.NotEnoughPower;
                }
            }

            // Cooperative recipes need the main hero as current player, Cody present, the
            // bench-type skill for Tool or Med benches and the Craft_Together skill.
            if (option.craftData.Cooperate)
            {
                if (CharacterService.MainPlayerMemberType != MemberType.MainHero)
                {
                    failReason = LanguageService.GetTranslation("僵尸安玲无法参与共同制作");
                    return CraftResult.Banned;
                }

                if (CharacterService.GetCody()==null )
                {
                    failReason = LanguageService.GetTranslation("Cody不在身边，无法参与共同制作");
                    return CraftResult.NoBusy;
                }

                if(platformEnumType == CraftPlatformType.Tool && !CodyService.CheckSkillUnlocked("Craft_Tool"))
                {
                    string craft_Tool = "Craft_Tool";
                    failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), craft_Tool);
                    return CraftResult.NoCraftSkill;
                }
                if(platformEnumType == CraftPlatformType.Med && !CodyService.CheckSkillUnlocked("Craft_Med"))
                {
                    string craft_Med = "Craft_Med";
                    failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), craft_Med);
                    return CraftResult.NoCraftSkill;
                }

                if(!CodyService.CheckSkillUnlocked("Craft_Together"))
                {
                    failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"),"Craft_Together");
                    return CraftResult.NoCraftSkill;
                }

                //合成协作需要判断技能..
                CharacterService.GetMainPlayer().CraftTogether(gameObject, option.craftData.CraftId, usePower && HasPower, craftCount);
                return CraftResult.Success;
            }

            if (role == MemberType.Undying)
            {

                var mainPlayer = CharacterService.GetCody();
                var recipe = option.craftData;
                var result = CraftResult.Success;
                var reason = string.Empty;
                // A local Cody crafts directly; a partner Cody is called to craft. Any other type
                // leaves the result at Success.
                if (mainPlayer is IMainPlayer localCody)
                {
                    (result, reason) = localCody.Craft(gameObject, option.craftData.CraftId, usePower, craftCount, recipe.IgnoreCodyAbility);
                }
                else if (mainPlayer is IPartnerCody partnerCody)
                {
                    (result, reason) = partnerCody.BeCallToCraft(gameObject, option.craftData.CraftId,  craftCount, recipe.IgnoreCodyAbility,usePower);
                }
                // Skill failures wrap the translated reason in the skill tip; busy results use the
                // busy tip.
                if (result == CraftResult.NoCraftSkill)
                {
                    failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(reason));
                }
                if(result == CraftResult.NoBusy)
                {   
                    failReason = LanguageService.GetTranslation("UI_Inventory_BusyTip_Cody");
                }

                return result;
            }

            if (role == MemberType.MainHero)
            {
                var recipe = option.craftData;

                (var result,var reason) = CharacterService.GetMainPlayer().Craft(gameObject, option.craftData.CraftId, usePower && HasPower, craftCount, recipe.IgnoreCodyAbility);
                
                // Buff bans embed the returned reason in the message.
                if(result == CraftResult.BannedByBuff)
                {   
                    failReason = string.Format(LanguageService.GetTranslation("UI/Inform/BuffBanBehavior"),reason);
                }
                return result;
            }
            // Roles other than Undying and MainHero fall through to this result without a message.
            return CraftResult.NoCraftSkill;
        }
        /// <summary>
        /// 从指定位置提取材料
        /// </summary>
        /// <param name="recipeId"></param>
        /// <param name="providedItems"></param>
        /// <returns></returns>
        public bool ProvideMaterials(string recipeId, int craftCount, out ItemInfo[] providedItems)
        {
            var materials = GetMaterials(recipeId, craftCount);
            bool canProvide = true;
            var stores = GetItemProviders();
            // First pass only totals what all stores can give; nothing is taken unless every
            // material is fully covered.
            foreach (var itemInfo in materials)
            {
                int canProvideCount = 0;
                foreach (var store in stores)
                {
                    canProvideCount += store.GetCanProvideCount(itemInfo.itemId);
                }

                if (canProvideCount < itemInfo.count)
                {
                    canProvide = false;
                    break;
                }
            }

            if (canProvide)
            {
                //将实际消耗的材料全部从物源库中消耗
                List<ItemInfo> providedItemList = new();
                // Second pass takes from stores in order: needing 5 with 3 in the inventory and 4
                // in a box takes 3 then 2.
                foreach (var itemInfo in materials)
                {
                    var needCount = itemInfo.count;
                    foreach (var store in stores)
                    {
                        if(needCount<=0)
                        {
                            break;
                        }
                        int count = Mathf.Min(needCount, store.GetCanProvideCount(itemInfo.itemId));
                        if (store.TryProvideItem(itemInfo.itemId, count, out var item))
                        {
                            providedItemList.Add(item);   
                            needCount -= count;
                        }
                    }
                }
                providedItems = providedItemList.ToArray();
                // Shows the taken items at the bench position before returning them.
                UIService.ShowConsumeItems(providedItems,GameObject.transform.position);
                return true;
            }
            else
            {
                providedItems = Array.Empty<ItemInfo>();
                return false;
            }
        }

        public int GetHaveMaterialCount(string itemId)
        {
            var stores = GetItemProviders();
            int have = 0;
            foreach (var store in stores)
            {
                have += store.GetCanProvideCount(itemId);
            }

            return have;
        }
        private IItemProvider[] GetItemProviders()
        {
            // The common inventory always comes first, so ProvideMaterials drains it before any
            // storage box.
            var ableItemProviders = new List<IItemProvider>()
            {
                InventoryService.CommonInventory
            };
            switch (LevelService.GetCurrentLevelId())
            {
                // Both house levels read the storage boxes of the first house level and also the
                // car.
                case "AnLing_House_L1":
                case "AnLing_House_L2":
                    ableItemProviders.AddRange(SearchStorageBoxInLevel("AnLing_House_L1"));
                    ableItemProviders.Add(GameWorldBase.Instance.Car);
                    break;
                case "Beach_Motel_Room_03":
                    ableItemProviders.AddRange(SearchStorageBoxInLevel("Beach_Motel_Room_03"));
                    break;
                case "Forest_Mine_01":
                    // The cart cabin joins only while the cart is recorded as being in this mine
                    // level.
                    if ((GameWorldBase.Instance.mineRailCart as MineRailCart)?.levelId == "Forest_Mine_01")
                        ableItemProviders.Add(GameWorldBase.Instance.mineRailCartCabin as IStorageBox);
                    break;
                default:
                    break;
            }

            return ableItemProviders.ToArray();
        }

        private static IEnumerable<IStorageBox> SearchStorageBoxInLevel(string levelId)
        {
            // Lazy iterator yielding the level's HomeStorageBox actors; an unknown level id yields
            // nothing.
            if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
            {
                foreach (IActor actor in level.Actors.Values)
                {
                    var storageBox = actor as Undying.Inventory.HomeStorageBox;
                    if(storageBox is not null)
                    {
                        yield return storageBox;
                    }
                }
            }
        }


        private void OnCraftStart(bool isUpgrade)
        {

             string craftStateNum = "";
            this.isUpgrade = isUpgrade;
            // Medicine and cook benches get their own event only for normal crafting; upgrades and
            // other types use the generic crafting event.
            if (craftAnimationType == CraftAnimationType.medicine && !isUpgrade)
            {
                craftStateNum = "event:/SFX/AnlingCody/CraftingMedicine";
            }
            else if (craftAnimationType == CraftAnimationType.cook && !isUpgrade)
            {
                craftStateNum = "event:/SFX/AnlingCody/Cooking";
            }
            else
            {
                craftStateNum = "event:/SFX/AnlingCody/Crafting";
            }

            // Start passes 1 and OnCraftFinish passes 0 for the same event path.
            SoundPlayer.PlayWithInstance(craftStateNum,
                transform.position, 1f);
        }

        private void OnCraftFinish()
        {
            string craftStateNum = "";
            if (craftAnimationType == CraftAnimationType.medicine && !isUpgrade)
            {
                craftStateNum = "event:/SFX/AnlingCody/CraftingMedicine";
            }
            else if (craftAnimationType == CraftAnimationType.cook && !isUpgrade)
            {
                craftStateNum = "event:/SFX/AnlingCody/Cooking";
            }
            else
            {
                craftStateNum = "event:/SFX/AnlingCody/Crafting";
            }

            SoundPlayer.PlayWithInstance(craftStateNum, transform.position, 0f);
        }

        private float GetEfficiencyCraftDurationRate()
        {
            // Clamping runs before the empty check; with 3 stages, levels 2 and 3 both read stage
            // 2, and no stages means rate 1.
            var index = Mathf.Clamp(EfficiencyLevel, 0, efficiencyStages.Length - 1);
            if (efficiencyStages.Length == 0)
            {
                return 1f;
            }
            return efficiencyStages[index].craftTimePercent;
        }

        private float GetUtilizationMaterialCountRate()
        {
            // Same clamping as efficiency; no stages means materials are not scaled.
            var index = Mathf.Clamp(UtilizationLevel, 0, utilizationStages.Length - 1);
            if (utilizationStages.Length == 0)
            {
                return 1f;
            }
            return utilizationStages[index].materialCountPercent;
        }

        private void RefreshFacilityNameTerm()
        {
            _craftPlatformActor.facilityNameTerm = FacilityNameTerm;
        }

        private void RefreshBreakReturnMaterials()
        {
            //取对应等级降级材料
            var data = CraftPlatformData;
            
            if (data == null)
            {
                // Missing data is logged and the record keeps its previous break materials.
                UnityEngine.Debug.LogError("无法获取合成台数据,CraftPlatformId:" + CraftPlatformId);
                return;
            }

            // Broken benches return the downgrade list at index 0 of the current level's data.
            _craftPlatformActor.returnMaterialsWhenBroken =
                data
                    .GetDowngradeMaterials(0)
                    .Select(x=>ItemService.CreateItemInfo(x.itemId,x.count))
                    .ToArray();
        }

        #region OptionDisplayHelper
        public (ConsumeItemData[],ConsumeItemData[]) GetOptionUpgradeConsumeMats()
        {
            var upgradeMats = GetUpgradeConsumeMats();
            var subUpgradeMats = GetSubUpgradeConsumeMats();
            return (upgradeMats, subUpgradeMats);
        }

        public (string,string) GetUpgradeInfoText()
        {
                string upgradeWindowTitle ="";
                string upgradeWindowText="";

                if(CraftPlatformData!=null)
                {
                    // Title is translated while the description is returned untranslated.
                    upgradeWindowTitle = LanguageService.GetTranslation(CraftPlatformData._Name);
                    upgradeWindowText = CraftPlatformData._Describe;
                }

            return (upgradeWindowTitle, upgradeWindowText);
            
        }
        public (string,string) GetSubUpgradeInfoText()
        {
            var platformData = GetSubUpgradeInfo();
            string windowTitle = "";
            string upgradeWindowText = "";
            if (platformData!=null)
            {
                var data = platformData._upgradeData;
                // Uses the next sub upgrade's data; both strings stay empty at the sub level cap.
                windowTitle = Language.GetTheTranslation(data._Name);
                upgradeWindowText = data._Describe;
            }
            return (windowTitle,upgradeWindowText);
        }

        public UpgradeInfo GetSubUpgradeInfo()
        {
            if (!IsMaxSubLevel)
            {
                return optionUpgradeMat[GetSubLevel];
            }
            // Null signals that every sub upgrade in optionUpgradeMat has been applied.
            return null;
        }
        public UpgradeInfo[] GetAllSubUpgradeInfo()
        {
            return optionUpgradeMat;
        }
        #endregion
        #endregion
    }
}
