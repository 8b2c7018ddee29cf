/*
 * Empty component with no fields or behavior of its own.
 */
using UnityEngine;

namespace Undying
{
    public class DontSelectThis : MonoBehaviour
    {
    }
}
