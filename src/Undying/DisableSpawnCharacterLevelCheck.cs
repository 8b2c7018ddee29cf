/*
 * Empty component with no fields or methods of its own.
 */
using UnityEngine;

namespace Undying
{
    public class DisableSpawnCharacterLevelCheck : MonoBehaviour
    {
    }
}
