/*
 * AI action that holds the partner while an injection is moving or underway, turning the partner
 * toward the main player when it starts.
 */
using Undying;
using Undying.AI;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class BeInjectAction : AIBasicAction
{
    [SerializeField]
    private AnimationPlayer animationPlayer;
    
    [SerializeField]
    private BoolReference injectMoving;
    [SerializeField]
    private BoolReference injecting;

    public override bool IsUsable()
    {
        // Usable only while either inject flag is set.
        if (!injectMoving.Value && !injecting.Value)
        {
            return false;
        }
        return base.IsUsable();
    }

    public override bool PrePerform()
    {
        var anling = CharacterService.GetMainPlayer();
        // Turns the partner, not this object, to face the main player.
        CharacterService.GetPartnerPlayer().RotateTo(anling.Position);
        return base.PrePerform();
    }

    public override SGoap.EActionStatus Perform()
    {
        if (injectMoving.Value)
        {
            return SGoap.EActionStatus.Running;
        }
        // Succeeds once moving has ended and injecting has cleared; otherwise it keeps running.
        if (!injecting.Value)
        {
            return SGoap.EActionStatus.Success;
        }
        return SGoap.EActionStatus.Running;
    }

    public override bool PostPerform()
    {
        return base.PostPerform();
    }

    public override void OnFailed()
    {
        base.OnFailed();
    }
}
