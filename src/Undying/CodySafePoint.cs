using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A place in a level where Cody can safely appear after he has left the team.
    /// </summary>
    public class CodySafePoint : MonoBehaviour
    {
        public Vector3 Position => transform.position;
    }
}
