/*
 * Static front for NPC state: whether an NPC is escaping or alive, friendship levels, relationship
 * types and hostility. Each query forwards to a delegate assigned elsewhere. Several fall back to
 * a fixed answer when that delegate is unset (false, NpcRelationshipV2.BaseFriend, or level 2),
 * while CheckNpcIsEscaping and CheckNpcAlive throw instead. DeclareWar and CheckIsFriendNpc
 * combine these forwards with data held on an NPCController.
 */
using Undying;
using System;

namespace Undying.Service
{
    public static class NPCService
    {
        #region Fields
        public static Func<string, bool> CheckNpcIsEscapingImpl;
        public static Func<string, bool> CheckNpcAliveImpl;
        public static Action SetAllDeathNpcQuestStopImpl;
        public static Action NpcFriendshipDayUpdateImpl;
        public static Action<string, int, bool> NpcFriendshipChangeImpl;
        public static Action<string, NpcRelationshipV2, bool> SetNpcFriendshipToLvImpl;
        public static Func<int, bool> GetNpcIsAgainstPlayerImpl;
        public static Func<int, bool> GetNpcIsNoFriendlyFireImpl;
        public static Func<string, NpcRelationshipV2> GetNpcFriendshipImpl;
        public static Func<NpcRelationshipV2, int> GetNpcFriendshipLvByTypeImpl;
        public static Func<int, NpcRelationshipV2> GetNpcFriendshipTypeByLevelImpl;
        #endregion


        #region Yarn Methods

        public static bool CheckIsFriendNpc(NPCController npc)
        {
            // Friendliness comes from the NPC's saved friendship level: the NPC counts as a friend
            // exactly when NpcIsNoFriendlyFire returns true for that level, and that is false
            // while its delegate is unset.
            if(NpcIsNoFriendlyFire(npc.NpcSave._friendshipLv))
            {
                return true;
            }
            return false;
        }
        
        

        #endregion


        #region Friend Service Adapter

        public static bool CheckNpcIsEscaping(string npcId)
        {
            // Called without a null check, so it throws if no implementation is assigned.
            return CheckNpcIsEscapingImpl.Invoke(npcId);
        }

        public static bool CheckNpcAlive(string npcId)
        {
            return CheckNpcAliveImpl.Invoke(npcId);
        }

        public static void SetAllDeathNpcQuestStop()
        {
            // Does nothing if no implementation is assigned.
            SetAllDeathNpcQuestStopImpl?.Invoke();
        }

        public static void DeclareWar(NPCController npcController)
        {
            // The relationship is set to Dead, with the default goLink of true, before the actor
            // is flagged as a bad guy; if SetNpcFriendshipToLvImpl is unset, only the flag
            // changes.
            SetNpcFriendshipToLv(npcController.NpcId, NpcRelationshipV2.Dead);
            npcController.Actor._isBadGuy = true;

        }
        #region Friendship V2 方法

        public static void NpcFriendshipDayChange()
        {
            NpcFriendshipDayUpdateImpl?.Invoke();
        }

        /// <summary>
        /// 设置好感度变化
        /// </summary>
        /// <param name="npcId">npcid</param>
        /// <param name="delta">好感度变化值</param>
        /// <param name="goLink">是否让姐弟关系拉动</param>
        public static void NpcFriendshipChange(string npcId, int delta, bool goLink = true)
        {
            NpcFriendshipChangeImpl?.Invoke(npcId, delta, goLink);
        }

        /// <summary>
        /// 设置npc好感度
        /// </summary>
        /// <param name="npcId">npcid</param>
        /// <param name="toType">需要跳转到的npc关系状态</param>
        /// <param name="goLink">是否让姐弟关系拉动</param>
        public static void SetNpcFriendshipToLv(string npcId, NpcRelationshipV2 toType, bool goLink = true)
        {
            SetNpcFriendshipToLvImpl?.Invoke(npcId, toType, goLink);
        }

        /// <summary>
        /// whether an npc at this relationship level is against the player
        /// </summary>
        /// <param name="relationLv"> relationship level </param>
        /// <returns></returns>
        public static bool GetNpcIsAgainstPlayer(int relationLv)
        {
            // Short-circuits on a missing delegate, so in that case the NPC is treated as not
            // against the player.
            return GetNpcIsAgainstPlayerImpl != null && GetNpcIsAgainstPlayerImpl(relationLv);
        }


        public static bool NpcIsNoFriendlyFire(int relationLv)
        {
            return GetNpcIsNoFriendlyFireImpl != null && GetNpcIsNoFriendlyFireImpl(relationLv);
        }


        public static NpcRelationshipV2 GetNpcRelationship(string npcId)
        {
            if (GetNpcFriendshipImpl != null)
            {
                return GetNpcFriendshipImpl(npcId);
            }

            // Fallback relationship when no implementation is assigned.
            return NpcRelationshipV2.BaseFriend;
        }


        public static int GetNpcFriendshipLvByType(NpcRelationshipV2 relationType)
        {
            if (GetNpcFriendshipLvByTypeImpl != null)
            {
                return GetNpcFriendshipLvByTypeImpl(relationType);
            }

            // Fallback level returned when no mapping delegate is assigned.
            return 2;
        }

        public static NpcRelationshipV2 GetNpcFriendshipTypeByLevel(int relationLv)
        {
            if (GetNpcFriendshipTypeByLevelImpl != null)
            {
                return GetNpcFriendshipTypeByLevelImpl(relationLv);
            }

            // Fallback type returned for any level when no mapping delegate is assigned.
            return NpcRelationshipV2.BaseFriend;
        }

        #endregion
        #endregion
    }
}
