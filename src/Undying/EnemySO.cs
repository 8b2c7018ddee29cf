/*
 * Defines an enemy type as a Unity asset and serves it through IEnemyRuntimeData as read-only
 * properties over its serialized fields. The fields cover base stats, detection, weapons and
 * equipment, defense, attack selection and timing, wander and search movement, hurt and death
 * animations, and talk groups. Most properties return their field as is, while MaxHp,
 * MaxPathLength and DropWeaponEndurenceRange convert it. EnemyEquipSlotData pairs an equipment
 * slot with an item id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Undying.Item;

namespace Undying
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Data/Enemy/EnemyData")]
    public class EnemyData : IGameData, IEnemyRuntimeData
    {
        [HeaderAttribute("基础")]
        public string _enemyId;
        public EnemyType _enemyType;
        public float _maxHp;
        public Vector3[] _speedDataArray;
        [HeaderAttribute("探测")]
        public float _rainWalkFactor = 0.85f;

        [HeaderAttribute("Weapon")]
        public string[] _weaponIds;
        public EnemyEquipSlotData[] _enemyEquipData;
        public SearchDetectFields _detectFields;
        public SearchDetect.SearchDetectorInfo[] _detects;
        /// <summary>
        /// A second detector set used for rain, exposed as DetectsInRain next to Detects.
        /// </summary>
        public SearchDetect.SearchDetectorInfo[] _detectsInRain;
        
        [HeaderAttribute("防御:Weapon.PushBackForce - Data.weight - AtkData.ToughValue = hurtLv")]
        public float _weight;
        [HeaderAttribute("防御:Armor ,FinalDamage = Damage * Rate - Armor - AtkData.AtkArmor")]
        public float _armor;

        /// <summary>
        /// The select type is returned as AttackDefSelectType alongside the two attack lists,
        /// _attackDef and _attackDefLight, and each entry in those lists carries its own
        /// EnemyAttackDef._weight.
        /// </summary>
        [HeaderAttribute("攻击招式")]
        public AttackDefSelectType _atkDefSelectType;
        public EnemyAttackDef[] _attackDef;
        public EnemyAttackDef[] _attackDefLight;

        /// <summary>
        /// AttackDetectorSize and AttackDetectorPos return these defaults, (0.4, 0.6, 0.4) and (0,
        /// 0.3, 0.3), unless the asset overrides them.
        /// </summary>
        public Vector3 _attackDetectorSize = new Vector3(.4f, .6f, .4f);
        public Vector3 _attackDetectorPos = new Vector3(0, .3f, .3f);

        /// <summary>
        /// 死亡播放动画
        /// </summary>
        public string _dieAnim;
        public string _dieEventId;

        [HeaderAttribute("攻击延迟")]
        public Vector2 _attackDelayTime = new Vector2(0.5f, 1.5f);
        [HeaderAttribute("攻击延迟处理组 不填写不进行延迟处理")]
        public string _attackDelayGroup;
        [HeaderAttribute("<距离会开始攻击行为")]
        public float _attackRange = 5;

        [HeaderAttribute("GetCloseType")]
        public GetCloseType _getCloseType;
        public Vector2 _distanceCtrl;
        [HeaderAttribute("Wander")]
        public float _wanderRange;
        public string _wanderWalkAnimId;
        public float _wanderWalkAnimSpeed;
        public string _wanderWaitAnimId;
        public float _wanderWaitTimeBase;
        public float _wanderWaitTimeOffset;
        /// <summary>
        /// Private but serialized, so other code can only read it through FoundWalkAnimId.
        /// </summary>
        [HeaderAttribute("Found 留白使用BT默认")]
        [SerializeField]
        private string _foundWalkAnimId;
        public float _foundWalkAnimSpeed;
        /// <summary>
        /// The hurt animation ids come in short and long forms, each with a back variant, and all
        /// four are exposed unchanged as HurtShort, HurtBackShort, HurtLong and HurtBackLong.
        /// </summary>
        [HeaderAttribute("HurtAnimation 不可留白")]
        public string _hurtShort;
        public string _hurtBackShort;
        public string _hurtLong;
        public string _hurtBackLong;
        [HeaderAttribute(">距离不绕路")]
        public int _maxPathLength = 99;
        public NPCData_TalkGroup _weakFriendlyTalkGroup;

        
        public bool _npcFriendly;
        public NPCData_TalkGroup _foundCallFriendTalkGroup;
        public NPCData_TalkGroup _lostTalkSelfGroup;
        public NPCData_TalkGroup _downTalkSelfGroup;
        public float _weakTalkInterval = 15;
        /// <summary>
        /// Unity draws all three headers stacked above animName_SearchWalk, because they sit on the
        /// same field.
        /// </summary>
        [HeaderAttribute("Normal")]
        [HeaderAttribute("Focus")]
        [HeaderAttribute("Search")]
        public string animName_SearchWalk;
        public float animSpeed_SearchWalk;
        public string animName_SearchWander;
        [HeaderAttribute("Found")]
        public string animName_FoundTarget;
        /// <summary>
        /// Defaults to the range 3 to 5 and is returned as ElbowAttackCounterCountRange; the clear
        /// time below defaults to 10.
        /// </summary>
        public Vector2Int elbowAttackCounterCount = new Vector2Int(3, 5);
        public float elbowAttackCounterClearTime = 10;
        public Vector2 _dropWeaponEndurenceRange;

        /// <summary>
        /// The id is _enemyId as is, with no fallback to the object's name when it is empty.
        /// </summary>
        public override string GetId()
        {
            return _enemyId;
        }

        public string FoundWalkAnimId => _foundWalkAnimId;

        public float FoundWalkAnimSpeed => _foundWalkAnimSpeed;

        public string WanderWalkAnimId => _wanderWalkAnimId;

        public float WanderWalkAnimSpeed => _wanderWalkAnimSpeed;

        public EnemyType EnemyType => _enemyType;

        public Vector2 DistanceCtrl => _distanceCtrl;

        public float RainWalkFactor => _rainWalkFactor;

        public float MaxPathLength => _maxPathLength;

        public string AnimName_SearchWalk => animName_SearchWalk;

        public float AnimSpeed_SearchWalk => animSpeed_SearchWalk;

        public GetCloseType GetCloseType => _getCloseType;

        public AttackDefSelectType AttackDefSelectType => _atkDefSelectType;

        public EnemyAttackDef[] AttackDef => _attackDef;

        public EnemyAttackDef[] AttackDefLight => _attackDefLight;

        public string WanderWaitAnimId => _wanderWaitAnimId;

        public float WanderWaitTimeBase => _wanderWaitTimeBase;

        public float WanderWaitTimeOffset => _wanderWaitTimeOffset;

        public string AttackDelayGroup => _attackDelayGroup;

        public float WanderRange => _wanderRange;

        public Vector2 AttackDelayTime => _attackDelayTime;

        public float AttackRange => _attackRange;

        /// <summary>
        /// Truncates the float _maxHp toward zero, so 150.9 becomes 150.
        /// </summary>
        public int MaxHp => (int)_maxHp;

        public bool NpcFriendly => _npcFriendly;

        public SearchDetect.SearchDetectorInfo[] DetectsInRain => _detectsInRain;

        public SearchDetect.SearchDetectorInfo[] Detects => _detects;

        public float Weight => _weight;

        public string[] WeaponIds => _weaponIds;

        public EnemyEquipSlotData[] EnemyEquipData => _enemyEquipData;

        public NPCData_TalkGroup LostTalkSelfGroup => _lostTalkSelfGroup;

        public NPCData_TalkGroup FoundCallFriendTalkGroup => _foundCallFriendTalkGroup;

        public Vector3[] SpeedDataArray => _speedDataArray;

        public string EnemyId => _enemyId;

        public Vector3 AttackDetectorSize => _attackDetectorSize;

        public Vector3 AttackDetectorPos => _attackDetectorPos;

        public float Armor => _armor;

        public SearchDetectFields DetectFields => _detectFields;

        /// <summary>
        /// The field is a Vector2 but is returned as a Vector3 through Unity's implicit conversion,
        /// which sets z to 0, so (2, 5) becomes (2, 5, 0).
        /// </summary>
        public Vector3 DropWeaponEndurenceRange => _dropWeaponEndurenceRange;

        public NPCData_TalkGroup DownTalkSelfGroup  => _downTalkSelfGroup;
        
        public string HurtBackLong => _hurtBackLong;

        public string HurtLong => _hurtLong;

        public string HurtBackShort => _hurtBackShort;

        public string HurtShort => _hurtShort;

        public string AnimName_FoundTarget => animName_FoundTarget;
        public string DieAnim => _dieAnim;
        public string DieEventId => _dieEventId;

        public Vector2Int ElbowAttackCounterCountRange => elbowAttackCounterCount;

        public float ElbowAttackCounterClearTime => elbowAttackCounterClearTime;
    }

    /// <summary>
    /// A serializable pair of an equipment slot and the id of the item placed in it, listed in
    /// EnemyData._enemyEquipData.
    /// </summary>
    [Serializable]
    public class EnemyEquipSlotData
    {
        public EnemyEquipSlot equipSlot;
        public string equipItemId;

        /// <summary>
        /// Builds a fresh list of every name in the ItemIds enum on each read.
        /// </summary>
        private List<string> ItemIds => new List<string>(Enum.GetNames(typeof(ItemIds)).ToList());
    }
}
