using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Marker component: an item or storage spot that carries it is left out of the level's
    /// resource information.
    /// </summary>
    public class NotIncludedInResourceInfoTag : MonoBehaviour
    {
    }
}
