/*
 * Offers sleeping in a bed. The option is disabled while either character is dying. CheckInteract
 * requires an IBed that is not already sleeping. OnInteract, in NakuDemo mode or when
 * EndingGameSleep returns false, waits a frame and then opens the rest dialog for the bed if no
 * other dialog is showing. It then marks the bed as sleeping and predicts attribute changes for
 * the computed sleep minutes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using Undying.World;

namespace Undying
{
    public class SleepInteract : InteractOptionProvider
    {
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Sleep"));
        
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Sleep");
        }

        public override InteractOptionInstance ConvertToInteractOptionInstance(IInteractTarget interactTarget)
        {
            var instance = base.ConvertToInteractOptionInstance(interactTarget);
            
            // Only a Normal state is downgraded; any other state from the base conversion is kept.
            if (instance.State == InteractOptionState.Normal)
            {
                if (GameWorldBase.Instance.anling.isDying ||
                    GameWorldBase.Instance.cody.isDying)
                {
                    instance.State = InteractOptionState.Disable;
                }
            }

            return instance;
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            var bedBehaviour = interactTarget as BedBehaviour;
            return interactTarget is IBed && !bedBehaviour.isSleeping;
        }

        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            BedBehaviour bedBehaviour = interactTarget as BedBehaviour;

            if (interactTarget is IBed bed)
            {
                // Because of short-circuiting, EndingGameSleep is not called in NakuDemo mode.
                if (GameStateService.CurrentGameMode == GameModeType.NakuDemo
                    || !GameOverService.EndingGameSleep())
                {
                    await Task.Yield();
                    // After one yield, any dialog already on screen blocks the rest dialog, and
                    // the bed stays unmarked.
                    if (GameUI.Instance.Dialog.ShowingDialogCount != 0)
                    {
                        return;
                    }

                    GameUI.Instance.Dialog.Show("Dialog_Rest")
                        .SendData(new object[] { bed });
                    // Once set, CheckInteract rejects this bed.
                    bedBehaviour.isSleeping = true;
                    SleepService.PredictAttributeChangeInfo(bed.CalculateSleepTimeInMinutes());
                }
            }
        }
    }
}
