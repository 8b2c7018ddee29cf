/*
 * Defines a ScriptableObject asset, created from the Conf/NPCConfig menu, that holds NPC tuning
 * values. These are update intervals, friendship changes for trade, hurt, danger, theft and raids,
 * raid and trader message texts, and weighted idle animations. The class holds data only.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Conf/NPCConfig")]
    public class NPC_Config : ScriptableObject
    {
        const string PATH = "Assets/_GameAssets/conf/NPC_Config.asset";
        
        [Header("日增减")]
        [Header("Trade增加")] 
        public float[] _friendship_trade;
        public float _npcSystemUpdateMinute = 2f;
        public float _npcDetectorAimUpdateSec = 2f;
        public float _npcAutoTalkUpdateSec = 1.5f;

        public float _npcStateUpdateSec = 0.25f;


        public float _frindship_hurt = 50;
        public float _frindship_danger = 10;
        public float _frindship_stolen = 5;
        
        
        [Header("劫掠")] 
        public float _raidValue = 30;
        public float _friendship_raid_success = 10;
        public float _friendship_raid_cancel = 10;
        
        public string Text_RaidWarning;
        public string Text_RaidSuccess;
        public string Text_RaidCancel;

        [Header("通用对话")]
        public string Text_TraderBagUpdate;
        public string Text_TraderBagRefresh;
        
        [Header("任务危险")] 
        public string Text_UserInDanger = "User In Danger";
        
        /// <summary>
        /// Starts with three slots, each pairing an idle animation name with its weight.
        /// </summary>
        public NpcIdleWeight[] _idleWeight = new NpcIdleWeight[3];
        
        [System.Serializable]
        public class NpcIdleWeight
        {
            public string idleAnimName;
            public float weight;

        }
    }
}
