/*
 * Lets the Back event close a UIPopup. The handler is registered with EventService when the popup
 * on this GameObject shows and removed when it hides, so only shown popups react. On Back, the
 * popup hides itself unless HideWhenBackButton is false.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    public class UIPopupBackButtonBridge : MonoBehaviour
    {
        UIPopup _uiPopup = null;

        void Awake()
        {
            _uiPopup = GetComponent<UIPopup>();

            _uiPopup.OnShowCallback.AddListener(OnShow);

            _uiPopup.OnHideCallback.AddListener(OnHide);
        }

        void OnShow()
        {
            ListenBackButtonInput();
        }

        void OnHide()
        {
            UnListenBackButtonInput();
        }

        void ListenBackButtonInput()
        {
            Service.EventService.Register("Back", OnBackButtonEvent);
        }

        void UnListenBackButtonInput()
        {
            Service.EventService.UnRegister("Back", OnBackButtonEvent);
        }

        void OnBackButtonEvent(object[] args)
        {
            OnBackButtonInput();
        }

        void OnBackButtonInput()
        {
            if (!_uiPopup.HideWhenBackButton)
            {
                return;
            }

            _uiPopup.Hide();
        }

    }
}
