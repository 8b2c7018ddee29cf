/*
 * Alert dialog that shows a title and body text; submitting closes it, then runs the optional
 * confirm callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MiniUI
{
    public class CommonAlertPage : UIPage
    {
        [SerializeField] private Text _txtTitle;
        [SerializeField] private Text _txtContent;

        private Action _onConfirm;
        
        public void Init(string title, string content, Action onConfirm = null)
        {
            _txtTitle.text = title;
            _txtContent.text = content;
            _onConfirm = onConfirm;
        }
        
        /// <summary>
        /// Close runs first, so the dialog is already off the stack when the callback runs and may
        /// open another one.
        /// </summary>
        public override void OnSubmitButton()
        {
            Close();
            _onConfirm?.Invoke();
        }
    }
}
