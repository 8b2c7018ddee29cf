/*
 * A planner action for the partner's death. It qualifies only once the partner exists and is Dead,
 * then plays the death animation and disables the hurt box. It stays Running until ended from
 * outside, when PostPerform stops the animation.
 */
using System.Threading;
using UnityEngine;
using Undying;
using SGoap;

public class DieAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>
{
    [SerializeField]
    private AnimationPlayer animationPlayer;
    [SerializeField]
    private GameObject hurtBox;
    private ObstacleAvoidanceAgent avoidanceAgent;

    public void Bind(ObstacleAvoidanceAgent context)
    {
        avoidanceAgent = context;
    }

    public override bool IsUsable()
    {
        IPartner partner = Undying.Service.CharacterService.GetPartnerPlayer();
        if (partner == null || !partner.Dead)
        {
            return false;
        }
        return base.IsUsable();
    }

    public override bool PrePerform()
    {
        IPartner partner = Undying.Service.CharacterService.GetPartnerPlayer();
        animationPlayer.Play(default(CancellationToken), partner);
        // hurtBox is optional; a null reference is skipped.
        if (hurtBox != null)
        {
            hurtBox.SetActive(false);
        }
        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        // Always Running, and CanAbort returns false, so the action itself never finishes; ending
        // it is left to the caller.
        return EActionStatus.Running;
    }

    public override bool CanAbort()
    {
        return false;
    }

    public override bool PostPerform()
    {
        animationPlayer.Stop();
        return base.PostPerform();
    }
}
