/*
 * Moves an enemy to the latest search position from its search detector, plays a stand-search
 * animation there, then wanders to random points around that position until it is trapped or an
 * interrupting event arrives, which return Failure. OnUpdate re-targets whenever the search
 * position shifts. UpdateMovement either looks around once path finding has stopped or picks a new
 * wander point after stateSearch_timeInCase seconds on the move. StartPathFind limits path
 * requests to one per 0.3 seconds and restarts the wander timer each time one goes out.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SF;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.AI;

namespace Undying
{
    public class BHAE_StateSearch : BHA_PlayAnima
    {
        public SharedInt _speedIndexMove;

        SearchDetect _searchDetector;

        [Header("Anim")]
        string _standSearchAnim;
        string _walkAnim;
        float _walkSpeed;
        float _animSpeed;
        [Header("Search")]
        Vector3 _lastFoundPos;
        /// <summary>
        /// False until the first stand-search animation has finished at the last found point; while
        /// true, an expired timer_InCase picks a new wander point.
        /// </summary>
        bool _reachLastFoundPos;
        bool _interrupt;
        /// <summary>
        /// Set when a re-target is requested and cleared only when StartPathFind actually issues a
        /// path, so a request held back by the 0.3 s spacing is retried on later updates.
        /// </summary>
        bool _searchPathPending;

        GameObject ball;
        public float stateSearch_wanderRaius = 3;
        public float stateSearch_timeInCase = 3;

        [Header("Timer")]
        private STimer timer_InCase = new STimer();
        float t;

        public override async void OnAwake()
        {
            while (user == null || user.GetEnemyData() == null)
            {
                await System.Threading.Tasks.Task.Yield();
            }

            var enemyData = user.GetEnemyData();
            // _animaName and _walkAnim are assigned only after the wait ends, since OnAwake
            // returns at its first await.
            _animaName = _walkAnim = user.FoundWalkAnimId;
            _animSpeed = enemyData.AnimSpeed_SearchWalk;
            _standSearchAnim = enemyData.AnimName_SearchWalk;
            
        }

        public override void OnStart()
        {
            user.Locomotion.StopPathFind();
            user.Locomotion.StopDirectXZ();
            user.Locomotion.StopMoveTo();
            user.Locomotion.StopRotYTo();

            var enemyCtrl = user as IEnemyController;

            if (enemyCtrl != null)
            {
                _searchDetector = (enemyCtrl as ISearchDetectorProvider).GetSearchDetector;
                _lastFoundPos = _searchDetector.GetCurrent_SearchPos();
                _reachLastFoundPos = false;
                // A trapped enemy skips the first path request, the aim setup and the event
                // subscription; OnUpdate then fails on the same check.
                if (user is { IsTrapped: true })
                {
                    return;
                }
                // Zeroing the countdown lets the first StartPathFind call issue its path
                // immediately.
                t = 0f;
                StartPathFind(_lastFoundPos, _speedIndexMove.Value);

                if (enemyCtrl.GetEnemyType == EnemyType.Smart)
                {
                    user.legControl.SetWeight(1f);
                    user.AnimatorProxy.animator.CrossFade(FullName.enemy.aim,0.1f,1);
                }
            }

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
            var enemyCtrl = user as IEnemyController;

            if (enemyCtrl != null && enemyCtrl.GetEnemyType == EnemyType.Smart)
            {
                user.legControl.SetWeight(0f);
                user.AnimatorProxy.animator.CrossFade(FullName.enemy.none, 0.1f, 1);
            }

            LegacyZombieAndNPCCharacter usr = user;

            usr._enemyCallbacks -= enemyEventsHandler;
        }

        public override TaskStatus OnUpdate()
        {
            if (user is {IsTrapped: true})
            {
                return TaskStatus.Failure;
            }

            if (_interrupt == true)
            {
                return TaskStatus.Failure;
            }

            var cacheLastFoundPos = _lastFoundPos;
            _lastFoundPos = _searchDetector.GetCurrent_SearchPos();
            // Re-targets when the search position moves by 0.1 units or more, e.g. a 0.2 shift but
            // not a 0.05 one, or while an earlier request is still pending.
            if (!((_lastFoundPos - cacheLastFoundPos).magnitude < 0.1f) || _searchPathPending)
            {
                _reachLastFoundPos = false;
                _searchPathPending = true;
                StartPathFind(_lastFoundPos, _speedIndexMove.Value);
            }

            return UpdateMovement(_lastFoundPos);
        }

        private TaskStatus UpdateMovement(Vector3 lastFoundPos)
        {
            // When path finding has stopped, the stand-search animation is started; once it
            // reaches 99% of its length, a wander point is chosen and the arrival flag set.
            if (user.Locomotion.IsPathFindRunning() == false)
            {
                if (CurrentAnimationIsName(_standSearchAnim) == false)
                {
                    this.CrossFade(_standSearchAnim);
                }
                else
                {
                    if (animaNormalizedTime >= 0.99f)
                    {
                        var nextPos = this.GetWanderPos(lastFoundPos);
                        StartPathFind(nextPos, _speedIndexMove.Value);
                        _reachLastFoundPos = true;
                    }
                }
            }
            else
            {
                // While moving after arrival, the wander timer forces a new point even if the
                // current path has not finished.
                if (_reachLastFoundPos)
                {
                    if (timer_InCase.OverTime())
                    {
                        var nextPos = this.GetWanderPos(lastFoundPos);
                        StartPathFind(nextPos, _speedIndexMove.Value);
                    }
                }
            }

            return TaskStatus.Running;
        }

        void StartPathFind(Vector3 targetPos, int index)
        {
            float deltaTime = user.DeltaTime;
            if (index >= 0)
            {
                var data = user.GetMoveData(index);
                var moveSpeedScale = user.GetComponent<Undying.GameCharacter.Enemy.IEnemyController>().MoveSpeedScale;
                float speedForPathFind = data.x * moveSpeedScale;
                // Speed is scaled by MoveSpeedScale and the stop distance is 1.5; a negative index
                // keeps the previous settings.
                user.Locomotion.SetPathFind(speedForPathFind,data.y,data.z,1.5f);
            }

            // The countdown only decreases when this method is called, so the 0.3 s spacing counts
            // deltaTime per call, not elapsed frames.
            t -= deltaTime;
            if (t <= 0)
            {
                t = 0.3f;
                _searchPathPending = false;
                user.Locomotion.StartPathFind(targetPos, true, null, -1f);

                if (CurrentAnimationIsName(_walkAnim) == false)
                {
                    this.CrossFade(_walkAnim);
                    this.SetAnimPara(VariableProp.mm_multiFactor, _animSpeed);
                }

                timer_InCase.Restart(stateSearch_timeInCase);
            }
        }

        private Vector3 GetWanderPos(Vector3 centerPos)
        {
            // Draws a random angle in radians within fixed bounds and a distance between 0.318 and
            // 1 times the radius, which is 0.954 to 3 units with the default of 3. Sin goes to x
            // and cos to z, so angle 0 points along +z, and y keeps the center's height.
            var randomRad = UnityEngine.Random.Range(-0.9990265f, 0.9990265f);
            var raius = stateSearch_wanderRaius;
            var randomDis = UnityEngine.Random.Range(raius * 0.318f, raius);
            var wanderPos = centerPos;
            wanderPos.x += randomDis * Mathf.Sin(randomRad);
            wanderPos.z += randomDis * Mathf.Cos(randomRad);
            return wanderPos;
        }

        void enemyEventsHandler(string ev, params object[] args)
        {
            if (ev == "catch")
            {
                _interrupt = true;
            }
            else if (ev == EnemyEvents.hurt || ev == EnemyEvents.enemy_stop || ev == EnemyEvents.lose || ev == EnemyEvents.zeroHurtLevelHurt)   //更多的事件
            {
                _interrupt = true;
            }
        }
    }
}
