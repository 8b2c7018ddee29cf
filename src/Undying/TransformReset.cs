/*
 * Saves the local position and rotation in Record and restores them in Reset. The values are
 * serialized, so they persist with the scene or prefab.
 */
using UnityEngine;

namespace Undying
{
    public class TransformReset : MonoBehaviour
    {
        [SerializeField] private Vector3 recordPosition;
        [SerializeField] private Quaternion recordRotation;

        public void Record()
        {
            recordPosition = this.transform.localPosition;
            recordRotation = this.transform.localRotation;
        }

        /// <summary>
        /// Unity also calls a method named Reset in the editor when the component is added or reset
        /// from its menu.
        /// </summary>
        public void Reset()
        {
            this.transform.localPosition = recordPosition;
            this.transform.localRotation = recordRotation;
        }
    }
}
