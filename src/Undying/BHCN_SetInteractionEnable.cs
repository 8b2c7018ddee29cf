/*
 * A behavior tree task that sets whether the NPC can be interacted with. If NPCService judges the
 * NPC's friendship level to be against the player, it forces false and ignores
 * _interactionEnableFlag. Both paths report success.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 设置NPC是否可交互
    /// </summary>
    [TaskCategory("AI")]
    public class BHCN_SetInteractionEnable : BHAN_Base
    {
        /// <summary>
        /// 是否可交互
        /// </summary>
        public bool _interactionEnableFlag;
        
        public override TaskStatus OnUpdate()
        {
            if (NPCService.GetNpcIsAgainstPlayer(user.NpcSave._friendshipLv))
            {
                user.SetInteractable(false);
                return TaskStatus.Success;
            }
                
            user.SetInteractable(_interactionEnableFlag);
            return TaskStatus.Success;
        }
    }
}
