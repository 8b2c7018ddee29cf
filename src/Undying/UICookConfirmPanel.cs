/*
 * Shows the cook confirmation dialog and sends its result to callbacks set by SetupAction. Input
 * comes through two routes, the UISystem submit and cancel events and the PublicButtonController
 * buttons, and both lead to the same OnSubmit, OnSubmit2 and OnCancel. SetupAction must run before
 * any submit arrives, because the submit functions are invoked without a null check. While the
 * panel is active, EventSystem navigation is switched off and the earlier setting is put back on
 * disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Undying.Interaction;
using UnityEngine.EventSystems;
using Undying.Service;
using Undying.UI;
using UnityEngine.Events;

namespace Undying
{
    public class UICookConfirmPanel : MonoBehaviour
    {
        [SerializeField] private Text titleText;
        [SerializeField] private Text desText;
        [SerializeField] private Image outputImg;
        [SerializeField] private Text outputCountText;

        /// <summary>
        /// Each function returns whether the cook succeeded. The panel closes only on true, so a
        /// failed attempt leaves the dialog open.
        /// </summary>
        private Func<bool> mainPlayerDoFunc;
        private Func<bool> partnerDoFunc;
        private Action cancelAction;

        private bool sendNavigationEventsCache;

        private void Awake()
        {

        }

        private void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit2Event += OnSubmit2;
            UISystem.CancelEvent += OnCancel;

            // cache for restore
            sendNavigationEventsCache = EventSystem.current.sendNavigationEvents;
            // The cached value is taken before navigation is switched off, so OnDisable puts back
            // whatever the setting was before this panel opened.
            EventSystem.current.sendNavigationEvents = false;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit2Event -= OnSubmit2;
            UISystem.CancelEvent -= OnCancel;

            // restore
            EventSystem.current.sendNavigationEvents = sendNavigationEventsCache;
        }

        public void SetupAction(Func<bool> mainPlayerDoFunc, Func<bool> partnerDoFunc, Action cancelAction)
        {
            this.mainPlayerDoFunc = mainPlayerDoFunc;
            this.partnerDoFunc = partnerDoFunc;
            this.cancelAction = cancelAction;
        }

        public void Open(string title, string des, Sprite icon,int count)
        {
            // Buttons left over from earlier screens are cleared first. Both main-confirm buttons
            // then go to OnSubmit, and codyConfirm goes to OnSubmit2, the partner action.
            PublicButtonController.Instance().ClearPublicButtons();
            PublicButtonController.Instance().AddAnlingMainConfirmListener(OnSubmit, true);
            PublicButtonController.Instance().AddCodyConfirmListener(OnSubmit2, true);
            PublicButtonController.Instance().AddCodyMainConfirmListener(OnSubmit, true);
            PublicButtonController.Instance().AddCancelListener(OnCancel, true);
            
            titleText.text = title;
            desText.text = des;
            outputImg.sprite = icon;
            outputCountText.text = $"+{count}";

            

            var partner = CharacterService.GetPartnerPlayer();
            // With an Anling main player, the partner button appears only when a partner exists
            // and is not an IPartnerAnling. In every other case, only codyMainConfirm is shown.
            if (WorldService.GetMainPlayerType() == MemberType.Anling)
            {
                if (partner != null && !(partner is IPartnerAnling))
                {
                    PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.codyConfirm); 
                }
                else
                {
                    PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyConfirm);
                }
                
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.anlingMainConfirm);
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyMainConfirm);
            }
            else
            {
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyConfirm);
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.anlingMainConfirm);
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.codyMainConfirm);
            }
            
            // Activating the object last runs OnEnable after the texts and buttons are set, which
            // subscribes to the UISystem events and turns off navigation.
            gameObject.SetActive(true);

        }

        public void Close()
        {
            gameObject.SetActive(false);

            
        }

        public void OnSubmit()
        {
            if (mainPlayerDoFunc.Invoke())
            {
                Close();
            }
        }

        public void OnSubmit2()
        {
            if (partnerDoFunc.Invoke())
            {
                Close();
            }
        }

        public void OnCancel()
        {
            // Cancel clears the public buttons itself. A successful submit only closes the panel
            // and leaves the buttons in place.
            PublicButtonController.Instance().ClearPublicButtons();
            
            // cancelAction is optional, unlike the submit functions.
            cancelAction?.Invoke();
            Close();
        }
    }
}
