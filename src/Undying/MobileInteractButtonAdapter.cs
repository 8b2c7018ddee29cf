using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The touch screen's interact buttons: remembers the one held down until the interaction
    /// ends; the last instance to wake becomes Instance.
    /// </summary>
    public class MobileInteractButtonAdapter : MonoBehaviour
    {
        public static MobileInteractButtonAdapter Instance { get; private set; }

        private HoldingButton _pressedButton;

        private void Awake()
        {
            Instance = this;
        }

        public void SetButtonPressed(HoldingButton button)
        {
            _pressedButton = button;
        }
    }
}
