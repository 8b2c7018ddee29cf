/*
 * Every LateUpdate, reapplies the stored local position and Euler rotation, overriding any changes
 * made earlier in the frame.
 */
using UnityEngine;

namespace Undying
{
    public class SetTransformLateUpdate : MonoBehaviour
    {
        private void LateUpdate()
        {
            transform.localPosition = Position;
            transform.localEulerAngles = Rotation;
        }

        public Vector3 Position { get; set; }
        public Vector3 Rotation { get; set; }
    }
}
