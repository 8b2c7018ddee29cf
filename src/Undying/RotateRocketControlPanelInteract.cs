/*
 * Lets Cody ride the rocket through its control panel. CheckInteract shows the get-in or get-off
 * prompt depending on whether the rocket is running. OnCodyInteract then either starts GetOff
 * directly or hands Cody a command whose lazy task runs GetIn. GetIn walks Cody to the seat, seats
 * him behind a fade and starts the spin; GetOff fades, unseats him, then stops and resets the
 * rocket.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter;
using Undying.Interaction;

namespace Undying
{
    public class RotateRocketControlPanelInteract : CallCodyInteractBase
    {
        string _description;
        public override string Description => _description;

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is RotateRocketControlPanelBehaviour rotateRocketControlPanel)
            {
                // Without Cody, no prompt is offered at all.
                if (Service.CharacterService.GetCody() == null)
                {
                    return false;
                }
                _description = LanguageService.GetTranslation(rotateRocketControlPanel.RotateRocket.Running ? rotateRocketControlPanel.GetOffInteractTerm : rotateRocketControlPanel.GetInInteractTerm);
                return true;
            }
            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is RotateRocketControlPanelBehaviour rotateRocketControlPanel)
            {
                var rotateRocket = rotateRocketControlPanel.RotateRocket;
                var player = (Service.CharacterService.GetCody()  as IPartnerCody);
                var command = new GeneralCommand(player, rotateRocket.gameObject)
                {
                    CommandType = "GetInRotateRocket",
                    LazyTask = UniTask.Lazy(async () =>
                    {
                        await GetIn(rotateRocket);
                    })
                };
                // The command is built in both cases, but it is only handed to Cody when boarding.
                // Getting off runs at once as a fire-and-forget task.
                if (rotateRocket.Running)
                {
                    GetOff(rotateRocket).Forget();
                }
                else
                {
                    player.BeCallToDoCommand(command);
                }
            }
        }

        async UniTask GetIn(RotateRocketBehaviour rotateRocket)
        {
            var cody = Service.CharacterService.GetCody();
            var getInPosition = rotateRocket.SitRocket.OffAnchor.position;
            cody.EnterCommandMode();
            cody.CommandDestination = getInPosition;
            await UniTask.WaitUntil(() =>
            {
                return Vector3.Distance(cody.Position, getInPosition) < 1;
            });
            cody.ExitCommandMode();
            // Unlike the carousel, this ride does not pause game time.
            await UI.ScreenTranslation.Instance.TranslateToDarkAsync(true, GlobalRuntime.Token);
            Service.SoundService.PauseTheme(true);
            var seat = rotateRocket.SitRocket;
            (cody as ICarrierUser).OnEnterCarrier(seat);
            // The 1 second wait ignores the time scale.
            await UniTask.Delay(System.TimeSpan.FromSeconds(1f), true);
            rotateRocket.StartRotate();
            // The turn-on sound plays once at this component's position. The looping ride sound is
            // started separately by StartRotate.
            Service.SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/Rocket/RocketTurnOn", transform.position);
            await UI.ScreenTranslation.Instance.TranslationExitDarkAsync(GlobalRuntime.Token);
        }

        /// <summary>
        /// Cody leaves the seat while the screen is dark. Stopping is immediate, so there is no
        /// wait for the rocket to slow down.
        /// </summary>
        async UniTask GetOff(RotateRocketBehaviour rotateRocket)
        {
            await UI.ScreenTranslation.Instance.TranslateToDarkAsync(true, GlobalRuntime.Token);
            (Service.CharacterService.GetCody() as ICarrierUser).OnExitCarrier();
            rotateRocket.StopRotate();
            rotateRocket.Reset();
            await UniTask.Delay(System.TimeSpan.FromSeconds(1f), DelayType.UnscaledDeltaTime, PlayerLoopTiming.TimeUpdate, cancellationToken: GlobalRuntime.Token);
            await UI.ScreenTranslation.Instance.TranslationExitDarkAsync(GlobalRuntime.Token);
            Service.SoundService.PauseTheme(false);
            // The finish event fires only after the screen has faded back in and the theme has
            // resumed.
            rotateRocket.OnFinishPlay();
        }
    }
}
