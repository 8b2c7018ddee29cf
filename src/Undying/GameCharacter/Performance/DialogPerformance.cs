/*
 * Performance step that completes once GameUI no longer shows the dialog named at construction. If
 * that dialog is not yet shown on the first Update, the step completes at once. It cannot be
 * skipped, and Stop does nothing.
 */
namespace Undying.GameCharacter.Performance
{
    public class DialogPerformance : IPerformance
    {
        public bool Started { get; private set; }
        public bool Completed { get; private set; }
        public bool CanSkip => false;

        private string _dialogName;

        public DialogPerformance(string dialogName)
        {
            _dialogName = dialogName;
        }

        public void Start()
        {
            Started = true;
        }

        public void Update()
        {
            if (!GameUI.Instance.Dialog.IsShow(_dialogName))
            {
                Completed = true;
            }
        }

        public void Stop()
        {
        }

        public void Skip()
        {
        }
    }
}
