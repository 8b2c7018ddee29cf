/*
 * An empty component with no fields or methods; all it adds to a GameObject is its presence.
 */
using UnityEngine;

namespace Undying
{
    public class DisableManualUpdateMode : MonoBehaviour
    {
    }
}
