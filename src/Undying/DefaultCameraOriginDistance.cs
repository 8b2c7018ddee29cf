using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The camera distance a virtual camera returns to, set on the camera itself.
    /// </summary>
    public class DefaultCameraOriginDistance : MonoBehaviour
    {
        [SerializeField] private float originDistance = 10f;

        public float OriginDistance => originDistance;
    }
}
