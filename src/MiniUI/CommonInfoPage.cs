/*
 * One-line info dialog; submitting closes it and then runs the optional callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MiniUI
{
    public class CommonInfoPage : UIPage
    {
        [SerializeField] private Text _txtTitle;

        private Action _onConfirm;
        
        public void Init(string title, Action onConfirm = null)
        {
            _txtTitle.text = title;
            _onConfirm = onConfirm;
        }
        
        public override void OnSubmitButton()
        {
            Close();
            _onConfirm?.Invoke();
        }
    }
}
