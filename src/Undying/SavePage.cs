/*
 * Manual-save slot picker. OnInit collects every HorverButton under the button group as a slot,
 * sends all their clicks to OnSaveBtn, and hooks the UI scroll-wheel action. Each OnOpen refills
 * the slots from UISavePackageCache.ManualSaveItems and resets the scrollbar. Keyboard or pad
 * navigation moves the selection and tweens the scrollbar to keep it in view, while the wheel
 * scrolls by a fixed step. Choosing a slot saves at once, or opens a confirmation dialog when the
 * slot already holds a save; Save and CloseAndShowInfo are public so that dialog can finish the
 * job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MiniUI;
using Undying.Service;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Undying
{
    public class SavePage : UIPage
    {
        [SerializeField] private MouseKeyButtonGroup _buttonGroup;
        [SerializeField] private Animator _animator;
        [SerializeField] private ButtonController _btnConfirm;
        [SerializeField] private Scrollbar _scrollBar;
        /// <summary>
        /// Share of the scrollbar's 0 to 1 range moved per wheel notch; at 0.5, two notches cross
        /// the whole list.
        /// </summary>
        [SerializeField] private float _scrollSpeed = 0.5f;
        /// <summary>
        /// Kept in the same order as the button group, so a button's index is also its slot
        /// position and the N in the "SlotN" save id.
        /// </summary>
        private List<LoadSaveItem> _slotSaveItems = new List<LoadSaveItem>();

        public override void OnInit()
        {
            _buttonGroup.Clear();
            _slotSaveItems.Clear();
            var saveItems = _buttonGroup.GetComponentsInChildren<HorverButton>();

            foreach (var item in saveItems)
            {
                _buttonGroup.AddButton(item);
                item.Button.onClick.AddListener(OnSaveBtn);
                // Every slot button is expected to carry a LoadSaveItem; its position in this list
                // matches its index in the group.
                _slotSaveItems.Add(item.GetComponent<LoadSaveItem>());
            }
            var input = InputService.PlayerInput.UI;
            // Paired with the unsubscribe in OnDestroy.
            input.ScrollWheel.performed += OnScrowWheel;
        }

        void OnDestroy()
        {
            // PlayerInput can already be null during teardown, so the method returns early instead
            // of dereferencing it.
            if (InputService.PlayerInput == null)
                return;
            var input = InputService.PlayerInput.UI;
            input.ScrollWheel.performed -= OnScrowWheel;
        }

        public override void OnOpen()
        {
            _animator?.Play("open");
            // Set on each open so that every navigation step calls AutoScrollToCurrent.
            _buttonGroup.OnNavigateDelegate = AutoScrollToCurrent;
            _buttonGroup.SelectFirst();
            // InitSaveMenu blanks every slot first and then places each cached manual save at the
            // slot given by its id.
            InitSaveMenu();
            // InitSaveMenu passes each item's position in the cache list as the index. This loop
            // rewrites every slot's index to its own position and keeps the item it holds.
            for (int i = 0; i < _slotSaveItems.Count; i++)
            {
                _slotSaveItems[i].SetSaveItem(i, _slotSaveItems[i].GetSaveItem());
            }
            // Starts at value 1, which is also the value AutoScrollToCurrent gives the first
            // button.
            _scrollBar.value = 1;
        }

        public void OnOpenAnimationFinish()
        {
            // OnOpen does not set IsOpened; the page counts as opened only once this runs.
            IsOpened = true;
        }

        void InitSaveMenu()
        {
            var items = UISavePackageCache.ManualSaveItems;

            for (int i = 0; i < _slotSaveItems.Count; i++)
            {
                _slotSaveItems[i].SetSaveItem(i, SaveItem.Empty);
            }
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];

                // An id at or beyond the slot count is logged and skipped, so the list is never
                // indexed past its end.
                if (item.id >= _slotSaveItems.Count)
                {
                    Debug.LogError(string.Format("save slot id {0} out of bounds.", item.id));
                    continue;
                }
                _slotSaveItems[item.id].SetSaveItem(i, item);
            }
        }

        public void OnSaveBtn()
        {
            var currBtn = _buttonGroup.CurrentSelectedButton.GetComponent<LoadSaveItem>();
            if (currBtn)
            {
                var item = currBtn.GetSaveItem();
                // An occupied slot goes through the "SaveConfirm" dialog, which receives the
                // existing item. An empty slot is written at once, and the page closes with a
                // notice.
                if (!item.isEmpty())
                {
                    UIManager.Instance.OpenDialogPage("SaveConfirm", item);
                }
                else
                {
                    Save();
                    CloseAndShowInfo();
                }
            }
        }

        public override void OnCancelButton()
        {
            Close();
            GameUI.Instance.Dialog.Hide("Dialog_Save");
        }

        void AutoScrollToCurrent()
        {
            int currentIndex = _buttonGroup.CurrentBtnIndex;
            // Example: with 5 buttons, all = 4, so index 0 gives t = 1, index 2 gives 0.5 and
            // index 4 gives 0. With one button all would be 0, so it is raised to 1 to avoid
            // dividing by zero, which gives t = 1.
            int all = _buttonGroup.BtnCount - 1;
            all = all <= 0 ? 1 : all;
            float t = 1f - (float)currentIndex / all;
            t = Mathf.Clamp(t, 0, 1f);
            // SetUpdate(true) runs the half-second tween on unscaled time, so it still moves while
            // Time.timeScale is 0.
            DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, t, 0.5f).SetUpdate(true).Play();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            // Horizontal input is dropped because the slots form a single column.
            if (diry != 0)
                _buttonGroup.OnNavigateButton(0, diry);
        }

        public override void OnNavigatePressingPerformed(int dirx, int diry)
        {
            _buttonGroup.OnNavigatePressingPerformed(dirx, diry);
        }

        public override void OnNavigatePressingCancelled()
        {
            _buttonGroup.OnNavigatePressingCancelled();
        }

        void OnScrowWheel(InputAction.CallbackContext context)
        {
            var delta = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            // The cast truncates, so a reading with |y| below 1 does nothing; past that only the
            // sign matters. Example: with the value at 0.75, y = -120 gives dir = -1, and the
            // value tweens to 0.25.
            if ((int)delta.y != 0)
            {
                int dir = delta.y > 0 ? 1 : -1;
                float t = _scrollBar.value + dir * _scrollSpeed;
                t = Mathf.Clamp(t, 0, 1f);
                DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, t, 0.5f).SetUpdate(true).Play();
            }
        }

        public override void OnSubmitButton()
        {
            _buttonGroup.CurrentSelectedButton.OnClick();
        }
        public override void OnCorvered()
        {
            // Hidden while another page covers this one.
            gameObject.SetActive(false);
        }
        public override void OnUnCorvered()
        {
            gameObject.SetActive(true);
            // On return the page shows again and restores the previous selection rather than
            // jumping to the first slot.
            _buttonGroup.ReselectCurrent();
        }

        public void Save()
        {
            // The save id comes from the selected button's index, e.g. index 2 saves as "Slot2",
            // which matches the "Slot" filter in UISavePackageCache.
            int index = _buttonGroup.CurrentBtnIndex;
            SaveService.SaveCurrentWorld(string.Format("Slot{0}", index));
            SaveService.PublicSave();
        }

        public void CloseAndShowInfo()
        {
            Close();
            var txt = Language.GetTheTranslation("Game_data_saved");
            // The save sound is attached to the main player's GameObject.
            Sound.SoundPlayer.PlayOneShotAttached("event:/SFXV2/CharPlayerInteract/Save", CharacterService.GetMainPlayer().GetTransform().gameObject);
            // The "Dialog_Save" dialog is hidden only when the info box invokes this callback.
            UIManager.Instance.ShowInfoBox(txt, () =>
            {
                GameUI.Instance.Dialog.Hide("Dialog_Save");
            });
        }
    }
}
