/*
 * Shows at most one of two inspector-assigned models, a paper bag or junk, according to a
 * StorageSpotModelType. SetModelType stores the type and refreshes: both models are deactivated
 * first, then only the one matching the type is activated. Any other enum value leaves both
 * hidden, and unassigned references are skipped.
 */
using UnityEngine;

namespace Undying
{
    public class StorageSpotModel : MonoBehaviour
    {
        #region ModelType

        [SerializeField]
        private GameObject paperBag;

        [SerializeField]
        private GameObject junk;

        /// <summary>
        /// The serialized value is not applied on load; models change only when SetModelType runs.
        /// </summary>
        [SerializeField]
        StorageSpotModelType modelType;

        public StorageSpotModelType ModelType => modelType;

        public void SetModelType(StorageSpotModelType type)
        {
            modelType = type;
            RefreshModel();
        }

        private void RefreshModel()
        {
            // Hides both models first so that switching types never leaves two visible.
            if (paperBag != null)
            {
                paperBag.SetActive(false);
            }

            if (junk != null)
            {
                junk.SetActive(false);
            }

            switch (modelType)
            {
                case StorageSpotModelType.PaperBag:
                    if (paperBag != null)
                    {
                        paperBag.SetActive(true);
                    }
                    break;
                case StorageSpotModelType.Junk:
                    if (junk != null)
                    {
                        junk.SetActive(true);
                    }
                    break;
            }
        }

        #endregion
    }
}
