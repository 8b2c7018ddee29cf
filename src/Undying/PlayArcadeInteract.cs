/*
 * Offers the arcade option for arcade targets, with a fixed translated label, and opens the arcade
 * dialog without data.
 */
using System.Threading;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class PlayArcadeInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractOptionButtonString.FirstAction.ToString();
        public override string Description
        {
            get => LanguageService.GetTranslation("InteractData_PlayArcade");
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is ArcadeBehaviour)
                return true;

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is ArcadeBehaviour)
            {
                // No data is sent, so the dialog is not told which arcade was used.
                GameUI.Instance.Dialog.Show("Dialog_Arcade").SendData();
            }

        }
    }
}
