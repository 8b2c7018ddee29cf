/*
 * Shows the controller layout panel that matches the active input device and switches panels live
 * while the page is enabled. The page registers as a device-change listener in OnEnable and
 * unregisters in OnDisable. Covering the page deactivates its object, so it also stops updates.
 */
using DG.Tweening;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class ControllerBindingPage : MiniUI.UIPage, IInputDeviceChangeListener
    {
        [SerializeField] private GameObject psPanel;
        [SerializeField] private GameObject xboxPanel;
        [SerializeField] private GameObject switchPanel;
        [SerializeField] private Animator _animator;

        private void OnEnable()
        {
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDisable()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        public override void OnInit()
        {

        }

        public override void OnOpen()
        {
            // The panel is chosen from the current device on open, since change events only report
            // later switches.
            ShowCurrentControllerPanel(InputService.CurrentInputDevice);

            _animator?.Play("open");
        }

        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }

        public override void OnCancelButton()
        {
            Close();
        }

        public override void OnCorvered()
        {
            gameObject.SetActive(false);
        }

        public override void OnUnCorvered()
        {
            gameObject.SetActive(true);
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            ShowCurrentControllerPanel(deviceModel);
        }

        /// <summary>
        /// One panel is shown for PS, for either Xbox model or for Switch; any other device model
        /// leaves the panels as they were.
        /// </summary>
        private void ShowCurrentControllerPanel(InputDeviceModel deviceModel)
        {
            switch (deviceModel)
            {
                case InputDeviceModel.PS:
                    psPanel.SetActive(true);
                    xboxPanel.SetActive(false);
                    switchPanel.SetActive(false);
                    break;
                case InputDeviceModel.XBOX_360:
                case InputDeviceModel.XBOX_ONE:
                    psPanel.SetActive(false);
                    xboxPanel.SetActive(true);
                    switchPanel.SetActive(false);
                    break;
                case InputDeviceModel.SWITCH:
                    psPanel.SetActive(false);
                    xboxPanel.SetActive(false);
                    switchPanel.SetActive(true);
                    break;
            }
        }
    }
}
