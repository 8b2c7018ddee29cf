/*
 * Shows a short text tip that hides itself after AutoHideTime seconds of unscaled time. Tips
 * arrive through UIService delegates or a StringEvent. Show enables the canvas, resets the text to
 * white, restarts the countdown and moves the tip to the end of the GameUI tip canvas. Update
 * counts down and hides a showing tip once the countdown reaches 0 or less. SetTextColorRed has to
 * come after Show, because Show resets the color to white.
 */
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class HUD_Tip : HUDBase
    {
        public static HUD_Tip Instance;

        [SerializeField]
        private Text tipText;
        [SerializeField]
        private GameObject tipRoot;
        [SerializeField]
        private StringEvent hudTipCommand;
        public float AutoHideTime = 2;
        /// <summary>
        /// A value of -1 means no countdown is running. Update treats any value of 0 or less as
        /// expired.
        /// </summary>
        private float countdown = -1;
        private bool isShowing;

        private void Awake()
        {
            Instance = this;
            RegistServiceImpl();
            // The handler is registered in Awake and removed in OnDestroy, so the event keeps no
            // handler for a destroyed tip.
            hudTipCommand.Register(OnHudTipCommand);
            tipRoot.SetActive(false);
        }

        private void OnDestroy()
        {
            hudTipCommand.Unregister(OnHudTipCommand);
        }

        private void RegistServiceImpl()
        {
            UIService.ShowHudTipImpl = Show;
            UIService.HideHudTipImpl = Hide;
            UIService.SetHupTipTextRedImpl = SetTextColorRed;
        }

        private void OnHudTipCommand(string tip)
        {
            Show(tip);
        }

        private void Update()
        {
            // With AutoHideTime 2, frames subtract unscaled time for about 2 s. The first Update
            // after the countdown drops to 0 or below deactivates the tip.
            if (countdown > 0)
            {
                countdown -= Time.unscaledDeltaTime;
                return;
            }

            if (isShowing)
            {
                tipRoot.SetActive(false);
                isShowing = false;
            }
        }

        public void Show(string tip)
        {
            if (!transform.GetComponent<Canvas>().enabled)
            {
                transform.GetComponent<Canvas>().enabled = true;
            }

            tipText.text = tip;
            tipText.color = Color.white;
            countdown = AutoHideTime;
            tipRoot.SetActive(true);
            isShowing = true;
            // The tip is reparented on every Show, and SetAsLastSibling puts it last under the tip
            // canvas so it draws over its siblings.
            transform.SetParent(GameUI.Instance.TipCanvas.transform);
            transform.SetAsLastSibling();
        }

        public void SetTextColorRed()
        {
            tipText.color = Color.red;
        }

        public void Hide()
        {
            if (isShowing)
            {
                tipRoot.SetActive(false);
                isShowing = false;
                // The countdown is zeroed so Update's decrement branch stays idle until the next
                // Show.
                countdown = 0;
            }
        }
    }
}
