using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Marks a lock that cannot be opened bare-handed: opening it always costs the items.
    /// </summary>
    public class CantFreeHandOpenTag : MonoBehaviour
    {
    }
}
