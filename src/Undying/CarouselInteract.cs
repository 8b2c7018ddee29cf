/*
 * Puts Cody on the carousel seat and takes him off again. CheckInteract offers the prompt, and
 * OnCodyInteract hands Cody a command whose lazy task runs GetIn. GetIn walks Cody to the seat,
 * seats him behind a fade, switches the main player to pushing and starts the ride. GetOff
 * reverses this using the carousel that GetIn stored, so it has to run after GetIn.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;
using Undying.GameCharacter;
using Undying.Interaction;

namespace Undying
{
    public class CarouselInteract : CallCodyInteractBase
    {
        /// <summary>
        /// Set by GetIn once the ride starts; GetOff reads it back.
        /// </summary>
        RotateCarouselBehaviour rotateCarouselCache;
        string _description;
        /// <summary>
        /// True while GetIn or GetOff is mid-transition. CheckInteract refuses every interaction
        /// during that time.
        /// </summary>
        bool _enteringOrExiting;
        public override string Description => _description;

        /// <summary>
        /// Only a boarding point whose carousel is not running qualifies. The translated prompt is
        /// cached so that Description can return it.
        /// </summary>
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (_enteringOrExiting)
            {
                return false;
            }
            if (interactTarget is RotateCarouselInteractPoint rotateCarouselInteractPoint)
            {
                if (rotateCarouselInteractPoint.RotateCarousel.Running)
                {
                    return false;
                }
                _description = LanguageService.GetTranslation(rotateCarouselInteractPoint.GetInInteractTerm);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cody does not act at once. The command wraps GetIn lazily, and Cody runs it when he
        /// carries out the command.
        /// </summary>
        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is RotateCarouselInteractPoint rotateCarouselInteractPoint)
            {
                var rotateCarousel = rotateCarouselInteractPoint.RotateCarousel;
                var player = (Service.CharacterService.GetCody() as IPartnerCody);
                var command = new GeneralCommand(player, rotateCarousel.gameObject)
                {
                    CommandType = "GetInRotateCarousel",
                    LazyTask = UniTask.Lazy(async () =>
                    {
                        await GetIn(rotateCarousel);
                    })
                };
                player.BeCallToDoCommand(command);
            }
        }

        async UniTask GetIn(RotateCarouselBehaviour rotateCarousel)
        {
            _enteringOrExiting = true;
            var cody = Service.CharacterService.GetCody();
            var getInPosition = rotateCarousel.SitSeat.OffAnchor.position;
            cody.EnterCommandMode();
            cody.CommandDestination = getInPosition;
            await UniTask.WaitUntil(() =>
            {
                // Cody is steered until he is within 1 unit of the seat's get-off anchor.
                return Vector3.Distance(cody.Position, getInPosition) < 1;
            });
            cody.ExitCommandMode();
            // Game time stays paused for the whole ride, and GetOff is what resumes it.
            LevelBase.Instance.PauseGameTime = true;
            await UI.ScreenTranslation.Instance.TranslateToDarkAsync(true, GlobalRuntime.Token);
            var seat = rotateCarousel.SitSeat;
            (cody as ICarrierUser).OnEnterCarrier(seat);
            Service.SoundService.PauseTheme(true);
            (Service.CharacterService.GetMainPlayer() as IPlayerControlledMainCharacter).EnterPushCarousel(rotateCarousel.gameObject);
            _enteringOrExiting = false;

            // The second argument makes this 1 second delay ignore the time scale.
            await UniTask.Delay(System.TimeSpan.FromSeconds(1f), true);
            rotateCarousel.StartRotate();
            // The instance key and event here must match the ones GetOff drops. The sound is
            // positioned at this component's transform, not at the carousel's.
            Service.SoundService.PlaySFXInstance("carousel", "event:/SFXV2/Environment/Carousel/CarouselMusic", transform.position);
            rotateCarouselCache = rotateCarousel;
            await UI.ScreenTranslation.Instance.TranslationExitDarkAsync(GlobalRuntime.Token);
        }

        /// <summary>
        /// Stopping waits for the carousel to slow to zero before the fade starts. The seats and
        /// the rotation are reset while the screen is dark.
        /// </summary>
        public async UniTask GetOff()
        {
            var rotateCarousel = rotateCarouselCache;
            _enteringOrExiting = true;
            await rotateCarousel.StopRotate();
            Service.SoundService.DropSFXInstance("carousel", "event:/SFXV2/Environment/Carousel/CarouselMusic");
            await UI.ScreenTranslation.Instance.TranslateToDarkAsync(true, GlobalRuntime.Token);
            rotateCarousel.OnFinishPlay();
            (Service.CharacterService.GetCody() as ICarrierUser).OnExitCarrier();
            _enteringOrExiting = false;
            rotateCarousel.Reset();
            await UniTask.Delay(System.TimeSpan.FromSeconds(1f), DelayType.UnscaledDeltaTime, PlayerLoopTiming.TimeUpdate, cancellationToken: GlobalRuntime.Token);
            await UI.ScreenTranslation.Instance.TranslationExitDarkAsync(GlobalRuntime.Token);
            LevelBase.Instance.PauseGameTime = false;
            Service.SoundService.PauseTheme(false);
        }
    }
}
