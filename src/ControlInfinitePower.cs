/*
 * Sets the home electricity generator's InfinitePower flag to the serialized active value; with no
 * generator in the world it still succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.World;

public class ControlInfinitePower : Action
{
    [SerializeField] bool active;


    public override TaskStatus OnUpdate()
    {
        var generator = GameWorldBase.Instance.HomeElectricityGenerator;

        if (generator == null)
        {
            return TaskStatus.Success;
        }

        generator.InfinitePower = active;
        return TaskStatus.Success;
    }
}
