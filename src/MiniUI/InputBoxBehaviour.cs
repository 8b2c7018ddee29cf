/*
 * Text-entry dialog. Submit stays disabled until editing ends with non-empty text, and while the
 * field has focus both buttons are blocked, so routed submit and cancel inputs can't fire
 * mid-typing. The confirmed text is trimmed and lowercased before it reaches the callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Undying;
using Undying.Service;

namespace MiniUI
{
    public class InputBoxBehaviour : UIPage
    {
        [SerializeField] private Text _txtTitle;
        [SerializeField] private Text _subTitle;
        [SerializeField] private InputField _inputField;
        [SerializeField] private Button _submitButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private TwitchDropConfig _twitchDropConfig;

        private Action<string> _onConfirm;
        private Action _onCancel;
        private ButtonController btc_submitButton;
        private ButtonController btc_cancelButton;

        public void Init(string title, Action<string> onConfirm, Action onCancel = null, string subTitle = null)
        {
            _txtTitle.text = title;
            _subTitle.text = string.IsNullOrEmpty(subTitle) ? "" : subTitle;
            _onConfirm = onConfirm;
            _onCancel = onCancel;
            _inputField.text = string.Empty;

            // Update, OnEndEdit and both button handlers read these controllers, so Init has to
            // run before any of them; ShowInputBox calls it right after the page opens.
            btc_submitButton = _submitButton.GetComponent<ButtonController>();
            btc_cancelButton = _cancelButton.GetComponent<ButtonController>();
            // Submit starts disabled because the field was just cleared.
            btc_submitButton.interactable = false;
            btc_cancelButton.interactable = true;
        }

        private void Update()
        {
            // This is checked every frame, so the buttons are disabled again for as long as the
            // field stays selected.
            if (EventSystem.current.currentSelectedGameObject == _inputField.gameObject)
            {
                btc_submitButton.interactable = false;
                btc_cancelButton.interactable = false;
            }
        }

        /// <summary>
        /// Moves selection back to the default UI object, then enables submit on the raw text. For
        /// example, "  " is not empty, so it enables submit and becomes "" after the trim.
        /// </summary>
        public void OnEndEdit()
        {
            UIManager.Instance.SetDefaultSelectedUI();
            btc_submitButton.interactable = !string.IsNullOrEmpty(_inputField.text);
            btc_cancelButton.interactable = true;
        }

        public override void OnCancelButton()
        {
            if (!btc_cancelButton.interactable)
                return;
            Close();
            _onCancel?.Invoke();
        }

        public override void OnSubmitButton()
        {
            if (!btc_submitButton.interactable)
                return;

            // For example, " Name " becomes "name".
            string _content = _inputField.text.Trim();
            _content = _content.ToLower();
            Close();
            _onConfirm?.Invoke(_content);
        }
    }


}
