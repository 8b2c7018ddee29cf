/*
 * Shows a pending endless-mode record, passed in apu, in a single item with slot index -1. Cancel
 * deletes the save entry at EndlessRecordPage.MaxRecordsCount and closes. Submit replaces this
 * dialog with the record list, passing the record so that page opens in overwrite mode.
 */
using UnityEngine;
using MiniUI;
using Undying.Save;

namespace Undying
{
    public class EndlessRecordUnSavedPage : UIPage
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private EndlessRecordItem _recordItem;

        public override void OnOpen()
        {
            EndlessModeRecord record = (EndlessModeRecord)apu;
            _recordItem.SetRecord(-1, record);
            _animator?.Play("open");
        }

        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }

        public override void OnCancelButton()
        {
            PublicSaveService.DeleteEndlessModeRecord(EndlessRecordPage.MaxRecordsCount);
            Close();
        }

        public override void OnSubmitButton()
        {
            UIManager.Instance.ReplaceTopDialog("EndlessRecord", _recordItem.GetRecord());
        }
    }

}
