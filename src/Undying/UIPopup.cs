using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// A popup made from the popup database by name: its texts and button events are set, then
    /// it is shown; hiding it removes it.
    /// </summary>
    public class UIPopup : MonoBehaviour
    {
        [SerializeField] private Text[] texts;
        [SerializeField] private Button[] buttons;

        /// <summary>
        /// Whether the back input hides the popup.
        /// </summary>
        public bool HideWhenBackButton = true;

        public UnityEvent OnShowCallback = new UnityEvent();
        public UnityEvent OnHideCallback = new UnityEvent();
        public UnityEvent OnHiddenCallback = new UnityEvent();

        private bool IsShowing;

        /// <summary>
        /// A new, hidden popup from the prefab with the name, or null when there is none.
        /// </summary>
        public static UIPopup Get(string popupName)
        {
            var prefab = UIPopupDatabase.Instance != null ? UIPopupDatabase.Instance.Find(popupName) : null;
            if (prefab == null)
            {
                Debug.LogError($"[UIPopup] no popup named {popupName}");
                return null;
            }

            var popup = Instantiate(prefab);
            popup.name = popupName;
            popup.gameObject.SetActive(false);
            return popup;
        }

        public UIPopup SetParent(Transform parent)
        {
            transform.SetParent(parent, false);
            return this;
        }

        /// <summary>
        /// The texts in order of the popup's labels.
        /// </summary>
        public UIPopup SetTexts(params string[] values)
        {
            for (int i = 0; texts != null && i < texts.Length && i < values.Length; i++)
            {
                if (texts[i] != null)
                {
                    texts[i].text = values[i];
                }
            }

            return this;
        }

        /// <summary>
        /// The actions in order of the popup's buttons; a button also hides the popup.
        /// </summary>
        public UIPopup SetEvents(params UnityAction[] actions)
        {
            for (int i = 0; buttons != null && i < buttons.Length && i < actions.Length; i++)
            {
                if (buttons[i] == null)
                {
                    continue;
                }

                var action = actions[i];
                buttons[i].onClick.AddListener(() =>
                {
                    action?.Invoke();
                    Hide();
                });
            }

            return this;
        }

        public void Show(bool instantAction = false)
        {
            gameObject.SetActive(true);
            IsShowing = true;
            OnShowCallback.Invoke();
        }

        public void Hide()
        {
            if (!IsShowing)
            {
                return;
            }

            IsShowing = false;
            OnHideCallback.Invoke();
            gameObject.SetActive(false);
            OnHiddenCallback.Invoke();
            Destroy(gameObject);
        }
    }
}
