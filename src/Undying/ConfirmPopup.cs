/*
 * Base popup with OK and cancel buttons that are wired in Awake. Each button invokes whatever
 * action was last stored through the chainable setters, if there is one. SetImage shows one of two
 * portrait objects, depending on the choice type.
 */
using System;
using Undying;
using UnityEngine;
using UnityEngine.UI;
using Undying.World;
using UnityEngine.Serialization;

namespace Undying
{
    public class ConfirmPopup : MonoBehaviour
    {
        [SerializeField] protected Button okButton;
        [SerializeField] private GameObject humanAnlingImage;
        [SerializeField] private GameObject zombieAnlingImage;
        [FormerlySerializedAs("caneclButton")][SerializeField] private Button cancelButton;

        private Action onOKAction;
        private Action onCancelAction;

        /// <summary>
        /// The button listeners exist only if this runs; a subclass that overrides Awake without
        /// calling base skips this wiring.
        /// </summary>
        protected virtual void Awake()
        {
            okButton.onClick.AddListener(OnOKButton);
            cancelButton.onClick.AddListener(OnCancelButton);
        }

        private void OnOKButton()
        {
            onOKAction?.Invoke();
        }

        private void OnCancelButton()
        {
            onCancelAction?.Invoke();
        }

        /// <summary>
        /// Returns this so the setters chain. Setting again replaces the earlier action, and
        /// passing null makes the button do nothing.
        /// </summary>
        public ConfirmPopup SetOKAction(Action action)
        {
            onOKAction = action;
            return this;
        }

        public ConfirmPopup SetCancelAction(Action action)
        {
            onCancelAction = action;
            return this;
        }

        public void SetImage(AnlingChoiceType choiceType)
        {
            // Any other enum value leaves both images in their current state.
            switch (choiceType)
            {
                case AnlingChoiceType.Human:
                    humanAnlingImage.SetActive(true);
                    zombieAnlingImage.SetActive(false);
                    break;
                case AnlingChoiceType.Zombie:
                    humanAnlingImage.SetActive(false);
                    zombieAnlingImage.SetActive(true);
                    break;
            }
        }
    }
}
