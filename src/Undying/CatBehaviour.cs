/*
 * Runs a cat actor as a per-frame state machine over a NavMeshAgent. Once InitCat has run, each
 * Update first lets OnUpdateAITarget pick the highest-priority state from CatService flags and the
 * shared currentGoal. TryChangeAiState calls SwitchAI only on a real change, so the path is not
 * restarted every frame. OnUpdate_AI then polls ReachTarget to fire that state's arrival step.
 * Interaction, eating and item finding talk back to the decision step only by setting or clearing
 * currentGoal, while facing is driven by Update_Rotation and talk bubbles run on their own timer
 * even before initialisation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using Undying.Interaction;
using System.Threading.Tasks;
using Undying;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Acts as both the view of the bound cat actor and an interaction target; the touch
    /// interaction is only offered while wandering (see CanInteract).
    /// </summary>
    public class CatBehaviour : MonoActorBehaviour<CatActorInfo>, IInteractTarget
    {
        [SerializeField] private Animator animator;
        [SerializeField] private NavMeshAgent agent;
        private CatActorInfo _catInfo;
        /// <summary>
        /// Lerp factor applied each frame in Update_Rotation: 0.1 moves the facing 10% of the way
        /// toward the movement direction per frame, so larger values make the heading swing more.
        /// </summary>
        [SerializeField] private float rotateSpeed = 0.1f;

        [Header("闲逛参数")]
        [SerializeField] private float time_stay = 5;
        [SerializeField] private float wander_radius = 5;
        /// <summary>
        /// Chance per wander pick of heading to the bowl when it has food: with 0.15, a roll in
        /// [0,1] of at most 0.15 sends the cat to the bowl.
        /// </summary>
        [SerializeField] private float percent_toFood = 0.15f;
        /// <summary>
        /// Arrival tolerance used when walking to the bowl for the Eat state, replacing the 0.2
        /// default of MoveTo.
        /// </summary>
        [SerializeField] private float distanceToBowl = 0.5f;
        [SerializeField] private string talkKey_Hide = "Cat_Hide";
        [SerializeField] private string talkKey_Wander = "Cat_FreeStyle";
        /// <summary>
        /// Seconds between talk attempts in OnUpdate_Talk.
        /// </summary>
        [SerializeField] private float talkInterval_any = 5;
        [SerializeField] private string talkKey_Fed = "Cat_Fed";
        /// <summary>
        /// Animator state names; EnterWanderIdle cross-fades to a random one, so the array needs at
        /// least one entry.
        /// </summary>
        [SerializeField] private string[] idleAnim;
        /// <summary>
        /// Pool for PlayAnimation_FindItem, which drops one random entry per find, so it needs at
        /// least one entry.
        /// </summary>
        [SerializeField] private ItemDescription[] itemDes;
        [SerializeField] private TimelineAnimationPlayerV2 timeLinePlayer_FindItem;
        [SerializeField] private TimelineAnimationPlayerV2 timeLinePlayer_Eat;
        private float timeCount_stay;
        [SerializeField] private Vector3 bubbleOffset; 
        /// <summary>
        /// Arrival tolerance saved by the latest MoveTo and used by ReachTarget when no explicit
        /// distance is passed.
        /// </summary>
        private float _closeDistance = 0.2f;
        /// <summary>
        /// Seconds accumulated since the last talk attempt.
        /// </summary>
        private float talkInterval = 0;
        public override void Bind(CatActorInfo actor)
        {
            // Binding starts the AI at once, so the agent and animator must already be assigned
            // when Bind is called.
            _catInfo = actor;
            InitCat();
        }

        public override CatActorInfo Get_NewActor()
        {
            // Fresh actor data carries this object's actor id hash and serialized id.
            return new CatActorInfo()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };
        }

        #region Interactable
        /// <summary>
        /// The target is always available within 10 units at priority 0; whether touching is
        /// actually allowed is decided by CanInteract.
        /// </summary>
        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => 0;
        public string GetDialogTitle()
        {
            return Language.GetTheTranslation("HiiroTask_Cat");
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            // The cat exposes no other type through this cast: target is null and the call always
            // reports failure.
            target = null;
            return false;
        }
        #endregion

        /// <summary>
        /// State last committed by SwitchAI or EnterWanderIdle; compared by TryChangeAiState and
        /// read by OnUpdate_AI, CanInteract and TryTalk. Its default is Hide, the zero value.
        /// </summary>
        private CatAI _currentAI;
        private bool _inited = false;
        private ICatSceneInfo currentCatSceneInfo;
        /// <summary>
        /// Shared request flag: OnInteract sets the touch key, PlayAnimation_EatNewFood may set the
        /// find-item key, and TouchEnd and PlayAnimation_FindItem clear it; OnUpdateAITarget turns
        /// it into a state.
        /// </summary>
        private string currentGoal;
        /// <summary>
        /// The order of these values is not a priority; priority comes from the order of checks in
        /// OnUpdateAITarget.
        /// </summary>
        private enum CatAI
        {
            Hide = 0,
            Wander,
            Touch,
            Eat,
            FindItem,
            ToCage,
            ExitLevel,
        }

        private const string goalKey_findItem = "findItem";
        private const string goalKey_touch = "touch";
        public Animator GetAnimator => animator;


        /// <summary>
        /// 初始化猫AI
        /// </summary>
        public void InitCat(bool debug = false)
        {
            // The cached scene info is used by the eat, wander and food checks, so InitCat must
            // run before any AI work; Update enforces this through _inited.
            currentCatSceneInfo = CatService.GetCatSceneInfo;
            _debug = debug;
            agent.enabled = true;
            // Seeds the previous position used by Update_Rotation so the first frame measures
            // movement from where the cat actually stands.
            oldPos = transform.position;
            // The agent only moves the cat; Update_Rotation sets the facing itself from the
            // position change.
            agent.updateRotation = false;
            // Before the first feeding the cat starts hidden; debug mode or an earlier feeding
            // starts it idling in Wander instead.
            if (!CatService.CatFirstFeeded() && !debug)//不是第一次投食，且不是debug模式下，优先睡觉状态
            {
                EnterIdle();
            }
            else
            {
                EnterWanderIdle();
            }

            _inited = true;
        }

        private void Update()
        {
            if (_inited)
            {
                OnUpdateAITarget();
                OnUpdate_AI();
            }
            
            // Talk runs whether or not the cat is initialised, using whatever _currentAI currently
            // holds.
            OnUpdate_Talk();
        }

        #region Interaction
        public bool CanInteract()
        {
            // Touching is offered only while wandering; after that check, being in the restaurant
            // always allows it, and otherwise the daily touch allowance from CatService decides.
            if (_currentAI != CatAI.Wander)
            {
                return false;
            }

            if (CatService.InRestaurant())//在餐厅，直接满足互动
            {
                return true;
            }

            if (CatService.CanTouchCatPerDay())
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// 获得交互描述
        /// </summary>
        /// <returns>返回交互描述</returns>
        public string GetInteractionDescription()
        {
            return "#TouchCat";
        }
        public void OnInteract()
        {
            // Setting the goal is enough: on the next Update, OnUpdateAITarget moves the cat into
            // Touch, which outranks cage, food, item and exit. The purring started here is dropped
            // in TouchEnd.
            currentGoal = goalKey_touch;
            SoundService.CreateAndPlaySFXInstance("cat", "event:/SFXV2/Environment/Cat/CatPurring", transform.position);
        }
        #endregion
        /// <summary>
        /// 整体猫的AI表现
        /// </summary>
        private void OnUpdate_AI()
        {
            switch (_currentAI)
            {
                case CatAI.Hide:
                    // Hide returns before Update_Rotation, so a hidden cat keeps its facing.
                    return;
                case CatAI.Wander:
                    // In Wander a stopped agent means the cat is idling: the stay timer counts
                    // down and a new wander point is chosen once it drops below zero. A moving
                    // agent instead waits for arrival and then idles again.
                    if (agent.isStopped)
                    {
                        timeCount_stay-=Time.deltaTime;
                        if (timeCount_stay < 0)
                        {
                            MoveTo(GetWanderPos());
                        }
                    }
                    else if(ReachTarget())
                    {
                        EnterWanderIdle();
                    }
                    break;
                case CatAI.Eat:
                    // ReachTarget stops the agent when it succeeds, so this fires once per
                    // arrival; while the eat animation plays, the state stays Eat but no second
                    // call is made.
                    if (ReachTarget())
                    {
                        PlayAnimation_EatNewFood();
                    }
                    break;
                case CatAI.FindItem:
                    if (ReachTarget())
                    {
                        PlayAnimation_FindItem();
                    }
                    break;
                case CatAI.ToCage:
                    // Uses a fixed 1-unit tolerance instead of the one stored by MoveTo.
                    if (ReachTarget(1f))
                    {
                        // Reaching the cage hands the cat to the cage through CatService and
                        // removes this object.
                        CatService.CatCageCatchCat();
                        Destroy(gameObject);
                    }
                    break;
                case CatAI.ExitLevel:
                    if (ReachTarget())
                    {
                        // Records the level the cat is leaving for, then removes this object.
                        CatService.SetCatAtLevel(CatService.CheckTryExitLevel());
                        Destroy(gameObject);
                    }
                    break;
            }
            Update_Rotation();
        }
        
        /// <summary>
        /// 决策猫现在的AI状态
        /// </summary>
        private void OnUpdateAITarget()
        {
            // Checks run in priority order and the first match wins: hidden until first fed
            // (unless debugging), then touch, cage, new food, find item, leaving the level, and
            // Wander as the fallback.
            if (!CatService.CatFirstFeeded() && !_debug)//优先检测是否已经初次投食了
            {
                TryChangeAiState(CatAI.Hide);
                return;
            }
            
            if (currentGoal == goalKey_touch)//玩家想要交互的优先级要高一点
            {
                TryChangeAiState(CatAI.Touch);
                return;
            }
            if (CatService.CatCageObject != null)//猫笼优先级高
            {
                TryChangeAiState(CatAI.ToCage);
                return;
            }
            if (CheckNewFood())//猫投喂状态随时切届，需要检出是否有新的猫粮
            {
                TryChangeAiState(CatAI.Eat);
                return;
            }
            if (currentGoal == goalKey_findItem)//随机发现物品优先级一般
            {
                TryChangeAiState(CatAI.FindItem);
                return;
            }
            if (!string.IsNullOrEmpty(CatService.CheckTryExitLevel()))//猫是否要离开关卡
            {
                TryChangeAiState(CatAI.ExitLevel);
                return;
            }
            TryChangeAiState(CatAI.Wander);
        }

        private void TryChangeAiState(CatAI targetAI)
        {
            // Skipping an unchanged state matters because SwitchAI stops the agent and starts a
            // new path; calling it every frame would keep restarting movement.
            if (_currentAI == targetAI)//AI状态没变，不需要切换
            {
                return;
            }

            SwitchAI(targetAI);
        }

        private void SwitchAI(CatAI targetAI)
        {
            // Every switch first halts the agent and the walk animation, so states that set no
            // path leave the cat standing.
            StopMove();
            switch (targetAI)
            {
                case CatAI.Wander:
                    MoveTo(GetWanderPos());
                    break;
                case CatAI.Touch:
                    Vector3 point = CharacterService.GetMainPlayer().GetTransform().position;
                    
                    break;
                case CatAI.Eat:
                    // Eat is only chosen after CheckNewFood has confirmed a bowl, so the walk goes
                    // to the bowl anchor with the wider distanceToBowl tolerance.
                    if (currentCatSceneInfo.HaveCatBowl)
                    {
                        Vector3 pos = currentCatSceneInfo.GetCatBowlAnchorPos;
                        MoveTo(pos,distanceToBowl);
                    }
                    break;
                case CatAI.FindItem:
                    MoveTo(GetWanderPos());
                    break;
                case CatAI.ToCage:
                    // The cage is remembered at the moment of the switch; while the state stays
                    // ToCage, later cage changes do not redirect the cat.
                    targetCatCage = CatService.CatCageObject;
                    MoveTo(targetCatCage.transform.position);
                    break;
                case CatAI.ExitLevel:
                    // The exit level id is looked up again here, and the cat walks to that level's
                    // entrance point if the scene has one.
                    string targetLvId = CatService.CheckTryExitLevel();
                    if (CatService.GetCatSceneInfo.GetEntrancePoint(targetLvId, out var entrancePoint))
                    {
                        MoveTo(entrancePoint);
                    }
                    break;
                case CatAI.Hide:
                    break;
            }
            // The state is committed after movement is set up, whichever branch ran.
            _currentAI = targetAI;
        }
        
        /// <summary>
        /// 让猫移动到目标位置 做好相应的动画播放
        /// </summary>
        /// <param name="targetPos"></param>
        /// <param name="closeDis"></param>
        private void MoveTo(Vector3 targetPos,float closeDis = 0.2f)
        {
            // Turns walking on, clears any old path and computes a fresh one into the agent's path
            // object, applying it only if calculation succeeds; closeDis is stored for later
            // ReachTarget calls.
            animator.SetBool("walk",true);
            agent.isStopped = false;
            agent.ResetPath();
            NavMeshPath path = agent.path;
            path.ClearCorners();
            if (agent.CalculatePath(targetPos,path))
            {
                agent.path = path;
            }
            _closeDistance = closeDis;
        }


        private bool ReachTarget(float closeDistance = -1)
        {
            // A negative value means use the tolerance from the latest MoveTo. For example, after
            // MoveTo(bowl, 0.5), a plain ReachTarget() succeeds once remainingDistance drops below
            // 0.5.
            if (closeDistance < 0)
            {
                closeDistance = _closeDistance;
            }
            // A stopped agent never counts as arriving, and a success stops it, so each move
            // reports arrival only once.
            if (!agent.isStopped && agent.remainingDistance < closeDistance)
            {
                StopMove();
                return true;
            }
            return false;
        }

        private void StopMove()
        {
            animator.SetBool("walk",false);
            agent.isStopped = true;
        }
        
        public async Task RotateToAsync(Vector3 targetPosition)
        {
            // Turns to face a world point, ignoring height, and completes when the facing is
            // within 1 degree.
            var deltaV = targetPosition - transform.position;
            await RotateCatAsync(deltaV);
        }

        /// <summary>
        /// 强制猫朝向某个方向
        /// </summary>
        /// <param name="direction"></param>
        public async Task RotateCatAsync(Vector3 direction)
        {
            Vector3 groundDirection = direction;
            // Only the horizontal direction matters. The loop yields once per frame and turns at
            // most 250 degrees per second, so a 90 degree turn takes about 0.36 seconds.
            groundDirection.y = 0;
            while (System.Math.Abs(Vector3.Angle(GetGroundVector(transform.forward), groundDirection)) > 1f)//己方正方向与预期正方向大于1度倾斜角时，就开始矫正己身，不然下一帧继续逼近
            {
                Quaternion targetRotation = Quaternion.LookRotation(groundDirection, Vector3.up);
                float speed = 250;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, Time.deltaTime * speed);
                await Task.Yield();
            }
        }
        
        #region Rotation
        private Vector3 GetGroundVector(Vector3 vector)
        {
            vector.y = 0;
            return vector;
        }
        private Vector3 oldPos;
        private void Update_Rotation()
        {
            // Heading follows movement: the direction travelled since last frame is blended into
            // the current forward by rotateSpeed and flattened, so the cat faces where the agent
            // carries it.
            Vector3 ownShowForward = (transform.position - oldPos).normalized;
            oldPos = transform.position;
            Vector3 ownForward = transform.forward;
            ownForward = Vector3.Lerp(ownForward, ownShowForward.normalized, rotateSpeed);//对应老代码里的rotationTowardsTargetSpeed参数,用于调节步履碎步左右摇摆感，越大越来回摆动
            ownForward.y = 0;
            transform.forward = ownForward;
        }
        #endregion

        #region Idle

        /// <summary>
        /// 进入闲逛状态
        /// </summary>
        private void EnterWanderIdle()
        {
            // Sets the state directly, without SwitchAI, so no new path starts; OnUpdate_AI picks
            // the next wander point after time_stay seconds.
            _currentAI = CatAI.Wander;
            StopMove();
            timeCount_stay = time_stay;
            // Random.Range with ints excludes the upper bound, so every index of idleAnim can be
            // drawn.
            animator.CrossFade(idleAnim[Random.Range(0,idleAnim.Length)],0.2f);
        }

        public Vector3 GetWanderPos()
        {
            bool hasFoodWander = false;
            // When the bowl has food, there is a percent_toFood chance of returning the bowl
            // position instead of a random point.
            if (CheckHaveFood())
            {
                hasFoodWander = Random.Range(0f, 1f) <= percent_toFood;
            }

            if (!hasFoodWander)
            {
                // Picks a point in a square of side 2 × wander_radius around the wander center;
                // with radius 5, x and z each shift by -5 to 5. The point is snapped to the
                // nearest NavMesh point at any distance, and a failed sample draws again.
                var r = wander_radius;
                Vector3 wanderTarget = CatService.GetCatWanderCenter;
                wanderTarget.x += Random.Range(-r, r);
                wanderTarget.z += Random.Range(-r, r);
                if (NavMesh.SamplePosition(wanderTarget, out NavMeshHit hit, Mathf.Infinity, NavMesh.AllAreas))
                {
                    return hit.position;
                }
                else
                {
                    return GetWanderPos();//如果找不到，重新随机一个
                }
            }

            return currentCatSceneInfo.GetCatBowlTrans.position;
        }
        #endregion

        #region Check
        private bool CheckHaveFood()
        {
            // Any food in the bowl; this only biases wander targets.
            return currentCatSceneInfo.HaveCatBowl && CatService.CheckHaveFood();
        }

        private bool CheckNewFood()
        {
            // Only new food triggers the Eat state; both checks require the scene to have a bowl.
            return currentCatSceneInfo.HaveCatBowl && CatService.CheckHaveNewFood();
        }
        #endregion

        #region Eat

        /// <summary>
        /// 播放吃新食物动画
        /// </summary>
        private async void PlayAnimation_EatNewFood()
        {
            // Steps run in order: face the bowl, start the eating sound, wait for the eat
            // timeline, show the fed bubble, then clear the new-food flag. Clearing the flag last
            // keeps OnUpdateAITarget on Eat for the whole animation.
            await RotateToAsync(currentCatSceneInfo.GetCatBowlTrans.position);
            SoundService.CreateAndPlaySFXInstance("cat", "event:/SFXV2/Environment/Cat/CatEating", transform.position);
            await timeLinePlayer_Eat.Play();
            DialogueService.ShowDialogueBubble(gameObject, talkKey_Fed, bubbleOffset);
            CatService.SetNewFood(false);
            SoundService.DropSFXInstance("cat", "event:/SFXV2/Environment/Cat/CatEating");
            // In the restaurant the find-item goal is set, so the next decision sends the cat to
            // FindItem.
            if (CatService.InRestaurant())//当猫在餐厅，吃完猫粮的下一帧就寻找道具
            {
                currentGoal = goalKey_findItem;
            }
        }
        #endregion

        #region Touch

        public void TouchEnd()
        {
            // Clearing the goal lets OnUpdateAITarget leave Touch on the next frame. Affection
            // goes through CatService only outside the restaurant, and the purring started in
            // OnInteract is dropped.
            currentGoal = null;
            if (!CatService.InRestaurant())
            {
                CatService.TouchCatAffection();
            }
            SoundService.DropSFXInstance("cat", "event:/SFXV2/Environment/Cat/CatPurring");
        }

        private void PlayAnimation_Touch()
        {
            
        }
        #endregion

        #region FindItem


        private async void PlayAnimation_FindItem()
        {
            // After the timeline finishes, one random itemDes entry becomes an item dropped around
            // the cat. The goal is then cleared so the state moves on.
            await timeLinePlayer_FindItem.Play();
            ItemDescription itemDescription = itemDes[Random.Range(0, itemDes.Length)];
            ItemService.DropItemAtCircleRandom(ItemService.CreateItemInfo(itemDescription.ItemId, itemDescription.Count, itemDescription.Endurance), transform.position);
            currentGoal = null;
            SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/Cat/CatMeow", transform.position);
        }
        #endregion

        #region OtherAI
        

        /// <summary>
        /// 进入隐匿状态
        /// </summary>
        private void EnterIdle()
        {
            // Goes through SwitchAI so the agent is stopped as well.
            SwitchAI(CatAI.Hide);
        }
        #endregion
        
        #region Talk

        private void OnUpdate_Talk()
        {
            // With talkInterval_any at 5, an attempt happens about every 5 seconds; the counter
            // resets to 0 rather than carrying over the excess.
            talkInterval += Time.deltaTime;
            if (talkInterval >= talkInterval_any)
            {
                talkInterval = 0;
                TryTalk();
            }
        }

        private void TryTalk()
        {
            string key = null;
            // Only Hide and Wander have talk keys; in any other state the attempt is silent.
            switch (_currentAI)
            {
                case CatAI.Hide:
                    key = talkKey_Hide;
                    break;
                case CatAI.Wander:
                    key = talkKey_Wander;
                    break;
            }

            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            DialogueService.ShowDialogueBubble(gameObject, key, bubbleOffset);
            SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/Cat/CatMeow", transform.position);
        }
            
        #endregion
        
        [Header("Debug")]
        private bool _debug = false;
        private GameObject targetCatCage;
        private GameObject _debugBall;
        private void DebugBall(Vector3 pos)
        {
            // Creates one marker sphere on first use and only moves it afterwards.
            if (_debugBall == null)
            {
                _debugBall = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                _debugBall.transform.localScale = Vector3.one * 0.3f;
                _debugBall.gameObject.name = "DebugBall";
            }
            _debugBall.transform.position = pos;
        }

        /// <summary>
        /// 在指定的场景中找一个可用的出口，由于猫可以离开关卡了，所以会传送门数据
        /// </summary>
        public bool FindAvailableExitPoint(CatSceneInfo sceneInfo,out string targetLvId)
        {
            // Draws portals at random without replacement. Each candidate with no entrance point
            // or no path is removed from the list GetEntrancePoints returned, and the loop runs as
            // many times as the starting count, so every portal is tried once before failing.
            List<string> exitPoints = sceneInfo.GetEntrancePoints();
            targetLvId = null;
            int count = exitPoints.Count;
            NavMeshPath navMeshPath = new NavMeshPath();
            for (int i = 0; i < count; i++)
            {
                navMeshPath.ClearCorners();
                int index = Random.Range(0, exitPoints.Count);
                var randomPortalId = exitPoints[index];
                if (sceneInfo.GetEntrancePoint(randomPortalId, out Vector3 resultPos) && agent.CalculatePath(resultPos, navMeshPath))//计算从终点到起点是否有路可走
                {
                    // Only a complete path counts, so a portal reachable only part of the way is
                    // rejected.
                    if (navMeshPath.status == NavMeshPathStatus.PathComplete)//计算是否完整路径，避免出现走不回来的情况
                    {
                        targetLvId = randomPortalId;
                        return true;
                    }
                }
                //如果没找到就把这个传送门踢了然后换一个
                exitPoints.Remove(randomPortalId);
            }

            return false;
        }
    }
}
