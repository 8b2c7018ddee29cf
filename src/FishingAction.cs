/*
 * Runs the partner's fishing job as a planner action at the fishing spot held as the "Work" goal
 * target. PrePerform finds and locks a tool, starts the spot and the timeline at the spot's
 * anchor, and rolls the catch up front so its model can hang on the float. Perform waits for the
 * timeline, and PostPerform charges tool endurance, drops the catch and clears the job. OnFailed
 * unlocks the tool and clears the job without charging endurance or dropping anything. The cached
 * spot, catch and tool reference carry state from PrePerform to PostPerform or OnFailed.
 */
using System.Threading;
using UnityEngine;
using Undying;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using UnityAtoms.BaseAtoms;
using SGoap;

public class FishingAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IPerformingAction
{
    [SerializeField]
    private TimelineAnimationPlayerV2 animationPlayer;
    [SerializeField]
    private Transform fishingFloatOutput;
    [SerializeField]
    private BoolReference forceHoldHandsVariable;
    [SerializeField]
    private ParticleSystem rippleEffect;
    private ObstacleAvoidanceAgent _avoidanceAgent;
    private FishingSpotBehaviour fishingSpotCache;
    private ItemInfo outputCache;
    private ItemReference toolItemRef;

    /// <summary>
    /// Position and facing to approach: the spot's anchor when a Work target exists, otherwise this
    /// object's own transform; the third value is always 0.5.
    /// </summary>
    public (Vector3, Vector3, float) ActionAnchor
    {
        get
        {
            GameObject target = Agent.GetGoalTarget("Work") as GameObject;
            if (target == null)
            {
                Transform self = transform;
                return (self.position, self.forward, 0.5f);
            }
            // Assumes the target has a FishingSpotBehaviour, as IsUsable checks; without one, spot
            // is null and the access throws.
            FishingSpotBehaviour spot = target.GetComponent<FishingSpotBehaviour>();
            return (spot.Anchor.position, spot.Anchor.forward, 0.5f);
        }
    }

    public float MoveSpeed
    {
        get
        {
            return 3f;
        }
    }

    public bool SetDestinationContinuously
    {
        get
        {
            return false;
        }
    }

    public void Bind(ObstacleAvoidanceAgent context)
    {
        _avoidanceAgent = context;
    }

    public override bool IsUsable()
    {
        GameObject target = Agent.GetGoalTarget("Work") as GameObject;
        if (target == null || !target.TryGetComponent<FishingSpotBehaviour>(out FishingSpotBehaviour _))
        {
            return false;
        }
        string workInfo = Undying.Service.CharacterService.GetPartnerPlayer().GetWorkInfo();
        // The partner's work info must contain "Fishing" as a case-sensitive substring, so any
        // work string that includes it qualifies.
        if (string.IsNullOrEmpty(workInfo) || !workInfo.Contains("Fishing"))
        {
            return false;
        }
        return base.IsUsable();
    }

    public override bool PrePerform()
    {
        GameObject target = Agent.GetGoalTarget("Work") as GameObject;
        IPartner partner = Undying.Service.CharacterService.GetPartnerPlayer();
        fishingSpotCache = target.GetComponent<FishingSpotBehaviour>();
        // On failure the method returns before locking or starting anything, so the spot and the
        // timeline stay untouched.
        if (!partner.FindToolWithItemId(fishingSpotCache.ToolItemId, fishingSpotCache.CostEndurance, out toolItemRef))
        {
            Debug.LogError("无法获取钓鱼工具");
            return false;
        }
        // Stays locked until PostPerform or OnFailed unlocks it.
        toolItemRef.Lock();
        fishingSpotCache.PlayerFishingStart(partner);
        animationPlayer.SetAnchor(fishingSpotCache.Anchor);
        animationPlayer.Play(default(CancellationToken), partner);
        // Example: an action speed rate of 1.2 and a FishingSpeedScale of 1.5 play the timeline at
        // 1.8, shortening the wait in Perform.
        float speed = partner.GetActionSpeedRate() * CodyService.FishingSpeedScale;
        animationPlayer.SetSpeed(speed);
        // The catch is decided here, before the wait; a Null result means nothing is shown on the
        // float or dropped later.
        outputCache = fishingSpotCache.GetOutput();
        if (!outputCache.Equals(ItemInfo.Null))
        {
            Undying.Service.ItemService.CreateItemModel(Undying.Service.ItemService.GetItemPrototypeByItemId(outputCache.itemId), fishingFloatOutput.transform);
        }
        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        // Being forced to hold hands fails the action at any point during the animation.
        if (forceHoldHandsVariable.Value)
        {
            return EActionStatus.Failed;
        }
        // Success comes only once the timeline has stopped playing.
        if (!animationPlayer.Playing)
        {
            return EActionStatus.Success;
        }
        return EActionStatus.Running;
    }

    public override bool PostPerform()
    {
        // Endurance is charged only on this success path; OnFailed does not charge it.
        toolItemRef.ChangeEndurance(-fishingSpotCache.CostEndurance);
        toolItemRef.Unlock();
        IPartner partner = Undying.Service.CharacterService.GetPartnerPlayer();
        if (!outputCache.Equals(ItemInfo.Null))
        {
            // Example: with FishingTwoFishPossibility at 0.3, a roll of 0.2 makes the drop two
            // fish, while a roll of 0.7 keeps the count from GetOutput.
            if (Random.Range(0f, 1f) < CodyService.FishingTwoFishPossibility)
            {
                outputCache.count = 2;
            }
            Undying.Service.ItemService.DropItem(outputCache, partner.Position, true);
            // Reset so that later checks see no pending catch.
            outputCache = ItemInfo.Null;
        }
        ClearBait();
        fishingSpotCache.PlayerFishingFinish();
        // Clearing the Work target and the partner's work info makes IsUsable return false until
        // new fishing work is assigned.
        Agent.SetGoalTarget("Work", null);
        partner.SetWorkInfo(null);
        fishingSpotCache = null;
        return base.PostPerform();
    }

    public override void OnFailed()
    {
        if (!toolItemRef.Equals(ItemReference.Null))
        {
            toolItemRef.Unlock();
        }
        // Moves the timeline to 0.1 seconds before its duration, so playback sits at its end
        // instead of where it was interrupted.
        animationPlayer.Director.time = animationPlayer.Director.duration - 0.1;
        ClearBait();
        // Null when no PrePerform has set a spot or PostPerform has already cleared it;
        // outputCache is left as is, and the next PrePerform overwrites it.
        if (fishingSpotCache != null)
        {
            fishingSpotCache.PlayerFishingFail();
            fishingSpotCache = null;
        }
        IPartner partner = Undying.Service.CharacterService.GetPartnerPlayer();
        Agent.SetGoalTarget("Work", null);
        partner.SetWorkInfo(null);
    }

    private void ClearBait()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and indexing by i reaches each child.
        for (int i = 0; i < fishingFloatOutput.childCount; i++)
        {
            Destroy(fishingFloatOutput.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Public hook for outside callers to start the ripple particles; nothing in this class calls
    /// it.
    /// </summary>
    public void PlayerRippleEffect()
    {
        rippleEffect.Play();
    }
}
