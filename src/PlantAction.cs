/*
 * Runs the planting step for the partner character on the plant platform stored as the "Work" goal
 * target. IsUsable requires a plantable platform and a work-info string containing "Plant".
 * PrePerform reads the plant id from that string, takes one or two seeds from inventory, picks a
 * timeline by platform type and starts it at a scaled speed. Perform mirrors animation progress to
 * the platform's progress reader. PostPerform finishes planting, may request watering from
 * PeeAction and clears the goal and work info, while OnFailed returns the seeds taken and reports
 * the failure to the platform.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using Undying;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.Item;
using Undying.Inventory;
using SGoap;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class PlantAction : AIBasicAction, IProgressSource, IPerformingAction
{
    [SerializeField]
    TimelineAnimationPlayerV2 animationPlayer;
    [SerializeField]
    PlayableDirector plantDirector;
    [SerializeField]
    PlayableDirector useMachineDirector;
    [SerializeField]
    PlayableDirector dispensaryDirector;
    [SerializeField]
    PeeAction peeAction;

    /// <summary>
    /// With a plant platform the anchor is its Anchor transform. Other targets use their own
    /// transform, and with no target the anchor falls back to this object.
    /// </summary>
    public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
    {
        get
        {
            GameObject workTarget = Agent.GetGoalTarget("Work") as GameObject;

            if (workTarget == null)
            {
                var tsf = transform;
                return (tsf.position, tsf.forward, 0.5f);
            }

            if (workTarget.TryGetComponent<IPlantPlatformBehaviour>(out var plantPlatform))
            {
                return (plantPlatform.Anchor.position, plantPlatform.Anchor.forward, 0.5f);
            }
            
            return (workTarget.transform.position, workTarget.transform.forward, 0.5f);
        }
    }

    public float MoveSpeed => 3f;

    public bool SetDestinationContinuously => false;

    /// <summary>
    /// Progress is -1 whenever no planting is running. While planting runs it follows the animation
    /// progress, starting at 0, and Start, PostPerform and OnFailed each restore -1.
    /// </summary>
    public float Progress { get; private set; }

    void Start()
    {
        Progress = -1f;
    }

    public override bool IsUsable()
    {
        var workTarget = Agent.GetGoalTarget("Work") as GameObject;
        if (workTarget == null || !workTarget.TryGetComponent<IPlantPlatformBehaviour>(out var plantPlatform))
        {
            return false;
        }

        if (!plantPlatform.Plantable)
        {
            return false;
        }

        var aiPlayer = CharacterService.GetPartnerPlayer();

        var workInfo = aiPlayer.GetWorkInfo();

        // A null or empty work-info string blocks the action, and so does one that does not
        // contain the substring "Plant".
        if (string.IsNullOrEmpty(workInfo) || workInfo.Contains("Plant") == false)
        {
            return false;
        }

        return base.IsUsable();
    }

    IPlantPlatformBehaviour plantPlatformCache;

    
    /// <summary>
    /// 进度读取器
    /// </summary>
    IProgressReader _reader;
    
    string plantId;
    ItemInfo providedItem;

    public override bool PrePerform()
    {
        var workTarget = Agent.GetGoalTarget("Work") as GameObject;
        var partner = CharacterService.GetPartnerPlayer();

        plantPlatformCache = workTarget.GetComponent<IPlantPlatformBehaviour>();
        _reader = workTarget.GetComponent<IProgressReader>();

        // The plant id is the second '|'-separated field, so "Plant|X" gives "X". A work-info
        // string without '|' makes splits[1] throw.
        var splits = partner.GetWorkInfo().Split('|');
        plantId = splits[1];

        // Home storage levels are used only when the platform is a PlantPlatformBehaviour that
        // carries UseHomeResources. Otherwise null is passed to every inventory call.
        UseHomeResources useHome = null;
        if (plantPlatformCache is PlantPlatformBehaviour homePlantPlatform)
        {
            useHome = homePlantPlatform.GetComponent<UseHomeResources>();
        }

        var plantData = SingletonData.PlantDatabase.GetData(plantId);
        var canCost = InventoryService.GetInventoryItemCount(plantData.种子, useHome == null ? null : useHome.GetStoragesLevel()) >= 1;
        if (!canCost)
        {
            Debug.LogError("种植消耗材料失败");
            return false;
        }

        // At least one seed is planted, and with chance PlantTwoSeedPossibility this becomes two
        // if at least two are held. For example, with a possibility of 0.3, a roll of 0.2 and
        // three seeds held, plantNum is 2; a roll of 0.5, or only one seed held, keeps it at 1.
        var plantNum = 1;
        var p = Random.Range(0f, 1f);
        if (p < CodyService.PlantTwoSeedPossibility)
        {
            var canCostTwoSeeds = InventoryService.GetInventoryItemCount(plantData.种子, useHome == null ? null : useHome.GetStoragesLevel()) >= 2;
            plantNum = canCostTwoSeeds ? 2 : 1;
        }

        // providedItem records what was actually taken. Its count later goes to PlayerPlantFinish,
        // or the item goes back to the partner in OnFailed.
        InventoryService.TryProvideInventoryItem(plantData.种子, plantNum, useHome == null ? null : useHome.GetStoragesLevel(),
            out providedItem);

        plantPlatformCache.PlayerStartPlant(partner as IWorker);
        
        Progress = 0f;
        switch (plantPlatformCache.PlatformType)
        {
            case PlantPlatformType.Ground:
                animationPlayer.SetDirector(plantDirector);
                break;
            case PlantPlatformType.HandMade:
                animationPlayer.SetDirector(useMachineDirector);
                break;
            case PlantPlatformType.Dispensary:
                animationPlayer.SetDirector(dispensaryDirector);
                break;
            case PlantPlatformType.CardPlay:
                animationPlayer.SetDirector(plantDirector);
                break;
            default:
                animationPlayer.SetDirector(plantDirector);
                break;
        }

        animationPlayer.Play(default, partner);
        
        // Speed is set after Play. For example, an action speed rate of 1.2 and a
        // FarmingSpeedScale of 1.5 play the timeline at 1.8.
        var playSpeed = partner.GetActionSpeedRate() * CodyService.FarmingSpeedScale;
        animationPlayer.SetSpeed(playSpeed);
        
        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        // Copying progress on every tick keeps the reader's _Progress equal to this action's
        // Progress.
        Progress = animationPlayer.GetProgress();
        if (_reader is not null)
        {
            _reader._Progress = Progress;
        }

        if (!animationPlayer.Playing)
        {
            return EActionStatus.Success;
        }

        return EActionStatus.Running;
    }

    public override bool PostPerform()
    {
        var partner = CharacterService.GetPartnerPlayer();

        Progress = -1f;
        if (_reader is not null)
        {
            _reader._Progress = Progress;
        }

        _reader = null;
        
        plantPlatformCache.PlayerPlantFinish(plantId, providedItem.count);
        // Auto-watering is requested only when the current level is not raining, the platform
        // lacks water and Thirsty is at least AutoWateringNeedWaterValue. Even then it happens
        // only with chance AutoWateringPossibility.
        if (!WeatherService.CheckCurrentLevelIsRaining() && plantPlatformCache.LackWater && partner.GetAttributeValue("Thirsty") >= CodyService.AutoWateringNeedWaterValue)
        {
            var p = Random.Range(0f, 1f);
            if (p < CodyService.AutoWateringPossibility)
            {
                peeAction.RequestPeePlantPlatform(plantPlatformCache);
            }
        }

        // Clearing both the goal target and the work info makes IsUsable return false until a new
        // plant job is assigned.
        Agent.SetGoalTarget("Work", null);
        partner.SetWorkInfo(null);

        EventService.TriggerInteract(InteractService.GetPlantInteractId(plantPlatformCache), partner.GetMemberType().ToString());
        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PlantProcess, "Success");

        plantPlatformCache = null;
        providedItem = ItemInfo.Null;

        return base.PostPerform();
    }

    public override void OnFailed()
    {
        var partner = CharacterService.GetPartnerPlayer();

        // Seeds taken in PrePerform go back to the partner. The Null check skips this when no
        // seeds were recorded or when PostPerform has already reset providedItem.
        if (!providedItem.Equals(ItemInfo.Null))
        {
            ItemService.ReturnItem(providedItem, partner);
            providedItem = ItemInfo.Null;
        }

        Progress = -1f;

        if (_reader is not null)
        {
            _reader._Progress = Progress;
        }

        _reader = null;
        // The cache is null if PrePerform never ran or PostPerform already cleared it.
        plantPlatformCache?.PlayerPlantFail();
        plantPlatformCache = null;

        Agent.SetGoalTarget("Work", null);
        partner.SetWorkInfo(null);
    }
}
