/*
 * Runs the reclaim step, in which the partner character works the plant platform held as the
 * "Work" goal target with a tool. IsUsable needs such a platform and a work-info string containing
 * "Reclaim". PrePerform looks up a tool by the platform's tool id and endurance cost, locks it and
 * starts the timeline at a scaled speed, and Perform mirrors animation progress to the platform's
 * progress reader. PostPerform finishes the reclaim, charges the tool's endurance and unlocks it,
 * while OnFailed unlocks the tool, stops the animation and reports the failure to the platform.
 */
using UnityEngine;
using Undying;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using SGoap;

public class ReclaimAction : AIBasicAction, IProgressSource, IPerformingAction
{
    [SerializeField]
    TimelineAnimationPlayerV2 animationPlayer;


    public float Progress { get; private set; }

    /// <summary>
    /// Uses a plant platform's Anchor transform when the target has one and the target's own
    /// transform otherwise. With no target it uses this object's transform, and the offset range is
    /// 0.5 throughout.
    /// </summary>
    public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
    {
        get
        {
            var workTarget = Agent.GetGoalTarget("Work") as GameObject;

            if (workTarget == null)
            {
                return (transform.position, transform.forward, 0.5f);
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

    public override bool IsUsable()
    {
        var workTarget = Agent.GetGoalTarget("Work") as GameObject;

        if (workTarget == null || !workTarget.TryGetComponent<IPlantPlatformBehaviour>(out var plantPlatform))
        {
            return false;
        }

        var aiPlayer = CharacterService.GetPartnerPlayer();

        var workInfo = aiPlayer.GetWorkInfo();

        if (string.IsNullOrEmpty(workInfo) || workInfo.Contains("Reclaim") == false)
        {
            return false;
        }

        return base.IsUsable();
    }

    IPlantPlatformBehaviour plantPlatformCache;
    IProgressReader _reader;
    ItemReference toolItemRef;
    
    public override bool PrePerform()
    {
        var workTarget = Agent.GetGoalTarget("Work") as GameObject;
        var partner = CharacterService.GetPartnerPlayer();

        plantPlatformCache = workTarget.GetComponent<IPlantPlatformBehaviour>();
        _reader = workTarget.GetComponent<IProgressReader>();

        // The tool is looked up by ToolItemId together with ToolEnduranceCost, the same cost that
        // PostPerform later deducts. For example, a cost of 2 means ChangeEndurance(-2) on
        // success.
        if (!partner.FindToolWithItemId(plantPlatformCache.ToolItemId, plantPlatformCache.ToolEnduranceCost, out toolItemRef))
        {
            Debug.LogError("无法获取翻土工具");
            return false;
        }
        
        // The lock is held from here until PostPerform or OnFailed calls Unlock.
        toolItemRef.Lock();
        
        plantPlatformCache.PlayerStartReclaim(partner as IWorker);

        Progress = 0f;
        animationPlayer.Play(default, partner);

        // Playback speed is the partner's action speed rate times FarmingSpeedScale, and it is set
        // after Play has started.
        var playSpeed = partner.GetActionSpeedRate() * CodyService.FarmingSpeedScale;
        animationPlayer.SetSpeed(playSpeed);

        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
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

        // -1 marks that no reclaim is running. The reader is updated before it is dropped, so it
        // does not keep the last progress value.
        Progress = -1f;
        if (_reader is not null)
        {
            _reader._Progress = Progress;
        }

        _reader = null;
        
        plantPlatformCache.PlayerReclaimFinish();
        
        toolItemRef.ChangeEndurance(-plantPlatformCache.ToolEnduranceCost);
        toolItemRef.Unlock();

        EventService.TriggerInteract(InteractService.GetReclaimInteractId(plantPlatformCache), partner.GetMemberType().ToString());

        Agent.SetGoalTarget("Work", null);
        partner.SetWorkInfo(null);

        plantPlatformCache = null;

        return base.PostPerform();
    }

    public override void OnFailed()
    {
        if (plantPlatformCache is not null)
        {
            plantPlatformCache.PlayerReclaimFail();
        }

        // Skipping ItemReference.Null keeps Unlock from running when no tool reference is held.
        if (!toolItemRef.Equals(ItemReference.Null))
        {
            toolItemRef.Unlock();
        }

        Agent.SetGoalTarget("Work", null);
        CharacterService.GetPartnerPlayer().SetWorkInfo(null);

        animationPlayer.Stop();

        Progress = -1f;

        if (_reader is not null)
        {
            _reader._Progress = Progress;
        }

        plantPlatformCache = null;

        base.OnFailed();
    }
}
