/*
 * A behavior tree task that copies _isTalkBannedManually onto the NPC's isTalkBannedManually field
 * and always reports success; the value stays on the NPC after the task finishes.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    /// <summary>
    /// 设置NPC手动禁止对话的标记
    /// </summary>
    [TaskCategory("AI")]
    public class BHCN_SetTalkBannedManually : BHAN_Base
    {
        /// <summary>
        ///  是否手动禁止对话
        /// </summary>
        public bool _isTalkBannedManually;
        
        public override TaskStatus OnUpdate()
        {
            user.isTalkBannedManually = _isTalkBannedManually;
            return TaskStatus.Success;
        }
    }
}
