/*
 * Interaction offered whenever the main player rides a rail cart, whatever the target. Leaving
 * fades to dark, has every rider exit, notifies the cart, waits one unscaled second and fades
 * back. The sequence is a public static method that takes the cart directly.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Interaction;
using Undying.Service;
using Undying.UI;

namespace Undying
{
    public class GetOffCartInteract : InteractOptionProvider
    {
        public override string Description => LanguageService.GetTranslation("Interact_GetoffRailcart");

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return "Cancel";
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            var mainplayer = CharacterService.GetMainPlayer() as ICarrierUser;
            
            if (mainplayer != null && mainplayer.RidingCarrier is RailCartBehaviour)
                return true;

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            var mainplayer = CharacterService.GetMainPlayer() as ICarrierUser;
            if (mainplayer != null && mainplayer.RidingCarrier is RailCartBehaviour railCart)
            {
                PlayerExitCartAsync(railCart, gameObject.GetCancellationTokenOnDestroy()).Forget();
            }
        }

        public static async UniTaskVoid PlayerExitCartAsync(RailCartBehaviour railCart, CancellationToken token)
        {
            await ScreenTranslation.Instance.TranslateToDarkAsync(true, token);
            
            // Riders are told to exit first, and only then is the cart notified.
            foreach (var user in railCart.CarrierUsers)
            {
                user.OnExitCarrier();
            }
            railCart.OnPlayerExit();


            // Unscaled, so the wait elapses even when the time scale is zero.
            await UniTask.Delay(1000, DelayType.UnscaledDeltaTime, PlayerLoopTiming.TimeUpdate, token);
            
            await ScreenTranslation.Instance.TranslationExitDarkAsync(token);
        }
    }
}
