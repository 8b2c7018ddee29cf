/*
 * Fires the UnityEvent of an assigned container component and succeeds; with no container assigned
 * it fails without calling anything.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.Events;
using Undying;
using UnityEngine;

[TaskCategory("Undying")]
public class CallUnityEvent : Action
{
    [SerializeField] UnityEventContainer unityEventContainer;

    public override TaskStatus OnUpdate()
    {
        if (unityEventContainer != null)
        {
            unityEventContainer.Call();
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}
