/*
 * Action that checks up to four facts about one NPC: alive, friendly, HP at or below a fraction,
 * and current scene. It succeeds only if every enabled check holds. It prefers a controller on its
 * own GameObject, then one fetched by _npcId, and falls back to the saved NPC record when neither
 * exists. Each check stores its result in its own slot of taskStatus, and CheckTaskStatus requires
 * every slot to be true.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Undying.Service;
using Undying;

namespace Undying
{
    public class BHCN_CheckNPC : BHAN_Base
    {
        [SerializeField] private string _npcId;
        [SerializeField] private bool _CheckNpcAlive;
        [SerializeField] private bool _CheckNpcFriendly;
        [SerializeField] private bool _CheckNpcHPLower;
        [SerializeField] private bool _CheckNpcLocation;
        [SerializeField] private string _SceneId;
        [SerializeField] private float _percent;
        NPCController controller;
        /// <summary>
        /// 0:Alive
        /// 1:Friendly
        /// 2:HPLower
        /// 3:Location
        /// </summary>
        bool[] taskStatus = { true, true, true, true };

        public override void OnAwake()
        {
            controller = this.GetComponent<NPCController>();
        }

        public override TaskStatus OnUpdate()
        {
            if (controller == null)
            {
                // Tried again every tick while the controller is null, so an NPC that appears
                // later is picked up.
                controller = NPCSystem.instance.GetNPCController(_npcId);
            }
            // With no controller, the proxy's save record is used; ?. yields null if there is no
            // proxy.
            var actor = controller == null
                ? NPCSystem.instance.GetNpcSystemProxy(_npcId)?._npcSave : controller.Actor;

            if (actor != null)
            {
                if (_CheckNpcAlive)
                {
                    // KO counts as not alive, the same as Death.
                    if (actor._npcState != NPCState.KO && actor._npcState != NPCState.Death)
                        taskStatus[0] = true;
                    else
                        taskStatus[0] = false;
                }

                if (_CheckNpcFriendly)
                {
                    if (!NPCService.GetNpcIsAgainstPlayer(actor._friendshipLv))
                        taskStatus[1] = true;
                    else
                        taskStatus[1] = false;
                }

                if (_CheckNpcHPLower)
                {
                    // The HP check needs a controller, because the saved record alone cannot
                    // answer it, so the task fails here.
                    if (controller == null)
                    {
                        return TaskStatus.Failure;
                    }
                    // Example: max HP 200 and _percent 0.25 give a threshold of 50; Hp 50 passes
                    // and Hp 51 does not.
                    if (controller.Hp <= controller.GetMaxHP() * _percent)
                        taskStatus[2] = true;
                    else
                        taskStatus[2] = false;
                }

                if (_CheckNpcLocation)
                {
                    if (global::NpcWorldManager.GetNpcCurrentSceneId(_npcId) == _SceneId)
                        taskStatus[3] = true;
                    else
                        taskStatus[3] = false;
                }
            }
            else
            {
                UnityEngine.Debug.LogError("[BHCN_CheckNPC] can not find npc proxcy :" + _npcId);
                // A missing NPC fails only when some check is enabled; with all four checks off it
                // falls through to CheckTaskStatus.
                if (_CheckNpcAlive || _CheckNpcFriendly || _CheckNpcHPLower || _CheckNpcLocation)
                    return TaskStatus.Failure;
            }

            if (!CheckTaskStatus())
                return TaskStatus.Failure;

            return TaskStatus.Success;
        }

        /// <summary>
        /// Slots of disabled checks are never written, so they keep their last value, which starts
        /// as true.
        /// </summary>
        private bool CheckTaskStatus()
        {
            for (int i = 0; i < taskStatus.Length; i++)
            {
                if (taskStatus[i] == false)
                    return false;
            }
            return true;
        }
    }
}
