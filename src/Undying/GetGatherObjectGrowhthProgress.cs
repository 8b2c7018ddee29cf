/*
 * Action that resolves a GatherObjectBehaviour once on awake, taking it from the target object if
 * one is given and from its own object otherwise. On each update it stores that object's growth
 * progress in a shared float.
 */
namespace Undying
{
    using BehaviorDesigner.Runtime.Tasks;
    using BehaviorDesigner.Runtime;

    [TaskCategory("Undying/GatherObject")]
    public class GetGatherObjectGrowhthProgress : Action
    {
        public SharedGameObject targetGatherObject;
        public SharedFloat storeResult;

        private GatherObjectBehaviour _gatherObject;

        /// <summary>
        /// Get the reference of GatherObjectBehaviour
        /// </summary>
        public override void OnAwake()
        {
            // The target is read only here, so changing targetGatherObject after awake does not
            // change which object is queried.
            if (targetGatherObject.Value != null)
            {
                _gatherObject = targetGatherObject.Value.GetComponent<GatherObjectBehaviour>();
            }
            else
            {
                _gatherObject = GetComponent<GatherObjectBehaviour>();
            }
        }

        /// <summary>
        /// Yield the growth process of gather object
        /// </summary>
        /// <returns>The result of execution</returns>
        public override TaskStatus OnUpdate()
        {
            // When no behaviour was found, the task fails and leaves storeResult untouched.
            if (_gatherObject == null)
            {
                return TaskStatus.Failure;
            }
            storeResult.Value = _gatherObject.GetGrowthProgress();
            return TaskStatus.Success;
        }
    }
}
