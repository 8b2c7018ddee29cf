/*
 * Offers a "leave" interaction while a sick partner is being cared for. The option is available
 * only when the shared take-care flag is set and the target is a sick partner. Choosing it queues
 * an interruptible command on the main player, provided no dialog is open and the player accepts
 * the command. Running that command plays an animation, waits a set delay and fades the screen to
 * dark. In the dark it stops the animation, ends the partner's take-care state and fades back in.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.GameCharacter;
using Undying.Interaction;
using UnityAtoms.BaseAtoms;
using Undying.Service;
using System.Threading.Tasks;
using Undying.UI;

namespace Undying
{
    public class TakeCareCancelInteract : InteractOptionProvider
    {
        /// <summary>
        /// Shared bool flag; while it is false the leave option is never offered.
        /// </summary>
        [SerializeField]
        private BoolReference inTakeCareState;

        [SerializeField]
        private AnimationPlayer animationPlayer;

        /// <summary>
        /// Seconds of frame time that pass after the animation starts before the screen begins to
        /// darken.
        /// </summary>
        [SerializeField]
        private float enterDarkDelay = 2.0f;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_PartnerSick_Leave");

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_PartnerSick_Leave"));

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (!inTakeCareState.Value)
            {
                return false;
            }
            if (interactTarget is ISickPartner)
            {
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {

            if (interactTarget is ISickPartner sickPartner)
            {
                // Leaving is ignored while any dialog is showing, so the fade cannot start over an
                // open conversation.
                if(GameUI.Instance.Dialog.ShowingDialogCount != 0)
                {
                    return;
                }
                var mainPlayer = CharacterService.GetMainPlayer();
                // UniTask.Lazy defers ExitCareAsync, so nothing plays until the player actually
                // runs the command.
                var command = new InterruptableGeneralCommand(mainPlayer)
                {
                    CommandType = "TakeCareTalk",
                    LazyTask = UniTask.Lazy(() => ExitCareAsync(mainPlayer, sickPartner)),
                };

                // If the player refuses the command, the interaction does nothing.
                if (mainPlayer.CheckCanPushCommand(command))
                {
                    mainPlayer.PushCommand(command);
                }
            }

        }

        private async UniTask ExitCareAsync(IMainPlayer mainPlayer, GameCharacter.ISickPartner sickPartner)
        {
            animationPlayer.Play(default(System.Threading.CancellationToken), mainPlayer);

            float timer = 0;
            // Adds Time.deltaTime each frame. With the default delay of 2.0, the loop ends on the
            // first frame where about two seconds have built up.
            while (timer < enterDarkDelay)
            {
                // Stops early if play mode ends during the wait, so the fade never starts.
                if (!Application.isPlaying)
                {
                    return;
                }
                timer += Time.deltaTime;
                await Task.Yield();
            }

            // The callback runs once the screen is dark. Stopping the animation and calling
            // OnExitTakeCare there keeps both changes out of sight, and ExitDark then fades back
            // in over 0.5 seconds.
            Screen_Transition.Instance.EnterDark(string.Empty, () => { 
            animationPlayer.Stop();
            sickPartner.OnExitTakeCare();
            Screen_Transition.Instance.ExitDark(0.5f, null);
            }, 0.5f, 1);
        }
    }
}
