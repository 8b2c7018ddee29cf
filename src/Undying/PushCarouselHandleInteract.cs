/*
 * Offers the push option on a carousel handle. When it is chosen, it speeds the carousel up,
 * starts the handle's cooldown and plays the main player's push.
 */
using System.Threading;
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    public class PushCarouselHandleInteract : InteractOptionProvider
    {
        public override string Description => LanguageService.GetTranslation("Interact_PushableActor");

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is RotateCarouselHandleBehaviour carouselHandle)
            {
                if (!carouselHandle.RotateCarousel.Running)
                {
                    return false;
                }

                if (!carouselHandle.CanAccelerate)
                {
                    return false;
                }

                // The shared RunningCarousel is checked as well. No push is offered while the
                // running carousel is still accelerating from a previous push or slowing to a
                // stop.
                if (RotateCarouselBehaviour.RunningCarousel != null)
                {
                    if (RotateCarouselBehaviour.RunningCarousel.Accelerating || RotateCarouselBehaviour.RunningCarousel.Exiting)
                    {
                        return false;
                    }
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Accelerate restarts the carousel's boost timer rather than adding to it. After this, the
        /// handle cannot be used again until its cooldown ends.
        /// </summary>
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is RotateCarouselHandleBehaviour carouselHandle)
            {
                carouselHandle.RotateCarousel.Accelerate();
                carouselHandle.EnterCooldown();
                (Service.CharacterService.GetMainPlayer() as IPlayerControlledMainCharacter).PushCarousel();
            }
        }
    }
}
