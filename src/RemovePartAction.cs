/*
 * Runs the partner's side of removing a part from an IPartObject that is assigned from outside
 * through PartObject. PrePerform anchors the animation and starts a looping timeline. In
 * two-person mode the action lasts as long as the main player's current command runs. In solo mode
 * it lasts until the animation stops, after which the part is removed and given to the partner.
 * PostPerform and OnFailed stop the loop and clear PartObject, so the action stays unusable until
 * a new part is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Undying;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;
using SGoap;
public class RemovePartAction : AIBasicAction, IPerformingAction
{
    [SerializeField]
    AnimationPlayer animationPlayer;

    public IPartObject PartObject;

    /// <summary>
    /// Reads PartObject directly, so it relies on PartObject being set, which IsUsable checks.
    /// </summary>
    public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
    {
        get
        {
            return (PartObject.CodyAnchor.position, PartObject.CodyAnchor.forward, 0.5f);
        }
    }

    public float MoveSpeed => 3f;

    public bool SetDestinationContinuously => false;

    bool isTwoPerson = true;

    public override bool IsUsable()
    {
        if (PartObject == null)
        {
            return false;
        }

        return base.IsUsable();
    }

    public override bool PrePerform()
    {
        var partner = CharacterService.GetPartnerPlayer();
        if (!isTwoPerson)
        {
            // In solo mode an empty ToolItemId needs no tool. Otherwise the partner must pay
            // ToolEnduranceCost up front, or the action does not start.
            if (!string.IsNullOrEmpty(PartObject.ToolItemId) && !partner.TryCostEndurance(PartObject.ToolItemId, PartObject.ToolEnduranceCost))
            {
                return false;
            }
        }

        animationPlayer.SetAnchor(PartObject.CodyAnchor);
        animationPlayer.Play(default, partner);
        animationPlayer.GetComponent<TimelineLooper>().StartLoop();

        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        if (isTwoPerson)
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            // Success comes as soon as the main player has no current command or that command has
            // stopped running.
            if (mainPlayer.CurrentCommand == null || !mainPlayer.CurrentCommand.Running)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }
        else
        {
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }
            else
            {
                return EActionStatus.Running;
            }
        }
    }

    public override bool PostPerform()
    {

        animationPlayer.Stop();
        // StopLoop is started without being awaited.
        animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();

        if (!isTwoPerson)
        {
            var item = PartObject.Remove();
            var partner = CharacterService.GetPartnerPlayer();
            var success = partner.TryReceiveItem(item, out _);
            // An item the partner cannot take is dropped at the partner's position instead.
            if (!success)
            {
                ItemService.DropItem(item, partner.Position, true);
            }
        }

        PartObject = null;

        return base.PostPerform();
    }

    public override void OnFailed()
    {
        animationPlayer.Stop();
        animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();
        PartObject = null;
    }
}
