/*
 * Shows a world-space progress bar above this object, driven by a sibling IProgressSource read in
 * Update each frame. A value from 0 to 1 creates the bar on first use and updates it. -2 plays the
 * bar's failure animation before it is destroyed. Any other value, such as the -1 idle value,
 * destroys the bar at once.
 */
using UnityEngine;

namespace Undying.Interaction
{
    public class ProgressIndicator : MonoBehaviour
    {
        [SerializeField] private Vector3 offset = new Vector3(0, 1f, 0);
        private IProgressSource progressSource;
        private ProgressBar360 progressBar;

        private bool Failed { get; set; }

        private void Start()
        {
            progressSource = GetComponent<IProgressSource>();
        }

        private void Update()
        {
            var progress = progressSource.Progress;
            if (progress >= 0 && progress <= 1)
            {
                GetProgressBar().SetProgress(progress);
            }
            else if (progress == -2f)
            {
                ClearProgressBar(true);
            }
            else
            {
                ClearProgressBar(false);
            }
        }

        private ProgressBar360 GetProgressBar()
        {
            if (progressBar == null)
            {
                progressBar = SpawnUtils.CreateTimeProgressBar();
                progressBar.SetTarget(transform, offset, true);
                progressBar.SetProgress(0);
            }

            return progressBar;
        }

        /// <summary>
        /// The field is cleared before destruction, so the next valid progress spawns a fresh bar
        /// through GetProgressBar.
        /// </summary>
        private void ClearProgressBar(bool failed)
        {
            if (progressBar != null)
            {
                var bar = progressBar;
                progressBar = null;

                if (failed)
                {
                    bar.PlayFailedAnimationThenDestroy();
                }
                else
                {
                    Destroy(bar.gameObject);
                }
            }
        }
    }
}
