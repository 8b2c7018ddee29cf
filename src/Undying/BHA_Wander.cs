/*
 * Wanders an enemy or NPC between positions supplied by its EnemyAIController, alternating between
 * a walking phase and a stopped phase tracked by _moveFlag. OnStart subscribes to the character's
 * event callback, loads wander clips from enemy data, collects patrol points and forces the
 * stopped phase. OnUpdate then switches phases when the agent halts, when a block is found, or
 * according to the controller's wander-stop flag. Event callbacks only raise _interrupt, which the
 * next OnUpdate consumes, except "move", which starts walking at once. A trapped character plays
 * idle_stuck and stays Running, and the task never returns Success.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using UnityEngine;
using Undying.Service;
using Undying.Sound;
using UnityEngine.Serialization;
using BehaviorDesigner.Runtime;
using SF;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_Wander :BHA_PlayAnima
    {
        public string _walkAnimName = "walk";
        private float _walkAnimSpeed = 1;

        public string _idleAnimaName = "idle";

        private string _walkSearchAnimName = "walk";

        private float _walkSearchAnimSpeed = 1;

        private string _idleSearchAnimName = "idle";

        private STimer _timerForStop = new STimer();


        public SharedInt _speedIndex;

        private STimer _timerForCheckBlock = new STimer();

        [Header("Patrol")]
        private List<PatrolPoint> patrolPoints = new List<PatrolPoint>();
        readonly STimer _timerForAnim = new STimer(0.15f);
        
        private Vector3 _wanderTargetPos;

        private int patrolIndex;

        private PatrolPoint currentPatrolPoint;

        #region SF_Legacy


        [Header("Enemy")]
        private IEnemyController ecInterface;
        private EnemyAIController enemyAiController;
        /// <summary>
        /// Resolves the AI controller lazily from ecInterface and caches it; ecInterface must be
        /// set by OnAwake or OnStart before first use.
        /// </summary>
        private EnemyAIController _enemyAiController
        {
            get
            {
                if (enemyAiController == null)
                {
                    enemyAiController = ecInterface.GetEnemyAiController as EnemyAIController;
                }

                return enemyAiController;
            }
        }
        #endregion

        /// <summary>
        /// True while walking; enter_stopping acts only when it is true, which keeps the stop
        /// animation from replaying every tick.
        /// </summary>
        private bool _moveFlag;

        private string _wanderStandAnimation;

        /// <summary>
        /// Set by enemyEventsHandler and cleared by whichever OnUpdate branch handles it.
        /// </summary>
        private bool _interrupt;

        public override void OnAwake()
        {
            ecInterface = user as IEnemyController;
        }

        public override void OnStart()
        {
            _wanderStandAnimation = null;
            ecInterface = user as IEnemyController;

            // A trapped character returns before subscribing to events or touching locomotion,
            // leaving only the stuck idle clip.
            if (ecInterface is { IsTrapped: true })
            {
                _animaName = "idle_stuck";
                return;
            }
            
            
            // Removing before adding keeps a single subscription even if OnStart runs twice
            // without OnEnd in between.
            user._enemyCallbacks -= enemyEventsHandler;
            user._enemyCallbacks += enemyEventsHandler;
            _walkAnimSpeed = _walkSearchAnimSpeed;
            
            var enemyData = user.GetEnemyData();
            // A non-empty wait clip id gates all three overrides, so the walk id and walk speed
            // are taken only together with it.
            if (!string.IsNullOrEmpty(enemyData.WanderWaitAnimId))
            {
                _walkAnimName = enemyData.WanderWalkAnimId;
                _walkAnimSpeed = enemyData.WanderWalkAnimSpeed;
                _idleAnimaName = enemyData.WanderWaitAnimId;
            }
            
            base.OnStart();

            // Rebuilds the patrol list from the root's direct children in child order; a child
            // without a PatrolPoint component adds a null entry.
            Transform patrol = ecInterface.GetPatrolRoot();
            if (patrol)
            {
                patrolPoints.Clear();
                for (int i = 0; i < patrol.childCount; i++)
                {
                    patrolPoints.Add(patrol.GetChild(i).transform.GetComponent<PatrolPoint>());
                }
                patrolIndex = 0;
            }

            // enter_stopping returns early unless _moveFlag is true, so the flag is raised here to
            // force the stop animation and path stop on entry.
            _moveFlag = true;
            enter_stopping();
            _moveFlag = false;
            user.Locomotion.StopPathFind();
            _timerForCheckBlock.SetRandomInterval(0.3f, 0.6f);
            _timerForCheckBlock.Restart(-1);
            _timerForAnim.Restart(-1);  // 进来就做一次
        }

        public override void OnEnd()
        {
            base.OnEnd();
            user._enemyCallbacks -= enemyEventsHandler;
        }

        public override TaskStatus OnUpdate()
        {
            _enemyAiController.OnUpdate_InPosion();

            if (ecInterface is { IsTrapped: true })
            {
                _animaName = "idle_stuck";
                return TaskStatus.Running;
            }

            // Walking phase: an agent that has come to a stop switches to the stopped phase.
            if (_moveFlag)
            {
                if (user.Locomotion.navMeshAgent.isStopped)
                {
                    enter_stopping();
                    
                    // For zombies the idle sound plays only within 10 units of the main player. A
                    // missing GameRuntime or player fails the whole task, after the stop has
                    // already been entered.
                    if (user.CharacterType == CharacterType.Zombie)
                    {
                        var player = CharacterService.GetMainPlayer();
                        if (GameRuntime.Instance == null || player == null)
                            return TaskStatus.Failure;
                        
                        if (user.GetEnemyData().EnemyType == EnemyType.Zombie && Vector3.Distance(transform.position, player.GetTransform().position) < 10)
                        {
                            SoundPlayer.PlayOneShot("event:/SFX/Zombie/Zombie Idle", user.transform.position);
                        }
                    }
                }

                // Block checks run on a random 0.3 to 0.6 second interval set in OnStart instead
                // of every frame.
                if (_timerForCheckBlock.OverTime())
                {
                    _timerForCheckBlock.Restart(-1);
                    if (CheckBlock())
                    {
                        enter_stopping();
                    }
                }

                if (_interrupt)
                {
                    _interrupt = false;
                    enter_stopping();
                }
            }
            else // 暂停状态
            {
                // Stopped phase: while IsWanderStopDone is false, a block keeps cycling idle
                // clips, and otherwise a new wander walk starts.
                if (!_enemyAiController.IsWanderStopDone)
                {
                    if (CheckBlock())
                    {
                        IdleAnimationChange();
                    }
                    else
                    {
                        enter_move();
                    }
                }

                // An interrupt while stopped only restarts a stop clip; it does not change phase.
                if (_interrupt)
                {
                    _interrupt = false;
                    PlayAnima(getStopAnim());
                }
            }

            return TaskStatus.Running;
        }

        /// <summary>
        /// Plays the controller's wander-stop clip and halts the path-find, once per walking phase.
        /// </summary>
        private void enter_stopping(float waitTime = -1)
        {
            if (!_moveFlag)
                return;
            _enemyAiController.PlayWanderStopAnim();
            _moveFlag = false;
            user.Locomotion.StopPathFind();
        }

        private void enter_move()
        {
            user.Locomotion.SetPathFindEnable(true);
            // Speed comes from move-data row 0 scaled by MoveSpeedScale, so a base of 2 with a
            // scale of 0.5 walks at 1.
            if (_speedIndex.Value >= 0) // read useless
            {
                Vector3 moveData = user.GetMoveData(0);
                float speedScale = user.GetComponent<IEnemyController>().MoveSpeedScale;
                float walkSpeed = moveData[0] * speedScale;
                user.Locomotion.SetPathFind(walkSpeed, moveData[1], moveData[2], 0.1f);
            }

            _wanderTargetPos = _enemyAiController.GetWanderPos();
            MoveTo(_wanderTargetPos);
        }

        /// <summary>
        /// Stops any running path first so the new request replaces it, then plays the walk clip
        /// and marks the walking phase.
        /// </summary>
        private void MoveTo(Vector3 pos)
        {
            if (user.Locomotion.IsPathFindRunning())
                user.Locomotion.StopPathFind();
            user.Locomotion.StartPathFind(pos, true, pos, -1f);
            _enemyAiController.PlayWanderWalkAnim();
            _moveFlag = true;
        }

        private bool CheckBlock()
        {
            return false;
        }

        private void IdleAnimationChange()
        {
            // Waits until the current clip is at least 98% through, so idle variants change at the
            // end of a pass rather than mid-clip.
            if (animaNormalizedTime >= 0.98f)
            {
                PlayAnima(getStopAnim());
            }
        }

        private string getStopAnim()
        {
            // _wanderStandAnimation is reset to null in OnStart, and nothing shown sets it to
            // anything else.
            if (_wanderStandAnimation != null)
                return _wanderStandAnimation;
            // NPCs pick idle_1, idle_2 or idle_3 at random, since integer Random.Range excludes 4.
            // Zombies in the Focus search state use the search idle, and everything else uses
            // _idleAnimaName.
            if (user.CharacterType == CharacterType.Zombie)
            {
#pragma warning disable CS0618
                if (user.GetEnemyData() != null)
#pragma warning restore CS0618
                {
                    SearchDetectState? searchState = (user as EnemyController)?.GetSearchDetector.GetCurrentDetectState;
                    if (searchState is SearchDetectState.Focus)
                        return _idleSearchAnimName;
                }
            }
            else if (user.CharacterType == CharacterType.NPC)
            {
                var randomIdle = Random.Range(1, 4);
                return "idle_" + randomIdle;
            }

            return _idleAnimaName;
        }

        private string getWalkAnim()
        {
            if (user.GetEnemyData() != null)
            {
                SearchDetectState? searchState = (user as EnemyController)?.GetSearchDetector.GetCurrentDetectState;
                if (searchState is SearchDetectState.Focus)
                {
                    SetAnimPara("mm_multiFactor", _walkSearchAnimSpeed);
                    return _walkSearchAnimName;
                }
            }

            // Sets mm_multiFactor together with the chosen clip so its playback speed matches the
            // plain walk or the search walk.
            SetAnimPara("mm_multiFactor", _walkAnimSpeed);
            return _walkAnimName;
        }

        /// <summary>
        /// Hurt, enemy_stop, lose and zeroHurtLevelHurt only flag an interrupt for the next
        /// OnUpdate; move starts a walk immediately from inside the callback.
        /// </summary>
        private void enemyEventsHandler(string ev, object[] args)
        {
            if (ev == "hurt")
            {
                _interrupt = true;
            }

            if (ev == "enemy_stop")
            {
                _interrupt = true;
            }

            if (ev == "lose")
            {
                _interrupt = true;
            }

            if (ev == "zeroHurtLevelHurt")
            {
                _interrupt = true;
            }
            if (ev == "move")
            {
                enter_move();
            }
        }
    }
}
