/*
 * Shows fill progress as a light bulb. The mask image covers the unfilled part, and reaching full
 * progress swaps the mask for the bulb animation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UILightBulb : MonoBehaviour
    {
        public enum State
        {
            Normal,
            Full
        }

        [SerializeField]
        private UIFrameAnimation backgroundAnimation;
        [SerializeField]
        private UIFrameAnimation lightBulbAnimation;

        [SerializeField]
        private Image maskImg;
        [SerializeField]
        private GameObject mask;

        private State _currentState;

        public void SetProgress(float value)
        {
            // For example, a value of 0.3 gives a fillAmount of 0.7, while a value of 1 or more
            // gives 0 or below and selects Full.
            maskImg.fillAmount = 1 - value;
            SetState(value >= 1f ? State.Full : State.Normal);
        }

        /// <summary>
        /// Undoes the current state first, where Normal hides the mask and Full stops the
        /// animation, and then sets up the new one, so calling it with the same state runs both
        /// steps again.
        /// </summary>
        public void SetState(State state)
        {
            switch(_currentState)
            {
                case State.Normal:
                    {
                        mask.SetActive(false);
                    }
                    break;
                case State.Full:
                    {
                        lightBulbAnimation.Stop();
                    }
                    break;
            }

            _currentState = state;

            switch(_currentState)
            {
                case State.Normal:
                    {
                        mask.SetActive(true);
                    }
                    break;
                case State.Full:
                    {
                        lightBulbAnimation.Play();
                    }
                    break;
            }
        }
    }
}
