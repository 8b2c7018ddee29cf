/*
 * Action that turns an NPC's death protection on or off. It stays Running until the scene context,
 * the NPC's scene proxy and its controller all exist.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace Undying
{
    public class BHAN_NPCGodMode : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField] bool enableGodMode;
        [SerializeField] string _npcId;
        public override TaskStatus OnUpdate()
        {
            var ctx = NPCSystem.instance.GetNPCSystemSceneContext();
            if (ctx == null)
            {
                return TaskStatus.Running;
            }
            var proxy = ctx.GetNPCSceneProxy(_npcId);
            if (proxy != null)
            {
                NPCController npc = proxy._controller;
                // Unity's bool test on an object is false for a destroyed object as well as for
                // null, so a torn-down NPC keeps the task waiting.
                if (npc)
                {
                    npc.DeathProtection(enableGodMode);
                    return TaskStatus.Success;
                }
            }

            return TaskStatus.Running;
        }
    }
}
