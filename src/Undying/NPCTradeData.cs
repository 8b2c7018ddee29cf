/*
 * Data assets for NPCs: trade stock configs, item groups, friendship links and NPCTemplate, the
 * per-NPC base definition. NPCTemplate copies its starting values onto an NPCActor. InitActor sets
 * friendship, energy, location and state, while SetupActor fills characteristics. Both build the
 * FaceDownFaceUp data only if the actor has none yet. GetNpcInitSave runs them in that order on a
 * fresh actor, so the FaceDownFaceUp data always comes from InitActor there.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Undying.Item;
using UnityAtomsCustom;


namespace Undying
{
    [Serializable]
    public class NPCWholeCycleTradeConfig {
        /// <summary>
        /// Groups several trade configs under one id.
        /// </summary>
        public string configId;
        public NPCData_Trade[] configs;
    }
    
    [CreateAssetMenu(menuName = "Data/NPCTradeData")]
    public class NPCData_Trade : IGameData
    {

        /// <summary>
        /// items is the fixed stock list. _randomGroups points at separate NPCData_TradeGroup
        /// assets, each carrying its own item list.
        /// </summary>
        [Header("商店物资生成")] 
        public List<ItemDescription> items;
        public NPCData_TradeGroup[] _randomGroups;
        

        /// <summary>
        /// The asset's object name serves as its id, so renaming the asset changes the id.
        /// </summary>
        public override string GetId()
        {
            return name;
        }

        [Header("时间设置")] 
        public Vector2 _days = new Vector2(1, 60);
        public int _refreshBagDayCD = 1;
        
        /// <summary>
        /// friendlyItems starts as an empty list, whereas items has no initializer here.
        /// </summary>
        [Header("友善额外物资")]
        public List<ItemDescription> friendlyItems = new List<ItemDescription>(); //友善额外给的物资
    }

    /// <summary>
    /// Holds a single item list and has no id of its own.
    /// </summary>
    [Serializable()]
    [CreateAssetMenu(menuName = "Data/NPCTradeGroupData")]
    public class NPCData_TradeGroup : ScriptableObject
    {
        public List<ItemDescription> items;
    }

    [Serializable]
    public class FriendshipLink
    {
        public string[] linkedNPCs;
        public float[] _linkNpcRelationship;
    }

    [CreateAssetMenu(menuName = "Data/NPCData")]
    public class NPCTemplate : IGameData //NPC基础数据初始化
    {
        public string _npcId;
        public StringConstant _npcTag;
        
        public bool _godNpc; //是否是蒙奇这种特殊的角色 他需要优先生成 不能跟随任何人
        
        public int _initFriendshipLv; //初始化好友度等级
        public int _initFriendshipExp;
        public int _initEnergy;
        public string _startLocationLevel; //初始化所在地的locationlevle 

        public bool _isBadGuy; //是不是坏人 坏人生成的物资是普通物资 普通人则是稀有物资

        public string _prefabId;
        public string _modelId;
        public string _controllerId;
        public string _animControllerId;
        public string _weaponId;
        public EnemyAttackDef[] _attackDef; //攻击方式

        public int _npcMaxHp = 200;
        public int MaxBagCellCount = 12;
        
        [Range(0, 1)] public float _escapePercentage = 0.1f; //当血量低于百分之10的时候 默认逃跑行为

        public EnemyTemplate _npcZombieTemplate; //对应的僵尸类型
        public EnemyTemplate npcFogZombieTemplate;

        public NPCData_Behavior _npcBehavior;

        public NPCData_TalkDef _npcTalkDef;

        public UnityEngine.AddressableAssets.AssetReference _yarnProgramRef;
        public string _yarnStartNode; //对应Yarn文件里的Node

        /// <summary>
        /// One NPC can reference several trade configs.
        /// </summary>
        public List<NPCData_Trade> _tradeInfos;

        #region Evaluate

        public float _playerTradeWorthDelta = 0.8f; //玩家给NPC东西时的差价

        public BaseType demandItemType; //需求的物资的种类

        public EnemyData _enemyData;
        public string _dropCheckTaskId; //掉落时是否播放对话

        public ItemDescription[] _dropItems;

        #endregion

        #region FaceDownFaceUp

        // FaceDown FaceUp 相关数据
        public int _npcInitialHp;
        public float _npcNormalDrawRate;
        public float _npcAfterWinDrawRate;
        public float _npcRateWeight;
        public int _wealthValue;
        public string[] _tricksNpc;
        public string[] _passiveTricksNpc;
        public float _stakeWealthMultipleWeight;
        public float _raiseWealthMultipleWeight;
        public float _giveupRaiseRate;
        public float _giveupRaiseRateChangedValue;
        public string _npcWantedItemId;

        #endregion

        public bool _cantMove = false;
        //NPC身体类型
        public EnemyBodyType _enemyBodyType;

        public string _npcName;

        public CampType campType;

        /// <summary>
        /// Templates are keyed by _npcId, unlike NPCData_Trade, which uses the asset name.
        /// </summary>
        public override string GetId()
        {
            return _npcId;
        }

        public string npcName
        {
            get { return _npcName; }
        }

        //增加模型偏移位置
        public Vector3 _modelOffset = Vector3.zero;
        
        /// <summary>
        /// InitActor assigns this state to the actor.
        /// </summary>
        public NPCState initState = NPCState.Normal;
        [SerializeField] public bool dropWeaponWhenDead = true;
        
        //移动策划：_movementData
        public Vector3 _movementData = new Vector3(1.6f, 360f, 10f);
        
        #region FaceDown FaceUp

        /// <summary>
        /// Creates characteristics only when missing, then always overwrites npcId, camp and
        /// gender. Calling it again refreshes those three values but keeps any other characteristic
        /// fields.
        /// </summary>
        public void SetupActor(NPCActor actor, GenderType gender, string deadAudioEventId, string hurtAudioEventId)
        {
            if (actor.characteristics == null)
                actor.characteristics = new NpcCharacteristics();
            actor.characteristics.npcId = _npcId;
            actor.characteristics.camp = campType;
            actor.characteristics.gender = gender;
            // The FaceDownFaceUp data, with a fixed Yarn node name, is built only when absent. An
            // actor that already has it keeps its old values even if the template changed.
            if (actor._faceDownFaceUpData == null)
            {
                actor._faceDownFaceUpData = new FaceDownFaceUpData()
                {
                    yarnNode = "JeremyGamble", //蒙奇的对话
                    _npcInitialHp = _npcInitialHp,
                    _npcNormalDrawRate = _npcNormalDrawRate,
                    _npcAfterWinDrawRate = _npcAfterWinDrawRate,
                    _npcRateWeight = _npcRateWeight,
                    _npcMaxHp = _npcMaxHp,
                    _tricksNpc = _tricksNpc,
                    _passiveTricksNpc = _passiveTricksNpc,
                    _wealthValue = _wealthValue,
                    _stakeWealthMultipleWeight = _stakeWealthMultipleWeight,
                    _raiseWealthMultipleWeight = _raiseWealthMultipleWeight,
                    _giveupRaiseRate = _giveupRaiseRate,
                    _giveupRaiseRateChangedValue = _giveupRaiseRateChangedValue,
                    _npcWantedItemId = _npcWantedItemId
                };
            }
        }

        /// <summary>
        /// Overwrites the actor's friendship level and experience, bad-guy flag, energy, location
        /// level and state on every call. Unlike those fields, the FaceDownFaceUp data is only
        /// created if missing.
        /// </summary>
        public void InitActor(NPCActor actor)
        {
            actor._friendshipLv = _initFriendshipLv;
            actor._friendshipExp = _initFriendshipExp;
            actor._isBadGuy = _isBadGuy;
            actor.energyValue = _initEnergy;
            actor._currentLocationLevel = _startLocationLevel;

            actor._npcState = initState;
            
            if (actor._faceDownFaceUpData == null)
            {
                actor._faceDownFaceUpData = new FaceDownFaceUpData()
                {
                    yarnNode = "JeremyGamble", //蒙奇的对话
                    _npcInitialHp = _npcInitialHp,
                    _npcNormalDrawRate = _npcNormalDrawRate,
                    _npcAfterWinDrawRate = _npcAfterWinDrawRate,
                    _npcRateWeight = _npcRateWeight,
                    _npcMaxHp = _npcMaxHp,
                    _tricksNpc = _tricksNpc,
                    _passiveTricksNpc = _passiveTricksNpc,
                    _wealthValue = _wealthValue,
                    _stakeWealthMultipleWeight = _stakeWealthMultipleWeight,
                    _raiseWealthMultipleWeight = _raiseWealthMultipleWeight,
                    _giveupRaiseRate = _giveupRaiseRate,
                    _giveupRaiseRateChangedValue = _giveupRaiseRateChangedValue,
                    _npcWantedItemId = _npcWantedItemId
                };
            }
        }
        
        public NPCActor GetNpcInitSave()
        {
            // InitActor runs first and creates the FaceDownFaceUp data, so SetupActor skips that
            // block and only fills characteristics, here as male.
            var actor = new NPCActor();
            InitActor(actor);
            SetupActor(actor, GenderType.Male, "event:/VO/NPC/Male/Male_Died", "event:/VO/NPC/Male/Male_Hurt");
            return actor;
        }
        #endregion
    }
}
