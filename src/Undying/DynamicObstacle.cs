using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    /// <summary>
    /// Makes its object block navigation while it is enabled: it switches the object's navmesh
    /// obstacle on and off with itself.
    /// </summary>
    public class DynamicObstacle : MonoBehaviour
    {
        private void OnEnable()
        {
            SetObstacleEnabled(true);
        }

        private void OnDisable()
        {
            SetObstacleEnabled(false);
        }

        private void SetObstacleEnabled(bool value)
        {
            if (TryGetComponent<NavMeshObstacle>(out var obstacle))
            {
                obstacle.enabled = value;
            }
        }
    }
}
