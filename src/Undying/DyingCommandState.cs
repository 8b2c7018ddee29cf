/*
 * Empty state behaviour with no logic of its own beyond the base class.
 */
using UnityEngine;

namespace Undying
{
    public class DyingCommandState : StateMachineStateBehaviour
    {

    }
}
