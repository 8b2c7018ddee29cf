/*
 * Talk option for a sick partner during take-care. CheckInteract refreshes a tip generator whose
 * result becomes the Description. OnInteract queues a talk command on the main player that plays
 * an animation, then shows a status bubble chosen by the main player's member type.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using Undying;
using I2.Loc;
using Undying.Weather;
using Undying.Service;
using Undying.AI;
using Undying.Actor;
using Undying.Interaction;
using Undying.GameCharacter;

public class TakeCareTalkInteract : InteractOptionProvider
{
    [SerializeField]
    private BoolReference inTakeCareState;

    [SerializeField]
    private AnimationPlayer talkAnimationPlayer;

    protected override string ButtonString
    {
        get
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Main_CheckPartner");
        }
    }

    /// <summary>
    /// Reads the generator created in Start, so it must not be read before Start runs. Its text
    /// reflects whatever the last successful CheckInteract set.
    /// </summary>
    public override string Description => _tipGenerator.Result;

    private InteractTipGenerator _tipGenerator;

    void Start()
    {
        _tipGenerator = new InteractTipGenerator();
    }

    public override bool CheckInteract(IInteractTarget interactTarget)
    {
        if (!inTakeCareState.Value)
        {
            return false;
        }

        if (interactTarget is ISickPartner sickPartner)
        {
            // The tip describes the other member: a Cody main player gets an Anling tip, and any
            // other member type gets a Cody tip.
            _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType() == MemberType.Cody ? MemberType.Anling : MemberType.Cody;
            _tipGenerator.IsHold = false;
            _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Main_CheckPartner");

            return true;
        }

        return false;
    }

    public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
    {
        if (interactTarget is ISickPartner sickPartner)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

            // UniTask.Lazy wraps TalkAsync without starting it; the talk runs only through a
            // command that was accepted and pushed.
            var interruptableGeneralCommand = new InterruptableGeneralCommand(mainPlayer)
            {
                CommandType = "TakeCareTalk",
                LazyTask = UniTask.Lazy(() => TalkAsync(mainPlayer)),
                CancelTokenSource = null
            };

            if (mainPlayer.CheckCanPushCommand(interruptableGeneralCommand))
            {
                mainPlayer.PushCommand(interruptableGeneralCommand);
            }
        }
    }

    private async UniTask TalkAsync(IMainPlayer mainPlayer)
    {
        await talkAnimationPlayer.Play(default, mainPlayer);

        // After the animation finishes, a Cody main player gets the Cody status bubble with true,
        // and any other member type gets Anling's bubble. If the animation await ends in an
        // exception, no bubble is shown.
        if (mainPlayer.GetMemberType() == MemberType.Cody)
        {
            UIService.ShowCodyStatusBubble(true);
        }
        else
        {
            UIService.ShowAnlingStatusBubble();
        }
    }
}
