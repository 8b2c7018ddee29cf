/*
 * Plain state for one attack: the cancel window flag, the combo input window with its next attack
 * id, and whether the attack has hit.
 */
using UnityEngine.Playables;

namespace Undying
{
    public class AttackStatus
    {
        public bool CancelWindowOpen;
        public bool ComboInputWindowOpen { get; private set; }

        public bool Hit { get; private set; }

        public string NextAttackId;

        public bool ComboNeedHit;

        public void SetCancelWindow(bool value) {
            CancelWindowOpen = value;
        }

        public void SetComboWindowOpen(string nextAttackId) {
            ComboInputWindowOpen = true;
            this.NextAttackId = nextAttackId;
        }

        public void SetHit() {
            this.Hit = true;
        }

        /// <summary>
        /// Closing the window leaves NextAttackId as it was, so the last id can still be read after
        /// the window shuts.
        /// </summary>
        public void SetComboWindowClose() {
            this.ComboInputWindowOpen = false;
        }
    }
}
