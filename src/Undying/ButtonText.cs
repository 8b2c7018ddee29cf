/*
 * Shows the label of the serialized button for the current input device in a Text, and refreshes
 * it on every device switch. It refreshes and registers on enable and unregisters on disable, so
 * only enabled instances listen.
 */
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class ButtonText : MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField]
        private Text text;
        [SerializeField]
        private ButtonDefine button;

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            // The passed model is ignored; the text comes from PlatformInputService.
            text.text = PlatformInputService.GetButtonText(button);
        }

        private void OnEnable()
        {
            this.OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDisable()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }
    }
}
