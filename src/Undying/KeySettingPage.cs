/*
 * Runs the key-rebinding settings page. OnInit gathers every HorverButton under the page into one
 * button group, and navigation, submit and press input are forwarded to that group. Binding
 * buttons call OnBindStart and OnBindFinish to swap the button list for a listening tip and back.
 * Reset and cancel go through confirmation boxes that clear, save or abort rebinds through
 * InputService.
 */
using MiniUI;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class KeySettingPage : UIPage {
        [SerializeField] private MouseKeyButtonGroup _buttonGroup;
        [SerializeField] private Animator _animator;
        [SerializeField] private GameObject _buttons;
        [SerializeField] private GameObject _listenKeyTip;

        public override void OnInit() {
            var holderButtons = gameObject.GetComponentsInChildren<HorverButton>();
            // The group is emptied first, then the child buttons are added in the order
            // GetComponentsInChildren returns them.
            _buttonGroup.Clear();
            for (int i = 0; i < holderButtons.Length; ++i) {
                var holder = holderButtons[i];
                _buttonGroup.AddButton(holder);
            }

            // The page starts in button mode with the listening tip hidden; OnBindStart and
            // OnBindFinish always toggle these two objects as a pair.
            _buttons.SetActive(true);
            _listenKeyTip.SetActive(false);
        }

        public override void OnOpen() {
            _animator?.Play("open");
            _buttonGroup.SelectFirst();
        }
        
        public void OnOpenAnimationFinish()
        {
            // The page is marked opened only when the open animation reports finishing, not in
            // OnOpen.
            IsOpened = true;
        }

        public override void OnNavigateButton(int dirx, int diry) {
            _buttonGroup.OnNavigateButton(dirx, diry);
        }
        
        public override void OnResetButton() {
            string msg = Language.GetTheTranslation("UI/Setting/ControlSetting/KeyboardSetting/DefaultSettingTip");
            UIManager.Instance.ShowConfirmBox(msg, () => {
                InputService.ClearAllRebinding();
                InputService.ClearOperationTipButtonNameCache();
                RefreshAllButton();
            }, null);
            // The confirm sound plays as the box is shown, whether or not the player accepts.
            SoundService.PlaySFX2D("event:/SFX Alex/UI/Confirm");
        }

        public override void OnSubmitButton() {
            _buttonGroup.CurrentSelectedButton.OnClick();
        }

        public override void OnCancelButton() {
            // If either check fails, the box's confirm callback discards unsaved rebinds instead
            // of saving them, and declining leaves the page open.
            if (!InputService.CheckAllBindingAvailable() || !CheckCloseAvailable()) {
                string msg = Language.GetTheTranslation("UI/Setting/ControlSetting/KeyboardSetting/UndefinedAction");
                UIManager.Instance.ShowConfirmBox(msg, () => {
                    InputService.AbortUnsavedRebinds();
                    Close();
                }, null);
                return;
            }
            InputService.SaveCurrentRebinds();
            Close();
        }

        public override void OnNavigatePressingPerformed(int dirx, int diry) {
            _buttonGroup.OnNavigatePressingPerformed(dirx, diry);
        }
        
        public override void OnNavigatePressingCancelled() {
            _buttonGroup.OnNavigatePressingCancelled();
        }

        public void OnBindStart() {
            _listenKeyTip.SetActive(true);
            _buttons.SetActive(false);
        }

        public void OnBindFinish() {
            // Sprites are refreshed before the buttons are shown again, so the new binding is
            // already visible.
            RefreshAllButton();
            _listenKeyTip.SetActive(false);
            _buttons.SetActive(true);
        }

        private void RefreshAllButton() {
            var keyButtons = _buttonGroup.GetComponentsInChildren<KeySettingButton>();
            foreach (var keyButton in keyButtons) {
                keyButton.RefreshKeySprite();
            }
        }

        private bool CheckCloseAvailable() {
            var keyButtons = _buttonGroup.GetComponentsInChildren<KeySettingButton>();
            foreach (var keyButton in keyButtons) {
                // Returns false at the first button in Changing or Empty state; with no
                // KeySettingButton children it returns true.
                if (keyButton.GetState() == KeySettingButton.KeySettingState.Changing || keyButton.GetState() == KeySettingButton.KeySettingState.Empty) {
                    return false;
                }
            }

            return true;
        }

        public override void OnCorvered() {
            gameObject.SetActive(false);
        }

        public override void OnUnCorvered() {
            gameObject.SetActive(true);
            // The page hides itself while covered; on uncovering, the group restores its current
            // selection.
            _buttonGroup.ReselectCurrent();
        }
    }
}
