/*
 * Succeeds only while the weather service reports rain in the current level.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;

public class CheckIsRaining : Action
{
    public override TaskStatus OnUpdate()
    {
        if (!WeatherService.CheckCurrentLevelIsRaining())
            return TaskStatus.Failure;
        return TaskStatus.Success;
    }
}
