/*
 * While the state is active, each frame moves the NavMeshAgent toward the partner's hold-hand
 * anchor. Its speed is chaseMoveSpeed scaled by a curve of the remaining distance. The player
 * object is also turned toward the main player's rotation. OnStateEnter sets _active, turns off
 * the agent's own rotation and enables the HoldHandsController. OnStateExit reverses all three and
 * zeroes Velocity. OnLogic copies the state timer's elapsed time into holdHandsTime. NativeAgent
 * has no body here and is null unless a subclass overrides it. Start must run before OnStateEnter,
 * because it creates the _path that OnStateEnter clears.
 */
using System;
using Undying;
using Undying.GameCharacter;
using Undying.HFSM;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace Undying
{
    public abstract class HoldHandState : GeneralState
    {
        public Vector3 Velocity { get; private set; }
        [SerializeField] protected GameObject player;
        [SerializeField] private HoldHandsController holdHandsController;
        [SerializeField] private HoldHandService holdHandService;
        [SerializeField] private float chaseMoveSpeed = 3.5f;
        [SerializeField] private float rotateSpeed = 360f;
        /// <summary>
        /// The curve is sampled at the current distance to the anchor. For example, a value of 0.5
        /// at that distance gives 3.5 × 0.5 = 1.75 units per second.
        /// </summary>
        [SerializeField] private AnimationCurve multiplyCurve;
        [SerializeField] private FloatVariable holdHandsTime;
        private float _debugSpeed = 3f;
        [NonSerialized] private NavMeshPath _path;
        [NonSerialized] private float _remainDistance;
        [NonSerialized] private bool _active;
        [NonSerialized] private int _obstacleAvoidancePriority;
        protected virtual NavMeshAgent NativeAgent { get; }

        #region Unity Functions

        protected virtual void Start()
        {
            _path = new NavMeshPath();
        }

        private void Update()
        {
            if (_active)
            {
                var deltaTime = Time.deltaTime;
                var holdHandsFollowPosition = GetHoldHandsFollowPosition();
                var curPosition = NativeAgent.transform.position;
                var distance = holdHandsFollowPosition - curPosition;
                var moveSpeed = CalculateMoveSpeed(distance.magnitude);
                // MoveTowards caps the step at the remaining distance, so the agent never
                // overshoots the anchor. At 1.75 units per second and a 0.02 s frame, the step is
                // 0.035 units.
                var moveDelta = Vector3.MoveTowards(curPosition, holdHandsFollowPosition, moveSpeed * deltaTime) -
                                curPosition;

                // A zero deltaTime, as when paused, gives zero velocity.
                Velocity = deltaTime > 0f ? moveDelta / deltaTime : Vector3.zero;

                // Move applies the offset directly and does not plan a path to the anchor.
                NativeAgent.Move(moveDelta);
                RotateAlignMainPlayerIfNeed(deltaTime);
            }
        }

        #endregion

        #region State

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            _active = true;
            // With the agent's own rotation off, RotateAlignMainPlayerIfNeed alone sets the facing
            // while the state is active.
            NativeAgent.updateRotation = false;
            _path.ClearCorners();

            holdHandsController.HoldHandsActive = true;
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);

            // 注意！！这个entity变量固定是Cody的，不要设置玩家的entity
            holdHandsTime.Value = State.timer.Elapsed;
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            _active = false;
            NativeAgent.updateRotation = true;
            holdHandsController.HoldHandsActive = false;

            // Velocity is otherwise written only in Update, so without this reset the last frame's
            // value would remain after exit.
            Velocity = Vector3.zero;
        }

        #endregion

        #region Logic

        private Vector3 GetHoldHandsFollowPosition()
        {
            return holdHandService.GetPartnerHoldHandAnchor().position;
        }

        private float CalculateMoveSpeed(float distance)
        {
            var multiply = multiplyCurve.Evaluate(distance);
            return chaseMoveSpeed * multiply;
        }

        private void RotateAlignMainPlayerIfNeed(float deltaTime)
        {
            var playerTransform = CharacterService.GetMainPlayer().GetTransform();
            // This rotates the serialized player object, not the agent's transform. At 360 degrees
            // per second and a 0.02 s frame, it turns at most 7.2 degrees per frame.
            var thisTransform = player.transform;
            var curRotation = thisTransform.rotation;
            var newRotation =
                Quaternion.RotateTowards(curRotation, playerTransform.rotation, deltaTime * rotateSpeed);
            thisTransform.rotation = newRotation;
        }

        #endregion
    }
}
