/*
 * Copies a power source asset's CanProvidePower into a shared bool, then succeeds when it is true
 * and fails when false.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using BehaviorDesigner.Runtime;
using Undying.Actor;

public class CheckPowerSourceHavePower : Conditional
{
    public PowerSourceAsset powerSource;
    public SharedBool result;

    public override TaskStatus OnUpdate()
    {
        result.Value = powerSource.CanProvidePower;
        if (!result.Value)
        {
            return TaskStatus.Failure;
        }

        return TaskStatus.Success;
    }
}
