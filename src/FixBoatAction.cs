/*
 * A goal-oriented action in which the agent repairs the boat held in its "Work" goal target.
 * IsUsable requires that target to carry a BoatPrepareBehaviour. PrePerform checks that every
 * required item is in the inventory, consumes the items and starts an animation. Perform keeps
 * returning Running until the animation stops. PostPerform tells the boat it is done. OnFailed
 * tells the boat of the failure and returns the consumed items to the partner player. _boat and
 * _providedItems carry state from PrePerform into the later calls, so PrePerform must run first.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using SGoap;
using Undying;
using Undying.Actor;
using Undying.Item;
using Undying.Service;
using UnityEngine;

public class FixBoatAction : AIBasicAction, IPerformingAction
{
    [SerializeField] AnimationPlayer animationPlayer;
    private BoatPrepareBehaviour _boat;
    private List<ItemInfo> _providedItems;
    /// <summary>
    /// Returns position, facing direction and 0.5f. It falls back to this object's own transform
    /// when there is no target, and to the target's transform when the target has no boat
    /// component.
    /// </summary>
    public (Vector3, Vector3, float) ActionAnchor
    {
        get
        {


            var target = Agent.GetGoalTarget("Work") as GameObject;
            if (target == null)
            {
                return (transform.position, transform.forward, 0.5f);
            }

            if (!target.TryGetComponent<BoatPrepareBehaviour>(out _))
            {
                return (target.transform.position, target.transform.forward, 0.5f);
            }

            var boatPrepare = target.GetComponent<BoatPrepareBehaviour>();
            // The direction is the anchor minus this agent's position and is not normalized, so it
            // also encodes the distance.
            return (boatPrepare.CodyAnchor.position, boatPrepare.CodyAnchor.position-transform.position, 0.5f);
        }
    }

    public float MoveSpeed => 3;
    public bool SetDestinationContinuously => false;

    public override bool IsUsable()
    {
        var target = Agent.GetGoalTarget("Work") as GameObject;
        if (target == null)
        {
            return false;
        }
        if (!target.TryGetComponent<BoatPrepareBehaviour>(out _))
        {
            return false;
        }
        return base.IsUsable();
    }
    public override bool PrePerform()
    {

        var target = Agent.GetGoalTarget("Work") as GameObject;
        // Relies on IsUsable having confirmed that the target carries BoatPrepareBehaviour.
        _boat = target.GetComponent<BoatPrepareBehaviour>();

        var player = CharacterService.GetPartnerPlayer();
        var requirements = _boat.RequirementArea;
        // All requirements are checked before anything is consumed, so a shortage consumes
        // nothing. For example, needing 3 of an item while owning 2 gives 2 < 3, which logs and
        // returns false.
        foreach (var requirement in requirements)
        {
            var needCount = requirement.count;
            var ownCount = InventoryService.GetInventoryItemCount(requirement.itemId);
            if (ownCount < needCount)
            {
                Debug.LogError("修船消耗材料失败");
                return false;
            }
        }

        _providedItems = new List<ItemInfo>();
        // The second pass consumes the items. Each item handed out is recorded so that OnFailed
        // can give it back.
        foreach (var requirement in requirements)
        {
            InventoryService.TryProvideInventoryItem(requirement.itemId, requirement.count, null,
                out var item);
            _providedItems.Add(item);
        }
        
        animationPlayer.Play(CancellationToken.None, (Undying.GameCharacter.Player.IPlayer)player);
        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        // Perform returns Success as soon as the animation is no longer playing.
        if (!animationPlayer.Playing)
        {
            return EActionStatus.Success;
        }
        else
        {
            return EActionStatus.Running;
        }
    }

    public override bool PostPerform()
    {
        _boat.MainPlayerPrepareBoatDone();
        // Clearing the list here keeps the materials consumed; a later OnFailed then has nothing
        // to refund.
        _providedItems = null;
        Agent.SetGoalTarget("Work", null);
        animationPlayer.Stop();
        animationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
        return base.PostPerform();
    }

    public override void OnFailed()
    {
        _boat.MainPlayerPrepareBoatFail();
        var player = CharacterService.GetPartnerPlayer();
        // The refund covers only items actually handed out in PrePerform. The list is null after
        // PostPerform or after an earlier refund.
        if (_providedItems != null && _providedItems.Count > 0)
        {
            foreach (var itemInfo in _providedItems)
            {
                ItemService.ReturnItem(itemInfo,player);
            }

            _providedItems = null;
        }

        // Clearing the goal target makes IsUsable return false until a new target is set.
        Agent.SetGoalTarget("Work", null);
        animationPlayer.Stop();
        animationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
        base.OnFailed();
    }
}
