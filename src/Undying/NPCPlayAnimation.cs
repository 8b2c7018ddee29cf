/*
 * Action that halts the NPC's rotation, path finding, direct movement and move-to, then plays a
 * named animator state. It succeeds once that state has played through or has been left after
 * being seen. It fails when no NPCController is found.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Undying/NPC")]
    public class NPCPlayAnimation : Action
    {
        public SharedGameObject targetObject;
        private NPCController npcController;
        /// <summary>
        /// Set once the state has been observed, so leaving the state afterwards counts as
        /// completion rather than as a state still to come.
        /// </summary>
        private bool animationStarted;
        public string animationStateName;
        public override void OnStart()
        {
            animationStarted = false;
            // An empty target is filled with this task's own object, which also writes that object
            // into the shared variable.
            if(targetObject.Value == null)
            {
                targetObject.Value = gameObject;
            }
            if (targetObject.Value != null)
            {
                // Searched in children, so the controller may sit below the target object.
                npcController = targetObject.Value.GetComponentInChildren<NPCController>();
                if (npcController != null)
                {
                    //StopNavigation
                    npcController.Locomotion.StopRotYTo();
                    npcController.Locomotion.StopPathFind();
                    npcController.Locomotion.StopDirectXZ();
                    npcController.Locomotion.StopDirectXZ();
                    npcController.Locomotion.StopMoveTo();
                    npcController.AnimatorProxy.Play(animationStateName);
                }
            }
        }
        public override TaskStatus OnUpdate()
        {
            if (npcController != null)
            {
                // If the state is not yet active the task keeps running; once it has left, the task
                // counts as done at once.
                if(npcController.AnimatorProxy.IsName(animationStateName))
                {
                    animationStarted = true;
                    // A normalized time of 1 marks one full pass of the state; for example, 0.6
                    // keeps the task running and 1.0 succeeds.
                    if (npcController.AnimatorProxy.GetAnimationNormalizedTime() >= 1f)
                    {
                        return TaskStatus.Success;
                    }
                    return TaskStatus.Running;
                }
                else
                {
                    if (!animationStarted)
                    {
                        return TaskStatus.Running;
                    }
                    return TaskStatus.Success;
                }
            }
            
            return TaskStatus.Failure;
        }
    }
}
