/*
 * Wraps a behavior tree in a performance object and queues it with the performance system when one
 * exists. It can optionally wait for the performance to complete.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using Undying.GameCharacter.Performance;
using UnityEngine;
using UnityEngine.Playables;

[TaskCategory("Undying/Performance")]
public class EnqueuePerformance : Action
{
    [SerializeField] BehaviorTree behaviorTree;
    [SerializeField] bool wait = true;
    BehaviourTreePerformance _behaviourTreePerformance;

    public override void OnStart()
    {
        _behaviourTreePerformance = new BehaviourTreePerformance(behaviorTree);
        if (PerformanceSystem.Instance != null)
        {
            PerformanceSystem.Instance.AddPerformanceToQueue(_behaviourTreePerformance);
        }

        base.OnStart();
    }

    public override TaskStatus OnUpdate()
    {
        if (wait)
        {
            // With wait set, the task runs until the wrapped performance reports completion;
            // otherwise it succeeds right after queuing.
            if (_behaviourTreePerformance.Completed)
                return TaskStatus.Success;
            else
                return TaskStatus.Running;
        }

        return TaskStatus.Success;
    }
}
