using UnityEngine;

namespace SF
{
    /// <summary>
    /// A path placed in the scene that an enemy mark hands to the enemy it spawns.
    /// </summary>
    public class SPath : MonoBehaviour
    {
    }
}
