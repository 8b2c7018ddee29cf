using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// The water surface of the level: drifting things float at its height.
    /// </summary>
    public class WaterPlane : MonoBehaviour
    {
        public static float WaterPlaneY { get; private set; }

        private void OnEnable()
        {
            WaterPlaneY = transform.position.y;
        }
    }
}
