/*
 * Keeps an enemy turned toward, or walking to, the focus position from its search detector until
 * it is trapped or an interrupting event arrives, both of which return Failure; it never returns
 * Success. Normal enemies re-path to the focus point every 0.3 seconds with move data index 0,
 * while other types only turn in place toward it, and both keep the wander walk animation playing.
 * OnStart and OnEnd clear all locomotion modes and add or remove the event handler.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SF;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.AI;

namespace Undying
{
    public class BHAE_StateFocus : BHA_PlayAnima
    {
        SearchDetect _searchDetector;

        [Header("Focus")]
        [SerializeField] bool _moveToTarget;
        
        string _walkAnim
        {
            get
            {
                return user.GetEnemyData().WanderWalkAnimId;
            }
        }

        string _fullAnimationName;
        /// <summary>
        /// Countdown between path requests, reset to 0 in OnStart so the first update issues a path
        /// at once.
        /// </summary>
        float t;

        bool _interrupt;

        public override async void OnAwake()
        {
            // OnAwake returns at its first await, so _animaName and _moveToTarget are set only
            // once user and its enemy data exist; until then they keep their serialized values.
            while (user==null || user.GetEnemyData() == null)
            {
                await System.Threading.Tasks.Task.Yield();
            }

            var enemyData = user.GetEnemyData();
            _animaName = enemyData.WanderWalkAnimId;
            _moveToTarget = enemyData.EnemyType == EnemyType.Normal;
        }

        public override void OnStart()
        {
            user.Locomotion.StopPathFind();
            user.Locomotion.StopDirectXZ();
            user.Locomotion.StopMoveTo();
            user.Locomotion.StopRotYTo();
            t = 0;
            var enemyCtrl = user as IEnemyController;
            // The controller is cast to ISearchDetectorProvider without a check, and OnUpdate
            // calls into the detector every frame.
            _searchDetector = (enemyCtrl as ISearchDetectorProvider).GetSearchDetector;

            LegacyZombieAndNPCCharacter usr = user;

            usr._enemyCallbacks += enemyEventsHandler;
            _interrupt = false;
        }

        public override void OnEnd()
        {
            user.Locomotion.StopPathFind();
            user.Locomotion.StopDirectXZ();
            user.Locomotion.StopMoveTo();
            user.Locomotion.StopRotYTo();
            LegacyZombieAndNPCCharacter usr = (LegacyZombieAndNPCCharacter)user;

            usr._enemyCallbacks -= enemyEventsHandler;
        }

        public override TaskStatus OnUpdate()
        {
            if (user is { IsTrapped: true })
            {
                return TaskStatus.Failure;
            }

            if (_interrupt == true)
            {
                return TaskStatus.Failure;
            }
            return UpdateFocus(_searchDetector.GetFocusPos());
        }

        private TaskStatus UpdateFocus(Vector3 targetPos)
        {
            if (_moveToTarget == true)
            {
                // Index 0 selects move data for path finding; -1 selects the turn-only branch.
                StartPathFind(targetPos, 0);
            }
            else
            {
                StartPathFind(targetPos, -1);
            }

            return TaskStatus.Running;
        }

        void StartPathFind(Vector3 targetPos, int index)
        {
            float deltaTime = user.DeltaTime;
            if (index >= 0)
            {
                var data = user.GetMoveData(index);
                // The countdown only ticks on the path branch. With 0.3 s spacing the path is
                // refreshed about three times a second, using stop distance 1 and unscaled move
                // data.
                t -= deltaTime;
                if (t <= 0)
                {
                    t = 0.3f;
                    user.Locomotion.SetPathFind(data.x, data.y, data.z, 1);
                    user.Locomotion.StartPathFind(targetPos, true, null, 5f);
                    if (CurrentAnimationIsName(_walkAnim) == false)
                    {
                        _currAnima = _walkAnim;
                        // The short id is stored in _currAnima, while the animator receives the
                        // full state name on layer 0.
                        animatorProxy.Play(user.GetAnimName(_walkAnim), 0);
                    }
                }
            }
            else
            {
                user.Locomotion.StartRotYTo(targetPos);
                if (CurrentAnimationIsName(_walkAnim) == false)
                {
                    _currAnima = _walkAnim;
                    animatorProxy.Play(user.GetAnimName(_walkAnim), 0);
                }
            }
        }

        void enemyEventsHandler(string ev, params object[] args)
        {
            // Both branches set the same flag; any other event is ignored.
            if (ev == "catch")
            {
                _interrupt = true;
            }
            else if(ev==EnemyEvents.hurt||ev==EnemyEvents.enemy_stop|| ev == EnemyEvents.lose|| ev == EnemyEvents.zeroHurtLevelHurt)   //更多的事件
            {
                _interrupt = true;
            }
        }
    }
}
