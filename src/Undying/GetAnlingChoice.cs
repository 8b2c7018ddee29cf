/*
 * Copies from the story-mode game world whether a choice has been made and which one, into shared
 * variables; every path succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    public class GetAnlingChoice: Action
    {
        public SharedBool hasChosen;
        public SharedAnlingChoiceType choiceType;
        
        public override TaskStatus OnUpdate()
        {
            // The cast gives null for any other world type. In that case hasChosen becomes false
            // and choiceType keeps whatever value it had before.
            var world = Undying.World.GameWorldBase.Instance as Undying.World.StoryModeGameWorld;
            if(world != null)
            {
                this.hasChosen.SetValue(world.hasChosen);
                this.choiceType.Value = world.choiceType;
            }
            else
            {
                this.hasChosen.Value = false;
            }

            return TaskStatus.Success;
        }
    }
}
