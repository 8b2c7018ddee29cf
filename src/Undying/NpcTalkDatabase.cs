/*
 * Dialogue data assets for NPCs. NPCData_Quest ties an NPC id to task ids. NPCData_TalkDef holds,
 * for each situation, arrays of talk-group ids. Callers either pick one id at random with the
 * static Get or pick one by index with GetTalkGroup, which maps an NPCTalkGroup value to its
 * array. Both resolve the chosen id through SingletonData.TalkGroupDatabase into an
 * NPCData_TalkGroup, whose _terms hold the actual lines.
 */
using System;
using System.Collections.Generic;
using Undying.Utils;
using UnityEngine;


namespace Undying
{
    /// <summary>
    /// GetId returns npcId, so this asset is looked up by its owning NPC's id.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "Data/NPC/NPCData_Quest")]
    public class NPCData_Quest : IGameData
    {
        public string npcId; //归属的NPC
        public string[] taskIds;

        public override string GetId()
        {
            return npcId;
        }
    }

    [Serializable]
    [CreateAssetMenu(menuName = "Data/NPC/TalkDef")]
    public class NPCData_TalkDef : IGameData
    {
        /// <summary>
        /// GetId returns this value as the definition's id.
        /// </summary>
        public string _npcTalkId;

        /// <summary>
        /// Each string array in this class stores talk-group ids, not the spoken text; the text
        /// lives in the NPCData_TalkGroup each id resolves to.
        /// </summary>
        public string[] _talkToSelf; //当前对NPC的态度打招呼
        public string[] _talkToSelf_ZombieHerd; //当前对NPC的态度打招呼
        public string[] _talkToPlayer; //NPC主动打招呼
        public string[] _fight;
        
        [Header("威胁打劫受伤被偷")]
        public string[] _beThreated; //敌对状态下被威胁的台词
        public string[] _threaten_UpAim;
        public string[] _threaten_UpArea;
        public string[] _threaten_Down;
        public string[] _raid; //当玩家解除威胁/放下武器 台词
        public string[] _beHurt;
        public string[] _beStolen;
        public string[] _linkFriendBeAtk;
        
        [Header("场景进入退出点相关")]
        public string[] _enterScene; //进入场景
        public string[] _exitScene; //离开场景
        public string[] _escape; //逃跑
        public string[] _rainExit; //雨天即将到达离开点

        [Header("交易相关")]
        public string[] _tradeCompare; //比对心意(牌桌捡到东西说话)
        public string[] _tradeCancel; //牌桌投降 战斗里放弃比对导致失败撤回钱 点击比对入口说话
        public string[] _tradeEnd;//比对结束
        
        /// <summary>
        /// GetTalkGroupByType still returns these two arrays, so leaving them empty makes those
        /// lookups return null.
        /// </summary>
        [Header("Not Using,Set In IMData")]
        public string[] _dialogDelivery;
        public string[] _talkToSelfInteractMission;
        
        [Header("Raid")]
        public string[] _raidCompare;//被抢心意卡时
        
        [Header("Pickable")]
        public string[] _pickableItem_found;//角色运行时 找到玩家放下的东西会说的话
        public string[] _pickableItem_pick;//角色跑过去捡起东西的时候会说的话
        public string[] _pickableItem_lost;//如果角色在跑过去的路上看到东西被拿走 或者到达别人捡之前的位置了发现已经没东西了会说的话
        
        [Header("对僵尸安玲说的话")]
        public string[] _battleZombieAnling;//僵尸战斗时安玲喊的话
        public string[] _alertZombieAnling;//僵尸警觉时安玲喊的话
        public string[] _escapeZombieAnling;//僵尸逃跑时安玲喊的话
        public string[] _scaredZombieAnling;//僵尸安玲吓得站立发抖时喊的话
        public string[] _worryZombieAnling;//僵尸安玲担心时喊的话
        
        public float _talkDistance = 5f;
        public override string GetId()
        {
            return _npcTalkId;
        }

        #region 获取对话

        /// <summary>
        /// Returns null for a null or empty array. Otherwise it picks an index between 0 and Length
        /// with GameUtils.RandomRange and resolves that id through the talk-group database.
        /// </summary>
        public static NPCData_TalkGroup Get(string[] source) //从源对话列表随机获取一个内容
        {
            if (source == null || source.Length == 0)
                return null;

            var index = GameUtils.RandomRange(0, source.Length);
            var guid = source[index];
            return SingletonData.TalkGroupDatabase.GetData(guid);
        }

