/*
 * Lets the main player check on a sick partner. CheckInteract accepts only ISickPartner targets
 * and sets up the shared tip generator, so Description shows the prompt for the other member.
 * OnInteract wraps EnterTakeCareAsync in a lazily started command and pushes it only if the main
 * player accepts it. That sequence plays the care animation and waits enterDarkDelay seconds. It
 * then fades to dark to stop the animation and start the partner's care, hides the player while
 * TakeCarePartnerSystem reports the care state, and shows the player again once the state ends.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Undying.Interaction;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying
{
    public class CareSickPartnerInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Main_CheckPartner");

        public override string Description
        {
            get
            {
                // Returns whatever the last CheckInteract call prepared; the generator is only
                // created in Start.
                return _tipGenerator.Result;
            }
        }

        [SerializeField]
        private float enterDarkDelay = 2f;
        [SerializeField]
        private AnimationPlayer takeCareAnimationPlayer;
        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if(interactTarget is ISickPartner)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                // The tip names the partner, not the player: an Anling main player gets a Cody
                // tip, and any other member gets an Anling tip.
                _tipGenerator.MemberType = mainPlayer.GetMemberType() == MemberType.Anling ? MemberType.Cody : MemberType.Anling;
                _tipGenerator.IsHold = false;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Main_CheckPartner");
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is ISickPartner sickPartner)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                var takeCareInteractCommand = new InterruptableGeneralCommand(mainPlayer)
                {
                    CommandType = "TakeCareTalk",
                    LazyTask = UniTask.Lazy(() => EnterTakeCareAsync(sickPartner)),
                    CancelTokenSource = null
                };
                // If the main player refuses the command, the interaction does nothing and
                // EnterTakeCareAsync never starts.
                if (mainPlayer.CheckCanPushCommand(takeCareInteractCommand))
                {
                    mainPlayer.PushCommand(takeCareInteractCommand);
                }
            }
        }

        private async UniTask EnterTakeCareAsync(ISickPartner sickPartner)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            CancellationTokenSource cts = new CancellationTokenSource();

            takeCareAnimationPlayer.SetAnchor(sickPartner.Anchor);
            UniTask animationTask = takeCareAnimationPlayer.Play(cts.Token, mainPlayer);


            float timer = 0f;
            // Frame time is counted by hand: with the default 2 seconds at 60 fps this takes about
            // 120 frames, and if play stops meanwhile the method returns before any fade.
            while(timer < enterDarkDelay)
            {
                if (!Application.isPlaying) return;
                timer += Time.deltaTime;
                await Task.Yield();
            }

            Screen_Transition.Instance.EnterDark(string.Empty, () =>
           {
               takeCareAnimationPlayer.Stop();
               sickPartner.OnEnterTakeCare();
               Screen_Transition.Instance.ExitDark();
           }, 0.5f);

            // The animation was started before the delay, so this only waits for whatever is left
            // of it.
            await animationTask;

            // Both waits poll at TimeUpdate and are bound to this component's destroy token, so
            // destroying it ends the sequence and skips the remaining HidePlayer or ShowPlayer
            // call.
            await UniTask.WaitUntil(() => TakeCarePartnerSystem.CheckInTakeCarePartnerState(), PlayerLoopTiming.TimeUpdate, this.GetCancellationTokenOnDestroy());
            CharacterService.HidePlayer();
            await UniTask.WaitUntil(() => !TakeCarePartnerSystem.CheckInTakeCarePartnerState(), PlayerLoopTiming.TimeUpdate, this.GetCancellationTokenOnDestroy());
            CharacterService.ShowPlayer();

        }

    }
}
