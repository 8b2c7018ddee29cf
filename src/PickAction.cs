/*
 * Runs a planner action in which the partner character picks up the object stored as the agent's
 * "Work" goal target. IsUsable checks that the target has an IPickable and that the bag can take
 * its item. PrePerform caches that pickable, flags it as being picked and starts the stand or
 * crouch timeline, and Perform polls the timeline until it stops. PostPerform hands the object to
 * the partner and raises follow-up events. PostPerform and OnFailed both clear the goal target and
 * the cache, so each run starts from a fresh lookup.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using Undying;
using Undying.GameCharacter.Player;
using UnityEngine.Serialization;
using UnityEngine.AI;
using Undying.Actor;
using Undying.Item;
using Undying.Service;
using SGoap;

public class PickAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IPerformingAction, IMoveActionFailedHandler
{
    [SerializeField]
    TimelineAnimationPlayerV2 animationPlayer;
    [SerializeField]
    PlayableDirector standPickDirector;
    [SerializeField]
    PlayableDirector crouchPickDirector;

    /// <summary>
    /// The anchor is the target's position, facing the direction from this object toward the
    /// target. With no target it falls back to this object's own position and facing, and the
    /// offset range is 0.5 in both cases.
    /// </summary>
    public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
    {
        get
        {
            GameObject workTarget = Agent.GetGoalTarget("Work") as GameObject;

            if (workTarget != null)
            {
                Vector3 position = workTarget.transform.position;
                return (position, (position - transform.position).normalized, 0.5f);
            }
            var tsf = transform;
            return (tsf.position, tsf.forward, 0.5f);
        }
    }
    public float MoveSpeed => 3f;

    public bool SetDestinationContinuously => false;

    /// <summary>
    /// A failed approach is handled the same way as a failed pick, so the cached target is released
    /// and the goal target is cleared.
    /// </summary>
    public void OnMoveActionFailed(IPerformingAction nextAction)
    {
        OnFailed();
    }


    ObstacleAvoidanceAgent obstacleAvoidanceAgent;

    public void Bind(ObstacleAvoidanceAgent context)
    {
        obstacleAvoidanceAgent = context;
    }


    public override bool IsUsable()
    {
        var workTarget = Agent.GetGoalTarget("Work") as GameObject;

        if (workTarget == null)
        {
            return false;
        }

        if (!workTarget.TryGetComponent<IPickable>(out var pickable))
        {
            return false;
        }

        // Objects whose item equals ItemInfo.Null skip the capacity check. Otherwise a receive
        // count of zero shows the bag-full bubble for that character's member type and blocks the
        // action, and this happens each time the check runs.
        if (!pickable.Item.Equals(ItemInfo.Null))
        {
            var leah = CharacterService.GetCody();
            int count = leah.GetCanReceiveCount(pickable.Item.itemId);
            if (count == 0)
            {
                DialogueService.ShowBagFullBubble(leah.GetMemberType());
                return false;
            }
        }

        return base.IsUsable();
    }

    IPickable _pickingTargetCache;
    public override bool PrePerform()
    {

        var workTarget = Agent.GetGoalTarget("Work") as GameObject;

        if (workTarget == null)
        {
            return false;
        }

        _pickingTargetCache = workTarget.GetComponent<IPickable>();

        if (_pickingTargetCache == null)
        {
            return false;
        }

        var partner = CharacterService.GetPartnerPlayer();

        // Picking stays true until PostPerform or OnFailed resets it, which marks the object as
        // taken while the animation plays.
        _pickingTargetCache.Picking = true;

        // Animation types other than Stand and Crouch leave whichever director was set last.
        switch (_pickingTargetCache.AnimationType)
        {
            case PickAnimationType.Stand:
                animationPlayer.SetDirector(standPickDirector);
                break;
            case PickAnimationType.Crouch:
                animationPlayer.SetDirector(crouchPickDirector);
                break;
        }

        animationPlayer.Play(default, partner);

        return true;
    }

    public override EActionStatus Perform()
    {
        if (!animationPlayer.Playing)
        {
            return EActionStatus.Success;
        }

        return EActionStatus.Running;
    }

    public override bool PostPerform()
    {
        _pickingTargetCache.Picking = false;

        var partner = CharacterService.GetPartnerPlayer();

        // The partner is passed through an as-cast, so OnPick receives null if the partner does
        // not implement IWorker.
        _pickingTargetCache.OnPick(partner as IWorker);

        // Item instances raise an interact event only when PickAddExp is set. Other pickables
        // raise an event only when they are a TrapBehaviour whose Closed flag is true.
        if (_pickingTargetCache is IItemInstance itemInstance)
        {
            if (itemInstance.PickAddExp)
            {
                EventService.TriggerInteract(_pickingTargetCache.InteractId, partner.GetMemberType().ToString());
            }
        }
        else
        {
            if (_pickingTargetCache is TrapBehaviour trap)
            {
                if (trap.Closed)
                {
                    EventService.TriggerCodyPutAwayTrapEvent();
                }
            }
        }

        Agent.SetGoalTarget("Work", null);
        _pickingTargetCache = null;

        return true;
    }

    public override void OnFailed()
    {
        // The cache is null when failure comes before PrePerform has cached a target, so it is
        // checked before Picking is read.
        if (_pickingTargetCache != null && _pickingTargetCache.Picking)
        {
            _pickingTargetCache.Picking = false;
        }

        if (animationPlayer.Playing)
        {
            animationPlayer.Stop();
        }

        Agent.SetGoalTarget("Work", null);
        _pickingTargetCache = null;
    }
}
