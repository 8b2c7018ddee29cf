/*
 * Copies a plant's grow progress into a shared float each tick. The plant is the serialized one
 * or, if none is set at awake, the component on the same GameObject. With neither, the task fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying.Plants;

namespace Undying
{
    [TaskCategory("Undying/Plant")]
    public class GetPlantProgress : Action
    {
        [SerializeField]
        private Plant _plant;

        public SharedFloat store;

        public override void OnAwake()
        {
            if(this._plant == null)
            {
                this._plant = this.GetComponent<Plant>();
            }
        }

        public override TaskStatus OnUpdate()
        {
            if(this._plant == null)
            {
                return TaskStatus.Failure;
            }

            this.store.Value = this._plant.GrowProgress;
            return TaskStatus.Success;
        }
    }
}
