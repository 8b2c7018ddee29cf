/*
 * A plain class, not a Unity asset, that carries enemy runtime values through IEnemyRuntimeData,
 * including AnimName_SearchWander.
 */
using UnityEngine;

namespace Undying
{
    public class PureEnemyRuntimeData : IEnemyRuntimeData
    {
        /// <summary>
        /// Get-only auto-properties can only be set in a constructor or initializer, and this class
        /// declares neither. Every instance therefore reports defaults: null for strings and
        /// arrays, zero for numbers, vectors and each enum, and false for NpcFriendly.
        /// </summary>
        public string FoundWalkAnimId { get; }
        public float FoundWalkAnimSpeed { get; }
        public string WanderWalkAnimId { get; }
        public float WanderWalkAnimSpeed { get; }
        public EnemyType EnemyType { get; }
        public Vector2 DistanceCtrl { get; }
        public float RainWalkFactor { get; }
        public float MaxPathLength { get; }
        public string AnimName_SearchWalk { get; }
        public float AnimSpeed_SearchWalk { get; }
        public string AnimName_SearchWander { get; }
        public GetCloseType GetCloseType { get; }
        public AttackDefSelectType AttackDefSelectType { get; }
        /// <summary>
        /// AttackDef and AttackDefLight are null by default rather than empty arrays, so callers
        /// must check them before indexing or looping.
        /// </summary>
        public EnemyAttackDef[] AttackDef { get; }
        public EnemyAttackDef[] AttackDefLight { get; }
        public string WanderWaitAnimId { get; }
        public float WanderWaitTimeBase { get; }
        public float WanderWaitTimeOffset { get; }
        public string AttackDelayGroup { get; }
        public float WanderRange { get; }
        public Vector2 AttackDelayTime { get; }
        public float AttackRange { get; }
        /// <summary>
        /// MaxHp is an int directly here, with no float field behind it as there is in EnemyData.
        /// </summary>
        public int MaxHp { get; }
        public bool NpcFriendly { get; }
        public SearchDetect.SearchDetectorInfo[] DetectsInRain { get; }
        public SearchDetect.SearchDetectorInfo[] Detects { get; }
        public float Weight { get; }
        public string[] WeaponIds { get; }
        public EnemyEquipSlotData[] EnemyEquipData { get; }
        public NPCData_TalkGroup LostTalkSelfGroup { get; }
        public NPCData_TalkGroup FoundCallFriendTalkGroup { get; }
        public Vector3[] SpeedDataArray { get; }
        public string EnemyId { get; }
        public Vector3 AttackDetectorSize { get; }
        public Vector3 AttackDetectorPos { get; }
        public float Armor { get; }
        public SearchDetectFields DetectFields { get; }
        public Vector3 DropWeaponEndurenceRange { get; }
        public NPCData_TalkGroup DownTalkSelfGroup { get; }
        public string AnimName_FoundTarget { get; }
        public Vector2Int ElbowAttackCounterCountRange { get; }
        public float ElbowAttackCounterClearTime { get; }
    }
}
