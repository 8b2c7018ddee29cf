/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Undying
{
    public class AttackCommandState : MonoBehaviour
    {
    }
}
