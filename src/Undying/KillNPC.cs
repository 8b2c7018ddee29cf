/*
 * Action that gets the Enemy component on the given object, casts its character to NPCController
 * and calls Kill on it.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class KillNPC : Action
    {
        public SharedGameObject npc;
        
        public override TaskStatus OnUpdate()
        {
            var enemy = npc.Value.GetComponent<Enemy>();
            var npcController = enemy.thisCharacter as NPCController;
            npcController.Kill();
            return base.OnUpdate();
        }
    }
}
