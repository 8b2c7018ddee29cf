/*
 * Empty base class for mission behavior tree actions.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHMA_Base : Action
    {

    }
}
