/*
 * Keeps a UI Image's sprite in step with the input device by asking PlatformInputService for the
 * serialized button's sprite. The sprite is set on enable, on start and on every device switch;
 * Start registers the listener and OnDestroy removes it.
 */
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class ActionImageAdapter: MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField] private ButtonDefine _buttonType;

        private Image _image;

        private void Awake()
        {
            // Awake runs before OnEnable, so _image is set by the time SetImage first runs.
            _image = this.GetComponent<Image>();
        }

        private void Start()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        private void OnEnable()
        {
            this.SetImage();
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            SetImage();
        }

        private void SetImage()
        {
            _image.sprite = PlatformInputService.GetButtonSprite(_buttonType);
        }
    }
}
