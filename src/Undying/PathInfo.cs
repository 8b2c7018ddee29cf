using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    /// <summary>
    /// A character's current navigation path: where it was asked to go, the path found and its
    /// corners. The path may end short of the destination when that is off the nav mesh.
    /// </summary>
    public class PathInfo
    {
        public Vector3 Destination;
        public NavMeshPath Path;
        public Vector3[] Corners;
        public int CornerCount;

        /// <summary>
        /// The last corner of the path, or the destination while no corner has been found.
        /// </summary>
        public Vector3 PathEndPos => CornerCount > 0 ? Corners[CornerCount - 1] : Destination;
    }
}
