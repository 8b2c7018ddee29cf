/*
 * Runs a placed cooking platform: it binds to a CookPlatform actor that stores level, sub-level,
 * efficiency and utilization levels, the power switch and part state, and shows the model for the
 * current level. A session starts with SetRecipe, which picks the level's food, water or grinding
 * recipe and fills a material area from merged inventory and storage totals; every move between
 * the material and craft areas recomputes the area value and the cached output. That output comes
 * either from a craft data entry whose materials divide the craft area exactly, or from the
 * recipe, and this choice drives material cost, fuel need and craft time. Cook and clean-water
 * requests pass a fuel check first and then go to the main player or the partner character, while
 * worker join and exit play matching sound events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Locolization;
using Undying.Service;
using Undying.Sound;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying.Actor
{
/// <summary>
/// Most public members answer one of these interfaces; the MonoActorBehaviour base ties the
/// component to the CookPlatform actor that Bind receives and every actor-backed member reads.
/// </summary>
public class CookPlatformBehaviour : MonoActorBehaviour<CookPlatform>, IInteractTarget, ICookPlatform, ICraftPlatform, IUpgradable, IWorkTarget, IStudyTarget, IProgressReader, IPartOwner
{
    /// <summary>
    /// Item ids allowed into the cook material area; SetRecipe keeps only inventory totals whose id
    /// matches one of these exactly.
    /// </summary>
    [SerializeField]
    string[] cookableItems = new string[1];

    /// <summary>
    /// Item ids allowed into the material area when the recipe type is CleaningWater;
    /// CheckCanCraftWater also tests inventory against this list.
    /// </summary>
    [SerializeField]
    string[] waterItems = new string[1];

    /// <summary>
    /// Item ids allowed into the material area when the recipe type is Grinding.
    /// </summary>
    [SerializeField]
    string[] grindItems = new string[1];

    /// <summary>
    /// Cap on the summed item count across all craft-area slots, not per slot;
    /// SendMaterialToCraftArea clamps moves to it and SwapMaterialAndCraft sizes its swap by it.
    /// </summary>
    [SerializeField]
    private int craftAreaMaxCount = 10;

    /// <summary>
    /// Returned by InteractId.
    /// </summary>
    [SerializeField]
    string interactId = "InteractData_Op_Plat_Food";
    List<string> InteractIdList = new List<string>()
    {
        "InteractData_Op_Plat_Food",
        "InteractData_Op_Plat_Picnic",
        "InteractData_Op_Plat_Bonfire",
    };


    public string PlatformId;
    /// <summary>
    /// Set by MainWorkerJoin and read by MainWorkerExit, so the exit plays the same sound event
    /// that the join started.
    /// </summary>
    bool cooking;
    /// <summary>
    /// Set with cooking on join so MainWorkerExit can tell the water event from the cooking event.
    /// </summary>
    bool cleanWater;
    /// <summary>
    /// Sent with the UpgradePlateform event after a sub-upgrade, where a main upgrade sends
    /// CraftPlatformId instead.
    /// </summary>
    public string subPlatformId;

    // placed platform models
    [SerializeField]
    private GameObject[] models;

    // 生肉类烹饪配方（锅）
    [SerializeField]
    private CookRecipeBase[] foodRecipes;
    /// <summary>
    /// Indexed by level minus one like foodRecipes, so entry 0 serves level 1.
    /// </summary>
    [SerializeField]
    private CookRecipeBase[] waterRecipes;
    /// <summary>
    /// Indexed by level minus one; used when SetRecipe gets RecipeType.Grinding.
    /// </summary>
    [SerializeField]
    private CookRecipeBase[] grindRecipes;

    /// <summary>
    /// FormerlySerializedAs lets data serialized under the other field name load into this field.
    /// </summary>
    [FormerlySerializedAs("addtionalCookRecipeProvider")] [SerializeField]
    private AdditionalCookRecipeProvider additionalCookRecipeProvider;

    /// <summary>
    /// Also returned by Anchor, which Bind uses for the actor position.
    /// </summary>
    [SerializeField]
    private Transform anlingAnchor;
    [SerializeField]
    private Transform codyAnchor;
    /// <summary>
    /// When unset, DropCenter and GetDropCenter fall back to this object's position.
    /// </summary>
    [SerializeField]
    private Transform dropAnchor;
    /// <summary>
    /// Its ItemId is FuelItemId, the item counted as held fuel and added to costs when the platform
    /// is not running on power.
    /// </summary>
    [SerializeField]
    private ItemDescription fuelItem;
    /// <summary>
    /// May be unset; HasPower, RemainingPower and InifitePower treat null as no power.
    /// </summary>
    [SerializeField]
    private HomePowerSource powerSource;
    /// <summary>
    /// When set, both main and sub upgrade lists still name every material with its held count but
    /// ask for zero of each.
    /// </summary>
    [SerializeField]
    private bool freeUpgrade = false;
    [SerializeField]
    private bool freeCraft;
    /// <summary>
    /// Level given to a new actor by Get_NewActor.
    /// </summary>
    [SerializeField]
    int initLevel;
    [SerializeField]
    Transform studyAnchor;
    [SerializeField]
    ItemDescription partItem;

    /// <summary>
    /// Upper bound in minutes on the base craft time, applied before the power and efficiency
    /// reductions in GetCraftDuration.
    /// </summary>
    [SerializeField]
    private float maxTimeCostMin = 20;

    // 合成区物品
    private ItemInfo[] _materialArea;
    /// <summary>
    /// Null until SetRecipe and again after CloseCookPlatform; SetRecipe makes three slots for
    /// cooking and one for water or grinding, with empty slots holding ItemInfo.Null.
    /// </summary>
    private ItemInfo[] _craftArea;
    /// <summary>
    /// Sum of item value times count over the craft area, rewritten by CalculateCraftAreaTotalValue
    /// after every move; GetOutput derives the food percentage from it.
    /// </summary>
    private float _craftAreaValue;

    /// <summary>
    /// Set in Bind; nearly every property dereferences it, so they need Bind to have run first.
    /// </summary>
    private CookPlatform cookPlatform;

    /// <summary>
    /// Written only by UpdateOutput and handed back unchanged by GetOutput(out float).
    /// </summary>
    ItemInfo outputCache = ItemInfo.Null;

    /// <summary>
    /// Its length is the efficiency cap in UpgradeEfficiency, and its entries give the craft time
    /// rate GetCraftDuration applies.
    /// </summary>
    [SerializeField]
    CraftPlatformEfficiencyStage[] efficiencyStages;
    /// <summary>
    /// Its length is the utilization cap, and its entries give the material count rate passed to
    /// recipe checks and food output.
    /// </summary>
    [SerializeField]
    CraftPlatformUtilizationStage[] utilizationStages;

    /// <summary>
    /// Ordered sub-upgrades: the sub-level indexes the next entry, whose option decides which stat
    /// SubUpgrade raises and whose data lists its materials.
    /// </summary>
    [SerializeField]
    private UpgradeInfo[] optionUpgradeMat;

    /// <summary>
    /// Its enum name is passed as the effect id to FXService when food finishes.
    /// </summary>
    [SerializeField] 
    private WorkDoneFxId finishFoodFxId;
    [SerializeField] 
    private WorkDoneFxId finishWaterFxId;
    /// <summary>
    /// When unset, CookFoodSuccess and CookWaterSuccess create no effect.
    /// </summary>
    [SerializeField] 
    private Transform finishFxPos;

    /// <summary>
    /// Forces needPower back to true on every bind, so the power switch reads as on after binding
    /// whatever it was before.
    /// </summary>
    public override void Bind(CookPlatform actor)
    {
        this.cookPlatform = actor;
        cookPlatform.needPower = true;
        // Uses the Anling anchor when assigned, else the component's own position.
        cookPlatform.Position = Anchor != null ? Anchor.position : transform.position;

        // The name term and model follow the level, so they are refreshed here and after each
        // level change.
        RefreshFacilityNameTerm();
        RefreshBreakReturnMaterials();
        UpdateModel();
    }



    /// <summary>
    /// Fresh actor state starting at initLevel, with identity taken from the base class helpers.
    /// </summary>
    public override CookPlatform Get_NewActor()
    {
        return new CookPlatform()
        {
            ActorIdHash = GetActorId(),
            SerializeIdBytes = GetSerializedId(),
            Level = this.initLevel,
        };
    }
    private void Start() {
        // Keeps the shown model in step with the level whenever RefreshFacilities fires; OnDestroy
        // removes the same handler.
        EventService.Register("RefreshFacilities", OnRefreshFacilities);

    }
    private void OnDestroy()
    {
        EventService.UnRegister("RefreshFacilities", OnRefreshFacilities);
    }

    /// <summary>
    /// Has no body; the session state is set up by SetRecipe instead.
    /// </summary>
    public void OpenCookPlatform()
    {
    }
    /// <summary>
    /// Stores into _Progress.
    /// </summary>
    public void SetProgress(float value)
    {
        _Progress = value;
    }
    /// <summary>
    /// 取消料理
    /// </summary>
    public void CloseCookPlatform()
    {
        float _;
        // Keeps the cached output as the last crafted record before the state that produced it is
        // cleared.
        JustCraftItemRecord = GetOutput(out _);
        Recipe = null;
        // With the areas null, MaterialArea, CraftArea and the area-moving methods fail until
        // SetRecipe runs again.
        _materialArea = null;
        _craftArea = null;
        CraftingRecipeId = string.Empty;
        CraftDataAsset = null;
        UseCraftOutput = false;
    }
    #region Override
    /// <summary>
    /// Read afresh from game time on every access, so it is the current time rather than a stored
    /// start time.
    /// </summary>
    public uint CraftStartTime => TimeService.GetGameTotalSeconds();
    public string CraftingRecipeId { get; set; }
    public int CraftingCount { get; set; }
    /// <summary>
    /// True for any level above 0.
    /// </summary>
    public bool NeedHelp => cookPlatform.Level > 0;
    public GameObject GameObject { get => this.gameObject; }
    public InteractCategory StudyType => InteractCategory.None;
    /// <summary>
    /// Matches the cap of 3 returned by GetMaxLevel.
    /// </summary>
    public bool IsMaxLevel => this.cookPlatform.Level >= 3;
    public int Level => this.cookPlatform.Level;
    public CraftAnimationType CraftAnimationType => CraftAnimationType.Cook;

    /// <summary>
    /// Counts the common inventory only, unlike the material area, which also merges storage boxes.
    /// </summary>
    public int GetHaveMaterialCount(string itemId) => InventoryService.CommonInventory.GetCanProvideCount(itemId);

    /// <summary>
    /// The switch state alone; UsePower also needs a power source that can provide.
    /// </summary>
    public bool CanCostPower => cookPlatform.needPower;

    private int EfficiencyLevel => cookPlatform.efficiencyLevel;
    private int UtilizationLevel => cookPlatform.utilizationLevel;

    /// <summary>
    /// For example, with two entries the sub-level tops out at 2.
    /// </summary>
    public bool IsMaxSubLevel => GetSubLevel >= this.optionUpgradeMat.Length;

    public int GetSubLevel => cookPlatform.subLevelNew;

    /// <summary>
    /// When true, fuel need is zero, fuel is left out of costs and craft time is halved.
    /// </summary>
    public bool UsePower => CanCostPower && HasPower;

    public int GetCurrentLevel()
    {
        return this.cookPlatform.Level;
    }

    public int GetMaxLevel()
    {
        return 3;
    }

    /// <summary>
    /// Clamped to 0..3, so at level 3 the level stays put while the refresh, animation and event
    /// still run.
    /// </summary>
    public void Upgrade()
    {
        this.cookPlatform.Level = Mathf.Clamp(cookPlatform.Level + 1, 0, GetMaxLevel());

        RefreshFacilityNameTerm();
        RefreshBreakReturnMaterials();
        UpdateModel();

        // Read after UpdateModel, so this is the model for the new level.
        if (models[Level].TryGetComponent<UpgradePlatform_Effect>(out var effect))
            effect.StartUpgradeAnimation();

        // The event carries the id for the new level, because CraftPlatformId is built from it.
        EventService.Trigger("UpgradePlateform", this.CraftPlatformId);
    }

    public ItemMaterial[] GetUpgradeMaterials()
    {
        // Maps each consume entry to its required count, so with freeUpgrade every count is zero.
        return GetUpgradeConsumeMats().Select(x => new ItemMaterial(){itemId = x.itemId, count = x.consumeCount}).ToArray();
    }

    public ConsumeItemData[] GetUpgradeConsumeMats()
    {
        // Looks up the entry for the current level id, so level 1 reads the upgrade materials
        // listed for "craft_platform_food_1", and pairs each with the count held, queried with the
        // current level id.
        var data = SingletonData.CraftPlatformDatabase.GetData(this.CraftPlatformId);

        List<ConsumeItemData> itemList = new List<ConsumeItemData>();
        foreach (var itemMaterial in data.GetUpgradeMaterials())
        {
            var itemdata = new ConsumeItemData(itemMaterial.itemId,
                InventoryService.GetInventoryItemCount(itemMaterial.itemId, new[] { LevelService.GetCurrentLevelId() }),
                freeUpgrade ? 0 : itemMaterial.count);
            itemList.Add(itemdata);
        }

        return itemList.ToArray();
    }

    /// <summary>
    /// Empty at the top sub-level; otherwise lists the materials of the entry at the current
    /// sub-level.
    /// </summary>
    public ConsumeItemData[] GetSubUpgradeConsumeMats()
    {
        List<ConsumeItemData> itemList = new List<ConsumeItemData>();
        if(!IsMaxSubLevel)
        {
            var data = this.optionUpgradeMat[this.GetSubLevel]._upgradeData;
            foreach (var itemMaterial in data.GetUpgradeMaterials())
            {
                var itemdata = new ConsumeItemData(itemMaterial.itemId,
                    InventoryService.GetInventoryItemCount(itemMaterial.itemId, new[] { LevelService.GetCurrentLevelId() }),
                    freeUpgrade ? 0 : itemMaterial.count);
                itemList.Add(itemdata);
            }
        }
        return itemList.ToArray();
    }

    /// <summary>
    /// The name is translated while the description is passed through as stored; both stay empty
    /// when the database has no entry.
    /// </summary>
    public (string, string) GetUpgradeInfoText()
    {
        var data = SingletonData.CraftPlatformDatabase.GetData(this.CraftPlatformId);
        string name = "";
        string des = "";

        if (data != null)
        {
            name = Language.GetTheTranslation(data._Name);
            des = data._Describe;
        }
        

        return (name, des);
    }
    #endregion

    #region Downgrade
    public bool CanDowngrade => true;

    /// <summary>
    /// Clamped at 0; unlike Upgrade it plays no animation and raises no event.
    /// </summary>
    public void Downgrade()
    {
        this.cookPlatform.Level = Mathf.Clamp(cookPlatform.Level - 1, 0, GetMaxLevel());

        RefreshFacilityNameTerm();
        RefreshBreakReturnMaterials();
        UpdateModel();
    }

    /// <summary>
    /// Reads the downgrade list of the entry for the current level, with argument 0.
    /// </summary>
    public ItemMaterial[] GetDowngradeMaterials()
    {
        var data = SingletonData.CraftPlatformDatabase.GetData(this.CraftPlatformId);
        return data.GetDowngradeMaterials(0).ToArray();
    }
    #endregion

    public string ActorName => GetDialogTitle();

    public bool GetUpgradeInteractNameTermByInteractId => true;
    public string UpgradeInteractNameTerm => string.Empty;

    #region Upgrade 强化
    /// <summary>
    /// The sound is keyed by the BenchType enum name; play starts an instance at the progress
    /// given, otherwise the instance is dropped.
    /// </summary>
    public void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0)
    {
        if (play)
            SoundService.PlaySFXInstance(BenchType.CookPlatform.ToString(), "", pos, progress);
        else
            SoundService.DropSFXInstance(BenchType.CookPlatform.ToString(), "");
    }

    /// <summary>
    /// GetSubUpgradeInfo is null at the top sub-level, which leaves both strings empty.
    /// </summary>
    public (string, string) GetSubUpgradeInfoText()
    {
        var upgradeInfo = GetSubUpgradeInfo();
        var data = upgradeInfo?._upgradeData;
        var name = "";
        var des = "";

        if (data != null)
        {
            name = Language.GetTheTranslation(data._Name);
            des = data._Describe;
        }

        return (name, des);
    }

    #endregion
    /// <summary>
    /// Setting MainWorker makes CraftStarted true; upgrade work plays the crafting event, otherwise
    /// the water or cooking event, and the flags record which one for MainWorkerExit.
    /// </summary>
    public void MainWorkerJoin(IWorker worker, int craftCount, bool isUpgrade = false, bool _isCleanWater = false)
    {
        MainWorker = worker;

        if(!isUpgrade)
        {
            cooking = true;
            cleanWater = _isCleanWater;
            if(_isCleanWater)
                SoundPlayer.PlayWithInstance("event:/SFX/AnlingCody/CookingWater", this.transform.position);
            else
                SoundPlayer.PlayWithInstance("event:/SFX/AnlingCody/Cooking", this.transform.position);
        }
        else
        {
            cooking = false;
            SoundPlayer.PlayWithInstance("event:/SFX/AnlingCody/Crafting", this.transform.position);
        }
    }
    /// <summary>
    /// Clears the worker and plays whichever event the join chose, this time with an extra 0
    /// argument.
    /// </summary>
    public void MainWorkerExit()
    {
        MainWorker = null;
        if(cooking)
        {
            if(cleanWater)
                SoundPlayer.PlayWithInstance("event:/SFX/AnlingCody/CookingWater", this.transform.position, 0);
            else
                SoundPlayer.PlayWithInstance("event:/SFX/AnlingCody/Cooking", this.transform.position, 0);
        }
        else
        {
            SoundPlayer.PlayWithInstance("event:/SFX/AnlingCody/Crafting", this.transform.position, 0);
        }
    }
    public void PartnerWorkerExit()
    {
        PartnerWorker = null;
    }

    /// <summary>
    /// Reads the option at the old sub-level before advancing, so with entries [Efficiency,
    /// Utilization] and sub-level 0 this raises efficiency and moves the sub-level to 1.
    /// </summary>
    public bool SubUpgrade()
    {
        if (IsMaxSubLevel)
        {
            Debug.LogError("已达到最到高级");
            return false;
        }

        var upgradeOption = this.optionUpgradeMat[this.GetSubLevel]._option;
        this.cookPlatform.subLevelNew += 1;   // upgrade plus
        switch (upgradeOption)
        {
            case UpgradeOption.Efficiency:
                this.UpgradeEfficiency();
                break;
            case UpgradeOption.Utilization:
                this.UpgradeUtilization();
                break;
        }

        // Uses subPlatformId where Upgrade sends CraftPlatformId.
        EventService.Trigger("UpgradePlateform", this.subPlatformId);


        // Plays on the model of the current level; SubUpgrade does not change the level, so no
        // model swap is needed.
        if (models[Level].TryGetComponent<UpgradePlatform_Effect>(out var effect))
            effect.StartUpgradeAnimation();

        return true;
    }

    /// <summary>
    /// The cap is the stage count, so with three stages levels 0 to 3 are reachable.
    /// </summary>
    public bool UpgradeEfficiency()
    {
        var level = this.EfficiencyLevel;
        var maxLevel = this.efficiencyStages.Length;
        if (level >= maxLevel)
        {
            Debug.LogError("已达到最到高级");
            return false;
        }

        this.cookPlatform.efficiencyLevel += 1;  // upgrade plus
        return true;
    }
    /// <summary>
    /// Same cap rule as UpgradeEfficiency, using the utilization stages.
    /// </summary>
    public bool UpgradeUtilization()
    {
        var level = this.UtilizationLevel;
        var maxLevel = this.utilizationStages.Length;
        if (level >= maxLevel)
        {
            Debug.LogError("已达到最到高级");
            return false;
        }

        this.cookPlatform.utilizationLevel += 1;  // upgrade plus
        return true;
    }
    /// <summary>
    /// Both arguments are ignored; this returns the live _craftArea array itself rather than the
    /// copy CraftArea builds.
    /// </summary>
    public ItemInfo[] GetMaterials(string recipeId, int craftCount = 1)
    {
        return _craftArea;
    }
    /// <summary>
    /// Takes what cooking the items put in costs, with the fuel unless power is used, from the
    /// team inventory and the current level's storage as the cook commands do; nothing is taken
    /// unless all of it is there. The cost already covers every portion, so craftCount adds
    /// nothing.
    /// </summary>
    public bool ProvideMaterials(string recipeId, int craftCount, out ItemInfo[] providedItems)
    {
        // Counts and takes from storage scoped to the current level only.
        var storageLevels = new[] { LevelService.GetCurrentLevelId() };
        // Fuel joins the bill only when the platform is not running on power.
        var materials = GetMaterialsCost(!UsePower);
        providedItems = Array.Empty<ItemInfo>();
        // Checks every material before taking any, so a shortage leaves inventory untouched.
        if (materials.Any(x => InventoryService.GetInventoryItemCount(x.itemId, storageLevels) < x.count))
        {
            return false;
        }

        var providedItemList = new List<ItemInfo>();
        foreach (var material in materials)
        {
            if (InventoryService.TryProvideInventoryItem(material, storageLevels, out var item))
            {
                providedItemList.Add(item);
            }
        }
        providedItems = providedItemList.ToArray();
        // Shows the consumed items at the platform's position.
        UIService.ShowConsumeItems(providedItems, GameObject.transform.position);
        return true;
    }
    /// <summary>
    /// Example: a 8-minute cost times 3 portions at scale 1 gives 24, capped to 20, halved on power
    /// to 10, then times an efficiency rate of 0.8 gives 8 minutes, returned as 480 seconds.
    /// </summary>
    public float GetCraftDuration(string recipeId, int craftCount, bool costPower)
    {
        float minutes = GetTimeCost() * craftCount * DifficultyService.GetCraftTimeScale();
        // The cast truncates the cap, so a cap of 20.5 becomes 20.
        if (minutes > maxTimeCostMin)
            minutes = (int)maxTimeCostMin;
        if(UsePower)
            minutes *= 0.5f;
        // Any efficiency upgrade scales the time by the rate of its efficiency stage.
        if(cookPlatform.efficiencyLevel >= 1)
            minutes *= GetEfficiencyCraftDurationRate();
        // Minutes to seconds.
        return minutes * 60;
    }

    /// <summary>
    /// Both arguments are ignored; the cached output is split into single-count items, so an output
    /// of 3 gives three items of count 1.
    /// </summary>
    public ItemInfo[] GetGivePlayerNormalItem(string craftId, int craftCount)
    {
        var result = GetOutput(out float _);
        var itemId = result.itemId;



        return GetGivePlayerItem(itemId, result.count);
    }
    /// <summary>
    /// Asks the recipe for its bonus output from the live craft area, so Recipe must be set.
    /// </summary>
    public ItemInfo[] GetOutput(string craftId, int craftCount)
    {
        return new ItemInfo[] { this.Recipe.GetBonusOutput(_craftArea) };
    }
    public void CostPower(float value)
    {
        powerSource.CostPower(value);
    }

    /// <summary>
    /// Has no body.
    /// </summary>
    public void CraftSuccess()
    {

    }

    /// <summary>
    /// Example: a recipe power cost of 5 for 2 portions gives 10.
    /// </summary>
    public float GetCraftPowerCost(string recipeId, int craftCount) => Recipe.PowerCost * craftCount;

    /// <summary>
    /// Creates the food finish effect only when a position is assigned.
    /// </summary>
    public void CookFoodSuccess()
    {
        if (finishFxPos != null)
        {
            FXService.CreateAnyFX(finishFoodFxId.ToString(), finishFxPos.position);
        }
    }
    /// <summary>
    /// Same as CookFoodSuccess but with the water effect id.
    /// </summary>
    public void CookWaterSuccess()
    {
        if (finishFxPos != null)
        {
            FXService.CreateAnyFX(finishWaterFxId.ToString(), finishFxPos.position);
        }
    }

    public bool Available => true;
    public float InteractDistance => 10;
    public int Priority => 0;

    /// <summary>
    /// Example: level 2 gives "craft_platform_food_2", the same string as CraftPlatformId.
    /// </summary>
    private string FacilityNameTerm => "craft_platform_food_" + cookPlatform.Level;

    /// <summary>
    /// Empty before Bind, when there is no actor to read the level from.
    /// </summary>
    public string GetDialogTitle()
    {
        if (this.cookPlatform == null)
        {
            return string.Empty;
        }

        return LanguageService.GetTranslation(this.FacilityNameTerm);
    }

    public Vector3 GetOperationTipPosition()
    {
        return transform.position;
    }
    /// <summary>
    /// Succeeds when this component is a T; otherwise target stays null and false is returned.
    /// </summary>
    public bool TryCast<T>(out T target) where T : class
    {
        target = default;
        if (this as T is T result)
        {
            target = result;
            return true;
        }
        return false;
    }

    public Transform AnlingAnchor => anlingAnchor;
    public Transform CodyAnchor => codyAnchor;
    public Transform StudyAnchor => studyAnchor;
    /// <summary>
    /// Written by SetProgress and read through IProgressReader.
    /// </summary>
    public float _Progress { get; set; }

    public string PartItemId => partItem.ItemId;
    /// <summary>
    /// Parts can be installed once the level is above 0.
    /// </summary>
    public bool CanInstallPart => Level > 0;
    public bool PartInstalled => cookPlatform.partInstalled;
    public string ExpandInteractId => "InteractData_Expand_Plat_Food";


    /// <summary>
    /// Only sets the actor flag; no item is taken here.
    /// </summary>
    public void Install()
    {
        cookPlatform.partInstalled = true;
    }

    /// <summary>
    /// Mirrors the switch, not whether power is actually available.
    /// </summary>
    public bool IsOn => cookPlatform.needPower;
    public bool HasPower => powerSource != null && powerSource.CanProvidePower;
    public void Toggle()
    {
        // Bind sets this back to true on the next bind.
        cookPlatform.needPower = !cookPlatform.needPower;
    }

    public string TurnOnInteractId => "InteractData_Common_TurnOn";
    public string TurnOffInteractId => "InteractData_Common_TurnOff";

    /// <summary>
    /// Rebuilt from the ItemIds enum names on every read.
    /// </summary>
    string[] ItemIds => System.Enum.GetNames(typeof(ItemIds));
    public float CraftAreaValue => _craftAreaValue;

    public bool CanWork => cookPlatform.Level > 0;
    /// <summary>
    /// Database key for the current level, used by upgrade, downgrade and info lookups.
    /// </summary>
    public string CraftPlatformId => "craft_platform_food_" + cookPlatform.Level;
    public CraftPlatformType PlatformType => CraftPlatformType.Cook;
    public string InteractId => interactId;
    public GameObject Entity => gameObject;
    /// <summary>
    /// Same transform as AnlingAnchor.
    /// </summary>
    public Transform Anchor => AnlingAnchor;
    public string UpgradeWindowTitleTerm { get; }
    public string FixInteractId => "InteractData_Repair_Plat_Food";
    public string UpgradeInteractId => "InteractData_Upgrade_Plat_Food";
    public IWorker MainWorker { get; private set; }
    public IWorker PartnerWorker { get; private set; }
    /// <summary>
    /// True between MainWorkerJoin and MainWorkerExit.
    /// </summary>
    public bool CraftStarted => MainWorker != null;
    public Vector3 DropCenter
    {
        get
        {
            if (dropAnchor == null)
                return transform.position;
            else
                return dropAnchor.position;
        }
    }
    // 取得盘内物品情况（改为浅拷贝）
    public ItemInfo[] MaterialArea
    {
        // Throws while _materialArea is null, that is before SetRecipe or after CloseCookPlatform.
        get
        {
            var area = new ItemInfo[_materialArea.Length];
            for (int i = 0; i < _materialArea.Length; i++)
            {
                area[i] = _materialArea[i];
            }
            return area;
        }
    }
    // 合成区物品（改为浅拷贝）
    public ItemInfo[] CraftArea
    {
        // Builds a new array on each read; GetCraftOutput and GetMaterialsCost read it through
        // this getter.
        get
        {
            var area = new ItemInfo[_craftArea.Length];
            for (int i = 0; i < _craftArea.Length; i++)
            {
                area[i] = _craftArea[i];
            }
            return area;
        }
    }
    // 当前合成盘类型
    public RecipeType CurrentRecipeType { get; private set; }
    // 当前配方
    public CookRecipeBase Recipe { get; private set; }
    public int CraftAreaMaxCount => craftAreaMaxCount;
    /// <summary>
    /// Recounted from the slots on every read.
    /// </summary>
    public int CraftAreaCurrCount => GetCraftAreaItemCount();
    public string FuelItemId => fuelItem.ItemId;
    public int HaveFuelItemCount => GetHaveFuelItemCount();
    public int NeedFuelItemCount => GetNeedFuelItemCount();
    /// <summary>
    /// Zero when there is no power source.
    /// </summary>
    public float RemainingPower => powerSource == null ? 0 : powerSource.RemainingPower;
    public bool InifitePower => powerSource == null ? false : powerSource.InfinitePower;

    /// <summary>
    /// Raised at the end of each area move; RetreatAllMaterialFromCraftArea raises it once per
    /// slot, while SetRecipe does not raise it.
    /// </summary>
    public event Action OnRefresh;

    /// <summary>
    /// At level 0 the recipe is null and UpdateOutput takes its level-0 branch, so the output is
    /// ItemInfo.Null; at level 1 entry 0 of the chosen recipe array is used.
    /// </summary>
    public void SetRecipe(RecipeType recipeType)
    {
        this.CurrentRecipeType = recipeType;
        switch (recipeType)
        {
            case RecipeType.Cook:
                this.Recipe = cookPlatform.Level > 0 ? foodRecipes[cookPlatform.Level - 1] : null;
                // 设置盘子右侧（玩家背包里）的内容物
                _materialArea = GetAllItemsInInventory().Where(x => CheckIsCookableItem(x.itemId)).ToArray();
                // 重置合成区
                _craftArea = new ItemInfo[3];
                // Slots are filled with ItemInfo.Null because the area code tests emptiness by
                // comparing with it.
                for (int i = 0; i < _craftArea.Length; i++)
                {
                    _craftArea[i] = ItemInfo.Null;
                }

                break;
            case RecipeType.CleaningWater:
                this.Recipe = cookPlatform.Level > 0 ? waterRecipes[cookPlatform.Level - 1] : null;
                // 设置盘子右侧（玩家背包里）的内容物
                _materialArea = GetAllItemsInInventory().Where(x => CheckIsWaterItem(x.itemId)).ToArray();
                // Water and grinding take one slot, so only one material kind fits at a time.
                _craftArea = new ItemInfo[1];
                _craftArea[0] = ItemInfo.Null;
                break;
            case RecipeType.Grinding:
                this.Recipe = cookPlatform.Level > 0 ? grindRecipes[cookPlatform.Level - 1] : null;
                _materialArea = GetAllItemsInInventory().Where(x => CheckIsGrindItem(x.itemId)).ToArray();
                _craftArea = new ItemInfo[1];
                _craftArea[0] = ItemInfo.Null;
                break;
        }
        // Recomputed so that GetOutput and the costs reflect the emptied craft area.
        CalculateCraftAreaTotalValue();
        UpdateOutput();
    }

    /// <summary>
    /// Written by CloseCookPlatform and by GetGivePlayerItem, the latter holding the last single
    /// item it made.
    /// </summary>
    public ItemInfo JustCraftItemRecord { get; private set; }

    /// <summary>
    /// Example with craft data: per-batch materials of 2 A and 1 B with an output count of 3 give 6
    /// A and 3 B; without craft data each non-empty craft slot is billed as it stands.
    /// </summary>
    public ItemMaterial[] GetMaterialsCost(bool includeFuel)
    {
        var output = GetOutput(out float _);
        var mats = new List<ItemMaterial>();
        // UseCraftOutput is set by UpdateOutput when a craft data entry matched the craft area.
        if (this.UseCraftOutput)
        {
            var craftData = CraftDataAsset;
            var materials = craftData.GetMaterials();
            for (var i = 0; i < materials.Length; i++)
            {
                materials[i].count = materials[i].count * output.count;
            }
            mats.AddRange(materials);
        }
        else
        {
            foreach (var itemInfo in CraftArea)
            {
                if (!itemInfo.Equals(ItemInfo.Null))
                {
                    mats.Add(new ItemMaterial() {itemId = itemInfo.itemId, count = itemInfo.count});
                }
            }
        }

        if (includeFuel)
        {
            // GetNeedFuelItemCount is already 0 on power, and a zero need adds no entry.
            var needFuel = GetNeedFuelItemCount();
            if(needFuel > 0)
                mats.Add(new ItemMaterial(){itemId = FuelItemId, count = needFuel});
        }

        return mats.ToArray();
    }

    /// <summary>
    /// Looks across inventory and storage totals for any water item, and also needs a level above
    /// 0.
    /// </summary>
    public bool CheckCanCraftWater()
    {
        var allItems = GetAllItemsInInventory();
        var canCraftWater = allItems.Where(x => CheckIsWaterItem(x.itemId)).ToArray().Length != 0;
        var levelEnough = Level > 0;
        return canCraftWater && levelEnough;
    }

    /// <summary>
    /// 将指定材料槽的物品全部送到合成区
    /// </summary>
    /// <param name="materialIndex"></param>
    /// <param name="sendAll"></param>
    /// <returns>合成区槽位(返回-1则合成区满)</returns>
    /// <exception cref="Exception"></exception>
    public int SendMaterialToCraftArea(int materialIndex, bool sendAll = false)
    {
        if (materialIndex < 0 || materialIndex >= _materialArea.Length)
        {
            throw new Exception("materialIndex超出范围");
        }
        if (_materialArea[materialIndex].count <= 0)
        {
            return -1;
        }

        if (CraftAreaCurrCount >= CraftAreaMaxCount)
        {
            return -2;
        }

        var itemId = _materialArea[materialIndex].itemId;

        int index = -1;
        var emptyIndex = -1;

        // Notes the first empty slot while scanning, but a slot already holding the same id wins
        // even when an empty slot comes first.
        for (var i = 0; i < _craftArea.Length; i++)
        {
            var item = _craftArea[i];
            if (item.Equals(ItemInfo.Null) && emptyIndex == -1)
            {
                emptyIndex = i;
            }
            else if (item.itemId == itemId)
            {
                index = i;
                break;
            }
        }

        if (index == -1)
        {
            if (emptyIndex == -1)
            {
                return -3;
            }
            index = emptyIndex;
        }
        // Example: cap 10 with 8 in the area and a stack of 5 sent in full clamps the move to 2,
        // leaving 3 behind.
        var count = sendAll ? _materialArea[materialIndex].count : 1;

        if (count + CraftAreaCurrCount > CraftAreaMaxCount)
        {
            count = CraftAreaMaxCount - CraftAreaCurrCount;
        }
        var materialStack = _materialArea[materialIndex];
        materialStack.count -= count;
        // A drained stack becomes ItemInfo.Null, which SendMaterialToMaterialArea can later reuse
        // as an empty slot.
        if (materialStack.count == 0)
        {
            materialStack = ItemInfo.Null;
        }
        _materialArea[materialIndex] = materialStack;

        // The two indices match only when no slot held this id, because a holding slot is never
        // empty.
        if (index == emptyIndex) // 合成区无此物品 新建槽位
        {
            _craftArea[index] = ItemService.CreateItemInfo(itemId, count);
        }
        else
        {
            var craftStack = _craftArea[index];
            craftStack.count += count;
            _craftArea[index] = craftStack;
        }

        // The value is refreshed first so the percentage GetOutput works out afterward uses the
        // new total; listeners are told last.
        CalculateCraftAreaTotalValue();
        UpdateOutput();
        OnRefresh?.Invoke();
        return index;
    }

    /// <summary>
    /// 交换材料区与合成区的物品
    /// 1. 材料区物品在合成区，则从合成区送材料进材料区。
    /// 2. 材料区物品不在合成区，且合成区未满，交换材料区和合成区的物品堆
    /// 3. 材料区物品不在合成区，合成区已满， 交换时将合成区物品玩家持有数量
    /// </summary>
    /// <param name="materialIndex"></param>
    /// <param name="craftIndex"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public int SwapMaterialAndCraft(int materialIndex, int craftIndex)
    {
        if (materialIndex < 0 || materialIndex >= _materialArea.Length || craftIndex < 0 || craftIndex >= _craftArea.Length)
        {
            throw new Exception("Index超出范围");
        }
        if (_materialArea[materialIndex].count <= 0)
        {
            return -1;
        }
        var mName = _materialArea[materialIndex].itemId;

        // An item already in the craft area is merged by sending the whole stack rather than
        // swapped.
        for (int i = 0; i < _craftArea.Length; i++)
        {
            if (_craftArea[i].itemId == mName)
            {
                return SendMaterialToCraftArea(materialIndex, true);
            }
        }

        // Example: cap 10, 7 in the area and 3 in the target slot give 6; a stack of 4 swaps
        // whole, while a stack of 9 leaves 3 behind, returns the slot's old stack to the material
        // area and puts 6 in the slot.
        var available = CraftAreaMaxCount - CraftAreaCurrCount + _craftArea[craftIndex].count; // 理论合成区可接受该材料堆的总数量
        if (available >= _materialArea[materialIndex].count) // 合成区全部可接受
        {
            var temp = _materialArea[materialIndex];
            // When the target slot was empty this writes ItemInfo.Null into the material slot,
            // freeing it.
            _materialArea[materialIndex] = _craftArea[craftIndex];
            _craftArea[craftIndex] = temp;
        }
        else
        {
            _materialArea[materialIndex].count -= available;
            // This call refreshes value, output and listeners on its own before the slot is
            // overwritten; the refresh below runs again for the final state.
            SendMaterialToMaterialArea(craftIndex, true);
            _craftArea[craftIndex] = ItemService.CreateItemInfo(mName, available);
        }
        CalculateCraftAreaTotalValue();
        UpdateOutput();
        OnRefresh?.Invoke();
        return craftIndex;
    }

    /// <summary>
    /// 将合成区指定槽的物品送至材料区
    /// </summary>
    /// <param name="craftAreaSlotIndex"></param>
    /// <param name="sendAll"></param>
    /// <exception cref="Exception"></exception>
    public void SendMaterialToMaterialArea(int craftAreaSlotIndex, bool sendAll = false)
    {
        if (craftAreaSlotIndex < 0 || craftAreaSlotIndex >= _craftArea.Length)
        {
            throw new Exception("craftAreaSlotIndex超出范围");
        }
        if (_craftArea[craftAreaSlotIndex].count <= 0)
        {
            return; // 槽位为空，不执行操作
        }

        var itemId = _craftArea[craftAreaSlotIndex].itemId;
        int index = -1;
        bool isNewSlot = false;

        // 找已经在材料区的物品
        for (int i = 0; i < _materialArea.Length; i++)
        {
            if (_materialArea[i].itemId == itemId)
            {
                index = i;
                break;
            }
        }

        // 没找到，则找到空槽位
        if (index == -1)
        {
            for (int i = 0; i < _materialArea.Length; i++)
            {
                var temp = _materialArea[i];
                if (temp.Equals(ItemInfo.Null))
                {
                    index = i;
                    isNewSlot = true;
                    break;
                }
            }
        }

        // A drained craft slot becomes ItemInfo.Null so it counts as empty afterward.
        var count = sendAll ? _craftArea[craftAreaSlotIndex].count : 1;
        var craftStack = _craftArea[craftAreaSlotIndex];
        craftStack.count -= count;
        if (craftStack.count == 0)
        {
            craftStack = ItemInfo.Null;
        }
        _craftArea[craftAreaSlotIndex] = craftStack;

        if (isNewSlot)
        {
            _materialArea[index] = ItemService.CreateItemInfo(itemId, count);
        }
        else
        {
            var materialStack = _materialArea[index];
            materialStack.count += count;
            _materialArea[index] = materialStack;
        }

        CalculateCraftAreaTotalValue();
        UpdateOutput();
        OnRefresh?.Invoke();
    }

    /// <summary>
    /// 将合成区所有物品送至材料区
    /// </summary>
    public void RetreatAllMaterialFromCraftArea()
    {
        //从合成区送到材料空间
        for (int i = 0; i < _craftArea.Length; i++)
        {
            // Goes through the slots in order, each call doing its own value and output refresh.
            SendMaterialToMaterialArea(i, true);
        }
        UpdateOutput();
    }

    /// <summary>
    /// Fuel is checked before the player is asked; a LackBuff result gets a reason built from the
    /// translated template and the buff returned with it.
    /// </summary>
    public CraftResult MainPlayerTryCook(out string failReason)
    {
        failReason = string.Empty;

        // CheckFuel returns true on failure, and its result is then returned as it stands.
        if (CheckFuel(out failReason, out var result)) return result;

        var costPower = UsePower;
        if (CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player)
        {
            var tuple = player.Cook(this.gameObject, costPower);
            result = tuple.Item1;
            if (result == CraftResult.LackBuff)
            {
                var buff = tuple.Item2;
                failReason = string.Format(LanguageService.GetTranslation("UI/Inform/BuffBanBehavior"), buff);
            }
        }

        return result;
    }
    public CraftResult MainPlayerTryCleanWater(out string failReason)
    {
        failReason = string.Empty;

        if (CheckFuel(out failReason, out var result)) return result;

        var costPower = UsePower;
        if (CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player)
        {
            var tuple = player.CleanWater(this.gameObject, costPower);
            result = tuple.Item1;
            if (result == CraftResult.LackBuff)
            {
                var buff = tuple.Item2;
                failReason = string.Format(LanguageService.GetTranslation("UI/Inform/BuffBanBehavior"), buff);
            }
        }
        return result;
    }

    /// <summary>
    /// The recipe type picks which skill-limit term a LackSkill message names; only LackSkill and a
    /// fuel failure are returned as such, while every other result, including Busy with its reason
    /// text, comes back as None.
    /// </summary>
    public CraftResult PartnerTryCook(out string failReason)
    {
        failReason = string.Empty;
        var isClean = this.Recipe is WaterRecipe;
        var cody = CharacterService.GetPartnerPlayer();

        if (CheckFuel(out failReason, out var result)) return result;

        var costPower = UsePower;
        if (cody is IPartnerCody partner)
        {
            result = partner.BeCallToCook(this.gameObject, costPower);
        }
        else
        {
            result = CraftResult.NoPartner;
        }

        switch (result)
        {
            case CraftResult.LackSkill:
                // A water recipe names the clean-water skill limit; any other recipe names the
                // cook limit.
                var skill = isClean ? CodyService.IndependentlyCleanWaterSkillLimit : CodyService.IndependentlyCookSkillLimit;
                failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(skill));
                return result;
            case CraftResult.Busy:
                failReason = LanguageService.GetTranslation("UI_Inventory_BusyTip_Cody");
                break;
        }
        return CraftResult.None;
    }


    /// <summary>
    /// Unlike PartnerTryCook this fetches the character with GetCody and handles both a
    /// player-controlled one and a partner; results map to the caller the same way as in
    /// PartnerTryCook.
    /// </summary>
    public CraftResult PartnerTryCleanWater(out string failReason)
    {
        failReason = string.Empty;
        var isClean = this.Recipe is WaterRecipe;
        var cody = CharacterService.GetCody();

        if (CheckFuel(out failReason, out var result)) return result;

        var costPower = UsePower;
        if (cody is IPlayerControlledMainCharacter player)
        {
            result = player.CleanWater(this.gameObject, costPower).Item1;
        }
        else if (cody is IPartnerCody partner)
        {
            result = partner.BeCallToCleanWater(this.gameObject, costPower);
        }

        switch (result)
        {
            case CraftResult.LackSkill:
                var skill = isClean ? CodyService.IndependentlyCleanWaterSkillLimit : CodyService.IndependentlyCookSkillLimit;
                failReason = string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(skill));
                return result;
            case CraftResult.Busy:
                failReason = LanguageService.GetTranslation("UI_Inventory_BusyTip_Cody");
                break;
        }
        return CraftResult.None;
    }

    public void PartnerWorkerJoin(IWorker worker)
    {
        PartnerWorker = worker;
    }

    /// <summary>
    /// Example for a food recipe with TotalValueNeed 10 and rate 1: a value of 25 gives 0.5,
    /// exactly 20 gives 0 and is raised to 1, and 0 stays 0; other recipes report 1, and with no
    /// recipe both the output and the percentage are empty.
    /// </summary>
    public ItemInfo GetOutput(out float percentage)
    {
        percentage = 1; // 半成品所占百分比
        if (Recipe == null)
        {
            percentage = 0;
            return ItemInfo.Null;
        }
        if (Recipe is FoodRecipe foodRecipe)
        {
            var materialRate = GetUtilizationMaterialCountRate();
            var totalNeed = foodRecipe.TotalValueNeed * materialRate;
            percentage = _craftAreaValue % totalNeed / totalNeed;
            if (percentage == 0 && _craftAreaValue > 0)
            {
                percentage = 1;
            }
        }
        // Returns the value UpdateOutput last cached, not a fresh calculation.
        return outputCache;
    }

    /// <summary>
    /// A matching craft data entry takes precedence over the recipe; the recipe is consulted only
    /// when none matches, so at levels above 0 Recipe must be set.
    /// </summary>
    private void UpdateOutput()
    {
        if (this.cookPlatform.Level == 0)
        {
            this.UseCraftOutput = false;
            this.outputCache = ItemInfo.Null;
        }
        else
        {
            var craftOutput = GetCraftOutput();
            if (!craftOutput.Equals(ItemInfo.Null))
            {
                this.UseCraftOutput = true;
                this.outputCache = craftOutput;
            }
            else
            {
                this.UseCraftOutput = false;
                var materialRate = GetUtilizationMaterialCountRate();
                // Both the check and the output are scaled by the utilization material rate.
                if (Recipe.CheckCanCraft(_craftArea, materialRate))
                {
                    this.outputCache = Recipe.GetOutput(_craftArea, materialRate);
                }
                else
                {
                    this.outputCache = ItemInfo.Null;
                }
            }
        }
    }


    // 计算合成区内所有物品的总价值
    private float CalculateCraftAreaTotalValue()
    {
        int tempAreaValue = 0;
        foreach (var item in _craftArea)
        {
            if (!item.Equals(ItemInfo.Null))
            {
                var itemData = ItemService.GetItemPrototypeByItemId(item.itemId);
                if (itemData._Itemvalue > 0)
                {
                    tempAreaValue += itemData._Itemvalue * item.count;
                }
            }
        }
        _craftAreaValue = tempAreaValue;
        return tempAreaValue;
    }

    // 获取玩家背包中所有物品(统计后，长度和顺序都变)
    static IEnumerable<ItemInfo> GetAllItemsInInventory()
    {
        var dic = new Dictionary<string, int>();
        // 统计玩家背包物品，将结果加入dictionary
        Handle(dic, InventoryService.CommonInventory.GetAllItem());
        // 统计仓库物品，将结果加入dictionary
        Handle(dic, InventoryService.GetAllStorageBoxItems());

        return dic.Select(pair => ItemService.CreateItemInfo(pair.Key, pair.Value)).ToArray();
    }

    // 处理dictionary和物品info数组
    static void Handle(IDictionary<string, int> dic, IEnumerable<ItemInfo> items)
    {
        foreach (var itemInfo in items)
        {
            if (dic.ContainsKey(itemInfo.itemId))
            {
                dic[itemInfo.itemId] += itemInfo.count;
            }
            else
            {
                dic[itemInfo.itemId] = itemInfo.count;
            }
        }
    }

    bool CheckIsCookableItem(string itemId)
    {
        return this.cookableItems.Contains(itemId);
    }
    bool CheckIsWaterItem(string itemId)
    {
        return this.waterItems.Contains(itemId);
    }
    bool CheckIsGrindItem(string itemId)
    {
        return this.grindItems.Contains(itemId);
    }
    /// <summary>
    /// Uses the count overload that takes no level list, unlike ProvideMaterials.
    /// </summary>
    private int GetHaveFuelItemCount()
    {
        return InventoryService.GetInventoryItemCount(this.fuelItem.ItemId);
    }
    /// <summary>
    /// Example with craft data: fuel as Mat2 with Mat2Num 2 and an output count of 3 needs 6; the
    /// first slot matching the fuel id decides, and with no match the need is 0.
    /// </summary>
    private int GetNeedFuelItemCount()
    {
        if (this.UsePower)
            return 0;

        var output = GetOutput(out float _);
        if (this.UseCraftOutput)
        {
            var m1 = this.CraftDataAsset.Mat1;
            var m1n = this.CraftDataAsset.Mat1Num;
            var m2 = this.CraftDataAsset.Mat2;
            var m2n = this.CraftDataAsset.Mat2Num;
            var m3 = this.CraftDataAsset.Mat3;
            var m3n = this.CraftDataAsset.Mat3Num;
            var m4 = this.CraftDataAsset.Mat4;
            var m4n = this.CraftDataAsset.Mat4Num;

            var fid = this.FuelItemId;
            if (m1 == fid)
            {
                return m1n * output.count;
            }

            if (m2 == fid)
            {
                return m2n * output.count;
            }

            if (m3 == fid)
            {
                return m3n * output.count;
            }

            if (m4 == fid)
            {
                return m4n * output.count;
            }

            return 0;
        }
        else
        {
            if (this.Recipe == null)
            {
                return 0;
            }
            // Without craft data the need is the recipe's fuel per unit times the output count.
            return this.Recipe.FuelCount * output.count;
        }
        
    }
    /// <summary>
    /// Craft data minutes are truncated to whole minutes; otherwise the recipe's time is used, so
    /// Recipe must be set.
    /// </summary>
    private int GetTimeCost()
    {
        if (this.UseCraftOutput)
        {
            return (int)this.CraftDataAsset.TimeConsumeMin;
        }

        return this.Recipe.TimeCost;
    }

    /// <summary>
    /// A count of 0 returns an empty array and leaves JustCraftItemRecord unchanged.
    /// </summary>
    private ItemInfo[] GetGivePlayerItem(string itemId, int count)
    {
        var items = new List<ItemInfo>();
        for (var i = 0; i < count; i++)
        {
            var item = ItemService.CreateItemInfo(itemId, 1);
            items.Add(item);
            JustCraftItemRecord = item;
        }

        return items.ToArray();
    }

    /// <summary>
    /// Same fallback as DropCenter.
    /// </summary>
    Vector3 GetDropCenter()
    {
        if (dropAnchor != null)
            return dropAnchor.position;
        else
            return transform.position;
    }

    /// <summary>
    /// Sums counts over non-empty slots, so it needs the craft area to exist.
    /// </summary>
    private int GetCraftAreaItemCount()
    {
        int count = 0;
        foreach (var item in _craftArea)
        {
            if (!item.Equals(ItemInfo.Null))
            {
                count += item.count;
            }
        }
        return count;
    }

    /// <summary>
    /// Shows only the model whose index equals the level and hides the other three.
    /// </summary>
    void UpdateModel()
    {
        for (int i = 0; i < 4; i++)
        {
            if (i == cookPlatform.Level)
            {
                models[i].SetActive(true);
            }
            else
            {
                models[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// The event arguments are ignored.
    /// </summary>
    private void OnRefreshFacilities(object[] args)
    {
        UpdateModel();
    }

    /// <summary>
    /// Copies the level's name term onto the actor so the actor carries it too.
    /// </summary>
    void RefreshFacilityNameTerm()
    {
        cookPlatform.facilityNameTerm = this.FacilityNameTerm;
    }
    void RefreshBreakReturnMaterials()
    {
        var data = SingletonData.CraftPlatformDatabase.GetData(this.CraftPlatformId);
        var materials = data.GetDowngradeMaterials(0);
    }

    /// <summary>
    /// The level is clamped into the stage range, so with no upgrade stage 0's percent already
    /// applies; with three stages level 5 reads index 2, and with no stages the rate is 1.
    /// </summary>
    float GetUtilizationMaterialCountRate()
    {
        

        var level = Mathf.Clamp(UtilizationLevel, 0, this.utilizationStages.Length - 1);
        if (this.utilizationStages.Length > 0)
        {
            return this.utilizationStages[level].materialCountPercent;
        }
        else
        {
            return 1;
        }
    }
    /// <summary>
    /// With three stages level 1 reads index 1 and level 3 clamps to index 2; no stages give 1.
    /// </summary>
    float GetEfficiencyCraftDurationRate()
    {
        var level = Mathf.Clamp(EfficiencyLevel, 0, this.efficiencyStages.Length - 1);
        if (this.efficiencyStages.Length > 0)
        {
            return this.efficiencyStages[level].craftTimePercent;
        }
        else
        {
            return 1;
        }
    }
    

    /// <summary>
    /// Returns true when crafting must stop: not on power and holding less fuel than needed, for
    /// example 2 held against 4 needed builds a message naming 4 and the fuel's name.
    /// </summary>
    bool CheckFuel(out string failReason, out CraftResult result)
    {
        failReason = string.Empty;
        result = CraftResult.Fuel;

        // 没有电力且燃料不足则失败
        if (!UsePower && HaveFuelItemCount < NeedFuelItemCount)
        {
            failReason = string.Format(Language.GetTheTranslation(CommonTerms.NeedItem), NeedFuelItemCount, ItemService.GetItemName(FuelItemId));
            result = CraftResult.Fuel;
            return true;
        }

        return false;
    }


    /// <summary>
    /// The entry GetCraftOutput last matched, or null when none matched.
    /// </summary>
    public CraftDataAsset CraftDataAsset { get; private set; }
    /// <summary>
    /// Set by UpdateOutput; it switches cost, fuel and time from the recipe to CraftDataAsset.
    /// </summary>
    public bool UseCraftOutput { get; private set; }
    CraftDataAsset[] foodCraftDataCache = null;
    /// <summary>
    /// Starts at -1 so the first GetCraftOutput call always fills the cache.
    /// </summary>
    int foodCraftDataCacheLevel = -1;

    public bool CanToggle => true;

    /// <summary>
    /// Scans entries in database order and takes the first whose Mat1 to Mat3 each divide their
    /// craft stack evenly into the same batch count, producing that many target items.
    /// </summary>
    ItemInfo GetCraftOutput()
    {
        // The cache is filled from the current level and refilled whenever the level changes.
        if (foodCraftDataCache == null || foodCraftDataCache.Length == 0 || foodCraftDataCacheLevel != cookPlatform.Level)
        {
            var craftDb = SingletonData.CraftDatabase;
            this.foodCraftDataCache = craftDb.GetAllFoodData(cookPlatform.Level);
            this.foodCraftDataCacheLevel = cookPlatform.Level;
        }
        foreach (var craftData in foodCraftDataCache)
        {
            // Each entry is checked against a freshly built copy of the craft area.
            ItemInfo[] result = CraftArea;
            (int num, int mod) CheckItemCountEnoughAndCostItem(ItemInfo[] copy, string itemId, int count)
            {
                if (itemId == null || itemId == "")
                {

                    return (0, 0);
                }

                // The fuel id and this wood id, like empty or missing ids, report zero batches, so
                // an entry with any of them in Mat1 to Mat3 can never pass the test below.
                if (itemId == "Item_Material_Wood_T01" || itemId == FuelItemId)
                {
                    return (0, 0);
                }
                
                for (int i = 0; i < copy.Length; i++)
                {
                    if (copy[i].itemId == itemId)
                    {
                        // batches is how many batches this stack covers and leftover the rest. A
                        // Mat1Num of 0 would divide by zero here.
                        int batches = copy[i].count / count;
                        int leftover = copy[i].count % count;
                        return (batches, leftover);
                    }
                }

                return (0, 0);
            }

            var res1 = CheckItemCountEnoughAndCostItem(result, craftData.Mat1, craftData.Mat1Num);
            var res2 = CheckItemCountEnoughAndCostItem(result, craftData.Mat2, craftData.Mat2Num);
            var res3 = CheckItemCountEnoughAndCostItem(result, craftData.Mat3, craftData.Mat3Num);

            // 如果原料都有
            if (res1.num > 0 && res2.num > 0 && res3.num > 0)
            {
                // Example: per-batch needs of 2 A, 1 B and 1 C against 4 A, 2 B and 2 C give (2,0)
                // three times and a match of 2; with 5 A the leftover of 1 rejects the entry.
                var allEqual = res1.num == res2.num && res2.num == res3.num;
                var eachModIsZero = res1.mod == 0 && res2.mod == 0 && res3.mod == 0;
                var minNum = (res1.num < res2.num ? res1.num : res2.num);
                minNum = (minNum < res3.num ? minNum : res3.num);
                if (minNum > 0 && allEqual && eachModIsZero)
                {
                    CraftDataAsset = craftData;
                    // Item1 of TargetItem is the id of the item produced.
                    return ItemService.CreateItemInfo(craftData.TargetItem.Item1, minNum);
                }
            }
            
        }

        CraftDataAsset = null;
        return ItemInfo.Null;
    }

#region Test
    /// <summary>
    /// The test hooks act on slot 0, so they need SetRecipe first and at least one material slot.
    /// </summary>
    public void TestOpenCookPlatform()
    {
        OpenCookPlatform();
    }
    public void TestCloseCookPlatform()
    {
        CloseCookPlatform();
    }
    public void TestSendMaterial()
    {
        SendMaterialToCraftArea(0);
    }
    public void TestReturnMaterial()
    {
        SendMaterialToMaterialArea(0);
    }
#endregion

    /// <summary>
    /// Pairs the main-level list with the next sub-upgrade's list, which is empty at the top
    /// sub-level.
    /// </summary>
    public (ConsumeItemData[] Consume, ConsumeItemData[] OptionConsume) GetOptionUpgradeConsumeMats()
    {
        var data = GetUpgradeConsumeMats();
        var dataSub = GetSubUpgradeConsumeMats();
     
        return (data, dataSub);
    }

    /// <summary>
    /// Null at the top sub-level, otherwise the entry the next SubUpgrade will apply.
    /// </summary>
    public UpgradeInfo GetSubUpgradeInfo()
    {
        return this.IsMaxSubLevel ? null : this.optionUpgradeMat[this.GetSubLevel];
    }
}
}
