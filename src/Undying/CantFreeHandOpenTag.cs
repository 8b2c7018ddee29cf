using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Marker component: a lock that carries it cannot be opened free-handed, and opening it
    /// always costs the items.
    /// </summary>
    public class CantFreeHandOpenTag : MonoBehaviour
    {
    }
}
