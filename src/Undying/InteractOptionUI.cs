/*
 * Drives one option row's widgets from the values its caller passes. Each setter touches only the
 * widgets assigned in the inspector and skips any that are unset, so a row prefab may leave out
 * the hold mark, mouse mark, text or canvas group.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// One option row of the operation tip: its button icon, a hold mark, its description, and a
    /// greyed look when it can't be chosen.
    /// </summary>
    public class InteractOptionUI : MonoBehaviour
    {
        [SerializeField] private Image buttonImage;
        [SerializeField] private GameObject holdMark;
        [SerializeField] private GameObject mouseMark;
        [SerializeField] private Text descriptionText;
        [SerializeField] private CanvasGroup canvasGroup;
        /// <summary>
        /// Alpha of the whole row when it can't be chosen; with the default 0.5,
        /// SetInteractable(false) halves the row's opacity.
        /// </summary>
        [SerializeField] private float disabledAlpha = 0.5f;

        public string Description
        {
            // With no text widget the description reads as empty and setting it does nothing.
            get => descriptionText != null ? descriptionText.text : string.Empty;
            set
            {
                if (descriptionText != null)
                {
                    descriptionText.text = value;
                }
            }
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetButton(Sprite buttonSprite, bool isHold, bool isKeyboardAndMouse)
        {
            if (buttonImage != null)
            {
                buttonImage.sprite = buttonSprite;
            }
            if (holdMark != null)
            {
                holdMark.SetActive(isHold);
            }
            if (mouseMark != null)
            {
                mouseMark.SetActive(isKeyboardAndMouse);
            }
        }

        public void SetInteractable(bool interactable)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = interactable ? 1f : disabledAlpha;
            }
        }
    }
}
