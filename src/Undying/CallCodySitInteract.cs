/*
 * Lets a main player who is not Cody tell Cody to stay on a small sofa. CheckInteract offers this
 * only when Cody is not sick, has not left and is not already staying home. OnCodyInteract calls
 * the partner to sit. On success it fires the CodySmallSofa Sit event and shows a subtitle for
 * subtitleShowTime seconds.
 */
using System.Threading;
using System.Threading.Tasks;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CallCodySitInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_CodyStay");

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_CodyStay"));

        /// <summary>
        /// The translation term shown as a subtitle after Cody sits.
        /// </summary>
        [SerializeField]
        string subtitleTerm = "Subtitle_CodyStay_Tip";
        /// <summary>
        /// The time the subtitle stays up. It is multiplied by 1000 and truncated to an int for
        /// Task.Delay, so 3 becomes 3000 milliseconds.
        /// </summary>
        [SerializeField]
        float subtitleShowTime = 3;


        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is SmallSofaBehaviour)
            {
                // Each of the following checks can veto the option independently, and only a
                // SmallSofaBehaviour target ever reaches them.
                if (CharacterService.GetMainPlayer() is ICody)
                {
                    return false;
                }

                if (CodyService.IsSickness)
                {
                    return false;
                }

                if (CodyService.HasLeave)
                {
                    return false;
                }

                if (CodyService.StayHome)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// This override is async void, so it returns to its caller at the await. The subtitle is
        /// hidden later, when the delay completes.
        /// </summary>
        protected override async void OnCodyInteract(IInteractTarget interactTarget,
            CancellationTokenSource tokenSource)
        {
            if (interactTarget is SmallSofaBehaviour sofa)
            {
                var player = CharacterService.GetPartnerPlayer();
                if (player is IPartnerCody cody)
                {
                    var callResult = cody.BeCallToSit(sofa.gameObject);
                    if (callResult)
                    {
                        EventService.Trigger("CodySmallSofa", "CodySmallSofa", "Sit");
                        
                        UIService.ShowSubtitle(LanguageService.GetTranslation(subtitleTerm));
                        await Task.Delay((int)(subtitleShowTime * 1000f));
                        UIService.HideSubtitle();
                    }
                }
            }
        }
    }
}
