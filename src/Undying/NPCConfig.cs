/*
 * Declares NPC asset and data types: an empty NPCResouceConfig asset, and an NpcConfig asset with
 * ids, resource templates, fixed bag items, favorability, bag size, demanded item type, trade
 * messages, a dialog node and tags. NPCData_Behavior describes when an NPC is present.
 */
using System.Collections.Generic;
using UnityAtomsCustom;
using UnityEngine;
using Undying.Item;

namespace Undying
{
    public class NPCResouceConfig : ScriptableObject
    {

    }

    [CreateAssetMenu(fileName = " New NPC Config", menuName = "Data/NPC Config")]
    public class NpcConfig : ScriptableObject
    {
        [Header("2020/03/04 基本都移动到Npc_Data内，not Using----------------------")]
        public string _npcId;
        public string _npcModelId;
        public string Name;
        [Header("中立资源配置")]
        public List<ItemGeneratorTemplate> neutralityResourceConfigs;
        [Header("友善资源配置")]
        public List<ItemGeneratorTemplate> friendResourceConfigs;
        [Header("固定生成物资")]
        public List<RTD_BagSlot> FixedItems;
        /// <summary>
        /// The Range attribute limits InitFavorability to 0 to 100 only in the Inspector slider;
        /// code can still assign other values.
        /// </summary>
        [Header("初始好感度")]
        [Range(0,100)]
        public int InitFavorability = 50;
        [Header("NPC背包容量")]
        public int MaxBagCellCount = 12;
        [Header("NPC需求资源类型")]
        public BaseType demandItemType;
        
        [Header("交易时候对话配置")]
        public TradeMessageConfig TradeMessageConfig;

        [Header("对话AI节点")]
        public GameObject dialogAINode;
        
        [Header("Tag")] public List<StringConstant> tags;
    }


    [System.Serializable]
    public class NPCData_Behavior
    {
        [HeaderAttribute("固定活动时间")]
        public bool _alwaysStay;
        public int _stayStartDay;
        public int _stayEndDay;
        [HeaderAttribute("变动活动时间，若AwaysStay忽略这里")]
        public ActiveTimeData[] _activeTimes;
        /// <summary>
        /// One presence window, given by a start and end day, a start and end hour, and
        /// _extraEndHour; _CD defaults to -1.
        /// </summary>
        [System.Serializable]
        public class ActiveTimeData
        {
            public int _startDay;
            public int _endDay;
            public float _startHour;
            public float _endHour;
            public float _extraEndHour;
            public int _CD = -1;
        }

        public bool _flashEnter;
        public bool _flashExit;
    }
}
