/*
 * Yes/no dialog: cancel and submit each close the page and then run their own callback. The cancel
 * callback is optional.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MiniUI
{
    public class CommonConfirmPage : UIPage
    {
        [SerializeField] private Text _txtTitle;

        private Action _onConfirm;
        private Action _onCancel;
        
        public void Init(string title, Action onConfirm, Action onCancel = null)
        {
            _txtTitle.text = title;
            _onConfirm = onConfirm;
            _onCancel = onCancel;
        }
        
        /// <summary>
        /// Without an onCancel, cancelling only closes the page.
        /// </summary>
        public override void OnCancelButton()
        {
            Close();
            _onCancel?.Invoke();
        }
        
        public override void OnSubmitButton()
        {
            Close();
            _onConfirm?.Invoke();
        }
    }
}
