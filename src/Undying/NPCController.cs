/*
 * Runs a human NPC. Bind attaches persistent NPCActor data. Initialize wires up animation,
 * locomotion, search detection, AI and timeline components, and Update and FixedUpdate then drive
 * effects, the state machine, threat, look and dialogue-bubble logic. Combat HP lives on the
 * linked Enemy, so EnemyParent must be set before Bind or Initialize run. Incoming hits pass
 * through HandleDamage, which filters allies, applies armor, updates HP and hatred, fires events
 * and picks a counterattack or hurt reaction. Outgoing hits go from OnAttack or OnRaycastHit into
 * HandleAttack, which spares friendly targets before calling the target's OnDamage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using SF;
using UnityEngine.UI;
using SF.Ext;
using UnityEngine.Events;
using Undying.Buff;
using Undying.EventBus;
using Undying.HFSM;
using Undying.Inventory;
using Undying.Item;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.AI;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using Undying.Sound;
using Undying.World;
using Object = UnityEngine.Object;
using Undying;
using Undying.Service;
using Undying.UI;
using Undying.Weather;
using UnityEngine;
using UnityEngine.AI;
using SF;
using SF.Ext;
using SF.Ext;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.AI;
using SF;
using SF.Ext;
using UnityEngine.Events;
using Undying.Actor;
using Undying.AI;
using Undying.EventBus;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Weather;
using Undying.World;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Scripting;
using UnityEngine.Timeline;
using Undying.Service;
using Undying.UI;
using Cysharp.Threading.Tasks;
using Undying.Utils;
using Undying.Sound;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// Abstract base for human NPCs that implements many character interfaces on one component. A
    /// bound NPCActor (_npcData) supplies persistent state such as friendship level, bag and
    /// bad-guy flag, while combat HP is held by EnemyParent. Subclasses extend it through OnAwake,
    /// OnInitialize, OnUpdate, OnDetectStateChange, UpdateDialogueBubble and CalculateHurtLevel.
    /// </summary>
    public abstract class NPCController : LegacyZombieAndNPCCharacter, Undying.GameCharacter.Enemy.IEnemyController, Undying.GameCharacter.ICharacter, ILife, IDestructible, IAimTarget, IExistable, global::IDurableSource, Undying.GameCharacter.INPC, IHuman, IPoisonable, IRescuer, IItemProvider, IItemReceiver, Undying.Interaction.IInteractTarget, IHurtBoxOwner
    {
        /// <summary>
        /// Spawn position handed to the AI controller in Initialize. Vector3.zero counts as unset,
        /// and in that case the current transform position is used instead.
        /// </summary>
        private Vector3 InitPos = Vector3.zero;

        /// <summary>
        /// 是否友好
        /// </summary>
        public bool IsFriendly
        {
            // Friendly means NPCService does not class the bound actor's friendship level as
            // against the player. This reads _npcData directly, so Bind must have run first.
            get => !NPCService.GetNpcIsAgainstPlayer(_npcData._friendshipLv);
        }
        
        /// <summary>
        /// 是否坏人
        /// </summary>
        public bool IsBadGuy => _npcData._isBadGuy;
        
        /// <summary>
        /// NPC 是否被玩家攻击过
        /// </summary>
        public bool HasAttackUs { get; private set; }
        
        public GenderType Gender => Actor.characteristics.gender;
        
        /// <summary>
        /// True while any buff in Buffs is a PoisoningBuff or a subclass of one; each read scans
        /// the whole buff list.
        /// </summary>
        public bool Poisoned => Buffs.Any(x => x is PoisoningBuff);

        /// <summary>
        /// Idempotent toggle. Turning poison on adds one NPCFogPoisoningBuff instance only when no
        /// poisoning buff is present, and turning it off strips every PoisoningBuff at once, so
        /// repeated calls with the same value change nothing.
        /// </summary>
        public void SetPoisoned(bool value)
        {
            bool isPoisoned = Poisoned;
            if (value && !isPoisoned)
            {
                ICharacterBuff buff = BuffService.GetBuffInstance("NPCFogPoisoningBuff");
                Buffs.Add(buff);
            }
            else if (!value && Poisoned)
            {
                Buffs.RemoveAll(x => x is PoisoningBuff);
            }
        }

        /// <summary>
        /// HP is owned by EnemyParent; with no parent linked the NPC reports 0.
        /// </summary>
        public override int Hp
        {
            get
            {
                if(EnemyParent == null)
                    return 0;
                
                return EnemyParent.Hp;
            }
        }

        #region EnemyActorController
        /// <summary>
        /// Applies a signed HP change (negative for damage) to EnemyParent. A LockNpcHp component
        /// on the parent blocks every change, healing included. With death protection on, the
        /// result is floored at 1: Hp 5 with delta -20 gives -15, which is stored as 1; without
        /// protection the value may go negative. Listeners of OnDurableValueChange are notified
        /// after each applied change.
        /// </summary>
        void AddHP(int delta)
        {
            if (EnemyParent.TryGetComponent<LockNpcHp>(out var lockNpcHp))
            {
                return;
            }
            
            int hp = EnemyParent.Hp + delta;
            
            if (_deathProtection)
            {
                hp = hp <= 1 ? 1 : hp;
            }
            
            EnemyParent.Hp = hp;
            OnHpBarChange();
        }
        public float GetMaxHP()
        {
            return EnemyParent.MaxHp;
        }

        /// <summary>
        /// Enemy object that holds this NPC's HP, MaxHp and enemy data. Bind, Initialize and most
        /// HP members dereference it, so it must be assigned first.
        /// </summary>
        public Enemy EnemyParent { get; set; }
        
        public IEnemyAiController GetEnemyAiController => _enemyAiController;

        /// <summary>
        /// Lazily caches the CompHumanDetect on this GameObject; Initialize also fills the same
        /// field.
        /// </summary>
        public CompHumanDetect GetDetector
        {
            get
            {
                if (_searchDetector == null)
                {
                    _searchDetector = GetComponent<CompHumanDetect>();
                }

                return _searchDetector;
            }
        }
        
        public override IEnemyRuntimeData GetEnemyData()
        {
            if (EnemyParent == null)
            {
                return null;
            }

            return EnemyParent.enemyData;
        }

        /// <summary>
        /// Reads the cached field directly rather than going through GetDetector, so it returns
        /// null until GetDetector or Initialize has populated _searchDetector.
        /// </summary>
        public override SearchTargetUser FindTarget()
        {
            if(_searchDetector == null)
                return null;

            return _searchDetector.GetCurrentTarget();
        }
        
        /// <summary>
        /// Switches the floor in AddHP that keeps HP at 1 or above.
        /// </summary>
        public void DeathProtection(bool turnOn)
        {
            _deathProtection = turnOn;
        }
        #endregion EnemyActorController
        
        #region IEnemyActorController
        /// <summary>
        /// Kept separate from GetEnemyData, which reads EnemyParent.enemyData. Initialize reads
        /// ElbowAttackCounterCountRange from this one, so SetEnemyData must be called before
        /// Initialize.
        /// </summary>
        private IEnemyRuntimeData EnemyData { get; set; }
        public void SetEnemyData(IEnemyRuntimeData data)
        {
            EnemyData = data;
        }
        private void SetInitPos(Vector3 pos){
            InitPos = pos;
        }
        #endregion IEnemyActorController

        #region 背包

        /// <summary>
        /// Backs Available. It is set false on death, escape, exit, alarm, fright and worry, and
        /// set back to true when fright or worry ends.
        /// </summary>
        private bool _available = true;
        public void SetInteractable(bool enable)
        {
            _available = enable;
        }

        public Bag Bag => Actor.Bag;

        /// <summary>
        /// Bag slot count enforced by Bind; change it before Bind for the actor's bag to pick it
        /// up.
        /// </summary>
        public int MaxBagCellCount { get; set; } = 12;
        #endregion
        
        #region IRescuer
        
        /// <summary>
        /// Keeps the context only when it is a RescueContext; any other implementation leaves
        /// _rescueContext null, so Rescuing stays false.
        /// </summary>
        void IRescuer.OnRescueStart(IRescueContext context)
        {
            _rescueContext = (context as RescueContext);
        }
        
        void IRescuer.OnRescueEnd()
        {
            _rescueContext = null;
        }
        
        #endregion IRescuer

        #region IItemProvider

        public bool TryProvideItem(string itemId, int count , out ItemInfo item)
        {
            return Bag.TryProvideItem(itemId, count, out item);
        }

        #endregion
        
        /// <summary>
        /// Providing and receiving both go straight to Actor.Bag, so they need a bound actor.
        /// </summary>
        public bool TryReceiveItem(ItemInfo item, out ItemReference[] result)
        {
            return Bag.TryReceiveItem(item, out result);
        }
        #region IInteractiveTarget

        public bool Available => _available;
        public float InteractDistance => 10f;
        public int Priority => 0;
        /// <summary>
        /// Fixed names translate NameTerm. Randomly named NPCs join the translations of a prefix
        /// term and a base term with no separator.
        /// </summary>
        public string GetDialogTitle()
        {
            if (!IsRandomName)
            {
                return LanguageService.GetTranslation(NameTerm);
            }
            else
            {
                return LanguageService.GetTranslation(PreNameTerm) + LanguageService.GetTranslation(BaseNameTerm);
            }
        }
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Returns the first sub-target that is Available and castable to T, in the order the
        /// sub-targets were added. Unavailable sub-targets are skipped even when they match the
        /// type.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            if (subTargets == null)
            {
                target = null;
                return false;
            }
            
            foreach (IInteractTarget subTarget in subTargets)
            {
                if (!subTarget.Available) continue;
                
                T t = subTarget as T;
                if (t != null)
                {
                    target = t;
                    return true;
                }
            }

            target = null;
            return false;
        }
        #endregion
        
        public bool _isThreatening;

        /// <summary>
        /// Base NPCs have no patrol root; subclasses may override this, and SetPatrolRoot discards
        /// its argument.
        /// </summary>
        public virtual Transform GetPatrolRoot()
        {
            return null;
        }

        public void SetPatrolRoot(Transform root)
        {
        }

        #region 攻击
        /// <summary>
        /// Outgoing melee hit. Damage is the weapon's BaseAtk times the global multiplier from
        /// ZombieService, and is scaled again by the game setting for fights between non-player
        /// characters. Example: BaseAtk 10 with multiplier 1.5 gives 15; with a between-enemies
        /// factor of 0.5 and an NPC target it becomes 7.5. HandleAttack then filters the target and
        /// delivers the hit.
        /// </summary>
        public override void OnAttack(IHurtBox hurtBox)
        {
            IAttackTarget target = hurtBox.Owner;

            float damage = enemyWeaponData.BaseAtk * ZombieService.GetDamageMultiplier();
            if (CharacterService.CheckIsNonePlayerCharacter(target))
            {
                damage *= SingletonData.GameSetting.damageMultiplierBetweenEnemies;
            }

            AttackDamage attackDamage = new AttackDamage(this, transform.position, damage);
            attackDamage.SetAttackTarget(target);
            HandleAttack(attackDamage);
        }

        /// <summary>
        /// Ranged counterpart of OnAttack. It returns early when weapon data is missing and applies
        /// no between-enemies factor, so the same weapon deals BaseAtk times the global multiplier
        /// to every target type.
        /// </summary>
        public override void OnRaycastHit(IHurtBox hurtBox, RaycastHit info)
        {
            if (enemyWeaponData == null)
            {
                Debug.LogError("enemyWeaponData == null", gameObject);
                return;
            }

            IAttackTarget target = hurtBox.Owner;

            AttackDamage attackDamage = new AttackDamage(this, transform.position,
                enemyWeaponData.BaseAtk * ZombieService.GetDamageMultiplier());
            attackDamage.SetAttackTarget(target);
            HandleAttack(attackDamage);
        }

        public override string GetAttackerId => NpcId;

        public override AttackerType GetAttackerType => AttackerType.NPC;
        #endregion
        
        public bool IsActive => true;

        public AttackDetector enemyTargetDetector
        {
            get { return _enemyTargetDetector; }
        }

        private Icon3D ParalyzedProgressBar
        {
            get { return paralyzedProgressBar; }
        }

        #region NPC兴趣属性

        /// <summary>
        /// 助人记录的金钱总价值
        /// </summary>
        [Preserve]
        public int HelpWealthValue
        {
            get => _npcData._helpedWealthValue;
            set => _npcData._helpedWealthValue = value;
        }

        /// <summary>
        /// 帮助时，玩家消耗的物品
        /// </summary>
        [Preserve]
        public List<ItemInfo> HelpedItems => _npcData._helpedItems;
        #endregion

        #region NpcSave

        /// <summary>
        /// NpcSave and Actor are two names for the same bound actor.
        /// </summary>
        public NPCActor NpcSave => _npcData;

        public NPCActor Actor => _npcData;

        #endregion

        #region NPCProperty

        /// <summary>
        /// Counts as stealthy only while the search detector is in the Normal state; any alert
        /// state ends it.
        /// </summary>
        public bool IsStealth => GetSearchDetector.GetCurrentDetectState == SearchDetectState.Normal;
        
       protected virtual bool IsThreaten_Stink => false;

        public float EscapePercentage { get; set; } = 0.1f;

        #endregion

        #region IActor

        
        /// <summary>
        /// （存档NPC和静态NPC）NPC ID
        /// </summary>
        public string NpcId => Actor.NpcId;

        public override CharacterType CharacterType => CharacterType.NPC;

        public CampType Camp => Actor.Camp;

        #endregion
        
        #region INPC
        public bool IsRandomName { get; set; }
        public string PreNameTerm { get; set; }
        public string BaseNameTerm { get; set; }
        public string NameTerm { get; set; }

        /// <summary>
        /// NPC交易表
        /// </summary>
        public NPCData_Trade[] _tradeInfos { get; set; }

        /// <summary>
        /// NPC血量上限
        /// </summary>
        public int _npcMaxHp { get; set; }
        /// <summary>
        /// 移动参数
        /// </summary>
        public Vector3 _movementData { get; set; }
        /// <summary>
        /// 是否不会移动
        /// </summary>
        public bool _cantMove { get; set; }
        /// <summary>
        /// 无⾎条、⽆袭击者仇恨
        /// </summary>
        public bool _godNpc { get; set; }
        public string WeaponId { get; set; }

        /// <summary>
        /// 体格难度分类
        /// </summary>
        public EnemyBodyType _enemyBodyType { get; set; }

        /// <summary>
        /// NPC死亡掉落物品的检查任务id
        /// </summary>
        public string _dropCheckTaskId { get;  set; }

        /// <summary>
        /// NPC死亡掉落物品
        /// </summary>
        public ItemDescription[] _dropItems { get; set; }

        /// <summary>
        /// NPC对话定义
        /// </summary>
        public NPCData_TalkDef NpcTalkDef { get; set; }

        /// <summary>
        /// Yarn脚本
        /// </summary>
        public YarnProgram _yarnProgram { get; set; }

        /// <summary>
        /// Yarn起始节点
        /// </summary>
        public string _yarnStartNode { get; set; }

        /// <summary>
        /// 欲换物品的类型
        /// </summary>
        public BaseType DemandItemType { get;  set; }

        /// <summary>
        /// 与玩家交易，玩家获取的物品价值为：物品价值 * (100 - PlayerTradeWorthDelta) / 100
        /// </summary>
        public float PlayerTradeWorthDelta { get; set; }

        /// <summary>
        /// 若干NPC的联动
        /// </summary>
        public FriendshipLink FriendshipLink { get; set; }

        /// <summary>
        /// NPC死亡后是否变成丧尸（狗）
        /// </summary>
        public bool BecomeZombieAfterDeath { get; set; }
        /// <summary>
        /// 每日行为
        /// </summary>
        public NPCData_Behavior DailyBehavior { get; set; }
        /// <summary>
        /// 倒地站立配置数据
        /// </summary>
        public FaceDownFaceUpData FaceDownFaceUpData { get; set; }
        /// <summary>
        /// 帮忙数据
        /// </summary>
        public HelpData HelpData { get; set; }
        /// <summary>
        /// 特殊移动
        /// </summary>
        public bool SpecialMove { get; set; }

        /// <summary>
        /// 是否掉落武器
        /// </summary>
        public bool DropWeaponWhenDead { get; set; }
        
        /// <summary>
        /// 是否被取消禁用对话
        /// </summary>
        public bool isTalkBannedManually { get; set; }


        /// <summary>
        /// 是否被僵尸袭击后存在过，给气泡用
        /// </summary>
        public bool HasBattledWithZombieRecently { get;private set; }

        /// <summary>
        /// NPCController表示无交易物品的时候返回false
        /// </summary>
        public virtual bool CanTrade
        {
            get
            {
                //预防部分没有初始化背包时返回 true
                if (Bag == null)
                {
                    return false;
                }

                //无交易物品返回false
                if (Bag.IsEmpty())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// NPC与玩家的关系
        /// </summary>
        public NpcRelationshipV2 FriendShipType => Actor.FriendShipType;

        /// <summary>
        /// NPC逃跑的目标点；在 NormalNPCEscapeAI 会设置为一个随机的巡逻点
        /// </summary>
        public Transform EscapePoint { get; set; }

        /// <summary>
        /// 是否为闲逛NPC
        /// </summary>
        [Preserve]
        public virtual bool IsWandering => false;
        
        /// <summary>
        /// 角色卡
        /// </summary>
        public Sprite RoleSprite
        {
            get
            {
                if (_roleSprite != null)
                    return _roleSprite;
                return null;
            }
            set
            {
                _roleSprite = value;
            }
        }
        
        /// <summary>
        /// 对话时的类型（冷漠、热情、假热情）
        /// </summary>
        public TalkType TalkType { get;  set; }
        public bool IsGrayName { get; set; }

        #endregion

        #region ITargetState
        /// <summary>
        /// Knock-back is allowed unless the NPC is trapped or configured as immovable.
        /// </summary>
        public override bool CanMoveBack => !IsTrapped && !_cantMove;

        /// <summary>
        /// Trapping also requires an active attack detector and that NPCService does not list this
        /// NPC as a friend.
        /// </summary>
        public override bool CanTrap => base.CanTrap && AttackDetector.IsDetectorActive() && !NPCService.CheckIsFriendNpc(this);

        /// <summary>
        /// A downed NPC cannot be attacked, whatever the base rules say.
        /// </summary>
        public override bool CanBeAttack
        {
            get
            {
                if (IsDown())
                {
                    return false;
                }

                return base.CanBeAttack; 
            }
        }

        #endregion
        
        #region Legacy NPC
        protected EnemyAIController _enemyAiController;
        private EnemyEffectStateController enemyEffectStateController;

        [HideInInspector]
        public SkinnedMeshRenderer[] skinnedMeshRenderers;

        [HideInInspector]
        public MeshRenderer[] meshRenderers;

        [HeaderAttribute("Transform")]
        private const string nodeName_head = "Bip001 Head";
        private Transform trans_head;

        GameObject currentPickableItem;
        private NavMeshAgent _navAgent;
        /// <summary>
        /// Optional; every timeline method here does nothing when it is unassigned.
        /// </summary>
        [SerializeField] EnemyTimelineController timelineCtrl;
        private bool _deathProtection;
        protected bool _awakeFlag;
        private bool _npcDataInitFlag;

        [Header("Raid")]
        public bool _willRaid;

        [SerializeField] private Icon3D paralyzedProgressBar;
        [SerializeField] private Animator _animator;
        public LookController lookCtrl;

        /// <summary>
        /// When set, HandleDamage never enters the Hurt state.
        /// </summary>
        [SerializeField] private bool DisableHurt;
        /// <summary>
        /// Lets Aimable skip the no-friendly-fire friendship rule.
        /// </summary>
        [SerializeField] private bool forceBattle;
        /// <summary>
        /// Makes every counted hit arm the elbow-strike counterattack at once.
        /// </summary>
        [SerializeField] private bool alwaysTriggerElbowStrike;
        /// <summary>
        /// Invoked at the very end of OnEnterDead.
        /// </summary>
        public UnityEvent onDead;

        private PathInfo _pathInfo;
        [NonSerialized] private NPCActor _npcData;
        private Transform _targetTrans;
        private AttackDetector _enemyTargetDetector;
        private RescueContext _rescueContext;
        private bool _initialized;
        protected bool _isLockedByPlayer;
        /// <summary>
        /// Set when damage from an IZombie leaves HP at 0 or below.
        /// </summary>
        public bool _killByZombieFlag;
        private Sprite _roleSprite;
        protected NPCAIState _npcAIState;
        private bool _catchStateFlag;
        private bool _catchStateExitFlag;
        /// <summary>
        /// Set only by Down and never cleared in this class; IsDown returns it.
        /// </summary>
        private bool _tempIsDown;
        /// <summary>
        /// Empty until RendererSetting finds an OcclusionRendererReference, so the highlight loops
        /// do nothing for models without one.
        /// </summary>
        private Renderer[] aimRelevantRenderers = Array.Empty<Renderer>();
        private PickableItemSensor _pickableItemSensor;
        private DelegatedTaskCancelResult _cancelResult;
        #endregion Legacy NPC
        
        #region Unity Events

        /// <summary>
        /// Resets the bound data and prepares a reusable path buffer of 16 corners for MoveToward.
        /// It then registers with the buff and poison-fog services, which OnDestroy undoes. With
        /// autoBind set, data from NPCSystem is bound right away, and OnAwake runs last for
        /// subclasses.
        /// </summary>
        private void Awake()
        {
            _npcData = null;
            _pathInfo = new PathInfo()
            {
                Destination = transform.position,
                Path = new NavMeshPath(),
                Corners = new Vector3[16]
            };

            BuffService.RegisterBuffOwner(this);
            PoisonFogService.RegisterPoisonable(this);
            if (autoBind)
            {
                Bind(NPCSystem.instance.GetNPC_RTDData(NpcId));
            }

            OnAwake();
        }
        
        /// <summary>
        /// Subclasses that override this should call base, so that the minimap marker used by
        /// SetMinimapMarkerColor is still found.
        /// </summary>
        protected virtual void OnAwake()
        {
            _miniMapMarker = GetComponent<MiniMapMarker>();
        }
        
        private void LateUpdate()
        {
            // Runs in LateUpdate, after the Animator has posed the model for the frame.
            UpdateWeaponAnchorTransform();
        }
        
        private void OnDestroy()
        {
            BuffService.UnregisterBuffOwner(this);
            PoisonFogService.UnregisterPoisonable(this);
        }
        #endregion

        #region 生命周期

        [SerializeField] bool autoBind;

        /// <summary>
        /// Attaches persistent data. The actor's bag is resized to MaxBagCellCount when its size
        /// differs, and HP on EnemyParent is refilled to HpUpperLimit (_npcMaxHp), so rebinding a
        /// wounded NPC restores full health. Face-down/face-up data is copied only when the actor
        /// carries some; otherwise the earlier value stays.
        /// </summary>
        public void Bind(NPCActor actor)
        {
            _npcData = actor;
            if (_npcData.Bag.SlotCount != MaxBagCellCount)
            {
                _npcData.Bag.SetBagSlotCount(MaxBagCellCount);
            }

            EnemyParent.MaxHp = HpUpperLimit;
            EnemyParent.Hp = EnemyParent.MaxHp;

            if (actor is {_faceDownFaceUpData: not null})
            {
                FaceDownFaceUpData = actor._faceDownFaceUpData;
            }
        }

        /// <summary>
        /// Adds a Down state that can be entered from any state whenever IsDown is true. Because
        /// _tempIsDown is never cleared here, the condition stays true once Down has been called.
        /// </summary>
        protected override void StateMachineSetup()
        {
            base.StateMachineSetup();
            
            _stateMachine.AddState
                (
                "Down",
                onEnter: (state) =>
                {
                    // On entering Down, the NPC first stops searching and clears hatred, so it
                    // stops chasing.
                    DisableSearchTarget();
                    ClearHatred();
                    //倒地时喊话
                    var downTalkSelf = GetEnemyData().DownTalkSelfGroup;
                    // With a DownTalkSelfGroup configured, one line is picked uniformly: integer
                    // Random.Range excludes its maximum, so with 3 terms the index is 0, 1 or 2.
                    // The line shows as a bubble for 3 seconds.
                    if (downTalkSelf != null)
                    {
                        //随机喊话台词
                        string term = downTalkSelf._terms[UnityEngine.Random.Range(0, downTalkSelf._terms.Count)];
                        DialogueService.ShowDialogueBubble(gameObject, term, new Vector3(0, 0, 0), 3f);
                    }
                    // Moves the NPC's parent object under the scene object named LevelBase.
                    // GameObject.Find only finds that object while it exists and is active.
                    transform.parent.SetParent(GameObject.Find("LevelBase").transform);
                    AnimatorProxy.CrossFade(GetAnimName("down"), 0.2f);
                }
                );
            _stateMachine.AddTransitionFromAny("Down", t => IsDown());
        }
        /// <summary>
        /// Order matters here. EnemyParent supplies the move data and the transform used for the
        /// NavMeshAgent and locomotion. The AnimatorProxy is created before InitTimelineController
        /// reads its animator. Search detection is configured from GetEnemyData before the AI
        /// controller is added, and _awakeFlag is raised only after OnInitialize has run.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            var enemyParent = EnemyParent;
            
            SetMoveData(enemyParent.MoveDatas);
            _targetTrans = enemyParent.transform;
            _navAgent = _targetTrans.GetComponent<NavMeshAgent>();
            if (_navAgent)
            {
                _navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.GoodQualityObstacleAvoidance;
            }

            Animator anim = ModelTransform.GetComponent<Animator>();
            AnimaController = anim;
            AnimatorProxy = new AnimatorProxy();
            AnimatorProxy.InitAsAnimator(anim);
            legControl = anim.GetComponent<LegAnimationController>();
            if (legControl == null)
            {
                legControl = anim.gameObject.AddComponent<LegAnimationController>();
            }

            _searchDetector = GetComponent<CompHumanDetect>();
            _locomotion = GetComponent<CompLocomotion>();

            _attackDetect = GameSpawn.CreateEnemyTargetV2(ModelTransform, Vector3.zero);
            _attackDetect.InitAttackTarget(AttackTargetType.Enemy);
            _attackDetect.Owner = this;

            // Locomotion setup is wrapped so that a failure is logged without stopping the rest of
            // Initialize. _movementData's x, y and z are passed as the three path-finding values,
            // and immovable NPCs get locomotion disabled.
            try
            {
                if (_locomotion)
                {
                    _locomotion.SetupLocomotion(_targetTrans);
                    _locomotion.SetPathFind(_movementData.x, _movementData.y, _movementData.z);
                    if (_cantMove)
                    {
                        _locomotion.enabled = false;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            //非上帝npc，有碰撞空间
            if (_godNpc == false)
            {
                // Ordinary NPCs get a 0.8 x 1.5 x 0.8 hit detector raised 0.7 units. God NPCs
                // ignore all attacks and have the detector deactivated, which also makes Aimable
                // return false for them.
                _enemyTargetDetector = _attackDetect;
                _enemyTargetDetector.SetDetectorSize(0.8f, 1.5f, 0.8f);
                _enemyTargetDetector.transform.localPosition = new Vector3(0f, 0.7f, 0f);
                _enemyTargetDetector.Owner = this;
            }
            else
            {
                //关闭AOE
                _enemyTargetDetector = _attackDetect;
                _enemyTargetDetector.SetAllAtkIgnore();
                _enemyTargetDetector.SetDetectorActive(false);
                _enemyTargetDetector.gameObject.SetActive(false);
            }

            // Falls back from the serialized Animator to one on this object, then to the first one
            // found in children.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
                if (_animator == null)
                {
                    _animator = GetComponentInChildren<Animator>();
                }
            }
            
            // Keeps the Animator's state when the object is disabled and enabled again.
            _animator.keepAnimatorStateOnDisable = true;
            _stateController = new StateController(this, _animator);
            _stateController.setupStates();
            enemyEffectStateController = gameObject.AddComponent<EnemyEffectStateController>();
            enemyEffectStateController.Set(_stateController, this);
            enemyEffectStateController.TryChangeState(EnemyState.ground_idle);
            // Detector state changes are routed to OnDetectStateChange; Destroy and
            // DisableDectectState clear this callback again.
            GetSearchDetector._stateChangeCallback = OnDetectStateChange;
            GetSearchDetector._detectFields.SetFrom(GetEnemyData().DetectFields);
            GetSearchDetector.SetDetectors(GetEnemyData().Detects);

            // Human-enemy search users are ignored from the start.
            bool ignorePlayer = true;
            GetSearchDetector.SetIgnore(ignorePlayer, SearchDetectorUserType.Enemy_Human);
            // Equips the configured weapon as a hidden right-hand item; an empty WeaponId skips
            // this.
            NPCWeaponEquip(WeaponId);
            OnInitHeadLook();

            //初始化血量指示器
            if (TryGetComponent(out DurableIndicator _durableIndicator))
            {
                _durableIndicator.SetValueNoAnim(DurableValue);
            }

            //初始化Timeline播放器
            InitTimelineController();

            RendererSetting();
            
            _enemyAiController = gameObject.AddComponent<EnemyAIController>();
            
            // The AI controller receives InitPos when one was set, otherwise the current position;
            // InitPos is then overwritten with the current position.
            var initPos = (InitPos != Vector3.zero) ? InitPos : transform.position; 
            SetInitPos(transform.position);
            _enemyAiController.SetAIController(this, initPos, Vector3.zero);

            DontFindZombieAnling dontFind;
            // Models that carry DontFindZombieAnling exclude Player_Zombie users from the valid
            // found targets.
            if (_modelTransform.TryGetComponent(out dontFind))
            {
                GetDetector.AddNotValidFoundTargetType(SearchDetectorUserType.Player_Zombie);
            }
            
            // Rolls the number of hits needed for an elbow strike from EnemyData's range, with its
            // upper bound raised by one.
            ElbowAttackCounterCount = UnityEngine.Random.Range(EnemyData.ElbowAttackCounterCountRange.x, EnemyData.ElbowAttackCounterCountRange.y + 1);
            
            // A CharacterHeight on the model replaces the 1.7 default height used by
            // GetAimTrianglePosition.
            if(ModelTransform != null && ModelTransform.TryGetComponent(out CharacterHeight characterHeight))
            {
                _modelHeight = characterHeight.Height;
            }
            
            OnInitialize();
            _awakeFlag = true;
        }
        
        /// <summary>
        /// Builds the full drop list and spills it one item at a time through DropItems. The weapon
        /// drops only when DropWeaponWhenDead is set, a WeaponId exists and a roll in [0,1] comes
        /// out under WeaponDropProbability; its durability is rolled from WeaponDropEnduranceRange.
        /// Bag items come next, then the configured _dropItems, which are added only while the
        /// _dropCheckTaskId task has not passed.
        /// </summary>
        public override void OnDrop()
        {
            List<ItemInfo> dropList = new List<ItemInfo>();

            string weaponNameId = null;
            string weaponId = WeaponId;

            if (DropWeaponWhenDead && !string.IsNullOrEmpty(weaponId) && UnityEngine.Random.Range(0f, 1f) < WeaponDropProbability)
            {
                WeaponData weaponData = SingletonData.WeaponDatabase.GetData(WeaponId);
                weaponNameId = weaponData.NameId;
                
                ItemInfo weaponDrop =
                    ItemService.CreateItemInfo(weaponNameId, 1, UnityEngine.Random.Range(WeaponDropEnduranceRange.x, WeaponDropEnduranceRange.y + 1));
                
                dropList.Add(weaponDrop);
            }

            if (Bag != null)
            {
                //武器的掉落已经加入掉落列表
                ItemInfo[] itemInfos = Bag.GetAllItem();
                for (int i = 0; i < itemInfos.Length; i++)
                {
                    // Bag entries whose id equals the dropped weapon's name id are skipped,
                    // because the weapon was already added with its rolled durability. When no
                    // weapon dropped, weaponNameId stays null.
                    if (itemInfos[i].itemId == weaponNameId) continue;
                    dropList.Add(itemInfos[i]);
                }
            }

            //---检查任务已完成以后再吐出
            string taskId = this._dropCheckTaskId;
            if (!string.IsNullOrEmpty(taskId))
            {
                bool taskPassed = StorylineService.CheckTaskPassed(taskId, false);
                if (!taskPassed)
                {
                    foreach (var dropItem in this._dropItems)
                    {
                        ItemInfo itemInfo = ItemService.CreateItemInfo(dropItem.ItemId, dropItem.Count, dropItem.Endurance);
                        dropList.Add(itemInfo);
                    }
                }
            }
            //---检查任务已完成以后再吐出

            StartCoroutine(DropItems(dropList));
        }

        /// <summary>
        /// Death handling after the base. It raises NPC_Death for this NpcId, disables interaction
        /// and detection, hides the bubble, plays a skin-specific death voice at the NPC's position
        /// and invokes onDead last.
        /// </summary>
        public override void OnEnterDead()
        {
            base.OnEnterDead();
            NPCSystem.instance.CallNPCEvent(NPCEvents.NPC_Death, NpcId);
            SetInteractable(false);
            DisableDectectState();
            if (_dialogueBubbleBehaviour != null)
            {
                _dialogueBubbleBehaviour.gameObject.SetActive(false);
            }
            SoundPlayer.PlayOneShot(NPCSpawnHelper.GetDeadVoiceFromSkin(ModelTransform.gameObject), transform.position);
            onDead?.Invoke();
        }

        /// <summary>
        /// Sums trade value times stack count over every bag item, skipping ids that have no
        /// prototype; a missing bag yields 0. Example: 3 items worth 5 plus 2 worth 4 give 15 + 8 =
        /// 23. The int cast applies to the unit value before the multiplication.
        /// </summary>
        public int CalculateBagItemTotalTradeValue()
        {
            Bag bag = Actor.Bag;
            if (bag == null)
            {
                return 0;
            }

            ItemInfo[] itemInfos = bag.GetAllItem();
            int totalValue = 0;
            foreach (ItemInfo itemInfo in itemInfos)
            {
                var itemData = ItemService.GetItemPrototypeByItemId(itemInfo.itemId);
                if (itemData != null)
                {
                    totalValue += (int)itemData.Tradevalue * itemInfo.count;
                }
            }

            return totalValue;
        }

        /// <summary>
        /// Starts from the effect-state movement factor and subtracts 0.3 for each accumulated
        /// stack of every ReduceMovementSpeedBuff, clamped at 0. Example: factor 1 with two stacks
        /// gives 1 - 0.6 = 0.4; four stacks would give -0.2, which is returned as 0. It needs
        /// Initialize, which creates enemyEffectStateController.
        /// </summary>
        public float MoveSpeedScale
        {
            get
            {
                float scale = enemyEffectStateController.GetMovementFactor;
                foreach (ICharacterBuff buff in Buffs)
                {
                    if (buff is ReduceMovementSpeedBuff reduceBuff)
                    {
                        scale -= 0.3f * reduceBuff.accumulateCount;
                    }
                }

                if (scale < 0f)
                {
                    scale = 0f;
                }

                return scale;
            }
        }

        public float GetCatchTime()
        {
            return 0f;
        }

        /// <summary>
        /// Aggressive mode replaces detection with fixed fields (1, 1.5, 10) and three all-around
        /// detectors for smell, sound and sight, each with radius 1000. Turning it off restores
        /// both the fields and the detectors from the enemy data, which discards any radius set
        /// through SetNpcDetectorsRadius.
        /// </summary>
        [Preserve]
        public void SetNpcAggressive(bool isAggressive)
        {
            if (isAggressive)
            {
                GetSearchDetector._detectFields.SetFrom(SearchDetectFields.CreateInstance(1f,1.5f,10f));
                SearchDetect.SearchDetectorInfo[] detectorInfos = new SearchDetect.SearchDetectorInfo[]
                {
                    SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Smell, 1000, 1f, false, 360f),
                    SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sound, 1000, 1f, false ,360f),
                    SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sight, 1000, 1f, false, 360f)
                };
                GetSearchDetector.SetDetectors(detectorInfos);
            }
            else
            {
                GetSearchDetector._detectFields.SetFrom(GetEnemyData().DetectFields);
                GetSearchDetector.SetDetectors(GetEnemyData().Detects);
            }
        }
        
        /// <summary>
        /// Replaces all detectors with smell, sound and sight detectors that share one radius and a
        /// full 360-degree angle. The detect fields are left unchanged.
        /// </summary>
        [Preserve]
        public void SetNpcDetectorsRadius(float radius)
        {
            SearchDetect.SearchDetectorInfo[] detectorInfos = new SearchDetect.SearchDetectorInfo[]
            {
                SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Smell, radius, 1f, false, 360f),
                SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sound, radius, 1f, false, 360f),
                SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sight, radius, 1f, false, 360f),
            };
            GetSearchDetector.SetDetectors(detectorInfos);
        }
        
        /// <summary>
        /// Returns the smallest detector radius, or the largest when isMax is set, and 0 when the
        /// detector is missing or has no detectors. Example: radii 8, 12 and 20 give 8, or 20 with
        /// isMax. Since at least one detector exists past the guard, the seed values float.MaxValue
        /// and float.MinValue are always replaced.
        /// </summary>
        [Preserve]
        public float GetNpcDetectorsRadius(bool isMax = false)
        {
            if(!GetSearchDetector || GetSearchDetector.GetDetectorInfos == null || GetSearchDetector.GetDetectorInfos.Count() <= 0)
            {
                return 0f;
            }
            float radius = isMax ? float.MinValue : float.MaxValue;
            foreach(var info in GetSearchDetector.GetDetectorInfos)
            {
                if(isMax)
                {
                    radius = Mathf.Max(radius, info._radius);
                }
                else
                {
                    radius = Mathf.Min(radius, info._radius);
                }
            }
            return radius;
        }

        protected virtual void OnInitialize()
        {
        }
        #endregion 生命周期

        #region 移动控制
        /// <summary>
        /// Seconds a fade in IE_Fade takes; it must be above 0 because the fade step divides by it.
        /// </summary>
        [HeaderAttribute("Transparent")]
        [SerializeField]
        private float fadeOutTime = 3f;

        #endregion 移动控制

        #region 状态控制
        /// <summary>
        /// Runs the subclass frame logic first, then ticks the leg animation controller.
        /// </summary>
        private void Update()
        {
            OnUpdate();
            if(legControl != null)
            {
                legControl.OnUpdate();
            }
        }
        /// <summary>
        /// Advances knock-back, slow-motion and blindness effects by the frame's scaled delta time,
        /// then refreshes the minimap marker color.
        /// </summary>
        protected virtual void OnUpdate()
        {
            float deltaTime = Time.deltaTime;
            UpdateMoveBackEffect(deltaTime);
            UpdateSlowMotion(deltaTime);
            UpdateBlindEffect(deltaTime);
            SetMinimapMarkerColor();
        }
        
        /// <summary>
        /// Physics-rate driver that does nothing until an actor is bound. It cancels knock-back on
        /// a down or dead NPC, refreshes which player types the detector ignores, and ticks the
        /// bubble, state machine, elbow-strike counter, threat and look logic. Last, it maps
        /// _npcAIState onto AI changes, for NPCControllerNormalAI instances only.
        /// </summary>
        private void FixedUpdate()
        {
            if (Actor == null)
                return;
            
            float deltaTime = Time.fixedDeltaTime;
            
            bool bDown = IsDown() || Dead;
            if (_moveBackEffect != null)
            {
                if (bDown)
                {
                    // Zeroing the remaining time and dropping the reference stops the push-back on
                    // a down or dead NPC.
                    _moveBackEffect.remainTime = 0f;
                    _moveBackEffect = null;
                }
            }

            //--恶人不可交易不可对话, 影响 SearchTargetUser 的可搜索状态, 以及对话气泡;
            bool npcCondition1 = !NPCService.GetNpcIsAgainstPlayer(_npcData._friendshipLv);
            // Non-hostile NPCs have the detector ignore the Player user type, and hostile ones
            // stop ignoring it. This is recomputed every physics tick.
            GetDetector.SetIgnore(npcCondition1, SearchDetectorUserType.Player);

            //--对于坏人, 可搜索状态由 _hatredSet 决定;
            bool isBadGuy = Actor._friendshipLv < 2;
            // A friendship level below 2 keeps Player_Zombie users searchable, and level 2 or
            // higher ignores them. This level test is separate from the IsBadGuy flag.
            GetSearchDetector.SetIgnore(!isBadGuy, SearchDetectorUserType.Player_Zombie);

            UpdateDialogueBubble(deltaTime);
            _stateMachine.OnLogic();
            ClearElbowStrikeDamageCounter(deltaTime);

            UpdateThreatenDetect();
            UpdateLookPlayer(Time.fixedDeltaTime);

            NPCControllerNormalAI normalAI = this as NPCControllerNormalAI;
            if (normalAI == null)
                return;
            
            // Each case acts only when the AI is not already in the matching state. So the AI
            // switch, interaction lock and bubble event happen once per transition, even though
            // this code runs every physics tick.
            switch (_npcAIState)
            {
                case NPCAIState.Exit:
                {
                    if (normalAI.GetCurrentAI() != NPCAIStateType.NPCAI_Exit)
                    {
                        SetInteractable(false);
                        normalAI.ChangeAI(NPCAIStateType.NPCAI_Exit);
                        // Rain changes which exit bubble event fires.
                        if (WeatherSystem.GetIsRaining())
                        {
                            TriggerEvent("RainExit");
                        }
                        else
                        {
                            TriggerEvent("ExitScene");
                        }
                    }
                    break;
                }
                case NPCAIState.Escape:
                {
                    if (normalAI.GetCurrentAI() != NPCAIStateType.NPCAI_Escape)
                    {
                        SetInteractable(false);
                        // Escape sets the blackboard flag, unequips the right-hand item and sets
                        // the NavMeshAgent's avoidance priority to 20. In Unity a lower number
                        // means higher avoidance importance, so agents with larger values give way
                        // to the fleeing NPC.
                        NpcBlackboard._escapeFlag = true;
                        UnEquipRightHand();
                        normalAI.ChangeAI(NPCAIStateType.NPCAI_Escape);
                        Locomotion.navMeshAgent.avoidancePriority = 20;
                        TriggerEvent("Escape");
                    }

                    break;
                }
                case NPCAIState.Alarm:
                    if (normalAI.GetCurrentAI() != NPCAIStateType.NPCAI_Alarm)
                    {
                        SetInteractable(false);
                        normalAI.ChangeAI(NPCAIStateType.NPCAI_Alarm);
                        // Alarm reuses the Escape bubble event.
                        TriggerEvent("Escape");
                    }
                    break;
                default:
                    break;
            }
        }

        private GameObject _lookTarget;
        private float _lookRemainTime;

        public GameObject LookTarget => _lookTarget;
        
        /// <summary>
        /// Sets a look target that expires after 5 seconds of physics time; a new request restarts
        /// the timer. At a 0.02 s fixed step that is 250 ticks.
        /// </summary>
        public void RequestLook(GameObject target)
        {
            _lookTarget = target;
            _lookRemainTime = 5f;
        }
        
        public void RequestLookPlayer()
        {
            // Casts the main player to ILife to get its GameObject, so a main player must exist.
            RequestLook(((ILife)CharacterService.GetMainPlayer()).Entity);
        }

        /// <summary>
        /// Turns looking off when there is no player, when the NPC is dead or when no target is
        /// set. Otherwise it only counts down, and once the timer expires the target is cleared, so
        /// the next tick disables looking.
        /// </summary>
        private void UpdateLookPlayer(float deltaTime)
        {
            if(CharacterService.GetMainPlayer() == null)
            {
                SetEnableLook(false);
                return;
            }

            if(Dead)
            {
                // 死亡需要继续走遗体逻辑，这里先直接关闭原有逻辑，后续统一迁移
                SetEnableLook(false);
                return;
            }

            if (LookTarget == null)
            {
                SetEnableLook(false);
                return;
            }
            
            _lookRemainTime -= deltaTime;
            if(_lookRemainTime <= 0)
            {
                _lookTarget = null;
                return;
            }
        }

        /// <summary>
        /// Looks for a LookController at the relative path Rig/Look under the model. Without one,
        /// lookCtrl stays null and SetEnableLook does nothing.
        /// </summary>
        private void OnInitHeadLook()
        {
            Transform lookTransform = ModelTransform.Find("Rig/Look");
            if (lookTransform)
            {
                lookCtrl = lookTransform.GetComponent<LookController>();
                return;
            }

            Debug.LogWarning(NpcId + ", Does not contain look controller");
        }

        public void SetEnableLook(bool enable)
        {
            if (lookCtrl == null)
            {
                return;
            }

            lookCtrl.LookEnable = enable;
        }

        /// <summary>
        /// CheckPlayerStink为通过玩家的buff检测判断是否发生威胁
        /// </summary>
        private void UpdateThreatenDetect()
        {
            // A player counts as threatening when within 5 units on the XZ plane and carrying the
            // HostileByHumans buff; a null player never counts.
            bool CheckPlayerStink(IPlayer player)
            {
                if (player == null)
                {
                    return false;
                }

                if (SUtils.GetDistance_XZ(player.GetTransform(), transform) > 5)
                {
                    return false;
                }

                return player.HasBuff("HostileByHumans");
            }

            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            IPartner partnerPlayer = CharacterService.GetPartnerPlayer();

            // Only NPCControllerNormalAI instances react. Hostile threat detection is turned on
            // when the main player or the partner qualifies and it is not yet on, and turned off
            // once neither qualifies.
            NPCControllerNormalAI npcController = this as NPCControllerNormalAI;
            if (npcController != null)
            {
                if (CheckPlayerStink(mainPlayer) || CheckPlayerStink(partnerPlayer))
                {
                    if (!npcController.IsThreaten_Stink)
                    {
                        npcController.EnableThreatenDetect(true, NPCThreatenType.Hostile);
                    }
                }
                else if (IsThreaten_Stink)
                {
                    npcController.EnableThreatenDetect(false, NPCThreatenType.Hostile);
                }
            }
        }
        /// <summary>
        /// Bubbles tick only while CanSpeak holds, so the bubble behaviour of a dead or muted NPC
        /// stops advancing.
        /// </summary>
        protected virtual void UpdateDialogueBubble(float deltaTime)
        {
            if (!CanSpeak)
            {
                return;
            }
            
            
            if (_dialogueBubbleBehaviour != null)
            {
                _dialogueBubbleBehaviour.Tick(deltaTime);
            }
        }
        /// <summary>
        /// Reads Actor first, so it requires a bound actor.
        /// </summary>
        public override bool CanSpeak
        {
            get
            {
                //npc有没有存活
                if (!Actor.State_IsAlive)
                {
                    return false;
                }
                //npc可不可与别人对话
                if (NpcBlackboard._autoTalkDisableFlag)
                {
                    return false;
                }
                //尸体不说话
                if (Dead)
                {
                    return false;
                }

                return true;
            }
        }
        #endregion 状态控制

        #region 属性值与类型

        public override Transform HeadTransform => GetTransform_Head();

        public override int HpUpperLimit => _npcMaxHp;

        /// <summary>
        /// Being down counts as destructed, the same as being dead.
        /// </summary>
        public override bool Destructed
        {
            get
            {
                if (Dead)
                {
                    return true;
                }

                if (IsDown())
                {
                    return true;
                }

                return false;
            }
        }

        public override bool CanBeAttackWhenDestructed => true;
        #endregion 属性值与类型

        #region AI控制
        /// <summary>
        /// Picks an idle animation by weight. On the first call the config weights become a cached
        /// cumulative table scaled to 0..1: weights 1, 1 and 2 give 0.25, 0.5 and 1.0, and a roll
        /// of 0.6 selects the third entry. The first entry is the fallback. The table is built once
        /// per controller, so later config changes do not reach it.
        /// </summary>
        public override string GetWanderWaitAnimId()
        {
            var npcIdleWeight = SingletonData.NpcConfig._idleWeight;

            if (tempRates.Count == 0)
            {
                float totalWeight = 0f;
                for (int i = 0; i < npcIdleWeight.Length; i++)
                {
                    totalWeight += npcIdleWeight[i].weight;
                    tempRates.Add(totalWeight);
                }
                for (int i = 0; i < tempRates.Count; i++)
                {
                    tempRates[i] /= totalWeight;
                }
            }

            float random = UnityEngine.Random.value;
            var animState = npcIdleWeight[0];
            for (int i = 0; i < tempRates.Count; i++)
            {
                if (random <= tempRates[i])
                {
                    animState = npcIdleWeight[i];
                    break;
                }
            }

            string name = animState.idleAnimName;
            return GetAnimName(name);
        }

        /// <summary>
        /// Cached cumulative probabilities for GetWanderWaitAnimId; an empty list means the table
        /// has not been built yet.
        /// </summary>
        List<float> tempRates = new List<float>();

        #endregion AI控制
        #region 瘫痪效果
        /// <summary>
        /// Snaps to the stop animation with no blend and shows the paralysis progress bar, which
        /// SetParalyzedProgressBarValue updates.
        /// </summary>
        public void OnEnterParalyzed()
        {
            AnimatorProxy.Play(GetAnimName("stop"), 0f);
            ParalyzedProgressBar.gameObject.SetActive(true);
        }

        public void OnExitParalyzed()
        {
            ParalyzedProgressBar.gameObject.SetActive(false);
        }

        public void SetParalyzedProgressBarValue(float value)
        {
            ParalyzedProgressBar.Progress = value;
        }
        #endregion
    #region 受击
        /// <summary>
        /// Delivers this NPC's outgoing hit to damage.AttackTarget. A fresh AttackDamage carries
        /// the incoming DamageValue and the weapon's Power and targets the victim's transform. Its
        /// effect is anchored midway between attacker and target and raised 1 unit: from (0,0,0) to
        /// a target at (2,0,4) the core point is (1,1,2) and the direction is (2,0,4). Hitting an
        /// IZombie sets HasBattledWithZombieRecently, which nothing in this class clears.
        /// </summary>
        public override void HandleAttack(IAttackDamage damage)
        {
            IAttackTarget target = damage.AttackTarget;
            
            AttackDamage attackDamage = new AttackDamage(this, transform.position,
                enemyWeaponData.BaseAtk * ZombieService.GetDamageMultiplier());

            switch (target.AttackTargetType)
            {
                // Player and Cody targets are spared when the friendship level forbids friendly
                // fire. Otherwise HasAttackUs is set, recording that this NPC attacked the player
                // side.
                case AttackTargetType.Player:
                    if (NPCService.NpcIsNoFriendlyFire(_npcData._friendshipLv))
                    {
                        return;
                    }
                    HasAttackUs = true;
                    break;
                case AttackTargetType.Cody:
                    if (NPCService.NpcIsNoFriendlyFire(_npcData._friendshipLv))
                    {
                        return;
                    }
                    HasAttackUs = true;
                    break;
                // NPC targets listed in this NPC's FriendshipLink linkedNPCs are not hit.
                case AttackTargetType.Enemy:
                    var npc = target as NPCController;
                    if (npc is not null)
                    {
                        var linkData = FriendshipLink;
                        if (linkData is not null)
                        {
                            for (int i = 0; i < linkData.linkedNPCs.Length; i++)
                            {
                                if (linkData.linkedNPCs[i] == npc.NpcId)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    break;
                // A bad guy does not hit BadGuy targets unless it is blinded.
                case AttackTargetType.BadGuy:
                    if (IsBadGuy && !enemyEffectStateController.isBlind)
                    {
                        return;
                    }
                    break;
            }

            attackDamage.SetAttackDamage(this, transform.position,
                damage.DamageValue,
                enemyWeaponData.Power);

            attackDamage.AddTarget(target.Entity.transform);
            
            var pos = target.Entity.transform.position;
            var corePos = (attackDamage.FromPosition + pos) / 2f + new Vector3(0,1,0);
            var dir = pos - attackDamage.FromPosition;
            attackDamage.SetSubInfo(enemyWeaponData._attackEffectType, corePos,dir, target.Entity.transform);
            attackDamage.CanTriggerElbowStrike = true;
            
            target.OnDamage(attackDamage);

            if(target is IZombie)
            {
                HasBattledWithZombieRecently = true;
            }
        }

        #endregion

        #region 行为事件
        /// <summary>
        /// 停止不动，持枪待命
        /// </summary>
        public void StartAlert(GameObject alertTarget)
        {
            // Picks a bring-out or aim clip by the melee weapon's animation type; any other type
            // passes an empty name to GetAnimName. The leg controller weight goes to 1 and layer 1
            // plays aim. EndAlert releases this by setting the weight back to 0.
            WeaponAnimaType weapon = MeleeWeapon.WeaponData.AnimaType;
                string weaponAnimState = string.Empty;
                switch (weapon)
                {
                    case WeaponAnimaType.Handgun:
                        weaponAnimState = "aim_handgun";
                        break;
                    case WeaponAnimaType.Rifle:
                        weaponAnimState = "rifle_bringout";
                        break;
                    case WeaponAnimaType.Slingshot:
                        weaponAnimState = "slingshot_bringout";
                        break;
                    case WeaponAnimaType.ShortArms:
                        weaponAnimState = "aim_shortarms";
                        break;
                    case WeaponAnimaType.LongArms:
                        weaponAnimState = "aim_longarms";
                        break;
                }
            AnimatorProxy.CrossFade(GetAnimName(weaponAnimState),0.15f);
            legControl.SetWeight(1f);
            AnimatorProxy.animator.Play("aim",1);
        }

        public void EndAlert()
        {
            legControl.SetWeight(0f);
        }

        /// <summary>
        /// Fright and worry play the same creeping loop on layer 0 and block interaction until the
        /// matching End call.
        /// </summary>
        public void StartBeScared()
        {
            AnimatorProxy.animator.Play("male_lie_creep_loop",0);
            SetInteractable(false);
        }

        public void EndBeScared()
        {
            SetInteractable(true);
        }

        public void StartWorry()
        {
            AnimatorProxy.animator.Play("male_lie_creep_loop",0);
            SetInteractable(false);
        }

        public void EndWorry()
        {
            SetInteractable(true);
        }

        #endregion

        #region Actor_Controller Non_Ref Legacy

        /// <summary>
        /// Follows a path through PathFindingUtils using the reused _pathInfo buffer. The rotation
        /// is passed by reference and written back to the transform.
        /// </summary>
        public override bool MoveToward(Vector3 destination, float speed, float deltaTime, float stopDistance)
        {
            Quaternion rot = transform.rotation;
            bool result = PathFindingUtils.MoveToward(_navAgent, Position, destination, speed, deltaTime, stopDistance,
                ref _pathInfo, ref rot);
            transform.rotation = rot;
            return result;
        }

        public DelegatedTaskOption[] GetDelegatedTaskOptionList()
        {
            return delegatedTaskOptionConfig.DelegatedTaskOptions;
        }


        /// <summary>
        /// Must be assigned before GetDelegatedTaskOptionList is called.
        /// </summary>
        [SerializeField] private NPCDelegatedTaskOptionConfig delegatedTaskOptionConfig;
        #endregion Actor_Controller Non_Ref Legacy
        
        #region IInteractTarget

        private readonly List<IInteractTarget> subTargets = new List<IInteractTarget>();

        /// <summary>
        /// 添加子交互目标
        /// </summary>
        /// <param name="target"></param>
        public void AddSubInteractTarget(IInteractTarget target)
        {
            // Sub-targets that are MonoBehaviours are parented to the NPC at its local origin, so
            // they move with it. TryCast and CheckAnySubTargetAvailable walk this list in the
            // order targets were added.
            subTargets.Add(target);

            MonoBehaviour mono = target as MonoBehaviour;
            if (mono != null)
            {
                mono.transform.SetParent(transform);
                mono.transform.localPosition = Vector3.zero;
                mono.transform.localRotation = Quaternion.identity;
            }
        }
        
        public List<ConfigurableConversationInteractOption> configurableConversationInteractOptions = new List<ConfigurableConversationInteractOption>();

        /// <summary>
        /// Each option is set up with this NPC before it is stored, then parented to the NPC at its
        /// origin.
        /// </summary>
        public void AddConfigurableConversationInteractOption(ConfigurableConversationInteractOption option)
        {
            option.Setup(this);
            configurableConversationInteractOptions.Add(option);

            option.transform.SetParent(transform);
            option.transform.localPosition = Vector3.zero;
            option.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Refreshes each option's availability before filtering, so the array reflects current
        /// conditions, in list order.
        /// </summary>
        public IConversationInteractOption[] GetConversationInteractOptions()
        {
            var retL = new List<IConversationInteractOption>();

            foreach (var option in configurableConversationInteractOptions)
            {
                option.CheckAvailable();
                if(option.Available)
                {
                    retL.Add(option);
                }
            }
            return retL.ToArray();
        }

        public void AddForceDetectTarget(SearchTarget target)
        {
            GetDetector.AddForceIncludedTarget(target);
        }

        /// <summary>
        /// Forces every SearchTarget on the object and its children into detection. Unity's default
        /// GetComponentsInChildren skips inactive children.
        /// </summary>
        public void AddForceDetectTarget(GameObject targetGo)
        {
            var targets = targetGo.GetComponentsInChildren<SearchTarget>();
            foreach (var target in targets)
            {
                AddForceDetectTarget(target);
            }
        }

        /// <summary>
        /// 添加对话气泡行为
        /// </summary>
        /// <param name="behaviour"></param>
        public void AddDialogueBubbleBehaviour(NpcDialogueBubbleBehaviour behaviour)
        {
            // Only one bubble behaviour is kept, and adding another replaces the reference. The
            // new one is reparented and reset before Setup binds it to this NPC.
            _dialogueBubbleBehaviour = behaviour;
            _dialogueBubbleBehaviour.transform.SetParentAndReset(transform);
            _dialogueBubbleBehaviour.Setup(this);
        }

        #endregion IInteractTarget
        
        #region DialogueBubbleBehaviour
        protected NpcDialogueBubbleBehaviour _dialogueBubbleBehaviour;
        #endregion

        #region BubbleBehaviour and Event
        /// <summary>
        /// One reused event instance serves string events. TriggerEvent(string) renames it on each
        /// call, so a receiver that keeps the object sees its name change on the next call.
        /// </summary>
        private readonly EmptyEvent _voidEvent = new EmptyEvent(string.Empty);
        /// <summary>
        /// Typed events are forwarded as given. Without a bubble behaviour, events of both kinds
        /// are dropped.
        /// </summary>
        public void TriggerEvent<T>(T evt) where T:IEvent
        {
            ForwardEventToDialogueBubbleBehaviour(evt);
        }

        public void TriggerEvent(string evtName)
        {
            _voidEvent.SetName(evtName);
            ForwardEventToDialogueBubbleBehaviour(_voidEvent);
        }

        public void SetNpcFriendshipLevel(NpcRelationshipV2 toLevel)
        {
            NPCUpdateSystem.SetNpcFriendshipLevel(Actor, toLevel);
        }
        
        /// <summary>
        /// 转发事件给对话气泡
        /// </summary>
        /// <param name="evt"></param>
        private void ForwardEventToDialogueBubbleBehaviour(IEvent evt)
        {
            if (_dialogueBubbleBehaviour == null)
            {
                return;
            }

            _dialogueBubbleBehaviour.OnEvent(evt);
        }

        #endregion BubbleBehaviour and Event

        #region SearchDetect

        /// <summary>
        /// Any detection state change first stops a playing timeline. Focus and Active_Search show
        /// a question mark and broadcast Any_Enemy_Detect_State_Change, and Focus also shouts a
        /// random lost-target line. Active_Found shows an exclamation mark; when the NPC can speak
        /// and has a call-friend line group, it shouts a line and spawns a sound target of
        /// EnemyConfig._soundRange at its position. Normal and Passive do nothing further.
        /// </summary>
        protected virtual void OnDetectStateChange(SearchDetectState state)
        {
            StopTimeline();
            switch (state)
            {
                case SearchDetectState.Normal:
                    break;
                case SearchDetectState.Focus:
                    RefreshHeadInfo(HeadInfo.HeadInfoType.question_mark);
                    SUtils.Trigger("Any_Enemy_Detect_State_Change", state, transform);
                    
                    //丢失目标时喊话
                    var lostTalkGroup = GetEnemyData().LostTalkSelfGroup;
                    if (lostTalkGroup != null)
                    {
                        //随机喊话台词
                        string term = lostTalkGroup._terms[UnityEngine.Random.Range(0, lostTalkGroup._terms.Count)];
                        DialogueService.ShowDialogueBubble(gameObject, term, new Vector3(0, 0, 0), 3f);
                    }
                    break;
                case SearchDetectState.Passive:
                    break;
                case SearchDetectState.Active_Found:
                    RefreshHeadInfo(HeadInfo.HeadInfoType.exclamatory_mark);
                    SUtils.Trigger("Any_Enemy_Detect_State_Change", state, transform);
                    if (CanSpeak)
                    {
                        //发现目标并呼叫同伴时
                        var foundCallTalkGroup = GetEnemyData().FoundCallFriendTalkGroup;
                        if (foundCallTalkGroup != null)
                        {
                            //随机喊话台词
                            string term = foundCallTalkGroup._terms[UnityEngine.Random.Range(0, foundCallTalkGroup._terms.Count)];
                            DialogueService.ShowDialogueBubble(gameObject, term, new Vector3(0, 0, 0), 3f);
                            GameSpawn.CreateSoundTarget(SingletonData.EnemyConfig._soundRange, transform.position);
                        }
                    }
                    break;
                case SearchDetectState.Active_Search:
                    RefreshHeadInfo(HeadInfo.HeadInfoType.question_mark);
                    SUtils.Trigger("Any_Enemy_Detect_State_Change", state, transform);
                    break;
            }
        }

        #endregion SearchDetect

        #region Legacy NPC

        /// <summary>
        /// Wraps the weapon item in a throwaway TempItemContainer under a fresh Guid, so an
        /// ItemReference can point at it for EquipRightHand, and then hides the equipment. The
        /// NameId comes from WeaponDatabase, so WeaponId must exist there.
        /// </summary>
        void NPCWeaponEquip(string weaponId)
        {
            if (!string.IsNullOrEmpty(weaponId))
            {
                var weaponNameId = SingletonData.WeaponDatabase.GetData(weaponId).NameId;

                TempItemContainer bag = new TempItemContainer();
                Guid itemGuid = Guid.NewGuid();
                bag.AddItem(itemGuid, ItemService.CreateItemInfo(weaponNameId));

                EquipRightHand(ItemReference.CreateItemReference(bag, itemGuid));
                EquipmentVisible = false;
            }
        }

        /// <summary>
        /// Moves every skinned and plain mesh renderer's object to layer 16 when going transparent,
        /// and to layer 10 when going back.
        /// </summary>
        public void ToTransparentShader(bool toTrans)
        {
            if (toTrans)
            {
                int layerToTrans = 16;
                for (int i = 0; i < skinnedMeshRenderers.Length; i++)
                {
                    skinnedMeshRenderers[i].gameObject.layer = layerToTrans;
                }
                for (int i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].gameObject.layer = layerToTrans;
                }
            }
            else
            {
                int layerToTrans = 10;
                for (int i = 0; i < skinnedMeshRenderers.Length; i++)
                {
                    skinnedMeshRenderers[i].gameObject.layer = layerToTrans;
                }
                for (int i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].gameObject.layer = layerToTrans;
                }
            }
        }

        /// <summary>
        /// Writes _Alpha on each renderer's material; Renderer.material gives each renderer its own
        /// material instance. Destroyed renderers are skipped.
        /// </summary>
        private void SetSkinAlpha(float alpha)
        {
            for (int i = 0; i < skinnedMeshRenderers.Length; i++)
            {
                if (skinnedMeshRenderers[i])
                {
                    skinnedMeshRenderers[i].material.SetFloat("_Alpha",alpha);
                }
            }
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if (meshRenderers[i])
                {
                    meshRenderers[i].material.SetFloat("_Alpha",alpha);
                }
            }
        }

        Coroutine coroutineFade;
        /// <summary>
        /// Restarts the fade and stops any fade already running; the fade-out ends by destroying
        /// EnemyParent's GameObject.
        /// </summary>
        public void FadeOut()
        {
            if (coroutineFade != null)
            {
                StopCoroutine(coroutineFade);
            }
            coroutineFade = StartCoroutine(IE_Fade(true));
        }

        /// <summary>
        /// Moves alpha by deltaTime / fadeOutTime each frame. With 3 seconds at 60 fps each step is
        /// about 0.0056, so the fade lasts about 3 seconds. A fade-out then destroys EnemyParent's
        /// GameObject, and a fade-in switches the layers back at the end.
        /// </summary>
        IEnumerator IE_Fade(bool fadeOut)
        {
            ToTransparentShader(true);
            float alpha;
            if (fadeOut)
            {
                alpha = 1;
                while (alpha > 0f)
                {
                    float value = Time.deltaTime * (1f / fadeOutTime);
                    alpha -= value;
                    for (int i = 0; i < skinnedMeshRenderers.Length; i++)
                    {
                        SetSkinAlpha(alpha);
                    }
                    yield return null;
                }
                Destroy(EnemyParent.gameObject);
                yield break;
            }
            alpha = 0f;
            while (alpha < 1f)
            {
                float value = Time.deltaTime * (1f / fadeOutTime);
                alpha += value;
                for (int i = 0; i < skinnedMeshRenderers.Length; i++)
                {
                    SetSkinAlpha(alpha);
                }
                yield return null;
            }
            ToTransparentShader(false);
        }
        #endregion
        
        #region IEnemyEffectStateController
        public EnemyType GetEnemyType
        {
            get { return EnemyType.Human; }
        }
        
        public bool IsDown()
        {
            return _tempIsDown;
        }

        public bool CheckTargetIsFound(GameObject target)
        {
            return false;
        }

        /// <summary>
        /// Finds Bip001 Head recursively under the model, or under this transform when there is no
        /// model, and caches it after the first lookup.
        /// </summary>
        public Transform GetTransform_Head()
        {
            if (trans_head == null)
            {
                string nodeNameHead = nodeName_head;
                var root = _modelTransform != null ? _modelTransform : transform;
                trans_head = root.FindTransformRecurse(nodeNameHead).transform;
            }
            return trans_head;
        }

        /// <summary>
        /// Returns the head transform as well.
        /// </summary>
        public Transform GetTransform_Foot()
        {
            return GetTransform_Head();
        }

        public IEnemyEffectStateController GetEffectStateController => enemyEffectStateController;
        #endregion

        #region IDamncy
        /// <summary>
        /// When the player is no longer ignored, the NPC's friendship is also set to Hostile;
        /// ignoring the player again does not restore the friendship.
        /// </summary>
        public void SetIgnorePlayer(bool ignore)
        {
            GetSearchDetector.SetIgnore(ignore, SearchDetectorUserType.Player);
            if (ignore == false)
            {
                NPCService.SetNpcFriendshipToLv(NpcId, NpcRelationshipV2.Hostile);
            }
        }

        public FaceDownFaceUpData GetFaceDownFaceUpData()
        {
            return FaceDownFaceUpData;
        }
        #endregion

        private DelegatedTask CurrentDelegatedTask => this.Actor?.delegatedTask;
        private void TestCancel()
        {
            NPCUpdateSystem.CancelNpcDelegatedTask(this.Actor);
        }
        private void Receive()
        {
            NPCUpdateSystem.ReceiveDelegatedTaskOutput(this.Actor);
            NPCUpdateSystem.ClearDelegatedTask(this.Actor);
        }

        #region IDurable
        /// <summary>
        /// 对子物体的行为控制脚本进行重置
        /// </summary>
        public void ResetBehaviorTree()
        {
            // Restarts the behaviour tree by disabling and re-enabling it; with no tree it does
            // nothing.
            if (_bt == null) return;

            _bt.DisableBehavior();
            _bt.EnableBehavior();
        }

        public float DurableValue
        {
            get
            {
                if (EnemyParent == null)
                {
                    return 0f;
                }

                // HP as a fraction of the maximum: Hp 30 of MaxHp 120 gives 0.25. With no
                // EnemyParent the value is 0.
                return (float)EnemyParent.Hp / (float)EnemyParent.MaxHp;
            }
        }

        public event System.Action OnDurableValueChange;
        public event System.Action<bool> OnManualShowDurable;

        public bool DurableValueDirty { get; set; }

        public void OnManualShowDurableBar(bool enable)
        {
            OnManualShowDurable?.Invoke(enable);
        }

        /// <summary>
        /// Raised by AddHP after every applied change.
        /// </summary>
        protected void OnHpBarChange()
        {
            OnDurableValueChange?.Invoke();
        }

        #endregion
        #region ISignTarget

        public bool CanRescue { get; }
        public bool Rescuing => (_rescueContext != null);
        /// <summary>
        /// Applies 1000 damage through DamageService with no attacker.
        /// </summary>
        public void Kill()
        {
            DamageService.CauseDamage(this,null, 1000f);
        }
        /// <summary>
        /// Sets the friendship to Hostile and flags the actor as a bad guy.
        /// </summary>
        private void BecomeHatred()
        {
            NPCService.SetNpcFriendshipToLv(NpcId, NpcRelationshipV2.Hostile);
            _npcData._isBadGuy = true;
        }

        #endregion

        #region AI_WANDER_NORMAL
        /// <summary>
        /// Marks the NPC down. The state machine's any-state transition then enters Down on its
        /// next tick, and nothing in this class resets the flag.
        /// </summary>
        public void Down()
        {
            _tempIsDown = true;
        }
        public Vector3 NormalWanderPoint { get; private set; }
        public void SetNormalWanderPoint(Vector3 point)
        {
            NormalWanderPoint = point;
        }
        #endregion

        /// <summary>
        /// Captures the parent before clearing references and detaches the detector callback, so no
        /// further state change reaches this object. It then signals destroy to the enemy and
        /// destroys the whole parent GameObject.
        /// </summary>
        public override void Destroy()
        {
            Transform parent = transform.parent;
            _targetTrans = null;
            _navAgent = null;
            _locomotion = null;
            if (GetSearchDetector != null) GetSearchDetector._stateChangeCallback = null;
            _searchDetector = null;
            AnimaController = null;
            legControl = null;
            callEnemy("destroy");
            Destroy(parent.gameObject);
        }

        /// <summary>
        /// Drops each item at a random point 0.5 units around the NPC, with its drop animation.
        /// After each item it waits 0.2 seconds of unscaled time, so slow motion does not stretch
        /// the gaps; five items span about one second.
        /// </summary>
        private IEnumerator 
            DropItems(IEnumerable<ItemInfo> dropList)
        {
            Vector3 dropPos = transform.position + new Vector3(0, 0, 0);
            foreach (ItemInfo curItemInfo in dropList)
            {
                ItemService.DropItemAtCircleRandom(curItemInfo, dropPos, distance: 0.5f, playAnim: true);
                //当前掉落物掉落后 等待 0.2f，再播放下一个物品的动画
                float timer = 0;
                while (timer < 0.2f)
                {
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }
            }
        }

        public GameObject PickableItem => currentPickableItem;
        /// <summary>
        /// EnemyLookItem halts every movement mode and turns the NPC toward the current pickable
        /// item. EnemyPickUpItem starts the pickup without awaiting it. Other names are ignored.
        /// </summary>
        public void CallEvent(string eventName)
        {
            switch (eventName)
            {
                case "EnemyLookItem":
                {
                    //停止寻路
                    Locomotion.StopPathFind();
                    Locomotion.StopDirectXZ();
                    Locomotion.StopMoveTo();
                    Locomotion.StopRotYTo();
                    Locomotion.StartRotYTo(currentPickableItem.transform.position);
                    break;
                }
                case "EnemyPickUpItem":
                {
                    PickUpItem().Forget();
                    break;
                }
            }
        }

        #region Timeline

        /// <summary>
        /// Completes at once when no timeline controller is assigned.
        /// </summary>
        public async UniTask PlayTimeline(string title)
        {
            if (timelineCtrl != null)
            {
                await timelineCtrl.PlayTimeline(title);
            }
        }

        private void InitTimelineController()
        {
            if (timelineCtrl != null)
            {
                // Timeline setup needs the body type and the Animator from AnimatorProxy, so it
                // must run after the proxy is created in Initialize.
                EnemyBodyType bodyType = GetBodyType();
                timelineCtrl.InitTimelineController(bodyType, AnimatorProxy.animator, this);
            }
        }

        private EnemyBodyType GetBodyType()
        {
            return _enemyBodyType;
        }

        public void StopTimeline()
        {
            if (timelineCtrl != null)
            {
                timelineCtrl.Stop();
            }
        }

        #endregion Timeline

        /// <summary>
        /// Stops movement, plays the PickItem timeline, then checks the item again, since it may
        /// have been destroyed or deactivated during the animation. The reference is cleared only
        /// when the bag accepts the item, so with a full bag the item stays targeted.
        /// </summary>
        private async UniTaskVoid PickUpItem()
        {
            //停止寻路
            Locomotion.StopPathFind();
            Locomotion.StopDirectXZ();
            Locomotion.StopMoveTo();
            Locomotion.StopRotYTo();
            
            //播放捡起动画
            await PlayTimeline("PickItem");

            if (currentPickableItem == null)
                return;

            if (currentPickableItem.gameObject.activeSelf == false)
                return;
            
            //捡起物品
            IPickable pickable = currentPickableItem.GetComponent<IPickable>();
            if (Bag.TryReceiveItem(pickable.Item, out _))
            {
                currentPickableItem = null;
            }
        }

        #region IAimTarget
        /// <summary>
        /// Head and body aim points come from the attack detector created in Initialize.
        /// </summary>
        public Vector3 GetAimHeadPosition => _attackDetect.AimPosition(true);
        Vector3 IAimTarget.GetAimBodyPosition => _attackDetect.AimPosition(false);
        /// <summary>
        /// The aim marker sits 0.5 units above the model height, so with the default 1.7 it is 2.2
        /// units above the NPC's position.
        /// </summary>
        public Vector3 GetAimTrianglePosition => transform.position + new Vector3(0, _modelHeight, 0) + new Vector3(0, 0.5f, 0);
        private float _modelHeight = 1.7f;

        public Transform Transform => transform;

        public int AimPriority => 0;

        private void RendererSetting()
        {
            // Collects the renderers to highlight when aimed, taken from the model's
            // OcclusionRendererReference.
            if (ModelTransform.TryGetComponent(out OcclusionRendererReference occlusionRendererReference))
            {
                aimRelevantRenderers = occlusionRendererReference.Renderers.ToArray();
            }
        }

        /// <summary>
        /// Highlights the collected renderers, raises NPC_Danger, marks the NPC as locked and
        /// forces its durability bar visible. The cancel handler undoes all of this except the
        /// event.
        /// </summary>
        public void OnBeAimed()
        {
            foreach (Renderer aimRenderer in aimRelevantRenderers)
            {
                PlayerLockOnService.EnableMeshHighlight(aimRenderer);
            }

            NPCSystem.instance.CallNPCEvent(NPCEvents.NPC_Danger, NpcId);
            _isLockedByPlayer = true;
            OnManualShowDurableBar(true);
        }

        public void OnAimedUpdate()
        {
        }

        void IAimTarget.OnBeAimedCancel()
        {
            foreach (Renderer aimRenderer in aimRelevantRenderers)
            {
                PlayerLockOnService.DisableMeshHighlight(aimRenderer);
            }

            _isLockedByPlayer = false;
            OnManualShowDurableBar(false);
        }

        /// <summary>
        /// Checks run in order: a destroyed component (caught by Unity's overloaded null test),
        /// zero HP, the no-friendly-fire friendship rule unless forceBattle is set, and an inactive
        /// hit detector. Any of these makes the NPC unaimable.
        /// </summary>
        public bool Aimable
        {
            get
            {
                if (this == null)
                {
                    return false;
                }

                if (EnemyParent.HpZero)
                {
                    return false;
                }

                if (!forceBattle && NPCService.NpcIsNoFriendlyFire(_npcData._friendshipLv))
                {
                    return false;
                }

                if (_enemyTargetDetector != null && !enemyTargetDetector.IsDetectorActive())
                {
                    return false;
                }

                return true;
            }
        }
        #endregion IAimTarget

        /// <summary>
        /// Switches off the search detector component and drops its state callback; OnEnterDead
        /// calls this.
        /// </summary>
        public void DisableDectectState()
        {
            GetSearchDetector.enabled = false;
            GetSearchDetector._stateChangeCallback = null;
        }

        /// <summary>
        /// Puts the item into the first empty slot by index and writes the slot back into the bag.
        /// It never merges stacks, and it returns false when every slot is full.
        /// </summary>
        public bool TryReceiveItemAtEmptySlot(ItemInfo item)
        {
            for (int i = 0; i < Bag.SlotCount; i++)
            {
                ItemSlot curSlot = Bag.GetSlot(i);
                if (curSlot.IsEmpty)
                {
                    curSlot.SetItem(item);
                    Bag.SetSlot(curSlot, i);
                    return true;
                }
            }

            return false;
        }

        #region MinimapMarker

        protected MiniMapMarker _miniMapMarker;

        /// <summary>
        /// Friendship level 0 paints the marker red, and any other level keeps the current color,
        /// so nothing here turns a red marker back. The color is only set when it differs.
        /// </summary>
        public void SetMinimapMarkerColor()
        {
            if (_miniMapMarker == null)
            {
                return;
            }

            Color targetColor = Actor._friendshipLv == 0 ? Color.red : _miniMapMarker.GetMarkerColor();
            if (_miniMapMarker.GetMarkerColor() != targetColor)
            {
                _miniMapMarker.SetMarkerColor(targetColor);
            }
        }

        #endregion



        /// <summary>
        /// 如果有任一子交互对象Available激活，则激活可交互对象
        /// </summary>
        /// <returns></returns>
        private bool CheckAnySubTargetAvailable()
        {
            // Reports whether at least one sub-target is Available; an empty list gives false.
            if (subTargets == null)
            {
                return false;
            }

            foreach (IInteractTarget subTarget in subTargets)
            {
                if (subTarget.Available)
                {
                    return true;
                }
            }

            return false;
        }

        #region ILegacyNonePlayerCharacter
        #region IHurtBoxOwner
        
        /// <summary>
        /// Incoming damage pipeline. Hits from NPCs that share a non-None camp, or that the
        /// friendship-link database marks as friendly, are dropped. Damage is DamageValue, times
        /// the weak-point multiplier when a weak point is active, minus armor and weapon armor,
        /// floored at 0. Example: 30 with armor 5 and weapon armor 3 gives 22, or 52 with a 2x weak
        /// point. Afterwards it updates HP, hatred, effects and buffs, fires NPC events and picks a
        /// counterattack, hurt or zero-hurt reaction.
        /// </summary>
        protected override void HandleDamage(IAttackDamage damage)
        {
            // 友军不打同阵线NPC；
            // 战犬&宿主 
            if (damage.Attacker is NPCController npc)
            {
                if (Camp != CampType.None && npc.Camp == Camp)
                {
                    // 同一阵营交火
                    return;
                }
                
                if (SingletonData.NpcFriendshipLinkDatabase.CheckOnePersonIsFriendlyToAnotherPerson(npc.NpcId, NpcId))
                {
                    // 友军NPC交火
                    return;
                }
            }
            
            bool addHatred = damage.AddHatred;
            
            // Bad guys gain no hatred from human enemies, so being hit by a fellow human does not
            // make them target it.
            if (IsBadGuy)
            {
                if (damage.Attacker is IEnemyController enemy && enemy.GetEnemyType == EnemyType.Human)
                {
                    addHatred = false;
                }
            }
            
            var attackPosition = (SUtils.PointBehindTarget(damage.FromPosition, transform));
            IEnemyRuntimeData enemyData = GetEnemyData();
            
            //非伤害取值 获取攻击--新丧形伤害值--人受武器打击伤害值
            float perfectHitCoef = 1f;
            PlayerConfig playerConfig = SingletonData.PlayerConfig;
            
            if (WithWeakPoint)
            {
                perfectHitCoef *= playerConfig.weakPointDamageMutiply;
                CostWeakPoint();
            }

            int hurtLevel = 0;
            float dmgHp = damage.DamageValue * perfectHitCoef - enemyData.Armor - WeaponArmor;
            dmgHp = dmgHp >= 0 ? dmgHp : 0;
            var raw = ToughValue;
            // A forced hurt level on the damage overrides the formula in CalculateHurtLevel.
            if (damage is AttackDamage { ForceHurtLevel: true } attackDamage)
            {
                hurtLevel = attackDamage.ForceHurtLevelValue;
            }
            else
            {
                hurtLevel = CalculateHurtLevel(damage, enemyData, raw);
            }
            // The int cast truncates: 22.9 damage removes 22 HP and shows 22.
            AddHP(-(int)dmgHp);
            DamageNumberService.PopupDamageNumber((int)dmgHp, damage.HitPosition);
            
            
            // Only attackers that expose a search target user add hatred, 5 per hit.
            if (addHatred && damage.Attacker is ISearchTargetUserProvider provider)
            {
                GetSearchDetector.AddAtkHatred(provider.GetSearchTargetUser(), 5f, GetSearchTargetUser());
            }

            // Poison ticks play no hit effect.
            if (damage.Attacker is not PoisoningBuffHandler)
            {
                Damages.PlayHitEffect(this, AttackTargetType, damage.AtkEffectType, damage.HitPosition, damage.HitDir, damage.AttachedTarget);
            }

            //受到伤害effect
            ICharacterBuff[] buffs = null;
            if (damage is AttackDamage attackDamage_)
            {
                buffs = attackDamage_.Buffs.ToArray();
            }
            //--buff
            Buffs.RemoveAll(x=>x is Buff.ParalyzedBuff);
            // Every hit that gets this far first removes paralysis, then adds the damage's own
            // buffs, so a hit that carries paralysis replaces the old one.
            if(buffs is not null)
                Buffs.AddRange(buffs);
            
            //致命弱点
            if (damage.CauseWeakPoint)
            {
                CauseWeakPoint();
            }

            // For player hits, killing a bad guy raises a bad-NPC kill event, killing anyone else
            // raises KillInnocentNpc, and wounding a non-hostile NPC raises HurtFriendlyNPC;
            // NPC_Hurt follows in every case. Other attackers raise NPC_HitByOthers.
            if (damage.Attacker is IPlayer)
            {
                if (_npcData._isBadGuy)
                {
                    if (Hp <= 0)
                    {
                        CodyAffectionEventService.CallKillBadNpcEvent(this.NpcId);
                    }
                }
                else if (Hp <= 0)
                {
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.KillInnocentNpc, false);
                }
                else if (!NPCService.GetNpcIsAgainstPlayer(_npcData._friendshipLv))
                {
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.HurtFriendlyNPC, false);
                }

                NPCSystem.instance.CallNPCEvent(NPCEvents.NPC_Hurt, this.NpcId);
            }
            else
            {
                NPCSystem.instance.CallNPCEvent(NPCEvents.NPC_HitByOthers, this.NpcId);
            }
            
            // Slow motion applies to this NPC and, for Anling attackers, to the attacker as well.
            if (damage.Attacker is AnlingMainCharacterController anling)
            {
                anling.SlowMotion(damage.SlowMotionTime);
            }
            
            SlowMotion(damage.SlowMotionTime);
            SoundPlayer.PlayOneShot(NPCSpawnHelper.GetHurtVoiceFromSkin(_modelTransform.gameObject), transform.position);

            //处于反击状态中
            if (_stateMachine.ActiveState.name == "Counterattack") return;

            //受到攻击停止移动
            if (Locomotion != null)
            {
                // Reached only outside Counterattack, where a hit pauses path-finding. While
                // counterattacking, the remaining reactions are skipped, including the zombie-kill
                // flag and the stun.
                Locomotion.PausePathFind();
            }

            //启动反击行为
            if (elbowStrikeBehaviorTree != null)
            {
                // Each hit counts toward the elbow strike and restarts the clear timer. Three
                // counted hits before the timer clears the count trigger Counterattack, and
                // alwaysTriggerElbowStrike jumps the count straight to 3.
                damageCounterForElbowStrike++;
                damageCounterForElbowStrikeClearTimer.EnterCooldown();

                if(alwaysTriggerElbowStrike == true)
                    damageCounterForElbowStrike = 3;
            }
            
            //记录被尸杀过的信息以供之后带入不属于袭击者的NPC
            if (Hp <= 0 && damage.Attacker is IZombie)
            {
                _killByZombieFlag = true;
            }
            if (elbowStrikeBehaviorTree != null && damageCounterForElbowStrike >= 3)
            {
                _stateMachine.RequestStateChange("Counterattack", true);
                damageCounterForElbowStrike = 0;
            }
            else
            {
                // When there is no counterattack, a positive hurt level enters Hurt, pushed away
                // from the attacker, unless hurt is disabled or the NPC is down. Level 0 asks the
                // enemy for its zero-hurt reaction.
                if (hurtLevel > 0 && _stateMachine.ActiveState.name != "Counterattack")
                {
                    if (DisableHurt == false && !IsDown())
                    {
                        hurtState.Setup(hurtLevel, SUtils.PointBehindTarget(damage.FromPosition, transform), damage.HitDir);
                        _stateMachine.RequestStateChange("Hurt", true);
                    }
                }
                else if (hurtLevel == 0)
                {
                    callEnemy("zeroHurtLevelHurt");
                }
            }
            
            //启动闪光弹
            if (damage.StealthStun > 0f)
            {
                // A positive StealthStun value on the damage starts a stun effect of that amount.
                AddStunEffect(damage.StealthStun);
            }
        }
        #endregion
        
        /// <summary>
        /// Turns push-back force, body weight and toughness into a raw result through the shared
        /// formula, then maps that result to a hurt level through the enemy config; subclasses may
        /// override this.
        /// </summary>
        protected virtual int CalculateHurtLevel(IAttackDamage damage, IEnemyRuntimeData enemyData, float toughDelta)
        {
            int result = 0;
            
            result = GameLogic_Formula.Enemy.CheckHurtResult(1f, damage.PushBackForce, enemyData.Weight, toughDelta);
            
            return SingletonData.EnemyConfig._info.GetHurtLevel(result);
        }
        #endregion
    }
}
