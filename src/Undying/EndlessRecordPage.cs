/*
 * Lists saved endless-mode records in a column of slots and lets the player delete one. When it is
 * opened with a record in apu, it instead overwrites a chosen slot with that pending record.
 * OnInit pairs each HorverButton child with its EndlessRecordItem in the same order, so button i
 * and slot i refer to the same entry. OnOpen picks the mode and refills the slots from
 * PublicSaveService, and selection changes enable or disable the action button. Navigation and the
 * mouse wheel tween the scrollbar, and every change to save data waits for a confirm box callback.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniUI;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityAtoms.BaseAtoms;
using DG.Tweening;
using Undying.Service;
using Undying.Save;

namespace Undying
{
    public class EndlessRecordPage : UIPage
    {
        [SerializeField]
        private MouseKeyButtonGroup _buttonGroup;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private ButtonController _btnAction;
        [SerializeField]
        private Text _txtAction;
        [SerializeField]
        private Scrollbar _scrollBar;
        [SerializeField]
        private float _scrollSpeed = 0.5f;

        /// <summary>
        /// True while a pending record waits for a slot. It decides the action button label and
        /// whether apply overwrites or deletes, and DoOverrideRecord clears it after one overwrite.
        /// </summary>
        private bool _overrideMode;
        private List<EndlessRecordItem> _recordItems = new List<EndlessRecordItem>();
        /// <summary>
        /// Record received through apu. It is written over a slot on confirm, and handed back to
        /// the unsaved dialog if the player cancels.
        /// </summary>
        private EndlessModeRecord _recordToSave;

        /// <summary>
        /// Index passed to DeleteEndlessModeRecord after an overwrite, and also read by
        /// EndlessRecordUnSavedPage when it discards a record.
        /// </summary>
        public static int MaxRecordsCount = 20;

        public override void OnInit()
        {
            _buttonGroup.Clear();
            _recordItems.Clear();
            // The hierarchy order returned here sets both the navigation order and the slot order
            // that InitRecordList fills by index.
            var buttons = _buttonGroup.GetComponentsInChildren<HorverButton>();
            foreach (var btn in buttons)
            {
                _buttonGroup.AddButton(btn);
                _recordItems.Add(btn.GetComponent<EndlessRecordItem>());
            }

            {
                var input = InputService.PlayerInput.UI;
                // Subscribed here and removed in OnDestroy, so the wheel handler lives as long as
                // the page object.
                input.ScrollWheel.performed += OnScrowWheel;
            }
        }

        private void OnDestroy()
        {
            // The input service may already be torn down when the page is destroyed, and then
            // there is nothing to unsubscribe from.
            if (InputService.PlayerInput == null) { return; }

            var input = InputService.PlayerInput.UI;
            input.ScrollWheel.performed -= OnScrowWheel;
        }

        private void RefreshActionButtonText()
        {
            if (_overrideMode)
            {
                _txtAction.text = Language.GetTheTranslation("UI/Overwrite");
            }
            else
            {
                _txtAction.text = Language.GetTheTranslation("UI/Delete");
            }

        }

        public override void OnOpen()
        {
            // A non-null apu puts the page in overwrite mode. The cast expects an
            // EndlessModeRecord and throws on any other type.
            if (apu != null)
            {
                _overrideMode = true;
                _recordToSave = (EndlessModeRecord)apu;
            }
            else
            {
                _overrideMode = false;
            }
            RefreshActionButtonText();
            _animator?.Play("open");

            _buttonGroup.OnSelectButtonDelegate = OnSelectButton;
            _buttonGroup.OnNavigateDelegate = AutoScrollToCurrent;
            _buttonGroup.SelectFirst();
            InitRecordList();
            // A value of 1 matches the first slot, since AutoScrollToCurrent maps index 0 to 1.
            _scrollBar.value = 1f;
        }

        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }


        /// <summary>
        /// Fills slot i with record i and empties the remaining slots. With 3 records and 20 slots,
        /// slots 0–2 get records and slots 3–19 are cleared; any records beyond the slot count are
        /// not shown.
        /// </summary>
        void InitRecordList()
        {
            var records = PublicSaveService.GetAllEndlessModeRecord();
            var recordCount = records.Length;
            for (int i = 0; i < _recordItems.Count; i++)
            {
                if (i < recordCount)
                {
                    var record = records[i];
                    _recordItems[i].SlotIndex = i;
                    _recordItems[i].SetRecord(i, record);
                }
                else
                {
                    _recordItems[i].SetEmpty();
                }
            }
        }


        /// <summary>
        /// Both branches act only when the selected slot holds a record, so pressing apply on an
        /// empty slot does nothing. curItem is captured now, so changing the selection while the
        /// box is open does not redirect the action.
        /// </summary>
        public void OnDeleteRecord()
        {
            if (_overrideMode)
            {
                var curItem = _buttonGroup.CurrentSelectedButton.GetComponent<EndlessRecordItem>();
                if (curItem && curItem.HasRecord())
                {
                    var msg = Language.GetTheTranslation("UI/OverwriteRecordConfirm");
                    UIManager.Instance.ShowConfirmBox(msg, () =>
                    {
                        DoOverrideRecord(curItem, _recordToSave);
                    });
                    
                }
            }
            else
            {
                var curItem = _buttonGroup.CurrentSelectedButton.GetComponent<EndlessRecordItem>();
                if (curItem && curItem.HasRecord())
                {
                    var msg = Language.GetTheTranslation("UI/Delete/Comfirm");
                    UIManager.Instance.ShowConfirmBox(msg, () =>
                    {
                        DoDeleteRecordItem(curItem);
                    });

                }
            }
        }

        /// <summary>
        /// Deleting shifts every later saved record down one position. Decrementing RecordIndex on
        /// all following slots keeps them aligned without a reload: deleting the record in slot 2
        /// of 5 moves slots 3 and 4 from RecordIndex 3,4 to 2,3. The slot is emptied in place
        /// rather than compacted, and the action button is disabled because the selection is now
        /// empty.
        /// </summary>
        private void DoDeleteRecordItem(EndlessRecordItem item)
        {
            PublicSaveService.DeleteEndlessModeRecord(item.RecordIndex);

            for (int i = item.SlotIndex + 1; i < _recordItems.Count; i++)
            {
                _recordItems[i].RecordIndex--;
            }

            item.SetEmpty();
            _btnAction.interactable = false;
        }

        private void DoOverrideRecord(EndlessRecordItem item, EndlessModeRecord record)
        {
            // Replaces the record at the slot's RecordIndex, deletes the entry at MaxRecordsCount,
            // then shows the new record. It leaves overwrite mode, so the next apply deletes
            // instead.
            PublicSaveService.ReplaceEndlessModeRecord(record, item.RecordIndex);
            PublicSaveService.DeleteEndlessModeRecord(MaxRecordsCount);
            item.SetRecord(item.RecordIndex, record);
            _overrideMode = false;
            RefreshActionButtonText();
        }

        public override void OnCancelButton()
        {
            if (_overrideMode)
            {
                // Swaps this page for the unsaved-record dialog and passes the pending record back
                // so it can be shown again.
                UIManager.Instance.ReplaceTopDialog("EndlessRecordUnSaved", _recordToSave);
            }
            else
            {
                Close();
            }
        }

        public override void OnApplyButton()
        {
            // OnDeleteRecord chooses between overwrite and delete from _overrideMode.
            OnDeleteRecord();
            SoundService.PlaySFX2D("event:/SFX Sam/UI/Confirm");
        }

        private void OnSelectButton()
        {
            var curItem = _buttonGroup.CurrentSelectedButton.GetComponent<EndlessRecordItem>();
            var hasRecord = curItem && curItem.HasRecord();
            _btnAction.interactable = hasRecord;
        }

        /// <summary>
        /// Maps the selected index to 1 - i/(count-1). With 5 buttons, index 2 gives 1 - 2/4 = 0.5.
        /// The divisor is forced to at least 1, so a single button yields 1 instead of dividing by
        /// zero. SetUpdate(true) runs the tween on unscaled time, so it still moves while the time
        /// scale is 0.
        /// </summary>
        private void AutoScrollToCurrent()
        {
            int i = _buttonGroup.CurrentBtnIndex;
            var total = _buttonGroup.BtnCount - 1;
            total = total <= 0 ? 1 : total;
            float val = 1f - (float)i / (float)total;
            val = Mathf.Clamp(val, 0f, 1f);
            DOTween.To(() => _scrollBar.value, (x) => _scrollBar.value = x, val, 0.5f).SetUpdate(true).Play();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            // Horizontal input is ignored; the list only moves vertically.
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
            }
        }
        public override void OnNavigatePressingPerformed(int dirx, int diry)
        {
            _buttonGroup.OnNavigatePressingPerformed(dirx, diry);
        }

        public override void OnNavigatePressingCancelled()
        {
            _buttonGroup.OnNavigatePressingCancelled();
        }


        /// <summary>
        /// Casting y to int drops wheel readings below 1 in magnitude. Each accepted event moves
        /// the bar by _scrollSpeed and clamps it: at 0.8 with a speed of 0.5, scrolling up gives
        /// 1.3, which clamps to 1.
        /// </summary>
        private void OnScrowWheel(InputAction.CallbackContext context)
        {
            var wheelValue = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            if ((int)wheelValue.y != 0)
            {
                int dir = wheelValue.y > 0f ? 1 : -1;
                var val = _scrollBar.value + dir * _scrollSpeed;
                val = Mathf.Clamp(val, 0f, 1f);
                DOTween.To(() => _scrollBar.value, (x) => _scrollBar.value = x, val, 0.5f).SetUpdate(true).Play();
            }
        }


        public override void OnSubmitButton()
        {
            // Submit acts as a click on the selected slot button.
            _buttonGroup.CurrentSelectedButton.OnClick();
        }

        public override void OnCorvered()
        {
        }

        public override void OnUnCorvered()
        {
        }
    }

}
