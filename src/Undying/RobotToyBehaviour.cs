/*
 * Placed robot toy that wanders a scene on a NavMesh and fills collection progress from elapsed
 * game time until a player picks it back into the inventory. Bind stores the shared
 * RobotToyActorInfo and starts InitRobot. InitRobot runs over several frames: it waits for SetItem
 * to supply the item, finds the scene info, places the robot, and only then enables navigation.
 * Update stays idle until that scene info is found and while endurance is above 0; otherwise it
 * recomputes progress and alternates moving and idle legs on a random timer. OnPick writes the
 * progress onto the item before handing it to the inventory, and any damage sets endurance to 0,
 * freezing the robot.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;
using SF;
using Undying.Service;
using Language = Undying.Language;

namespace Undying
{
    using Undying.Actor;
    using Undying.Inventory;
    using Undying.Interaction;
    using Undying.UI;
    using Cysharp.Threading.Tasks;
    using Undying.Item;
    using Undying.GameCharacter.Player;

    public class RobotToyBehaviour : MonoActorBehaviour<RobotToyActorInfo>, IPlacementInstance, IInteractTarget, IPickable, ICollector, IAttackTarget, IExistable, IHurtBoxOwner
    {
        #region TBC
        [SerializeField] Animator animator;
        [SerializeField] AttackDetector attackDetector;
        [SerializeField] NavMeshAgent navAgent;
        [SerializeField] private SearchTargetController searchTargetCtrl;
        /// <summary>
        /// Min and max seconds of a moving leg; DoMove draws the leg length uniformly between x and
        /// y.
        /// </summary>
        [SerializeField] private Vector2 repathInterval = new Vector2(3f, 8f);
        /// <summary>
        /// Min and max seconds of an idle pause, drawn the same way by DoIdle.
        /// </summary>
        [SerializeField] private Vector2 idleInterval = new Vector2(2f, 4f);

        /// <summary>
        /// Shared save record: assigned by Bind, then changed by SetItem, OnPick, the per-frame
        /// collection update and OnDamage.
        /// </summary>
        private RobotToyActorInfo _robotToyInfo;
        /// <summary>
        /// Stays null until InitRobot finds it; Update treats null as not ready.
        /// </summary>
        private RobotToy_SceneInfo _robotToySceneInfo;
        private const string SceneRobotSettingTag = "RobotToy_SceneInfo";

        /// <summary>
        /// Restarted with a random span by DoMove and DoIdle; when it expires, the robot flips
        /// between the two.
        /// </summary>
        private STimer timer_Repath = new STimer();
        /// <summary>
        /// Stop is skipped by both the timer switch and the lost-path check in OnUpdate_Movement,
        /// so a robot in Stop stays put until DoMove runs.
        /// </summary>
        private RobotMoveType moveType = RobotMoveType.Stop;

        /// <summary>
        /// Waypoints near the placement spot, filled by InitRobot and sampled by
        /// GetRandomMovementPoint.
        /// </summary>
        private Transform[] availablePoints;
        /// <summary>
        /// Cap read from the item's MaxValue property; progress is clamped to it.
        /// </summary>
        private float maxCollectionCount;
        /// <summary>
        /// The item's CurrentValue when InitRobot began; elapsed-time gain is added on top of it
        /// each frame rather than accumulated frame by frame.
        /// </summary>
        private float baseProgress;
        /// <summary>
        /// InitRobot is async void and not awaited, so Bind returns before initialization finishes.
        /// </summary>
        public override void Bind(RobotToyActorInfo actor)
        {
            _robotToyInfo = actor;
            
            InitRobot();
        }

        /// <summary>
        /// A new record starts with no item and zero progress, stamped with the current game
        /// seconds. That stamp drives both collection and the drop-in check in InitRobot.
        /// </summary>
        public override RobotToyActorInfo Get_NewActor()
        {
            return new RobotToyActorInfo()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                robotToy = ItemInfo.Null,
                collectionProgress = 0,
                placedTimeStamp = TimeService.GetGameTotalSeconds(),
            };
        }

        enum RobotMoveType
        {
            Idle,
            Moving,
            Stop
        }

        public event Action BeforeDestroy;

  

        #endregion


        #region IPlacementInstance Impelement

        /// <summary>
        /// pos is not used. Setting a non-null item is what releases InitRobot's first wait loop,
        /// and the item's CurrentValue seeds the progress.
        /// </summary>
        public void SetItem(ItemInfo item, Vector3 pos)
        {
            _robotToyInfo.robotToy = item;
            _robotToyInfo.collectionProgress = item.GetMutablePropertyValue("CurrentValue").AsFloat();
        }

        public ItemInfo PlacementItem => _robotToyInfo.robotToy;

        /// <summary>
        /// BeforeDestroy is raised first so listeners run while the object still exists.
        /// </summary>
        public void PutAway()
        {
            BeforeDestroy?.Invoke();
            Destroy(gameObject);
        }

        public void Placed()
        {
            
        }

        #endregion

        #region IInteractTarget Implement

        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            // The title comes from the translation key formed as Item/ plus the item id.
            return Language.GetTheTranslation("Item/" + _robotToyInfo.robotToy.itemId);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Never casts: target is always default and the result is false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        #endregion


        #region IPickable Implement

        public bool Picked => false;

        #endregion

        #region IPickContext Implement

        public bool Picking { get; set; }

        public PickAnimationType AnimationType => PickAnimationType.Bend;

        #endregion

        #region IPickable Implement

        public Transform Anchor => transform;

        public bool CanBePick => true;

        public bool ForceGoToAnchor => false;

        public GameObject Entity => gameObject;

        #endregion

        #region ATTACK_TARGET_IMPLEMENT
        public Vector3 Position => transform.position;

        public bool CanBeAttack => false;

        #endregion

        #region 接口规范

        /// <summary>
        /// Picking costs one durability point, clamped to 0..100, and saves the collected progress
        /// onto the item. If the inventory refuses the whole item, the durability is set back to
        /// what it was and a bag-full bubble is shown. The robot is removed only when the item is
        /// fully taken.
        /// </summary>
        public bool OnPick(IWorker worker)
        {
            // Only players take the item this way; a non-player worker gets false and nothing
            // changes. NPC pickup goes through OnPickedByNpc.
            if (worker is IPlayer player)
            {
                // Durability drops by one, clamped to 0..100: 1 becomes 0, and 0 stays 0 rather
                // than -1.
                var originalDurability = _robotToyInfo.robotToy.endurance;
                var currentDurability = originalDurability;
                currentDurability--;
                currentDurability = Mathf.Clamp(currentDurability, 0, 100);
                _robotToyInfo.robotToy.endurance = currentDurability;
                // Progress is stored on the item so it travels with it into the inventory.
                _robotToyInfo.robotToy.SetMutablePropertyValue("CurrentValue",_robotToyInfo.collectionProgress);
                InventoryService.ReceiveInventoryItemAsMuchAsPossible(_robotToyInfo.robotToy, out var retItem);
                // A returned item equal to the whole toy means none was accepted, so durability is
                // set back; the CurrentValue already written stays.
                if (retItem.Equals(_robotToyInfo.robotToy))
                {
                    currentDurability = originalDurability;
                    currentDurability = Mathf.Clamp(currentDurability, 0, 100);
                    _robotToyInfo.robotToy.endurance = currentDurability;
                    // 返还耐久度
                    DialogueService.ShowBagFullBubble(player.GetMemberType());
                }
                else if (retItem.Equals(ItemInfo.Null))
                {
                    // Fully accepted: the robot is removed. A partial result matches neither
                    // branch, so the robot stays with the reduced durability and false is
                    // returned.
                    PutAway();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// NPC pickup removes the robot without the durability loss or inventory transfer that
        /// OnPick does.
        /// </summary>
        public void OnPickedByNpc()
        {
            PutAway();
        }

        
        
        public bool AffectedBySymptom => true;

        public ItemInfo Item => _robotToyInfo.robotToy;

        public string InteractId => "InteractData_Common_Pick";

        public bool CanBePickedByNpc => true;

        public float MaximumProgress => maxCollectionCount;

        public float CurrentProgress => _robotToyInfo.collectionProgress;

        public bool IsActive => true;

        #endregion

        #region 开始收集时相关

        /// <summary>
        /// Steps run in order across frames, and each waits on the one before. Returning early
        /// leaves the robot with no scene info, so Update never does anything.
        /// </summary>
        private async void InitRobot()
        {
            // Polls each frame until SetItem supplies an item.
            while (_robotToyInfo.robotToy.Equals(ItemInfo.Null))
            {
                await Task.Yield();
            }
            baseProgress = _robotToyInfo.robotToy.GetMutablePropertyValue("CurrentValue").AsFloat();

            _robotToySceneInfo = RobotToyHelper.GetRobotSceneInfo();

            if (_robotToySceneInfo == null)
            {
                Debug.LogError("Can not Find Robot Toy Scene Info");
                return;
            }

            transform.SetParent(_robotToySceneInfo.transform);
            
            // More than 10 game seconds since placement means the robot is being restored rather
            // than just placed, so it drops in from far away.
            if (TimeService.GetGameTotalSeconds() - _robotToyInfo.placedTimeStamp > 10)
            {
                // 从一个远方降落
                Vector3 oldPos = transform.position;
                
                // Moved to height 1000, out of view, then held for about 0.2 s of scaled time;
                // with Time.timeScale at 0, this wait does not end.
                transform.position = new Vector3(transform.position.x,1000,transform.position.z);

                var tempTime = 0f;
                while (tempTime < 0.2f)
                {
                    tempTime += Time.deltaTime;
                    await Task.Yield();
                }
                // Waypoints are gathered around the saved position, since the transform now sits
                // at height 1000.
                availablePoints = _robotToySceneInfo.GetAvailablePoints(oldPos);
                transform.position = GetRandomMovementPoint();
            }
            else
            {
                availablePoints = _robotToySceneInfo.GetAvailablePoints(transform.position);
            }
            
            maxCollectionCount = _robotToyInfo.robotToy.GetMutablePropertyValue("MaxValue").AsFloat();
            
            // Off-screen bubble registration waits until the UI bubble system reports ready.
            while (!UIService.BubbleSystemReady())
            {
                await Task.Yield();
            }
            //注册可视化气泡
            UIService.RegistOffScreenBubbleTip(transform);

            // The agent is enabled only after the final position is set; DoMove then starts the
            // first leg.
            navAgent.enabled = true;
            DoMove();
            searchTargetCtrl.InitSearchTargets(transform, searchTargetCtrl.GetSearchTargetUserType);

            RegistAttackEvent();
        }

        private void Update()
        {
            if (_robotToySceneInfo == null)
            {
                return;
            }
            
            // Endurance 0, as set by OnDamage, freezes both collection and movement.
            if (_robotToyInfo.robotToy.endurance <= 0f)
            {
                return;
            }
            
            OnUpdate_Collection();
            OnUpdate_Movement();
        }

        /// <summary>
        /// Progress is recomputed from scratch each frame as base + elapsed game seconds × hourly
        /// factor / 3600, clamped to 0..maxCollectionCount. With base 0.5, a per-second rate of
        /// 0.001 and 1000 s elapsed, progress is 1.5, or 1 if the cap is 1.
        /// </summary>
        private void OnUpdate_Collection()
        {
            var persecond = _robotToySceneInfo.collectionFactorPerHour / 3600;

            var deltaTimeStamp = TimeService.GetGameTotalSeconds() - _robotToyInfo.placedTimeStamp;

            var collectionProgress = deltaTimeStamp * persecond;
            
            _robotToyInfo.collectionProgress = Mathf.Clamp(baseProgress + collectionProgress, 0, maxCollectionCount);
        }

        /// <summary>
        /// When the timer expires, Idle switches to Moving and Moving to Idle, and the frame ends
        /// there. Otherwise, a moving robot whose agent has no path goes idle early.
        /// </summary>
        private void OnUpdate_Movement()
        {
            if (timer_Repath.OverTime())
            {
                switch (moveType)
                {
                    case RobotMoveType.Idle: DoMove(); break;
                    case RobotMoveType.Moving: DoIdle(); break;
                }
                
                return;
            }

            if (!navAgent.hasPath && moveType == RobotMoveType.Moving)
            {
                DoIdle();
            }
        }

        /// <summary>
        /// Starts a move leg: a random leg length, the agent released, and a random destination.
        /// </summary>
        private void DoMove()
        {
            animator.CrossFade("AnimClip_ToyRobot_Idle_00",0.2f);
            timer_Repath.Restart(UnityEngine.Random.Range(repathInterval.x,repathInterval.y));
            navAgent.isStopped = false;
            navAgent.SetDestination(GetRandomMovementPoint());
            moveType = RobotMoveType.Moving;
        }

        /// <summary>
        /// Without waypoints, the target is a random offset of up to 1 unit on x and z from the
        /// current position.
        /// </summary>
        private Vector3 GetRandomMovementPoint()
        {
            if (availablePoints.Length == 0)
            {
                var randomX = UnityEngine.Random.Range(-1f, 1f);
                var randomZ = UnityEngine.Random.Range(-1f, 1f);
                return transform.position + new Vector3(randomX, 0, randomZ);
            }
            var index = UnityEngine.Random.Range(0, availablePoints.Length);

            return availablePoints[index].position;
        }

        /// <summary>
        /// Pauses the agent for a random idle span; OnUpdate_Movement resumes movement when it runs
        /// out.
        /// </summary>
        private void DoIdle()
        {
            animator.CrossFade("AnimClip_ToyRobot_Idle_01",0.2f);
            timer_Repath.Restart(UnityEngine.Random.Range(idleInterval.x, idleInterval.y));
            navAgent.isStopped = true;
            moveType = RobotMoveType.Idle;
        }

        /// <summary>
        /// The Stop state keeps the robot still for the pick, because the movement update ignores
        /// Stop.
        /// </summary>
        public void GetReadyForPick()
        {
            navAgent.isStopped = true;
            moveType = RobotMoveType.Stop;
        }


        private void RegistAttackEvent()
        {
            // The detector reports hits to this object as its owner.
            attackDetector.Owner = this;
        }

        void OnUnderAttack(GameObject attacker, float damage)
        {
            _robotToyInfo.robotToy.endurance = 0;
            
            animator.CrossFade("AnimClip_ToyRobot_Idle_00",0.2f);
            navAgent.isStopped = true;
            attackDetector.SetDetectorActive(false);
            searchTargetCtrl.ClearAndCloseHatred();
        }


        #endregion

        #region  监听机器人受击行为

        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;
        public AttackTargetType AttackTargetType => AttackTargetType.Robot;
        public int HitCostEndurance => 1;

        /// <summary>
        /// Any hit, whatever its damage, sets endurance to 0, which halts Update. The agent stops,
        /// the detector is switched off and search targets are cleared. The robot can still be
        /// picked.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            _robotToyInfo.robotToy.endurance = 0;
            animator.CrossFade("AnimClip_ToyRobot_Idle_00", 0.2f);
            navAgent.isStopped = true;
            attackDetector.SetDetectorActive(false);
            searchTargetCtrl.ClearAndCloseHatred();
        }
        
        public void SetWeakPoint(bool weakPointflag, bool fade = false)
        {
        }

        public bool WithWeakPoint => false;

        #endregion
    }
}
