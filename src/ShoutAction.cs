/*
 * Plays a shout animation for the partner character once per request. RequestShout sets a flag
 * that lets IsUsable pass. PrePerform clears the flag and starts the animation and a sound, and
 * Perform reports success when the animation stops.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Undying;
using Undying.GameCharacter.Player;
using UnityEngine.Serialization;
using UnityEngine.AI;
using Undying.Service;
using SGoap;

public class ShoutAction : AIBasicAction
{
    [SerializeField]
    AnimationPlayer animationPlayer;

    bool _requested;

    public override bool IsUsable()
    {
        if (!_requested)
        {
            return false;
        }
        return base.IsUsable();
    }
    public override bool PrePerform()
    {
        // Because the flag is cleared at the start, another RequestShout is needed for a further
        // shout, even if this one fails.
        _requested = false;

        var partner = CharacterService.GetPartnerPlayer();
        animationPlayer.Play(default, partner);

        SoundService.CreateSound("", transform, 10f);

        return base.PrePerform();
    }

    public void PlayEffect()
    {
        var aiPlayer = CharacterService.GetPartnerPlayer();
        FXService.CreateAnyFX("VFX_Gameplay_CodyShout", aiPlayer.GetTransform().position, aiPlayer.GetTransform());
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
        return base.PostPerform();
    }

    public override void OnFailed()
    {
        animationPlayer.Stop();
        base.OnFailed();
    }

    public void RequestShout()
    {
        _requested = true;
    }
}
