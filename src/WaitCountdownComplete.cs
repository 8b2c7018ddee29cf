/*
 * Stays Running until a CountdownComplete event arrives whose first argument equals key, then
 * succeeds; the handler is registered in OnStart and removed in OnEnd.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;

public class WaitCountdownComplete : Conditional
{
    public string key;

    bool _completed = false;

    public override void OnStart()
    {
        // Cleared on each start so a completion from an earlier run does not carry over.
        _completed = false;

        EventService.Register("CountdownComplete", OnCountdownCompleteEvent);
    }

    public override TaskStatus OnUpdate()
    {
        if (!_completed)
        {
            return TaskStatus.Running;
        }

        return TaskStatus.Success;
    }

    public override void OnEnd()
    {
        EventService.UnRegister("CountdownComplete", OnCountdownCompleteEvent);
    }

    void OnCountdownCompleteEvent(object[] args)
    {
        if (args[0] as string == key)
        {
            _completed = true;
        }
    }
}
