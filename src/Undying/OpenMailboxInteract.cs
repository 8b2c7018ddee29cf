/*
 * Offers the mailbox option for available mailboxes and opens the mailbox dialog with the target.
 * The title is rebuilt in CheckInteract from the translated mailbox title and the current count of
 * stored drop rewards, so Description shows the count from the last check.
 */
using System.Threading;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class OpenMailboxInteract : InteractOptionProvider
    {
        private string mailBoxName;

        protected override string ButtonString => InteractOptionButtonString.FirstAction.ToString();
        public override string Description { get => mailBoxName; }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is MailBoxBehaviour behaviour)
            {
                if (behaviour.Available)
                {
                    // 以防中途接收新信件
                    mailBoxName = string.Format(LanguageService.GetTranslation("Interact_Title_MailBox"), PublicSave.Instance.twitchDropRewards.Count);
                    return true;
                }
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is MailBoxBehaviour mailBox)
            {
                // The target itself is the dialog's only data item.
                GameUI.Instance.Dialog.Show("Dialog_MailBox").SendData(new object[]{ interactTarget });
            }
        }
    }
}
