/*
 * An empty MonoBehaviour with no members, so attaching it adds no behavior.
 */
using UnityEngine;

namespace Undying
{
    public class TempSearchTargetUser : MonoBehaviour
    {
    }
}
