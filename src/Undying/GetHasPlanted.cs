/*
 * Conditional that reports through a shared bool whether a plant platform is planted. The platform
 * is the serialized one or, if that is empty at awake, the one on the same GameObject; with
 * neither, the task fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;


namespace Undying
{
    [TaskCategory("Undying/Plant")]
    public class GetHasPlanted : Conditional
    {
        [SerializeField]
        private Undying.Actor.PlantPlatformBehaviour _plantPlatform;
        [SerializeField]
        private SharedBool result;

        public override void OnAwake()
        {
            if(_plantPlatform == null)
            {
                _plantPlatform = this.GetComponent<Undying.Actor.PlantPlatformBehaviour>();   
            }
        }

        public override TaskStatus OnUpdate()
        {
            if(this._plantPlatform == null)
            {
                return TaskStatus.Failure;
            }

            // Success is returned whether the platform is planted or not; only the shared bool
            // tells the two apart.
            this.result.Value = this._plantPlatform.Planted;
            return TaskStatus.Success;
        }
    }
}
