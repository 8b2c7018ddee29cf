/*
 * Wraps a UI Button with its label and key image, so callers can set the text, add click handlers
 * and toggle interactability in one place. Setting interactable also switches raycast hits and
 * greys out both the label and the key image.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    public class ButtonController : MonoBehaviour
    {
        [SerializeField]
        private Button btn;
        [SerializeField]
        private Text text_btn;
        [SerializeField]
        private Image img_key;
        /// <summary>
        /// Grey at half alpha; the Vector4 converts implicitly to a Color as (r, g, b, a).
        /// </summary>
        private static Color DisableColor = new Vector4(0.4f, 0.4f, 0.4f, 0.5f);

        public bool IsInteractable => this.btn.interactable;

        public string text
        {
            get => text_btn.text;
            set => text_btn.text = value;
        }

        public bool interactable
        {
            get => btn.interactable;
            set 
            {
                btn.interactable = value;
                // With raycastTarget off, the button's image no longer receives pointer raycasts.
                btn.image.raycastTarget = value;
                text_btn.color = btn.interactable ? Color.white : DisableColor;
                img_key.color = btn.interactable ? Color.white : DisableColor;
            }
        }

        public void AddListener(UnityAction click)
        {
            btn.onClick.AddListener(click);
        }
    }
}
