/*
 * Drives a scene tree bound to a saved Tree record, which holds its hit points and respawn time.
 * Attacks (OnDamage) and branch gathering (GiveGatherItem) each cost one hit point and drop a
 * randomly weighted item. At zero, TreeDie drops the remaining yield, stamps the respawn time and
 * plays the felling animation. The record's RegrowAction is hooked in Bind and unhooked in
 * OnDestroy, and it calls back to bring the tree back to life. Bind must run before hit points are
 * read, since most members dereference the bound record.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using DynamicMeshCutter;
using IngameDebugConsole;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameData;
using Undying.Interaction;
using Undying.Service;
using Undying.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using Sirenix.OdinInspector;
using UnityEngine.AI;
using Undying.Entity;
using Undying.Item;
using UnityEngine.Events;

namespace Undying
{
    public class TreeRootBehaviour : MonoActorBehaviour<Tree>, ICustomizeAttackedSound, IInteractTarget, IWorkTarget,
        IGatherableObject, IProgressReader, IStudyTarget, IDurableSource, IAttackTarget, IExistable, IDestructible,
        IHurtBoxOwner
    {
        public string SoundEventName => soundEventName;

        private SearchTargetController searchTargetController;

        /// <summary>
        /// Created on first read as a sound target of soundRadius at the tree's position at that
        /// moment, with EnableHatred(false) applied once. Later reads return the same instance.
        /// </summary>
        public SearchTargetController SearchTargetController
        {
            get
            {
                if (searchTargetController == null)
                {
                    searchTargetController =
                        GameSpawn.CreateSoundTarget_AppointSearchType(soundRadius, transform.position, transform, SearchDetectorUserType.Unknown);
                    searchTargetController.EnableHatred(false);
                }

                return searchTargetController;
            }
        }

        [SerializeField] private float soundRadius = 3; //声响的半径
        [SerializeField] private float respawnInterval;
        [SerializeField] private bool growWhenRaining;
        /// <summary>
        /// Scales every drop count; stays 1 until Bind replaces it with the dungeon resource rate.
        /// </summary>
        private float outputMultiplier = 1;

        [SerializeField] private string toolItemId;

        [SerializeField] private GatherAnimationType gatherAnimationType;

        [SerializeField] private int maxHp;

        [SerializeField] private WeightedValue<ItemMaterial>[] dropConfig;

        [SerializeField] [ObsoleteAttribute] private ItemDescription itemDrop;

        [SerializeField] private ItemDescription bonusItem;

        [SerializeField] private string soundEventName;

        [SerializeField] private PlayableDirector shakeEffectDirector;
        [SerializeField] private PlayableDirector hitEffect;
        [SerializeField] private AttackDetector attackDetector;

        [SerializeField] private Transform anchor;
        [SerializeField] private Transform dropAnchor;
        
        [SerializeField]
        private Animator _treeAnimator;

        private Tree _tree;

        /// <summary>
        /// Falls back to the tree's own transform when no study anchor is assigned; the Unity bool
        /// check also treats a destroyed anchor as missing.
        /// </summary>
        public Transform StudyAnchor
        {
            get
            {
                if (!studyAnchor) return transform;
                return studyAnchor;
            }
        }

        [SerializeField] private Transform studyAnchor;
        [SerializeField] private WorkProgressIndicator workProgressIndicator;


        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;
        public AttackTargetType AttackTargetType => AttackTargetType.Destructible;
        public int HitCostEndurance => 1;
        public GameObject Entity => gameObject;
        public Vector3 Position => transform.position;
        public bool CanBeAttack => !Destructed;

        /// <summary>
        /// Each damage event, whatever its size, removes exactly one hit point and drops one rolled
        /// Output at the drop anchor. If that point fells the tree, TreeDie's drops come before
        /// this one. The player interact event fires only when hit points are exactly zero
        /// afterwards and the attacker is a player.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            DamageService.CommonOnDamage(attackDamage);
            var attacker = attackDamage.Attacker;
            TreeCostHp(1);
            ItemService.DropItemAtCircleRandom(Output, dropAnchor.position);
            PlayHitEffect();
            if (GetHp() == 0)
            {
                if (attacker is GameCharacter.Player.IPlayer player)
                {
                    EventService.TriggerInteract("InteractData_Battle_Destructible",
                        player.GetMemberType().ToString());
                }
            }
        }

        public bool Destructed => GetHp() == 0;

        public float DestroyExp => 0;
        public bool CanBeAttackWhenDestructed => false;
        public bool IsActive => true;
        public int MaxHp => maxHp;
        public int Hp => _tree.hp;

        /// <summary>
        /// Gives the attack detector this owner and the hit point readers, which read the bound
        /// record, so they need Bind first. Aim and aim-cancel are forwarded as
        /// OnManualShowDurable(true) and OnManualShowDurable(false).
        /// </summary>
        private void Start()
        {
            attackDetector.Owner = this;
            attackDetector.GetCurrentHp = GetHp;
            attackDetector.GetMaxHp = GetMaxHp;
            attackDetector.OnAimEvent += () => OnManualShowDurable?.Invoke(true);
            attackDetector.OnAimCancelEvent += () => OnManualShowDurable?.Invoke(false);
        }

        /// <summary>
        /// Unhooks the regrow callback so the Tree record stops calling into this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            if (_tree != null)
            {
                _tree.RegrowAction -= OnTreeGrowAlive;
            }
        }

        public void PlayerCutDownStart(IWorker player)
        {
            Worker = player;
        }

        /// <summary>
        /// Completes a cut-down: the extra count is added to the remaining hit points before
        /// scaling, the respawn time is reset and the falling animation plays.
        /// </summary>
        public void PlayerCutDownFinish(int additionalOutputCount)
        {
            Worker = null;
            TreeDie(true, true, additionalOutputCount);
        }

        public void PlayerCutDownFail()
        {
            Worker = null;
        }

        public void PlayBranchShakeEffect()
        {
            shakeEffectDirector.time = 0;
            shakeEffectDirector.Play();
        }

        public void PlayHitEffect()
        {
            hitEffect.time = 0;
            hitEffect.Play();
        }

        /// <summary>
        /// Maps remaining hit points to an endurance cost: 7 or more costs 3, 4 to 6 costs 2, and 3
        /// or less, including zero or negative, costs 1. For example, 5 hit points cost 2.
        /// </summary>
        public int CalculateEnduranceCost()
        {
            var cost = 0;
            if (Hp >= 7)
            {
                cost = 3;
            }
            else if (Hp >= 4 && Hp <= 6)
            {
                cost = 2;
            }
            else if (Hp <= 3)
            {
                cost = 1;
            }

            return cost;
        }

        public int CalculateChainsawBulletCost()
        {
            return Hp;
        }

        public void OnAnmiationAttack()
        {
            PlayHitEffect();
        }

        private void OnTreeGrowAlive()
        {
            TreeInit();
        }

        /// <summary>
        /// Re-enables the attack detector at once, then waits two Task.Yield steps before playing
        /// the Normal state, so the animator call runs after the calling Bind or regrow callback
        /// has returned. Being async void, any exception thrown after the first await is not seen
        /// by the caller.
        /// </summary>
        private async void TreeInit()
        {
            if (attackDetector != null)
            {
                attackDetector.gameObject.SetActive(true);
            }

            await Task.Yield();
            await Task.Yield();

            _treeAnimator.Play("Normal");
        }

        /// <summary>
        /// The drop count is (remaining hp + extra) times outputMultiplier, rounded: hp 4, extra 2
        /// and multiplier 0.5 give 3 weighted draws. With resetRespawn, the next respawn time is
        /// now plus respawnInterval days in seconds, divided by the regrowth speed scale: interval
        /// 2 at scale 2 adds 86400 seconds, and the (uint) cast drops any fraction.
        /// </summary>
        private void TreeDie(bool resetRespawn, bool playDownAnimation, int additionalOutputCount)
        {
            var outputCount = Mathf.RoundToInt((_tree.hp + additionalOutputCount) * outputMultiplier);
            var outputs = OutputGenerateHelper.GetOutputsFromWeightedDropConfig(dropConfig, outputCount);
            foreach (var output in outputs)
            {
                ItemService.DropItemAtCircleRandom(output, dropAnchor.position);
            }

            // Zeroed only after the drop count is taken, so the yield reflects the hit points left
            // before felling.
            _tree.hp = 0;
            if (resetRespawn)
            {
                var now = TimeService.GetGameTotalSeconds();
                _tree.dontRespawnUntil = now + (uint)(respawnInterval * 24 * 3600 /
                                                      DifficultyService.GetResourceRegrowthSpeedScale());
            }
            
            // Stays inactive on the stump until TreeInit turns it back on after regrowth.
            attackDetector.gameObject.SetActive(false);

            if (playDownAnimation)
            {
                _treeAnimator.SetTrigger("CutDown");

                SoundService.PlaySFX3DOneShot("event:/SFX Mira/CharacterPlayerInteractions/Tree Fell Only",
                    transform.position);
            }

            EventService.TriggerCutDownEvent();
        }

        /// <summary>
        /// Subtracts the cost and marks the durability value dirty. At zero or below, the tree is
        /// felled with a respawn reset and the falling animation.
        /// </summary>
        private void TreeCostHp(int hpCost, int additionalOutputCountWhenDie = 0)
        {
            _tree.hp -= hpCost;
            DurableValueDirty = true;
            if (_tree.hp <= 0)
            {
                TreeDie(true, true, additionalOutputCountWhenDie);
            }
        }

        private float GetHp()
        {
            return _tree.hp;
        }

        private float GetMaxHp()
        {
            return maxHp;
        }

        /// <summary>
        /// Copies the configured maxHp into the record, replacing any saved value, and hooks
        /// regrowth. A living tree goes to its Normal state; a dead one is shown as a stump with
        /// its detector off. outputMultiplier is read once here, so drops use the resource rate
        /// from bind time.
        /// </summary>
        public override void Bind(Tree actor)
        {
            _tree = actor;
            _tree.maxHp = maxHp;
            _tree.RegrowAction += OnTreeGrowAlive;
            if (_tree.hp > 0)
            {
                TreeInit();
            }
            else
            {
                attackDetector.gameObject.SetActive(false);
                _treeAnimator.Play("Stump");
            }

            outputMultiplier = DungeonService.GetResourceRate();
        }

        /// <summary>
        /// Builds the record for a tree with no saved state: full hit points, growth clock at now,
        /// and a first respawn time computed as in TreeDie.
        /// </summary>
        public override Tree Get_NewActor()
        {
            var now = TimeService.GetGameTotalSeconds();

            var tree = new Tree
            {
                hp = maxHp,
                maxHp = maxHp,
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                growWhenRaining = growWhenRaining,
                lastGrowUpdateTimeStamp = now,
                dontRespawnUntil =
                    now + (uint)(respawnInterval * 24 * 3600 / DifficultyService.GetResourceRegrowthSpeedScale())
            };
            return tree;
        }

        public Transform AnlingAnchor
        {
            get
            {
                if (anchor != null)
                {
                    return anchor;
                }

                return transform;
            }
        }

        public Transform CodyAnchor
        {
            get
            {
                if (anchor != null)
                {
                    return anchor;
                }

                return transform;
            }
        }

        public GameObject GameObject => gameObject;
        /// <summary>
        /// Gathering is allowed whenever the tree is bound and alive; the message is always empty.
        /// </summary>
        public (bool, string) CanGather => (Available, string.Empty);
        public string InteractId => "InteractData_BreakBranch";
        public GatherAnimationType AnimationType => gatherAnimationType;

        public IWorker Worker { get; private set; }

        public bool CodyCanGather => true;
        
        public bool Available
        {
            get
            {
                if (_tree == null)
                {
                    return false;
                }

                return _tree.hp > 0;
            }
        }

        public Vector3 DropPosition
        {
            get
            {
                if (dropAnchor != null)
                {
                    return dropAnchor.position;
                }

                return transform.position;
            }
        }

        /// <summary>
        /// Each read rolls a new weighted pick from dropConfig and scales its count: count 2 with
        /// multiplier 1.5 yields 3. Mathf.RoundToInt sends halves to the even integer, so 2.5
        /// becomes 2.
        /// </summary>
        public ItemInfo Output
        {
            get
            {
                var materialConf = WeightedValue<ItemMaterial>.RandomSelectOne(dropConfig);

                return ItemService.CreateItemInfo(
                    materialConf.value.itemId,
                    Mathf.RoundToInt(materialConf.value.count * outputMultiplier)
                );
            }
        }

        public float InteractDistance { get; } = 10f;
        public int Priority => 0;

        public void WorkerGatherStart(IWorker worker)
        {
            Worker = worker;
            PlayBranchShakeEffect();
        }

        /// <summary>
        /// Frees the worker and, if asked, costs one hit point, which may fell the tree and drop
        /// its remaining yield. It then rolls one Output, records it on the progress indicator and
        /// returns it.
        /// </summary>
        public ItemInfo GiveGatherItem(bool costGatherObject)
        {
            Worker = null;
            if (costGatherObject)
            {
                TreeCostHp(1);
            }

            var output = Output;
            //进度显示
            if (workProgressIndicator)
            {
                workProgressIndicator.AddItem(output.itemId, output.count);
            }

            return output;
        }

        /// <summary>
        /// Stops the shake effect and empties the indicator. Unlike WorkerGatherFinish, it also
        /// clears Worker.
        /// </summary>
        public void WorkerGatherFail()
        {
            Worker = null;
            shakeEffectDirector.Stop();
            if (workProgressIndicator)
            {
                workProgressIndicator.Clear();
            }
        }

        public void WorkerGatherFinish()
        {
            if (workProgressIndicator)
            {
                workProgressIndicator.Clear();
            }
        }

        private float progress = 0;

        /// <summary>
        /// Setting pushes the value to the indicator before storing it; reading returns the stored
        /// value.
        /// </summary>
        public float _Progress
        {
            get => progress;
            set
            {
                if (workProgressIndicator)
                {
                    workProgressIndicator.SetProgress(value);
                }

                progress = value;
            }
        }

        public event Action OnDurableValueChange;
        public event Action<bool> OnManualShowDurable;
        /// <summary>
        /// Fraction of hit points left, between 0 and 1 when maxHp is positive; needs Bind.
        /// </summary>
        public float DurableValue => (float)_tree.hp / (float)maxHp;
        public bool DurableValueDirty { get; set; }
        
        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Never casts: target is always null and the result is always false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = default(T);
            return false;
        }
        
    }
}
