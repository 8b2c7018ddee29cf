/*
 * Action that marks the NPC with a given id as a bad guy or not. It retries every tick until the
 * NPC system has a proxy for that id.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace Undying
{
    public class BHAN_ChangeNpcBadGuyState : BHA_Base
    {
        [SerializeField] bool becomeBadGuy = true;
        [SerializeField] private string npcId;

        public override void OnStart()
        {

        }

        public override TaskStatus OnUpdate()
        {
            var proxy = NPCSystem.instance.GetNpcSystemProxy(npcId);
            if (proxy != null)
            {
                Debug.LogFormat("{0} become {1} BagGuy", npcId, becomeBadGuy.ToString());
                // The flag is written into the proxy's _npcSave record, not onto a scene
                // controller.
                proxy._npcSave._isBadGuy = becomeBadGuy;
                return TaskStatus.Success;
            }

            // While there is no proxy, the task stays Running so the write is tried again next
            // tick.
            return TaskStatus.Running;
        }

    }
}
