/*
 * Navigation state that walks a NavMeshAgent to a destination, then turns it to a final heading
 * before the state machine may leave. One of the Setup methods picks how the destination is read:
 * a fixed point, a point plus a facing, or a Transform followed each tick. On entry the serialized
 * targets are copied into working fields and the first path is requested; OnLogic repaths, sets
 * speed, and on arrival clears the path and rotates. Exit waits for both arrival and facing, and
 * leaving clears the path and the stored position.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;
using Undying.HFSM;

namespace Undying {
    public abstract class MoveState : GeneralState {
        [SerializeField]
        protected Transform targetTans;

        [SerializeField]
        protected Vector3 targetPosition;

        [SerializeField]
        protected Vector3 targetFroward;

        /// <summary>
        /// The agent counts as arrived once its remaining distance drops below this, 0.1 units by
        /// default; the attribute keeps values saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("aroundDistance")]
        [SerializeField]
        private float arriveDistance = 0.1f;

        private Transform _usingTarget;
        private Vector3 _targetPositionCache;
        private Vector3 _usingTargetFroward;
        private bool _aroundTarget;
        private bool _faceToTarget;

        private bool _working;
        private DestinationType _destinationType;

        public enum DestinationType {
            Position,
            PositionAndDirection,
            AnchorTransform,
            TargetTransform,
        }

        protected abstract NavMeshAgent Agent { get; }

        protected virtual float RotateThreshold { get { return 5f; } }
        protected override bool NeedExitTime => true;

        private void OnDrawGizmos() {
            if (_working) {
                Gizmos.DrawLine(transform.position, GetTargetPosition());
            }
        }

        /// <summary>
        /// Anchor mode goes to the anchor's position and ends facing the anchor's forward, while
        /// target mode ends facing toward the target.
        /// </summary>
        public void SetupByAnchorTransform(Transform anchor) {
            _destinationType = DestinationType.AnchorTransform;
            targetTans = anchor;
            targetPosition = Vector3.zero;
        }

        public void SetupByTargetTransform(Transform target) {
            this._destinationType = DestinationType.TargetTransform;
            this.targetTans = target;
            this.targetPosition = Vector3.zero;
        }

        /// <summary>
        /// Clears any transform so the point alone is used; targetFroward keeps its old value but
        /// is not read in this mode.
        /// </summary>
        public void Setup(Vector3 position) {
            _destinationType = DestinationType.Position;
            targetTans = null;
            targetPosition = position;
        }
        public void Setup(Vector3 position, Vector3 direction) {
            _destinationType = DestinationType.PositionAndDirection;
            targetTans = null;
            targetPosition = position;
            targetFroward = direction;
        }
        #region life function


        /// <summary>
        /// The transform and direction are snapshotted here, but GetTargetPosition still reads
        /// targetPosition and the mode live, so a later Setup call can change the point mid-state.
        /// </summary>
        protected override void OnStateEnter(StateBase<string> state) {
            base.OnStateEnter(state);
            _usingTarget = targetTans;
            _targetPositionCache = targetPosition;
            _usingTargetFroward = targetFroward;

            _working = true;
            _aroundTarget = false;
            _faceToTarget = false;

            // Replaces the copy just taken with the resolved position, so transform modes start
            // from the transform's current position.
            _targetPositionCache = GetTargetPosition();
            SetDestination(_targetPositionCache);
        }

        protected override void OnLogic(StateBase<string> state) {
            base.OnLogic(state);
            // Nothing here runs while a path is still being computed: no new destination, speed or
            // arrival check until it is ready.
            if (!Agent.pathPending) {
                var pos = GetTargetPosition();
                // A followed transform is repathed every tick; a fixed point only when it has
                // moved more than one unit, so 0.5 keeps the current path and 1.5 replaces it.
                if (_usingTarget != null || Vector3.Distance(_targetPositionCache, pos) > 1f) {
                    _targetPositionCache = pos;
                    SetDestination(_targetPositionCache);
                }
                SetSpeed(GetSpeed());


                _aroundTarget = CheckPathFindEnd(arriveDistance);
                if (_aroundTarget) {
                    if (Agent.hasPath) {
                        Agent.ResetPath();
                    }

                    var tans = Agent.transform;
                    Vector3 tarDir = GetTargetDirection();
                    var tarForward = Quaternion.LookRotation(tarDir);
                    // Turns at most 360 degrees per second, so a 90 degree turn takes about a
                    // quarter second.
                    tans.rotation = Quaternion.RotateTowards(tans.transform.rotation, tarForward, Time.deltaTime * 360);

                    // Compared on the horizontal plane; facing counts once within RotateThreshold,
                    // 5 degrees by default.
                    var forward = tans.forward;
                    forward.y = 0;
                    var angle = Vector3.Angle(forward, tarDir);
                    _faceToTarget = angle < RotateThreshold;
                }
            }

        }

        /// <summary>
        /// Zeroing targetPosition means a Position destination has to be set again before the next
        /// entry, otherwise it resolves to the world origin.
        /// </summary>
        protected override void OnStateExit(StateBase<string> state) {
            base.OnStateExit(state);
            _working = false;
            Agent.ResetPath();
            _usingTarget = null;
            targetPosition = Vector3.zero;
        }
        /// <summary>
        /// With NeedExitTime true, the machine leaves only after the agent has arrived and turned
        /// to the final heading.
        /// </summary>
        protected override bool CanExit(StateBase<string> state) {
            return CheckAroundAndFaceToTarget();
        }
        #endregion

        public bool CheckAroundAndFaceToTarget() {
            return _aroundTarget && _faceToTarget;
        }

        private void SetDestination(Vector3 position) {
            Agent.SetDestination(position);
        }
        private Vector3 GetTargetPosition() {
            switch (_destinationType) {
                case DestinationType.Position:
                    return targetPosition;
                case DestinationType.PositionAndDirection:
                    return targetPosition;
                case DestinationType.AnchorTransform:
                    // A missing transform logs an error and falls back to this component's own
                    // position.
                    if (_usingTarget == null) {
                        Debug.LogError("Target Transform is null", gameObject);
                        return transform.position;
                    }
                    return _usingTarget.position;
                case DestinationType.TargetTransform:
                    if (_usingTarget == null) {
                        Debug.LogError("Target Transform is null", gameObject);
                        return transform.position;
                    }
                    return _usingTarget.position;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Position and TargetTransform face toward the destination flattened to horizontal,
        /// PositionAndDirection uses the stored direction, and AnchorTransform reads the anchor's
        /// forward from targetTans rather than the entry snapshot.
        /// </summary>
        private Vector3 GetTargetDirection() {
            switch (_destinationType) {
                case DestinationType.Position:
                case DestinationType.TargetTransform:
                    var dir = (GetTargetPosition() - Agent.transform.position);
                    dir.y = 0;
                    return dir.normalized;
                case DestinationType.PositionAndDirection:
                    return targetFroward;
                case DestinationType.AnchorTransform:
                    return targetTans.forward;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region function
        private void SetSpeed(float speed) {
            Agent.speed = speed;
        }
        protected virtual float GetSpeed() {
            return 3f;
        }

        /// <summary>
        /// Virtual so subclasses can measure arrival their own way; the default is the agent's
        /// remaining path distance.
        /// </summary>
        protected virtual float GetRemainDistance() {
            return Agent.remainingDistance;
        }

        //寻路后，再本地寻找达到目标的范围距离
        private bool CheckPathFindEnd(float aroundDistance) {
            // An inactive or disabled agent never counts as arrived, so CanExit stays false while
            // it is off.
            if (!Agent.isActiveAndEnabled) {
                return false;
            }
            return Agent.pathPending == false && GetRemainDistance() < aroundDistance;
        }

        #endregion
    }
}
