/*
 * Resolves the head and red-eye transforms of a character rig, preferring serialized references
 * and otherwise searching child paths.
 */
using UnityEngine;
namespace Undying
{
    public class CommonBoneReference : MonoBehaviour
    {
        [SerializeField]
        private Transform head;
        [SerializeField]
        private Transform redEye;
        public Transform Head
        {
            get
            {
                if (head != null)
                {
                    return head;
                }
                // Transform.Find looks up a path relative to this object and returns null when
                // nothing sits at that exact path.
                return transform.Find("Bip001 Head");
            }
        }
        public Transform RedEye
        {
            get
            {
                if (redEye != null)
                {
                    return redEye;
                }
                return transform.Find("Bip001 Head/VFX_Gameplay_RedEye");
            }
        }
        /// <summary>
        /// Fills whichever references are unset with the same path lookups the getters use, so
        /// later reads skip the search.
        /// </summary>
        private void QuickFind()
        {
            if (head == null)
            {
                head = transform.Find("Bip001 Head");
            }
            if (redEye == null)
            {
                redEye = transform.Find("Bip001 Head/VFX_Gameplay_RedEye");
            }
        }
    }
}
