/*
 * Offers to open a locked password box by showing the password box dialog. The dialog receives the
 * box and a callback, and the callback starts the code-lock-open bubble talk. CheckInteract
 * accepts only boxes that are not yet unlocked and sets the tip shown as Description.
 */
using System;
using Undying.Actor;
using Undying.Service;

namespace Undying.Interaction
{
    public class OpenPasswordBoxInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Open_PasswordBox");

        public Action OnBoxOpenAction;
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        #region MonoBehaviour

        private void Awake()
        {
            // Built once in Awake, so every dialog opened here receives the same delegate
            // instance.
            OnBoxOpenAction = OnBoxOpen;
            _tipGenerator = new InteractTipGenerator();
        }

        #endregion

        #region IInteractOptionProvider

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is PasswordBoxBehaviour target)
            {
                if (target.Unlocked)
                {
                    return false;
                }

                _tipGenerator.MemberType = Service.CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Open_PasswordBox");
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            if (interactTarget is PasswordBoxBehaviour passwordBox)
            {
                // The passed token source is unused; the dialog gets the box and OnBoxOpenAction
                // as an object array.
                GameUI.Instance.Dialog
                    .Show("Dialog_PasswordBox")
                    .SendData(new object[] { passwordBox, OnBoxOpenAction });
            }
        }

        #endregion

        private void OnBoxOpen()
        {
            // Passes the PasswordCode trigger type and the CodeLockOpen key to
            // DialogueService.CheckAndStartYarnBubbleTalk.
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PasswordCode, "CodeLockOpen");
        }
    }
}
