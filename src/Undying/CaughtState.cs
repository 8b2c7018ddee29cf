/*
 * Declares a state-machine state with no behaviour beyond its base class.
 */
namespace Undying
{
    public class CaughtState : StateMachineStateBehaviour
    {
    }
}
