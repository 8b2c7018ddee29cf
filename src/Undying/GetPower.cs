/*
 * Reads into a shared bool whether a lab power object has power. Failure means the shared object
 * is unset or lacks a LabPowerBehaviour; Success comes whether power is on or off.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;


namespace Undying
{
    [TaskCategory("Undying/Actor")]
    public class GetPower : Action
    {
        [SerializeField]
        private SharedGameObject powerObj;
        [SerializeField]
        private SharedBool result;

        public override TaskStatus OnUpdate()
        {
            if(powerObj.Value != null && powerObj.Value.TryGetComponent<LabPowerBehaviour>(out var power))
            {
                this.result.Value = power.HasPower;
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
