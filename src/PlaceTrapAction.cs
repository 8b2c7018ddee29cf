/*
 * Places the trap item held in TrapItem at the partner character's position once a timeline has
 * played. The action is usable only while TrapItem is not ItemInfo.Null. Success and failure both
 * place the item and reset it to Null, so one assignment yields one placement.
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using Undying.Item;
using SGoap;

public class PlaceTrapAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>
{
    [SerializeField]
    TimelineAnimationPlayerV2 animationPlayer;

    ItemInfo _trapItem;

    public ItemInfo TrapItem
    {
        get => _trapItem;
        set => _trapItem = value;
    }

    ObstacleAvoidanceAgent _avoidanceAgent;

    public void Bind(ObstacleAvoidanceAgent context)
    {
        _avoidanceAgent = context;
    }


    public override bool IsUsable()
    {
        if (_trapItem.Equals(ItemInfo.Null))
        {
            return false;
        }

        return base.IsUsable();
    }

    public override bool PrePerform()
    {
        var partner = CharacterService.GetPartnerPlayer();

        animationPlayer.Play(default, partner);

        return base.PrePerform();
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
        // Only the success path raises the place-trap event; OnFailed places the item without
        // raising it.
        SpawnPlacement();

        EventService.TriggerCodyPlaceTrapEvent();

        _trapItem = ItemInfo.Null;

        return base.PostPerform();
    }

    public override void OnFailed()
    {
        SpawnPlacement();

        _trapItem = ItemInfo.Null;

        base.OnFailed();
    }

    /// <summary>
    /// Uses the partner's position at the moment of the call, not the position where the action
    /// began.
    /// </summary>
    void SpawnPlacement()
    {
        var point = CharacterService.GetPartnerPlayer().Position;

        ItemService.PlaceItem(_trapItem, point);
    }
}
