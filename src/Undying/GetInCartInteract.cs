/*
 * Interaction that seats the main player, and the partner when present, in a rail cart that has no
 * rider yet. OnInteract requires a partner, then runs a fire-and-forget sequence. The sequence
 * fades the screen to dark, registers the riders with the cart and with themselves, waits one
 * unscaled second and fades back.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using Undying.Interaction;
using Undying.Service;
using Undying.UI;

namespace Undying
{
    /// <summary>
    /// 坐上交互選項(物載具專用)
    /// </summary>
    public class GetInCartInteract : InteractOptionProvider
    {
        protected override string ButtonString => "FirstAction";

        public override string Description => LanguageService.GetTranslation("Interact_GetinRailcart");

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is RailCartBehaviour railCart)
            {
                if (railCart.WithUser)
                    return false;

                return true;
            }
            
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource inputTokenSource)
        {
            // When no partner exists, the interaction is refused before the target is examined and
            // a bubble is shown instead.
            if (!CharacterService.PartnerExist)
            {
                DialogueService.ShowCodyCantHelpBubble();
                return;
            }

            if (interactTarget is RailCartBehaviour railCart)
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                var partnerPlayer = CharacterService.GetPartnerPlayer();

                var tokenSource = new CancellationTokenSource();

                // Linking to this provider's destroy token stops the fade sequence if the provider
                // is destroyed partway through.
                var token = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token,
                    gameObject.GetCancellationTokenOnDestroy()).Token;

                PlayerEnterCartAsync(railCart, mainPlayer as ICarrierUser, partnerPlayer as ICarrierUser, token).Forget();
            }
        }

        private async UniTask PlayerEnterCartAsync(RailCartBehaviour railCart, ICarrierUser mainPlayer, ICarrierUser partnerPlayer, CancellationToken token)
        {
            await ScreenTranslation.Instance.TranslateToDarkAsync(true, token);
            
            Debug.Log("Entered");
            var carryUsers = new System.Collections.Generic.List<ICarrierUser>() { mainPlayer };
            // The partner is added only when its cast to ICarrierUser succeeds.
            if (partnerPlayer != null)
            {
                carryUsers.Add(partnerPlayer);
            }
            // The cart receives the full rider list before each rider is told it has entered.
            railCart.OnPlayersEnter(carryUsers);
            foreach (var user in carryUsers)
            {
                user.OnEnterCarrier(railCart);
            }
            
            // Unscaled delay of 1000 ms, so the wait still passes while the game's time scale is
            // zero.
            await UniTask.Delay(1000, DelayType.UnscaledDeltaTime, PlayerLoopTiming.TimeUpdate, token);
            
            await ScreenTranslation.Instance.TranslationExitDarkAsync(token);
        }
    }
}
