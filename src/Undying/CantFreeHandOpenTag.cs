using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Marks a lock that can't be opened bare-handed, even by a player who can't use tools.
    /// </summary>
    public class CantFreeHandOpenTag : MonoBehaviour
    {
    }
}
