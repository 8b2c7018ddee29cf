/*
 * Confirmation popup for moving on the map. Callers fill in the title with the path length, the
 * time, endurance, gasoline and bag texts, and register the OK and cancel callbacks. The popup's
 * buttons and the global UISystem submit and cancel events lead to the same handlers, and each
 * handler hides the sibling UIPopup component.
 */
using System;
using Undying.Weather;
using UnityEngine;
using UnityEngine.UI;
using Undying.UI;

namespace Undying
{
    public class MoveConfirmPopup : MonoBehaviour
    {
        [SerializeField] private Button okButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Text pathLengthText;
        [SerializeField] private Text timeText;
        [SerializeField] private Text durationText;
        [SerializeField] private Text GasolineText;
        [SerializeField] private Text bagText;

        public Action onOKAction, onCancelAction;
        
        private void Awake()
        {
            // Added in Awake, which runs once, so the button listeners are never added twice.
            okButton.onClick.AddListener(OnOKButton);
            cancelButton.onClick.AddListener(OnCancelButton);
        }

        private void OnEnable()
        {
            // Subscribed only while enabled, so a submit or cancel input confirms or dismisses the
            // popup only while it is showing; OnDisable removes the handlers so a hidden popup
            // does not react.
            UISystem.SubmitEvent += OnOKButton;
            UISystem.CancelEvent += OnCancelButton;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnOKButton;
            UISystem.CancelEvent -= OnCancelButton;
        }

        private void OnOKButton()
        {
            // The callback runs before Hide, so it can still read popup state, and the popup
            // closes whatever the callback does.
            onOKAction?.Invoke();
            //相当于窗口被点，所以无条件关闭
            GetComponent<UIPopup>().Hide();
        }
     
        /// <summary>
        /// Returns this so the call can be chained after SetPathLength.
        /// </summary>
        public MoveConfirmPopup SetOKAction(Action action)
        {
            onOKAction = action;
            return this;
        }

        private void OnCancelButton()
        {
            // Cancel hides first and then runs the callback, the reverse of the OK order.
            GetComponent<UIPopup>().Hide();
            onCancelAction?.Invoke();
        }

        public void SetCancelAction(Action action)
        {
            onCancelAction = action;
        }
        
        public MoveConfirmPopup SetPathLength(int length, string locationId)
        {
            // The translated template gets locationId as argument {0} and length as argument {1}.
            pathLengthText.text = string.Format(Language.GetTheTranslation("UI/NewMap/MoveConfirmTitle"), locationId, length);
            return this;
        }

        public void SetConfirmData(string time, string enduance, string gasoline, string bag) {
            // Only the time gets a unit appended; 5 becomes "5h". The other values are shown
            // exactly as passed.
            timeText.text = time+"h";
            durationText.text = enduance;
            GasolineText.text = gasoline;
            bagText.text = bag;
        }
    }
}
