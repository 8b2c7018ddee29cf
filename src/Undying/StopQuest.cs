/*
 * Stops the quest with the given id through the storyline service and succeeds on the same tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;

namespace Undying
{
    public class StopQuest : Action
    {
        public string questId;
        public override TaskStatus OnUpdate()
        {
            StorylineService.StopQuest(questId);

            
            return TaskStatus.Success;
        }
    }
}
