/*
 * Asks the assigned rest system to leave the dream scene, then succeeds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Undying;

[TaskCategory("Undying/Dream")]
public class ExitDream : Action
{
    [SerializeField] RestSystem restSystem;
    public override TaskStatus OnUpdate()
    {
       restSystem.ExitDreamScene();

       return TaskStatus.Success;
    }
}