        /// <summary>
        /// Unlike the static Get, the choice here is deterministic: currentState is used as an
        /// index into the array for groupType. The result is null when that array is missing or
        /// empty.
        /// </summary>
        public NPCData_TalkGroup GetTalkGroup(int currentState, NPCTalkGroup groupType)
        {
            var tokens = GetTalkGroupByType(groupType);

            if (tokens == null || tokens.Length == 0)
                return null;

            // States past the end reuse the last entry: with three ids, state 0 picks the first
            // and state 5 picks the third. A negative state is not clamped and makes the array
            // lookup throw.
            if (currentState >= tokens.Length)
                currentState = tokens.Length - 1;
            var id = tokens[currentState];
            return SingletonData.TalkGroupDatabase.GetData(id);
        }

        /// <summary>
        /// Each handled NPCTalkGroup value maps to one array field. Values without a case fall to
        /// default and yield null, which GetTalkGroup passes on as a null result.
        /// </summary>
        private string[] GetTalkGroupByType(NPCTalkGroup targetGroup)
        {
            switch (targetGroup)
            {
                case NPCTalkGroup.TalkToSelf:
                    return _talkToSelf;
                case NPCTalkGroup.TalkToSelf_ZombieHerd:
                    return _talkToSelf_ZombieHerd;
                case NPCTalkGroup.TalkToPlayer:
                    return _talkToPlayer;
                case NPCTalkGroup.Fight:
                    return _fight;
                case NPCTalkGroup.TradCompare:
                    return _tradeCompare;
                case NPCTalkGroup.TradCancel:
                    return _tradeCancel;
                case NPCTalkGroup.TradEnd:
                    return _tradeEnd;
                case NPCTalkGroup.Threaten_upArea:
                    return _threaten_UpArea;
                case NPCTalkGroup.Threaten_upAim:
                    return _threaten_UpAim;
                case NPCTalkGroup.Threaten_down:
                    return _threaten_Down;
                case NPCTalkGroup.Raid:
                    return _raid;
                case NPCTalkGroup.BeThreatened:
                    return _beThreated;
                case NPCTalkGroup.BeHurt:
                    return _beHurt;
                case NPCTalkGroup.BeStolen:
                    return _beStolen;
                case NPCTalkGroup.LinkNpcBeAttack:
                    return _linkFriendBeAtk;
                case NPCTalkGroup.EnterScene:
                    return _enterScene;
                case NPCTalkGroup.ExitScene:
                    return _exitScene;
                case NPCTalkGroup.Escape:
                    return _escape;
                case NPCTalkGroup.DialogDelivery:
                    return _dialogDelivery;
                case NPCTalkGroup.TalkToSelfInteractMission:
                    return _talkToSelfInteractMission;
                case NPCTalkGroup.RaidCompare:
                    return _raidCompare;
                case NPCTalkGroup.PickableFind:
                    return _pickableItem_found;
                case NPCTalkGroup.PickableGo:
                    return _pickableItem_pick;
                case NPCTalkGroup.PickableLost:
                    return _pickableItem_lost;
                case NPCTalkGroup.BattleZombieAnling:
                    return _battleZombieAnling;
                case NPCTalkGroup.AlertZombieAnling:
                    return _alertZombieAnling;
                case NPCTalkGroup.EscapeZombieAnling:
                    return _escapeZombieAnling;
                case NPCTalkGroup.ScaredZombieAnling:
                    return _scaredZombieAnling;
                case NPCTalkGroup.WorryZombieAnling:
                    return _worryZombieAnling;
                case NPCTalkGroup.RainExit:
                    return _rainExit;
                default:
                    return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// One talk group: an id and a list of alternative lines, edited in a multiline inspector
    /// field.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "Data/NPC/TalkGroup")]
    public class NPCData_TalkGroup : IGameData
    {
        public string _groupId;
        [Multiline] public List<string> _terms;

        public override string GetId()
        {
            return _groupId;
        }

        /// <summary>
        /// Appends the text to the end of _terms; duplicates are kept.
        /// </summary>
        public void Add(string text)
        {
            _terms.Add(text);
        }
    }
}
