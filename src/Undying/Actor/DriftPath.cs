using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A path a drifting item floats along, from this object to its end point.
    /// </summary>
    public class DriftPath : MonoBehaviour
    {
        [SerializeField] private string pathId;
        [SerializeField] private Transform endPoint;

        public string PathId => string.IsNullOrEmpty(pathId) ? name : pathId;

        public Vector3 StartPos => transform.position;

        public Vector3 EndPos => endPoint != null ? endPoint.position : transform.position;
    }
}
