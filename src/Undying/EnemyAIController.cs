/*
 * Drives the idle wandering of an enemy or NPC character: it picks a destination, plays walk and
 * stop animations, and times how long the character waits at each stop. SetAIController must run
 * first, since it caches the character, its runtime data and its typed controller, then picks a
 * wander mode; SetPatrolPoints reloads points from the controller's patrol root and picks again.
 * GetWanderPos turns the mode into a target position, PlayWanderStopAnim starts a wait, and Update
 * counts that wait down each frame and clears the flag read through IsWanderStopDone.
 * OnUpdate_InPosion separately makes human NPCs cough at random game-time intervals during acid
 * rain.
 */
using Cysharp.Threading.Tasks;
using SF.Ext;
using System.Collections.Generic;
using Undying.GameCharacter.Enemy;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    ///  AIController Plugin
    /// </summary>
    public class EnemyAIController : MonoBehaviour, IEnemyAiController
    {
        /// <summary>
        /// Centre of the normal wander circle when no NPC controller is set; assigned only by
        /// SetAIController.
        /// </summary>
        private Vector3 _initPos;
        private IEnemyController _iec;
        /// <summary>
        /// Set only when the controller is an EnemyController, while _npcUser is set only for an
        /// NPCController, so at most one of the two is non-null; the zombie, megaphone-tower and
        /// herd code reads _ec.
        /// </summary>
        private EnemyController _ec;
        private NPCController _npcUser;
        private LegacyZombieAndNPCCharacter _user;
        private IEnemyRuntimeData _data;
        /// <summary>
        /// Added to the herd patrol point before the random circle offset in GetWanderPos.
        /// </summary>
        private Vector3 _offset;
        /// <summary>
        /// Recorded in Awake; OnUpdate_InPosion ignores the first 5 seconds after it.
        /// </summary>
        private float startTime;
        /// <summary>
        /// Index into patrolPoints; NextPatrolPoint wraps it back to 0.
        /// </summary>
        private int patrolIndex;
        private PatrolPoint currentPatrolPoint;
        private bool hasHerdPatrolPoint;
        private Vector3 herdPatrolPointPos;
        private List<PatrolPoint> patrolPoints = new List<PatrolPoint>();

        /// <summary>
        /// Chosen by RefreshWanderType; selects the branch taken in GetWanderPos and
        /// PlayWanderStopAnim.
        /// </summary>
        private enum AIWanderType
        {
            NormalWander,
            TeamMember,
            Patrol,
            ZombieHerd,
            NpcSpecial,
        }

        private void Awake()
        {
            startTime = Time.time;
        }

        private void Start()
        {
            // Makes the first CoughAction call only schedule a cough instead of playing one at
            // once.
            firstCough = true;
        }

        private void Update()
        {
            OnUpdate_Wander();
        }

        #region Initialization

        public void SetAIController(IEnemyController iec, Vector3 initPos, Vector3 offset)
        {
            // The controller must also be a LegacyZombieAndNPCCharacter, because _user is
            // dereferenced on the next line.
            _user = iec as LegacyZombieAndNPCCharacter;
            _data = _user.GetEnemyData();

            if (iec is EnemyController enemyController)
            {
                _ec = enemyController;
            }
            else if (iec is NPCController npcController)
            {
                _npcUser = npcController;
            }

            _iec = iec;
            _initPos = initPos;
            _offset = offset;
            // Uses whatever patrol points are loaded at this moment; SetPatrolPoints picks the
            // mode again after loading.
            RefreshWanderType();
        }

        public void SetPatrolPoints()
        {
            var patrolRoot = _iec.GetPatrolRoot();
            if (patrolRoot)
            {
                // The list is replaced only when a root exists, otherwise the old points stay;
                // children are added in hierarchy order, one entry per child.
                patrolPoints.Clear();
                for (int i = 0; i < patrolRoot.childCount; i++)
                {
                    patrolPoints.Add(patrolRoot.GetChild(i).transform.GetComponent<PatrolPoint>());
                }
                // Reset so the index stays inside the new list.
                patrolIndex = 0;
            }
            RefreshWanderType();
        }
        #endregion

        #region Wander

        public bool IsWanderStopDone => _isWanderStop;

        public void NextPatrolPoint()
        {
            patrolIndex++;
            // With three points the index runs 0, 1, 2, 0.
            patrolIndex = patrolIndex < patrolPoints.Count ? patrolIndex : 0;
        }

        private AIWanderType _aiWanderType;

        /// <summary>
        /// Priority is herd zombie, then NPC with current wander data, then Patrol if any points
        /// exist, else NormalWander; humans and zombies outside a herd fall through to the patrol
        /// check.
        /// </summary>
        public void RefreshWanderType()
        {
            switch (_user.CharacterType)
            {
                case CharacterType.ENEMY:
                    switch (_iec.GetEnemyType)
            {
                case EnemyType.HUMAN:
                    break;
                case EnemyType.ZOMBIE:
                    if (_ec.InHerd)
                    {
                        _aiWanderType = AIWanderType.ZombieHerd;

                        // Herd patrol data is copied only from an EnemyHerdGenerator; otherwise
                        // the previous values stay.
                        if (_ec.Enemy.GetGenBase is EnemyHerdGenerator egen)
                        {
                            hasHerdPatrolPoint = egen.HasHerdPatrol;
                            herdPatrolPointPos = egen.HerdPatrolPointPos;
                        }
                        return;
                    }
                    break;
            }
                    break;
                case CharacterType.NPC:

                    if (_npcUser is NPCControllerNormalAI npcNormalController && npcNormalController.GetCurrWanderData != null)
                    {
                        _aiWanderType = AIWanderType.NpcSpecial;
                        return;
                    }

                    break;
            }

            if (patrolPoints.Count > 0)
            {
                _aiWanderType = AIWanderType.Patrol;
                // Keeps currentPatrolPoint on the point being walked to, which PlayWanderStopAnim
                // reads.
                currentPatrolPoint = patrolPoints[patrolIndex];
                return;
            }

            _aiWanderType = AIWanderType.NormalWander;
        }

        #region pos

        public Vector3 GetWanderPos()
        {
            // The angle stays under 1 radian either side of zero, so its cosine is positive; the
            // random sign then flips the offset, placing points in a cone ahead of or behind the
            // centre along z. For angle 0 and sign -1 the offset is (0, 0, -r).
            float randomAngle = Random.Range(-0.9990265f, 0.9990265f);
            float randomFactor = Random.value > 0.5f ? 1 : -1;

            if (_user.CharacterType == CharacterType.ENEMY)
            {
                // A current megaphone tower overrides every wander mode for enemies.
                GameObject goTower = _ec.GetCurrentMegaPhoneTower;
                if (goTower != null)
                {
                    float radius = 1.5f;
                    // Distance from the centre lies between 0.477 and 1.5, keeping the point off
                    // the exact centre.
                    float randomR = Random.Range(radius * 0.318f, radius);
                    var pos = goTower.transform.position;
                    pos.x += randomFactor * randomR * Mathf.Sin(randomAngle);
                    pos.z += randomFactor * randomR * Mathf.Cos(randomAngle);

                    return pos;
                }
            }

            switch (_aiWanderType)
            {
                case AIWanderType.Patrol:

                    // Read again at patrolIndex because PlayWanderStopAnim advanced the index
                    // after the last stop.
                    currentPatrolPoint = patrolPoints[patrolIndex];
                    return currentPatrolPoint.pos;

                case AIWanderType.ZombieHerd:

                    if (hasHerdPatrolPoint)
                    {
                        float radius = 1.5f;
                        float randomR = Random.Range(radius * 0.318f, radius);
                        var pos = herdPatrolPointPos + _offset;
                        pos.x += randomFactor * randomR * Mathf.Sin(randomAngle);
                        pos.z += randomFactor * randomR * Mathf.Cos(randomAngle);

                        return pos;
                    }

                    // Without a herd point, falls through to the circle around the normal wander
                    // centre.
                    break;

                case AIWanderType.NpcSpecial:

                    if (_npcUser is NPCControllerNormalAI normalAi)
                    {
                        var data = normalAi.GetCurrWanderData;
                        if (data != null)
                        {
                            return data.targetPos.position;
                        }
                    }

                    break;
            }

            {
                float radius = 1.5f;//圆圈半径
                float randomR = Random.Range(radius * 0.318f, radius);
                var pos = _initPos;
                if (_npcUser != null)
                {
                    // NPC controllers use their own NormalWanderPoint as the centre instead of
                    // _initPos.
                    pos = _npcUser.NormalWanderPoint;
                }
                pos.x += randomFactor * randomR * Mathf.Sin(randomAngle);
                pos.z += randomFactor * randomR * Mathf.Cos(randomAngle);
                return pos;
            }
        }

        #endregion

        public void PlayRotateAnim(Transform targetPostion)
        {
            // Turns the character to face the direction the target faces, not toward the target
            // itself.
            _user.Locomotion.StartRotYTo(transform.position + targetPostion.forward,
                targetEnableDash: false);
        }


        public bool CheckIsRotating()
        {
            return _user.Locomotion.IsRotateYRunning();
        }

        //把到点后的动画和停留时间都设置好
        private float timer_wanderStop;
        private bool _isWanderStop;
        private string _tempSaveWanderAnim;

        public void PlayWanderStopAnim()
        {
            if (_user == null)
            {
                return;
            }

            // If no branch sets a time, the countdown in OnUpdate_Wander does not run, so
            // _isWanderStop stays set after this call.
            float time = -1;
            _isWanderStop = true;
            switch (_aiWanderType)
            {
                case AIWanderType.Patrol:

                    time = currentPatrolPoint.stayTime;
                    if (currentPatrolPoint.lookForward)
                    {
                        _user.Locomotion.StartRotYTo(transform.position + currentPatrolPoint.transform.forward,
                            targetEnableDash: false);
                    }
                    var tk = currentPatrolPoint.GetTalkContent();
                    if (!string.IsNullOrEmpty(tk))
                    {
                        var txt = Language.GetTheTranslation(tk);
                        DialogueService.ShowDialogueBubble(_iec.Entity, txt, new Vector3(0f, 0f, 0f), 3f);
                    }

                    var stand = currentPatrolPoint.GetStandAnimationName;
                    if (!string.IsNullOrEmpty(stand))
                    {
                        _user.AnimatorProxy.CrossFade(_user.GetAnimName(stand), 0.2f);
                    }
                    else
                    {
                        _user.AnimatorProxy.CrossFade(GetNormalWanderAnim(), 0.2f);
                    }

                    // Advancing now makes the next GetWanderPos return the following point.
                    NextPatrolPoint();

                    break;

                case AIWanderType.NpcSpecial:

                    if (_npcUser is NPCControllerNormalAI normalNpc)
                    {
                        var data = normalNpc.GetCurrWanderData;
                        if (data != null)
                        {
                            // Within 0.3 units the NPC faces the spot and plays its timeline;
                            // farther away it idles for 3 seconds.
                            if (Vector3.Distance(data.targetPos.position, _npcUser.Position) < 0.3f)
                            {
                                _user.Locomotion.StartRotYTo(transform.position + data.targetPos.transform.forward,
                                    targetEnableDash: false);
                                _npcUser.PlayTimeline(data.targetTimeline).Forget();
                            }
                            else
                            {
                                _user.AnimatorProxy.CrossFade(GetNormalWanderAnim(), 0.2f);
                                time = 3;
                            }
                        }
                    }
                    break;

                default:

                    // Saved so OnUpdate_Wander can end the stop as soon as this clip finishes,
                    // before the 15 seconds run out.
                    _tempSaveWanderAnim = GetNormalWanderAnim();
                    _user.AnimatorProxy.CrossFade(_tempSaveWanderAnim, 0.2f);
                    time = 15f;
                    break;
            }

            timer_wanderStop = time;
        }

        private string GetNormalWanderAnim()
        {
            return _user.GetWanderWaitAnimId();
        }

        public void PlayWanderWalkAnim()
        {
            AnimatorProxy animatorProxy = _user.AnimatorProxy;

            var cm = animatorProxy.GetCurrAnim;
            var wanderWalkAnimId = _data.WanderWalkAnimId;
            var wanderWalkAnimSpeed = _data.WanderWalkAnimSpeed;
            // Restarts only when another clip is playing, so repeated calls do not reset the walk.
            if (cm != wanderWalkAnimId)
            {
                animatorProxy.SetAnimPara("mm_multiFactor", wanderWalkAnimSpeed);

                animatorProxy.Play(_user.GetAnimName(wanderWalkAnimId), 0.15f);
            }
        }

        private void OnUpdate_Wander()
        {
            if (timer_wanderStop > 0)
            {
                // Counts down only a positive timer; reaching zero ends the stop and clears the
                // saved clip.
                timer_wanderStop -= Time.deltaTime;

                //执行完毕
                if (timer_wanderStop <= 0)
                {
                    _tempSaveWanderAnim = null;
                    timer_wanderStop = 0;
                    _isWanderStop = false;
                }
            }

            // Early finish for NormalWander only: once the saved clip is still current and its
            // normalized time passes 1, the stop ends.
            if (!string.IsNullOrEmpty(_tempSaveWanderAnim) &&
                _aiWanderType == AIWanderType.NormalWander &&
                _user.AnimatorProxy.GetCurrAnim == _tempSaveWanderAnim &&
                _user.AnimatorProxy.GetAnimationNormalizedTime_noNext() > 1f)
            {
                _tempSaveWanderAnim = null;
                timer_wanderStop = 0;
                _isWanderStop = false;
            }
        }

        #endregion

        #region set pos

        /// <summary>
        /// Stores the herd destination and sends "move" to the enemy controller; _ec must be set.
        /// </summary>
        public void SetHerdPatrolPointPos(Vector3 pos)
        {
            hasHerdPatrolPoint = true;
            herdPatrolPointPos = pos;
            _ec.callEnemy("move");
        }

        #endregion

        public void OnUpdate_InPosion()
        {
            //防止自动下雨咳嗽
            if (Time.time - startTime < 5.0f)
            {
                return;
            }

            if (WeatherService.GetCurrentWeatherState() != Weather.WeatherStateType.ACIDRAIN)
            {
                return;
            }

            // Null enemy data counts as not human and returns.
            if (!(_user.GetEnemyData()?.EnemyType == EnemyType.HUMAN))
            {
                return;
            }

            CoughAction();
        }


        private float timer_nextCough;
        private bool firstCough;
        private void CoughAction()
        {
            if (_iec is NPCController npc)
            {
                // Uses game-clock seconds from TimeService, not Time.time.
                uint curSecond = TimeService.GetGameTotalSeconds();

                if (firstCough)
                {
                    // Random.Range with ints excludes 90, so the gap is 45 to 89 game minutes,
                    // 2700 to 5340 seconds.
                    timer_nextCough = curSecond + Random.Range(45, 90) * 60;
                    firstCough = false;
                }

                if (curSecond >= timer_nextCough)
                {
                    timer_nextCough = curSecond + Random.Range(45, 90) * 60;

                    // Each cough picks between the two timelines with equal odds.
                    if (Random.value > 0.5f)
                    {
                        npc.PlayTimeline("Cough_1").Forget();
                    }
                    else
                    {
                        npc.PlayTimeline("Cough_2").Forget();
                    }
                }
            }
        }
    }
}
