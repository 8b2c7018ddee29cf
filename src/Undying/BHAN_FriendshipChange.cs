/*
 * Action that either shifts a named NPC's friendship by a delta or, when toWar is set, drops the
 * relationship straight to NpcRelationshipV2.Over.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Undying/NPC")]
    public class BHAN_FriendshipChange : BHAN_Base
    {
        /// <summary>
        /// 是否直接设置为开战
        /// </summary>
        public bool toWar = true;

        [Header("需确保NPC在场")]
        public string _npcId;
        public float delta;
        public override TaskStatus OnUpdate()
        {
            // An empty id is treated as a configuration error and fails the task.
            if (string.IsNullOrEmpty(_npcId))
            {
                Debug.LogError("[AddFriendship] npcId is null!");
                return TaskStatus.Failure;
            }
            var npcData = NPCSystem.instance.GetNPC_RTDData(_npcId);
            var npcProxy = NPCSystem.instance.GetNpcSystemProxy(_npcId);
            // An NPC with no proxy is logged, but the task still reports Success, so the tree
            // continues past it.
            if (npcProxy == null)
            {
                Debug.LogError("[AddFriendship] npc doesnt exeists " + _npcId);
                return TaskStatus.Success;
            }

            if (!toWar)
            {
                // delta is a float, and the int cast truncates it toward zero: 2.9 becomes 2 and
                // -2.9 becomes -2.
                NPCService.NpcFriendshipChange(_npcId, (int)delta);
            }
            else
            {
                NPCService.SetNpcFriendshipToLv(_npcId, NpcRelationshipV2.Over);
            }

            return TaskStatus.Success;
        }
    }
}
