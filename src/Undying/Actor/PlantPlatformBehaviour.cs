/*
 * Connects a scene plant plot to its saved PlantPlatform record and drives planting, watering,
 * harvesting and tilling from it. The record arrives through Bind or is created by Get_NewActor,
 * and nearly every member reads it, so Update and most properties need Bind to have run first.
 * Each frame the code derives an icon state from the record, updates the progress bar and interact
 * icon, and spawns or destroys the Addressables plant model. Worker is set while a character works
 * the plot and cleared on finish or fail. As a craft provider it turns each configured PlantData
 * into a PlantOption, and crafting a PlantOption sends Anling or Cody to plant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Undying.Interaction;
using Undying.Item;
using Undying.Plants;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace Undying.Actor
{
    public class PlantPlatformBehaviour : MonoActorBehaviour<PlantPlatform>, IPlantPlatformBehaviour, ICraftInfoProvider,
        IInteractTarget, IWorkTarget, IStudyTarget, global::IProgressReader
    {
        /// <summary>
        /// Source list for CreatePlantOptions; each entry becomes one PlantOption, in the same
        /// order.
        /// </summary>
        [SerializeField] private List<PlantData> plantDatas = new List<PlantData>();
        [SerializeField] private BenchType _benchType;
        [SerializeField] private string titleTerm = "Interact_Plant_Potato";
        [SerializeField] private string hardSoilTitleTerm = "Interact_Plant_Hard";
        [SerializeField] private Transform plantRoot;
        [SerializeField] private PlantProgressBar progressBar;
        [SerializeField] private Transform anchor;
        [SerializeField] private Transform codyAnchor;

        [SerializeField] private GameObject dirtClodModel;//土块
        [SerializeField] private GameObject dirtClodReadyModel;
        [SerializeField] private Sprite growingIconSprite;
        [SerializeField] private Sprite wateringIconSprite;
        [SerializeField] private float wateringValue = 100; // 浇水量
        [SerializeField] private Transform studyAnchor;
        [SerializeField] private SpriteRenderer whiteCircle;
        [SerializeField] private ModelConfig[] modelConfigs;
        public BenchType GetBenchType => _benchType;

        /// <summary>
        /// Backing value for PlantProgress only; it is separate from GrowProgress and Progress,
        /// which read the bound task's progress.
        /// </summary>
        public float _Progress { get; set; }

        public float GrowProgress => Progress;

        public float PlantProgress
        {
            get => _Progress;
            set => _Progress = value;
        }

        public PlantPlatformType PlatformType => platformType;

        /// <summary>
        /// False until Bind has set the record, so it can be read before binding.
        /// </summary>
        public bool Planted
        {
            get
            {
                if (data == null) return false;
                return data.task.Planted;
            }
        }
        [SerializeField] private PlantPlatformType platformType = PlantPlatformType.Plant;
        [SerializeField] private bool needWatering = false;//是否需要浇水 ，超时是否发展下一阶段
        [SerializeField] [Range(0, 1)] private float growthRateOfDrought;

        /// <summary>
        /// Water still needed for the rest of the growth: the remaining fraction times the water
        /// for a full grow (成熟时间天 × 24 hours × drop rate per hour). Example: 成熟时间天 = 2 and a rate
        /// of 5 per hour give 240 in total; at progress 0.25 this returns 0.75 × 240 = 180. It
        /// needs a bound record whose PlantId is found by PlantService.
        /// </summary>
        public float GetNeedWaterCount()
        {
            var data = PlantService.GetPlantData(this.data.task.PlantId);
            return (1 - GrowProgress) * (data.成熟时间天 * 24f * PlantService.GetWaterDropRatePerHour());
        }
        /// <summary>
        /// The attribute loads values serialized under the name isActualPlant into this field.
        /// </summary>
        [FormerlySerializedAs("isActualPlant")] [SerializeField] private bool needReclaim = false;
        [SerializeField] private string toolItemId = "Item_Tool_Hoe";

        [SerializeField] private float enduranceCost = 10f;
        [SerializeField] private string reclaimIconName;
        [SerializeField] private string plantIconName;
        /// <summary>
        /// initPlant, initPlantId and initProgress are read only by Get_NewActor, so they affect
        /// new records only, not loaded ones.
        /// </summary>
        [SerializeField] private bool initPlant = false;
        [SerializeField] private string initPlantId;
        [SerializeField][Range(0f, 1f)] private float initProgress;
        [SerializeField] private string noSeedTerm = "Status_Cody_Harvest_NoSeed";
        public Transform StudyAnchor
        {
            get
            {
                // Unity's bool conversion is false for a missing or destroyed Transform, so the
                // plot's own transform is used instead.
                if (!studyAnchor)
                {
                    return transform;
                }

                return studyAnchor;
            }
        }

        public GameObject GameObject => gameObject;
        private PlantPlatform data;
        private Plant _plantCache;

        private System.Action harvestCallBack;
        private IInteractTargetIcon interactIcon;

        [SerializeField] private string reclaimInteractId = "InteractData_Lose_PotatoField";

        /// <summary>
        /// This is a property, so every read builds a new list.
        /// </summary>
        private List<string> PlantInteractIdList => new List<string>()
        {
            "InteractData_Plant_Flowerpot", "InteractData_Plant_PotatoField"
            , "InteractData_Plant_HerbPlanter", "InteractData_Put_FishNet_Bait",
        };

        private List<string> ReclaimInteractIdList = new List<string>()
        {
            "InteractData_Lose_PotatoField", "InteractData_Lose_Flowerpot"
        };
        [SerializeField] private string plantInteractId = "InteractData_Plant_Flowerpot";
        [SerializeField] private string wateringInteractId = "InteractData_Water_PotatoField";
        private List<string> WateringInteractIdList = new List<string>()
        {
            "InteractData_Water_PotatoField", "InteractData_Water_Flowerpot"
        };

        [SerializeField] private string harvestInteractId = "InteractData_Harvest_PotatoField";
        private List<string> HarvestInteractIdList = new List<string>()
        {
            "InteractData_Harvest_PotatoField", "InteractData_Harvest_Flowerpot",
            "InteractData_Harvest_HerbPlanter", "InteractData_Harvest_FishNet"
        };

        /// <summary>
        /// These pass-throughs read the bound record and expect Bind to have run.
        /// </summary>
        public bool HasCrop => data.task.Finished;

        public float Progress => data.task.Progress;

        public bool Plantable => !data.task.Planted;

        public uint StartTime => data.task.StartTime;

        public string PlantId => data.PlantId;
        public bool Harvestable => HasCrop;

        /// <summary>
        /// Builds one item per product for each seed planted, with no merging. Example: seedCount 3
        /// and two entries in 产物列表 give six ItemInfo objects.
        /// </summary>
        public ItemInfo[] CropItems
        {
            get
            {
                string plantID = data.task.PlantId;
                PlantData plant = SingletonData.PlantDatabase.GetData(plantID);
                List<ItemInfo> cropList = new List<ItemInfo>();
                for (int i = 0; i < data.task.seedCount; i++)
                {
                    foreach (var itemDescription in plant.产物列表)
                    {
                        ItemInfo item = ItemService.CreateItemInfo(itemDescription.ItemId, itemDescription.Count,
                            itemDescription.Endurance);
                        cropList.Add(item);
                    }
                }

                return cropList.ToArray();
            }
        }
        /// <summary>
        /// Builds the item from the plant's 额外产物 entry with its id and count only; no endurance is
        /// passed, unlike in CropItems.
        /// </summary>
        public ItemInfo CodyAdditionalCropItem
        {
            get
            {
                string plantID = data.task.PlantId;
                PlantData plant = SingletonData.PlantDatabase.GetData(plantID);
                return ItemService.CreateItemInfo(plant.额外产物.ItemId, plant.额外产物.Count);
            }
        }
        /// <summary>
        /// Differs from NeedWater: this is true once stored water is below what the rest of the
        /// growth needs, for example 100 stored against 180 needed. NeedWater is true only when the
        /// store is at or below zero.
        /// </summary>
        public bool LackWater
        {
            get
            {
                if (!needWatering) return false;
                if (!Planted) return false;
                return GetNeedWaterCount() > data.QuantityOfWater;
            }
        }
        public bool NeedWater => needWatering && data.quantityOfWater <= 0;
        public bool NeedReclaim => data.needReclaimed;
        public bool HasReclaim => data.HasReclaimed;
        public string ToolItemId => toolItemId;
        public float ToolEnduranceCost => enduranceCost;
        public Transform Anchor => anchor;
        public string PlantInteractId => plantInteractId;
        public string WateringInteractId => wateringInteractId;

        public string HarvestInteractId => harvestInteractId;
        public string WaterItemId => "Item_Material_Water_Dirty_T01";//肯定是肮脏的水啊
        public string ReclaimInteractId => reclaimInteractId;
        public List<PlantData> PlantDatas => plantDatas;

        public Transform AnlingAnchor
        {
            get
            {
                if (anchor == null)
                {
                    return this.transform;
                }

                return anchor;
            }
        }
        public Transform CodyAnchor
        {
            get { return codyAnchor; }
        }
        public float WateringValue => wateringValue;
        public GameObject Entity => this.gameObject;
        /// <summary>
        /// Tilling is offered only on an empty Plant-type plot that nobody is working on, that
        /// needs tilling and that has not been tilled.
        /// </summary>
        public bool CanReclaim
        {
            get
            {
                if (Planted) return false;
                if (Worker != null) return false;
                if (this.PlatformType == PlantPlatformType.Plant)
                {
                    if (NeedReclaim)
                    {
                        if (!HasReclaim)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// RefreshIcon derives one of these from the record each frame. The cached value decides
        /// which progress bar and white circle updates run.
        /// </summary>
        public enum IconState
        {
            PlantedAndNotFinished,
            PlantedAndNeedWater,
            PlantedAndFinished,
            NeedReclaim,
            Normal,
        }

        [Serializable]
        public class ModelConfig
        {
            public string modelName;
            public AssetReferenceGameObject modelPrefab;
        }

        #region ICraftInfoProvider
        /// <summary>
        /// Set by the PlayerStart methods and cleared by every finish or fail method. CanReclaim
        /// treats a non-null value as the plot being busy.
        /// </summary>
        public IWorker Worker { get; private set; }
        
        public string NoSeedTerm => noSeedTerm;

        /// <summary>
        /// plantOptions must exist before the craft methods run, because they call First on it.
        /// Because the cache starts at Normal, the first refresh calls SwitchIconState only when
        /// the derived state differs from Normal.
        /// </summary>
        private void Start()
        {
            interactIcon = GetComponent<IInteractTargetIcon>();
            CreatePlantOptions();
            _iconStateCache = IconState.Normal;
        }

        private IconState _iconStateCache;

        private void Update()
        {
            // Does nothing until Bind has given the behaviour a record.
            if (data == null) return;
            RefreshIcon();
            UpdatePlantModel();
        }

        /// <summary>
        /// Forces the growing icon right away. On the next frame RefreshIcon derives the state
        /// again from the new water amount.
        /// </summary>
        public void AddWater(float wateringValue)
        {
            data.quantityOfWater += wateringValue;
            SwitchIconState(IconState.PlantedAndNotFinished);
        }

        /// <summary>
        /// Compares the most durable copy of the tool in the team's inventories with the cost of
        /// one use.
        /// </summary>
        public bool CheckCanCostEndurance()
        {
            var result = InventoryService.FindFirstMostDurableItemFromTeam(toolItemId);
            return result.Endurance >= enduranceCost;
        }

        public void PlayerStartPlant(IWorker player)
        {
            Worker = player;
        }

        public void PlayerPlantFail() { Worker = null; }

        public void PlayerPlantFinish(string plantId, int seedCount)
        {
            // The reset runs first, so no progress or finished flag from an earlier crop carries
            // over. The inspector watering settings are then copied onto the record.
            data.task.Reset();
            data.quantityOfWater = 0;
            data.needWatering = needWatering;
            data.growthRateOfDrought = growthRateOfDrought;
            data.task.PlantId = plantId;
            data.task.seedCount = seedCount;
            data.task.StartTime = TimeService.GetGameTotalSeconds();
            // Starting the last progress update at the start time means growth is counted from
            // this moment. Planted is set last, once the task is complete.
            data.task.LastUpdateProgressTime = data.task.StartTime;
            data.task.Planted = true;
            Worker = null;
        }

        public void PlayerStartHarvest(IWorker player)
        {
            Worker = player;
        }

        public void PlayerHarvestFinish()
        {
            Worker = null;
            // The task is cleared and the soil marked tilled before the callback runs, so the
            // callback sees an empty plot that can be planted again without tilling.
            data.task.Reset();
            data.HasReclaimed = true;
            OnReclaimChanged();
            harvestCallBack?.Invoke();
            PlantService.UpdatePlantPlatformImmediately();
        }

        public void PlayerStartReclaim(IWorker player)
        {
            Worker = player;
        }

        public void PlayerReclaimFinish()
        {
            Worker = null;
            SetReclaimed();
        }

        private void SetReclaimed()
        {
            data.HasReclaimed = true;
            OnReclaimChanged();
        }

        public void PlayerReclaimFail() { Worker = null; }

        /// <summary>
        /// Shows the raw clod on untilled soil that needs tilling and the ready clod once it is
        /// tilled, and hides both on plots that need no tilling. The object[] parameter lets it
        /// serve as the ReclaimRefresh handler registered in Bind.
        /// </summary>
        private void OnReclaimChanged(object[] agrs=null)
        {
            if (data.needReclaimed)
            {
                if (data.HasReclaimed)
                {
                    if (dirtClodModel != null)
                    {
                        dirtClodModel?.SetActive(false);
                    }
                    if (dirtClodReadyModel != null)
                    {
                        dirtClodReadyModel.SetActive(true);
                    }
                }
                else
                {
                    if (dirtClodModel != null)
                    {
                        dirtClodModel.SetActive(true);
                    }
                    if (dirtClodReadyModel != null)
                    {
                        dirtClodReadyModel.SetActive(false);
                    }
                }
            }
            else
            {
                if (dirtClodModel != null)
                {
                    dirtClodModel.SetActive(false);
                }
                if (dirtClodReadyModel != null)
                {
                    dirtClodReadyModel.SetActive(false);
                }
            }
        }
        private float GetProgress()
        {
            // Returns 0 for an empty plot; otherwise returns the task's stored progress.
            if (!data.task.Planted) return 0;
            TimeService.GetGameTotalSeconds();
            return data.task.Progress;
        }

        private void RefreshIcon()
        {
            if (interactIcon == null) return;
            // The checks run in order: growing (split by water), grown, untilled, then Normal. A
            // planted plot therefore never shows the tilling icon.
            IconState tempState = IconState.Normal;
            if (data.task.Planted && !data.task.Finished)
            {
                if (needWatering && data.quantityOfWater <= 0)
                {
                    tempState = IconState.PlantedAndNeedWater;
                }
                else
                {
                    tempState = IconState.PlantedAndNotFinished;
                }
            }
            else if (data.task.Planted && data.task.Finished)
            {
                tempState = IconState.PlantedAndFinished;
            }
            else if (data.needReclaimed && !data.HasReclaimed)
            {
                tempState = IconState.NeedReclaim;
            }
            else
            {
                tempState = IconState.Normal;
            }

            // SwitchIconState runs only on a change, so sprites and the interact icon are not set
            // again every frame.
            if (tempState != _iconStateCache)
            {
                SwitchIconState(tempState);
            }

            // The progress value and the white circle are updated every frame. Only growing states
            // pass a real progress value; all other states pass -1. The circle shows only while
            // growing with water.
            switch (_iconStateCache)
            {
                case IconState.PlantedAndNotFinished:
                    progressBar.SetProgress(GetProgress());
                    if (whiteCircle != null)
                    {
                        whiteCircle.gameObject.SetActive(true);
                    }

                    break;
                case IconState.PlantedAndNeedWater:
                    progressBar.SetProgress(GetProgress());
                    if (whiteCircle != null)
                    {
                        whiteCircle.gameObject.SetActive(false);
                    }

                    break;
                case IconState.PlantedAndFinished:
                    progressBar.SetProgress(-1);
                    if (whiteCircle != null)
                    {
                        whiteCircle.gameObject.SetActive(false);
                    }

                    break;
                case IconState.NeedReclaim:
                    progressBar.SetProgress(-1);
                    if (whiteCircle != null)
                    {
                        whiteCircle.gameObject.SetActive(false);
                    }

                    break;
                case IconState.Normal:
                    progressBar.SetProgress(-1);
                    if (whiteCircle != null)
                    {
                        whiteCircle.gameObject.SetActive(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Records the new state and sets the bar texture, the sprite and the interact icon. States
        /// after planting enable the interact icon; growth states disable it.
        /// </summary>
        private void SwitchIconState(IconState iconState)
        {
            _iconStateCache = iconState;
            switch (iconState)
            {
                case IconState.PlantedAndNotFinished:
                    progressBar.SetUseSecondTexture(false);
                    progressBar.IconSprite =
                        needWatering && data.quantityOfWater <= 0 ? wateringIconSprite : growingIconSprite;

                    interactIcon.Enable = false;
                    break;
                case IconState.PlantedAndNeedWater:
                    progressBar.SetUseSecondTexture(true);
                    progressBar.IconSprite = wateringIconSprite;

                    interactIcon.Enable = false;
                    break;
                case IconState.PlantedAndFinished:

                    // A grown crop uses the plant icon name, the same as an empty plot.
                    interactIcon.Enable = true;
                    interactIcon.SetIcon(plantIconName);
                    break;
                case IconState.NeedReclaim:
                    interactIcon.Enable = true;
                    interactIcon.SetIcon(reclaimIconName);
                    break;
                case IconState.Normal:
                    interactIcon.Enable = true;
                    interactIcon.SetIcon(plantIconName);
                    break;
            }
        }

        /// <summary>
        /// Replaces any earlier callback. PlayerHarvestFinish invokes it on each harvest.
        /// </summary>
        public void SetPickCallback(System.Action callBack)
        {
            harvestCallBack = callBack;
        }

        /// <summary>
        /// Keeps the spawned model in step with the record. It destroys the model when the plot
        /// empties, creates it once something is planted, and pushes the task progress to it each
        /// frame.
        /// </summary>
        private void UpdatePlantModel()
        {
            // Clearing the attempt counter while the plot is empty allows spawning again for the
            // next crop.
            if (!data.task.Planted) _counter = 0;
            if (!data.task.Planted && _plantCache != null)
            {
                // Unity's Destroy is deferred, so _plantCache only reads as null after the object
                // has really been destroyed.
                Destroy(_plantCache.gameObject);
                return;
            }

            if (data.task.Planted)
            {
                if (_plantCache == null)
                {
                    _plantCache = InstancePlantModel();
                }

                if (_plantCache != null)
                {
                    _plantCache.GrowProgress = data.task.Progress;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first config whose name matches, or null when none does.
        /// </summary>
        private AssetReferenceGameObject FindModelPrefab(string modelName)
        {
            foreach (ModelConfig config in modelConfigs)
            {
                if (config.modelName == modelName)
                {
                    return config.modelPrefab;
                }
            }
            return null;
        }
        private int _counter;
        private Plant InstancePlantModel()
        {
            // The attempt counter is reset while the plot is empty, so after 11 failed or completed
            // instantiations within one planting this platform spawns no further model.
            if (_counter > 10) return null;
            _counter++;
            // A missing PlantData counts as a used attempt but does not log anything.
            PlantData plantData = SingletonData.PlantDatabase.GetData(data.task.PlantId);
            if (plantData == null)
            {
                return null;
            }
            try
            {
                // WaitForCompletion blocks until the instance exists. The model is then placed at
                // plantRoot's origin with no local rotation.
                GameObject modelObj = Addressables.InstantiateAsync(plantData.modelPrefab).WaitForCompletion();
                modelObj.transform.SetParent(plantRoot);
                modelObj.transform.localPosition = Vector3.zero;
                modelObj.transform.localRotation = Quaternion.identity;
                // A prefab without a Plant component also returns null, and UpdatePlantModel then
                // tries again on the next frame until the counter stops it.
                return modelObj.GetComponent<Plant>();
            }
            catch (Exception e)
            {
                // Logs the exception and the model id, then returns null so the next frame can try
                // again.
                Debug.LogException(e);
                Debug.LogError("加载植物模型失败 modelId: " + plantData.模型);
                return null;
            }

        }

        #endregion

        #region ICraftProvider

        [SerializeField] private string _platformTitle;
        public string PlantPlatformTitle => _platformTitle;
        [SerializeField] private int _maxLevel = 1;
        public int MaxLevel => _maxLevel;
        [SerializeField] private int _currentLevel = 1;
        public int Level => _currentLevel;

        /// <summary>
        /// Filled by CreatePlantOptions in Start and read by every recipe lookup below.
        /// </summary>
        public PlantOption[] plantOptions;

        /// <summary>
        /// Each option wraps one PlantData, and its RecipeId is that plant's 作物Id.
        /// </summary>
        private void CreatePlantOptions()
        {
            plantOptions = new PlantOption[plantDatas.Count];
            for (int i = 0; i < plantDatas.Count; i++)
            {
                PlantOption option = new PlantOption() { _plantData = plantDatas[i] };
                plantOptions[i] = option;
            }
        }

        [SerializeField] private bool FreeCraft;

        /// <summary>
        /// Each ingredient is checked separately against the home storage levels when a
        /// UseHomeResources component is present; otherwise the level passed is null. FreeCraft
        /// skips every check.
        /// </summary>
        public bool CheckMaterialsEnough(string recipeId, int count)
        {
            if (FreeCraft) return true;
            ItemInfo[] ingredients = GetMaterials(recipeId, count);
            UseHomeResources useHomeResources = GetComponent<UseHomeResources>();
            var level = useHomeResources == null ? null : useHomeResources.GetStoragesLevel();
            foreach (var ingredient in ingredients)
            {
                var ownedCount = InventoryService.GetInventoryItemCount(ingredient.itemId, level);
                if (ownedCount < ingredient.count) return false;
            }

            return true;
        }

        public ItemInfo[] GetMaterials(string recipeId, int count)
        {
            List<ItemInfo> result = new List<ItemInfo>();
            if (FreeCraft) return result.ToArray();
            // LINQ First throws InvalidOperationException when no option has this recipe id.
            var option = plantOptions.First(x => x.RecipeId == recipeId);
            // Amounts scale with count; for example, planting 3 needs 3 seeds. Mat2 and Mat3 have
            // no setters in PlantOption, so they stay null and are skipped.
            if (!string.IsNullOrEmpty(option.Mat1))
            {
                var mat1 = ItemService.CreateItemInfo(option.Mat1, option.Mat1Num * count);
                result.Add(mat1);
            }

            if (!string.IsNullOrEmpty(option.Mat2))
            {
                var mat2 = ItemService.CreateItemInfo(option.Mat2, option.Mat2Num * count);
                result.Add(mat2);
            }

            if (!string.IsNullOrEmpty(option.Mat3))
            {
                var mat3 = ItemService.CreateItemInfo(option.Mat3, option.Mat3Num * count);
                result.Add(mat3);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Only the plant's 种植AP消耗 counts; the player, count and partner arguments do not change
        /// the cost.
        /// </summary>
        public float GetCraftApCost(GameCharacter.Player.IPlayer player, string recipeId, int craftCount,
            bool partnerHelp)
        {
            var option = plantOptions.First(x => x.RecipeId == recipeId);
            return option._plantData.种植AP消耗;
        }

        public float GetCraftPowerCost(string recipeId, int craftCount)
        {
            return 0;
        }

        /// <summary>
        /// Growth days are divided by the difficulty regrowth scale and rounded to one decimal.
        /// Example: 3 days at scale 0.7 gives 4.2857, which becomes 42.857, rounds to 43, and
        /// returns 4.3.
        /// </summary>
        public float GetCraftDuration(string recipeId, int count, bool costPower = false)
        {
            var option = plantOptions.First(x => x.RecipeId == recipeId);
            float base_duraction = option._plantData.成熟时间天;

            float factor = DifficultyService.GetResourceRegrowthSpeedScale();
            return Mathf.Round(base_duraction / factor * 10f) / 10f;
        }

        /// <summary>
        /// The plot counts as a fish cage only when its plant interact id is the fish net bait id.
        /// </summary>
        public bool IsFishCage => PlantInteractId == "InteractData_Put_FishNet_Bait";
        
        public ICraftOption[] GetPlantOptions()
        {
            return plantOptions;
        }

        public CraftResult HandlePlayerCraft(MemberType role, ICraftOption craftOption, int craftCount, bool usePwr, out string failReason)
        {
            failReason = null;
            // Any role other than 安邻 resolves to Cody.
            var player = role == MemberType.安邻
                ? CharacterService.GetAnling()
                : CharacterService.GetCody();
            var recipeId = craftOption.RecipeId;
            var mainPlayer = CharacterService.GetMainPlayer();
            bool mainPlayerMatch = mainPlayer.GetMemberType() == role;
            switch (role)
            {
                case MemberType.安邻:
                    // When 安邻 is chosen but is not the main player, the code leaves the switch and
                    // returns Success without planting.
                    if (mainPlayerMatch)
                    {
                        mainPlayer.Plant(gameObject, recipeId);
                        return CraftResult.Success;
                    }
                    break;
                case MemberType.科迪:
                    // Fish cages check the bait skill and other plots check the planting skill. On
                    // failure the missing skill's translated name goes into the NoSkillTip
                    // message.
                    if (IsFishCage)
                    {
                        if (!GameCharacter.CodyService.CanPlaceBait)
                        {
                            failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(GameCharacter.CodyService.IndependentlyPlaceBaitSkillLimit));
                            return CraftResult.FailRequireCraftCapability;
                        }
                    }
                    else
                    {
                        if (!GameCharacter.CodyService.CanPlant)
                        {
                            failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(GameCharacter.CodyService.IndependentlyPlantSkillLimit));
                            return CraftResult.FailRequireCraftCapability;
                        }
                    }
                    // When Cody is the partner rather than the main player, the partner is asked
                    // to plant. A refusal returns Drop with the busy message.
                    if (!mainPlayerMatch)
                    {
                        var result = (player as GameCharacter.IPartnerCody).BeCallToPlant(this.Entity, recipeId);
                        if (!result)
                        {
                            failReason = LanguageService.GetTranslation("UI_Inventory_BusyTip_Cody");
                            return CraftResult.Drop;
                        }
                        return CraftResult.Success;
                    }
                    mainPlayer.Plant(Entity,recipeId);
                    return CraftResult.Success;

            }
            return CraftResult.Success;
        }

        public bool HasPower => false;
        public bool CanCostPower => false;

        public float RemainingPower => 0;

        public bool InfinitePower => false;

        /// <summary>
        /// Counts by home storage level when a UseHomeResources component returns a level.
        /// Otherwise it asks the common inventory how many it can provide.
        /// </summary>
        public int GetHaveMaterialCount(string itemId)
        {
            UseHomeResources useHomeResources = GetComponent<UseHomeResources>();
            
            var level = useHomeResources == null ? null : useHomeResources.GetStoragesLevel();
            if (level != null)
            {
                return InventoryService.GetInventoryItemCount(itemId, level );
            }
            return InventoryService.CommonInventory.GetCanProvideCount(itemId);
        }

        #endregion

        public string InteractId => plantInteractId;

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool CheckNeedWater()
        {
            // Same test as NeedWater: watering must be enabled and the store must be at or below
            // zero.
            return needWatering && data.quantityOfWater <= 0;
        }

        /// <summary>
        /// Inspector settings overwrite the matching saved fields on every bind. A scene change to
        /// watering, drought rate or tilling therefore applies to existing saves.
        /// </summary>
        public override void Bind(PlantPlatform actor)
        {
            data = actor;
            data.needWatering = needWatering;
            data.growthRateOfDrought = growthRateOfDrought;
            data.needReclaimed = this.needReclaim;
            data.Position = anchor != null ? anchor.position : transform.position;
            // The title term is taken once here, from the state at bind time; GetDialogTitle works
            // out its own term each time.
            data.facilityNameTerm = FacilityNameTerm;
            // A planted record with zero seeds is raised to one, so CropItems yields at least one
            // set of products.
            if (data.task.Planted && data.task.seedCount == 0)
            {
                data.task.seedCount = 1;
            }
            OnReclaimChanged();
            // Bind calls OnReclaimChanged at once, then lets the ReclaimRefresh event call it
            // again later.
            EventService.Register("ReclaimRefresh",OnReclaimChanged);
        }

        /// <summary>
        /// Makes the first record for this plot, keyed by the actor id and serialized id. With
        /// initPlant set, the record starts already planted with one seed at initProgress.
        /// </summary>
        public override PlantPlatform Get_NewActor()
        {
            var data = new PlantPlatform();
            data.ActorIdHash = GetActorId();
            data.SerializeIdBytes = GetSerializedId();
            data.needWatering = needWatering;
            data.needReclaimed = needReclaim;
            if (initPlant)
            {
                data.task.PlantId = initPlantId;
                data.task.seedCount = 1;
                data.task.StartTime = TimeService.GetGameTotalSeconds();
                data.task.LastUpdateProgressTime = data.task.StartTime;
                data.task.Planted = true;
                data.task.Progress = initProgress;
            }
            return data;
        }

        public bool Available => true;
        public float InteractDistance => 10f;
        //交互优先级
        public int Priority => 0;

        private string FacilityNameTerm
        {
            get
            {

                // Fish nets show the full-net term once the catch has finished growing; otherwise
                // they show the title term.
                if (platformType == PlantPlatformType.Penner)
                {
                    if (Planted)
                    {
                        if (GrowProgress >= 1)
                        {
                            return "Interact_FishingSpot_FishNet_Full";
                        }
                    }
                    return titleTerm;
                }
                // Empty plots show the hard-soil term only while tilling is needed and not yet
                // done.
                if (!Planted)
                {
                    if (needReclaim)
                    {
                        if (!data.HasReclaimed)
                        {
                            return hardSoilTitleTerm;
                        }
                    }

                    return titleTerm;
                }
                // Planted plots are checked in order: unwatered first, then grown at progress 1 or
                // more, then growing.
                if (needWatering)
                {
                    if (data.quantityOfWater <= 0)
                    {
                        return "UI/Interact/Unwatered";
                    }
                }

                if (GrowProgress >= 1)
                    return "UI/Interact/Grown";
                return "UI/Interact/Growing";
            }
        }

        /// <summary>
        /// For a planted plot the translated term is used as a format string, with the name of the
        /// plant's first product as its argument.
        /// </summary>
        public string GetDialogTitle()
        {
            string term = FacilityNameTerm;
            if (Planted)
            {
                var itemid = PlantService.GetPlantData(data.task.PlantId).产物列表[0].ItemId;
                return string.Format(LanguageService.GetTranslation(term), ItemService.GetItemName(itemid));
            }

            return LanguageService.GetTranslation(term);
        }

        /// <summary>
        /// Uses an as cast, so it succeeds only for interfaces or base classes this behaviour
        /// really implements.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            T temp = this as T;
            if (temp != null)
            {
                target = temp;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Wraps one PlantData as a craft recipe whose only material is the plant's seed.
    /// </summary>
    public class PlantOption : ICraftOption
    {
        public PlantData _plantData;

        public string RecipeId => _plantData.作物Id;

        /// <summary>
        /// Pairs the first product's item id with 基础产物数量, not with the count in the product list.
        /// </summary>
        public (string, int) TargetItem => (_plantData.产物列表[0].ItemId, _plantData.基础产物数量);

        public int RequiredLevel => 1;

        public string GetTitle()
        {
            return ItemService.GetItemName(_plantData.产物列表[0].ItemId);
        }

        public string GetDescription()
        {
            return ItemService.GetItemDescription(_plantData.产物列表[0].ItemId);
        }

        /// <summary>
        /// One seed per craft; GetMaterials multiplies this by the craft count.
        /// </summary>
        public string Mat1 => _plantData.种子;
        public int Mat1Num => 1;
        public string Mat2 { get; }
        public int Mat2Num { get; }
        public string Mat3 { get; }
        public int Mat3Num { get; }

        public bool ForceNeedPower => false;
        public bool OnlyOne => true;
        public UseTimeFactor TimeFactor => UseTimeFactor.None;
    }
}
