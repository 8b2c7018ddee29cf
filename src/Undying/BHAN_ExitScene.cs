/*
 * Action that makes its own NPC leave the current scene through the scene proxy found by the NPC's
 * id, and succeeds in the same tick.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHAN_ExitScene : BHAN_Base
    {
        public override TaskStatus OnUpdate()
        {
            NPCSystemCore.NPCSceneProxy npcSceneProxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(user.NpcId);
            npcSceneProxy.ExitScene(true);
            return TaskStatus.Success;
        }
    }
}
