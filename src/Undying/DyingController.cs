/*
 * Drives a character's dying display: EnterDying and ExitDying set the Dying flag and show or hide
 * the root, while the two update methods fill the countdown and rescue bars.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// The dying display of a character: shown while dying, with the time left before death and
    /// the progress of a rescue.
    /// </summary>
    public class DyingController : MonoBehaviour
    {
        [SerializeField]
        private GameObject dyingRoot;

        [SerializeField]
        private Image dyingProgressImage;

        [SerializeField]
        private Image rescueProgressImage;

        public bool Dying { get; private set; }

        public void EnterDying()
        {
            Dying = true;
            SetShown(true);
            // Clears the rescue bar on every entry, so progress from an earlier rescue does not
            // carry over.
            UpdateRescueProgress(0f);
        }

        public void ExitDying()
        {
            Dying = false;
            SetShown(false);
        }

        public void UpdateDyingProgress(float progress)
        {
            if (dyingProgressImage != null)
            {
                // Clamp01 keeps fillAmount within 0 to 1; for example, 1.4 fills the bar
                // completely and -0.2 empties it.
                dyingProgressImage.fillAmount = Mathf.Clamp01(progress);
            }
        }

        public void UpdateRescueProgress(float progress)
        {
            if (rescueProgressImage != null)
            {
                rescueProgressImage.fillAmount = Mathf.Clamp01(progress);
            }
        }

        private void SetShown(bool shown)
        {
            // A missing reference means that part of the display is skipped, not an exception.
            if (dyingRoot != null)
            {
                dyingRoot.SetActive(shown);
            }
        }
    }
}
