/*
 * Conditional that compares the distance between two game objects with a shared threshold. In
 * greater mode it succeeds when the distance is above the threshold, otherwise when it is below,
 * and it fails in every other case.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;

[TaskCategory("Undying/Utils")]
public class CheckDistance : Conditional
{
    public SharedGameObject object1;
    public SharedGameObject object2;

    public bool greater;
    public SharedFloat distance;

    public override void OnStart()
    {
        if (object1.Value == null)
        {
            // An empty first object falls back to the game object that owns this task.
            object1.Value = gameObject;
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (greater)
        {
            if (Vector3.Distance(object1.Value.transform.position, object2.Value.transform.position) >
                distance.Value)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }

        // The comparisons are strict, so a distance exactly equal to the threshold fails in both
        // modes, for example 5 against 5.
        if (Vector3.Distance(object1.Value.transform.position, object2.Value.transform.position) <
            distance.Value)
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}
