/*
 * Game system that runs NPC relationships and delegated tasks. On load it binds its methods to the
 * static NPCService hooks and creates the shared NPCSystem instance that those methods read. While
 * running it sets up global NPCs and scene context at once, but spawns scene NPCs only after the
 * game state passes ENTER. Every sixty ticks it refreshes NPC scene state and advances running
 * delegated tasks by 60. Friendship is stored per NPC save as a level, used as an index into
 * _friendshipSettings, plus experience. Changes carry overflow or underflow across one level and
 * may spread to linked NPCs; OnUnload clears the shared instance again.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using Undying.AI;
using Undying.GameCharacter;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Undying.World;
using Random = UnityEngine.Random;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/NPCUpdateSystem", fileName = "NPCUpdateSystem")]
    public class NPCUpdateSystem : GameSystemBase
    {
        /// <summary>
        /// Indexed by friendship level. Each entry gives the relationship type for that level and
        /// the experience needed to rise from it. The array length sets the highest reachable
        /// level.
        /// </summary>
        [SerializeField] private FriendShipSetting[] _friendshipSettings;

        /// <summary>
        /// Relationship levels at or below this count as hostile to the player; with the default 1,
        /// levels 0 and 1 are hostile.
        /// </summary>
        [SerializeField] private int _lv_IsHostile = 1;
        /// <summary>
        /// Levels at or above this are exempt from friendly fire; with the default 3, that is level
        /// 3 and up.
        /// </summary>
        [SerializeField] private int _lv_IsNoFirendlyFire = 3;
        [SerializeField] private int dayFreq;
        [SerializeField] private float damageDelta;
        [SerializeField] private float hpDelta;
        public NPCSystem NPCSystem => NPCSystem.instance;

        /// <summary>
        /// Debug inputs, namely the NPC id, the target relationship and the experience, read by the
        /// Debug_ methods below.
        /// </summary>
        private string CheckNpcId;
        private NpcRelationshipV2 toRelationShip;
        private int toExp;

        protected override void OnLoad()
        {
            // Routes NPCService's static hooks to this instance, so other systems reach the
            // friendship and status logic without holding a reference to it.
            // SetNpcFriendshipToLvImpl is bound to SetNpcFriendshipToType, and
            // GetNpcFriendshipImpl to GetNpcRelationship.
            NPCService.CheckNpcIsEscapingImpl = CheckNpcIsEscaping;
            NPCService.SetAllDeathNpcQuestStopImpl = SetAllDeathNpcQuestStop;
            NPCService.CheckNpcAliveImpl = CheckNpcAlive;
            NPCService.GetNpcIsAgainstPlayerImpl = GetNpcIsAgainstPlayer;
            NPCService.GetNpcIsNoFriendlyFireImpl = GetNpcIsNoFriendlyFire;
            NPCService.NpcFriendshipDayUpdateImpl = NpcFriendshipDayUpdate;
            NPCService.NpcFriendshipChangeImpl = NpcFriendshipChange;
            NPCService.SetNpcFriendshipToLvImpl = SetNpcFriendshipToType;
            NPCService.GetNpcFriendshipImpl = GetNpcRelationship;
            NPCService.GetNpcFriendshipLvByTypeImpl = GetNpcFriendshipLevelByType;
            NPCService.GetNpcFriendshipTypeByLevelImpl = GetNpcFriendshipTypeByLevel;
            // A fresh shared instance on each load; OnUnload sets it back to null.
            NPCSystem.instance = new NPCSystem();
        }
        
        /// <summary>
        /// As async void, this returns to its caller at the await below, so nothing waits for scene
        /// NPCs to spawn.
        /// </summary>
        protected override async void OnStartRunning()
        {
            NPCSystem.instance.InitGlobalNPC();
            NPCSystem.instance.InitSceneContext();
            
            await UniTask.WaitUntil(() => GameStateService.CurrentGameState > GameState.ENTER);
            Debug.Log("SpawnNPC");
            NPCSystem.instance.InitSceneNPC();
        }
        
        protected override void OnUpdatePerSixtyTick()
        {
            OnUpdate_NpcSceneState();
            // Running tasks advance by 60, matching the interval at which this callback fires.
            NPCDelegatedTaskUpdate(60);
        }

        protected override void OnUnload()
        {
            NPCSystem.instance = null;
        }

        private void NPCDelegatedTaskUpdate(int deltaTime)
        {
            // Only tasks in the Running state advance. NPCs with no task, or with a task in any
            // other state, are skipped.
            foreach (var npc in GameWorldBase.Instance.npcTable.npsList)
            {
                if (npc.delegatedTask != null && npc.delegatedTask.State == DelegatedTaskState.Running)
                {
                    npc.delegatedTask.Update(deltaTime);
                }
            }
        }
        
        private void OnUpdate_NpcSceneState()
        {
            NPCSystem.instance.UpdateNPCSceneState();
        }
        
        /// <summary>
        /// Reports whether a known NPC is still escaping. Unknown ids and unflagged saves give
        /// false. The check has a side effect: a flag older than 3600 game seconds is cleared on
        /// read.
        /// </summary>
        private bool CheckNpcIsEscaping(string npcId)
        {
            if (NPCSystem.instance.GetNpcSystemProxy(npcId) is { } proxy)
            {
                var save = proxy._npcSave;
                if (save._escapeFlag)
                {
                    // Strictly more than 3600 seconds expires the flag. With a stamp of 1000, a
                    // time of 4700 gives 3700, so the flag is cleared and false returned; at 4600
                    // the difference is exactly 3600 and the result is still true.
                    if (TimeService.GetGameTotalSeconds() - save._escapeTimeStamp > 3600)
                    {
                        save._escapeFlag = false;
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan of the world NPC table in which the first matching id decides. An id missing
        /// from the table counts as not alive.
        /// </summary>
        private bool CheckNpcAlive(string npcId)
        {
            foreach (var npc in GameWorldBase.Instance.npcTable.npsList)
            {
                if (npc.NpcId == npcId)
                {
                    return npc._npcState == NPCState.Alive;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when no task is assigned. Otherwise it cancels the task, detaches it from
        /// the NPC and returns the cancel result.
        /// </summary>
        public static DelegatedTaskCancelResult CancelNpcDelegatedTask(NPCActor npc)
        {
            if (npc.delegatedTask == null) return null;
            var result = npc.delegatedTask.Cancel();
            ClearDelegatedTask(npc);
            return result;
        }
        
        /// <summary>
        /// Requires an assigned task. Each output goes to the team inventory when accepted,
        /// otherwise it is dropped near the main player; Clear is then called on the task, but the
        /// NPC keeps its task reference.
        /// </summary>
        public static void ReceiveDelegatedTaskOutput(NPCActor npc)
        {
            foreach (var itemInfo in npc.delegatedTask.Outputs)
            {
                if (!InventoryService.TryReceiveTeamItem(itemInfo))
                {
                    ItemService.DropItemAtCircleRandom(
                        itemInfo,
                        CharacterService.GetMainPlayer().Position,
                        1,
                        true);
                }
            }
            
            npc.delegatedTask.Clear();
        }

        /// <summary>
        /// Throws when the NPC's relationship type is below the option's requirement (compared by
        /// enum order), or when its energy is below the task's EnergyCost. On success energy drops
        /// by the cost, e.g. 10 with a cost of 4 leaves 6, and the new task replaces any current
        /// one.
        /// </summary>
        public static void AssignDelegatedTask(NPCActor npc, DelegatedTaskOption option)
        {
            if (npc.FriendShipType < option.FriendShipRequired)
            {
                throw new Exception($"NPC友好度{npc.FriendShipType}小于需求的友好度{option.FriendShipRequired}");
            }

            var delegatedTask = option.GetTask();
            var moneyCost = delegatedTask.EnergyCost;
            if (npc.energyValue < moneyCost)
            {
                throw new Exception("精力值不够");
            }
            npc.energyValue -= moneyCost;
            npc.delegatedTask = delegatedTask;
        }
        
        public static void ClearDelegatedTask(NPCActor npc)
        {
            npc.delegatedTask = null;
        }
        
        /// <summary>
        /// The null check makes this a no-op once OnUnload has cleared the instance. It stops the
        /// quests of every proxy whose save is not alive.
        /// </summary>
        public void SetAllDeathNpcQuestStop()
        {
            if (NPCSystem.instance is not { } npcSystem)
            {
                return;
            }

            foreach (var proxy in npcSystem.GetNPCSystemProxies())
            {
                if (!proxy._npcSave.State_IsAlive)
                {
                    proxy.StopNPCQuest();
                }
            }
        }
        
        /// <summary>
        /// Daily drift of experience, not of level, for each NPC. Above _dayDelta_Down_ToMinLv it
        /// applies _dayDelta_Down; otherwise, below _dayDelta_Up_ToMaxLv, it applies _dayDelta_Up.
        /// For example, with bounds 3 and 1, level 4 drifts down, level 0 drifts up, and levels 1
        /// to 3 stay. NPCs without data are skipped, and drift never spreads to links.
        /// </summary>
        private void NpcFriendshipDayUpdate()
        {
            foreach (var proxy in NPCSystem.instance.GetNPCSystemProxies())
            {
                var npcId = proxy.NpcId;
                var npcSave = proxy._npcSave;
                var data = SingletonData.NpcDailyFriendshipDatabase.GetNpcDailyFriendship(npcId);
                if(data == null)
                    continue;
                var delta = 0;
                var thisNpcLv = npcSave._friendshipLv;
                if (thisNpcLv > data._dayDelta_Down_ToMinLv)
                {
                    delta = data._dayDelta_Down;
                }
                else if (thisNpcLv < data._dayDelta_Up_ToMaxLv)
                {
                    delta = data._dayDelta_Up;
                }
                
                if (delta != 0)
                {
                    NpcFriendshipChange(proxy, delta, false);
                }
            }
        }

        // 好感关联，名字也代表直接关联的NPC，被提升的NPC可能有自己的FripLink
        private void NpcFriendshipChange(string npcId, int delta, bool goLink)
        {
            // Unknown ids are ignored.
            if (NPCSystem.instance.GetNpcSystemProxy(npcId) is { } proxy)
            {
                NpcFriendshipChange(proxy, delta, goLink);
            }
        }
        
        // 好感关联，名字也代表直接关联的NPC，被提升的NPC可能有自己的FripLink
        private void NpcFriendshipChange(NPCSystemCore.NPCSystemProxy npcProx, int delta, bool goLink)
        {
            // Dead or inactive NPCs are skipped entirely, including the link pass below.
            var npcId = npcProx.NpcId;
            var npcSave = npcProx._npcSave;
            if (!npcSave.State_IsAliveAndActive)
            {
                return;
            }
            
            var currLv = npcSave._friendshipLv;
            // The threshold is the experience needed to leave the current level, which is read as
            // an index into _friendshipSettings.
            var expFormatNextLv = _friendshipSettings[currLv]._expToNextLv;
            var expTrans = npcSave._friendshipExp + delta;
            
            // 升级
            if (expTrans >= expFormatNextLv)
            {
                // 如果已经是最高级，最终的Lv和Exp会相等
                var targetLv = (NpcRelationshipV2)Mathf.Clamp(currLv + 1, 0, _friendshipSettings.Length - 1);
                SetNpcFriendshipLevel(npcSave, targetLv);

                if ((int)targetLv == currLv)
                {
                    // At the top level experience is pinned at the threshold, so further gains
                    // keep landing here.
                    npcSave._friendshipExp = expFormatNextLv;
                }
                else
                {                    
                    // Leftover experience carries into the next level, and each call rises by at
                    // most one level. Example: threshold 100, experience 80 and delta 50 give 130,
                    // so the level rises by one and experience becomes 30.
                    var outExp = expTrans - expFormatNextLv;
                    npcSave._friendshipExp = outExp;
                }
            }
            // 降级
            else if (expTrans < 0)
            {
                // 如果已经是最低级，最终的Lv和Exp会为0
                var targetLv = (NpcRelationshipV2)Mathf.Clamp(currLv - 1, 0, _friendshipSettings.Length);
                SetNpcFriendshipLevel(npcSave, targetLv);
                
                if ((int)targetLv == currLv)
                {
                    // At level 0 experience floors at 0.
                    npcSave._friendshipExp = 0;
                }
                else
                {
                    // Underflow is taken from the lower level's threshold, by at most one level
                    // per call. Example: experience 10 and delta -30 give -20; if the lower
                    // level's threshold is 100, experience becomes 80.
                    var outExp = _friendshipSettings[(int)targetLv]._expToNextLv - (0 - expTrans);
                    npcSave._friendshipExp = outExp;
                }
            }
            else npcSave._friendshipExp = expTrans;

            if (goLink)
            {
                // 处理好感连锁
                var friendLink = SingletonData.NpcFriendshipLinkDatabase.GetFriendshipLinkData(npcId);
                if (friendLink != null)
                {
                    for (var i = 0; i < friendLink.linkedNPCs.Length; i++)
                    {
                        var linkNPC = friendLink.linkedNPCs[i];
                        var linkProxy = NPCSystem.instance.GetNpcSystemProxy(linkNPC);
                        // Linked NPCs with no controller are skipped. The recursion passes goLink
                        // false, so the chain is only one step deep.
                        if (NPCSystem.instance.GetNPCController(linkNPC) is var controller &&
                            controller == null)
                            continue;
                        // Every link uses the main delta scaled by the first entry of
                        // _linkNpcRelationship, then cast to int.
                        var linkDelta = delta * friendLink._linkNpcRelationship[0];
                        NpcFriendshipChange(linkProxy, (int)linkDelta, false);
                    }   
                }
            }
        }
        
        /// <summary>
        /// Sets an NPC's level straight from a relationship type and leaves experience untouched.
        /// Types absent from _friendshipSettings are ignored, since toLv only serves that check.
        /// With goLink it also sets linked NPCs that have a controller, then every proxy in the
        /// same camp unless that camp is GangOfPlayer.
        /// </summary>
        private void SetNpcFriendshipToType(string npcId, NpcRelationshipV2 toFriendship, bool goLink)
        {
            if (NPCSystem.instance.GetNpcSystemProxy(npcId) is not { } proxy ) return;
            var npcSave = proxy._npcSave;
            var toLv = GetNpcFriendshipLevelByType(toFriendship);
            if (toLv < 0) return;
            
            SetNpcFriendshipLevel(npcSave, toFriendship);
            if (!goLink) return;
            var friendLink = SingletonData.NpcFriendshipLinkDatabase.GetFriendshipLinkData(npcId);
            if (friendLink != null)
            {
                for (var i = 0; i < friendLink.linkedNPCs.Length; i++)
                {
                    var linkNPC = friendLink.linkedNPCs[i];
                    if(NPCSystem.instance.GetNPCController(linkNPC) is var controller && controller == null)
                        continue;
                    SetNpcFriendshipToType(linkNPC, toFriendship, false);    
                }
            }

            // Runs only when goLink is true. It includes the source NPC itself, which is set again
            // with the same value.
            foreach (var item in NPCSystem.instance.GetNPCSystemProxies())
            {
                if(item._npcSave.Camp == CampType.GangOfPlayer)
                    continue;
                if(item._npcSave.Camp != proxy._npcSave.Camp)
                    continue;
                SetNpcFriendshipToType(item.NpcId, toFriendship, false);
            }
        }
        
        /// <summary>
        /// Writes only when the value differs; experience is not adjusted.
        /// </summary>
        public static void SetNpcFriendshipLevel(NPCActor npcSave, NpcRelationshipV2 toLevel)
        {
            if (npcSave._friendshipLv != (int)toLevel)
            {
                npcSave._friendshipLv = (int)toLevel;
            }
        }

        /// <summary>
        /// Linear search that returns the first level index whose setting has this type, or -1 when
        /// none does.
        /// </summary>
        private int GetNpcFriendshipLevelByType(NpcRelationshipV2 ship)
        {
            for (var i = 0; i < _friendshipSettings.Length; i++)
            {
                var setting = _friendshipSettings[i];
                if (setting._friendShipType == ship)
                {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// There is no bounds check, so lv must be a valid index into _friendshipSettings.
        /// </summary>
        private NpcRelationshipV2 GetNpcFriendshipTypeByLevel(int lv)
        {
            return _friendshipSettings[lv]._friendShipType;
        }
        
        /// <summary>
        /// Maps the NPC's stored level to its configured relationship type.
        /// </summary>
        private NpcRelationshipV2 GetNpcRelationship(string npcId)
        {
            var npcSave = NPCSystem.instance.GetNPC_RTDData(npcId);
            return GetNpcFriendshipTypeByLevel(npcSave._friendshipLv);
        }

        private bool GetNpcIsAgainstPlayer(int relationLv)
        {
            return relationLv <= _lv_IsHostile;
        }
        
        private bool GetNpcIsNoFriendlyFire(int relationLv)
        {
            return relationLv >= _lv_IsNoFirendlyFire;
        }
        
        /// <summary>
        /// Public entry point that runs the daily drift outside the NPCService hook.
        /// </summary>
        public void RefreshNPCDayFS()
        {
            NpcFriendshipDayUpdate();
        }

        #region Debug

        /// <summary>
        /// Logs the stored level both as a relationship enum name and as a number, together with
        /// its experience.
        /// </summary>
        private void Debug_CheckNpcFriendship()
        {
            var npcSave = NPCSystem.instance.GetNPC_RTDData(CheckNpcId);
            Debug.Log($"{CheckNpcId} FriendShip:{(NpcRelationshipV2)npcSave._friendshipLv} = {npcSave._friendshipLv} + Exp:{npcSave._friendshipExp}");
        }

        /// <summary>
        /// Writes the level directly, bypassing SetNpcFriendshipLevel and leaving experience as is.
        /// </summary>
        private void Debug_OverrideFriendshipLv()
        {
            var npcSave = NPCSystem.instance.GetNPC_RTDData(CheckNpcId);
            npcSave._friendshipLv = (int)toRelationShip;
            Debug_CheckNpcFriendship();
        }
        
        private void Debug_OverrideFriendshipExp()
        {
            var npcSave = NPCSystem.instance.GetNPC_RTDData(CheckNpcId);
            npcSave._friendshipExp = toExp;
            Debug_CheckNpcFriendship();
        }
        
        #endregion

        /// <summary>
        /// One entry per level in _friendshipSettings; _expToNextLv defaults to 100.
        /// </summary>
        [Serializable]
        public class FriendShipSetting
        {
            public NpcRelationshipV2 _friendShipType;
            public int _expToNextLv = 100;
        }
    }
}
