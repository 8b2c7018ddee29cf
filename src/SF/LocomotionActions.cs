using System;
using UnityEngine;

namespace SF.LocomotionActions
{
    /// <summary>
    /// A movement a locomotion runs: begun, stepped each frame until it ends, with success or
    /// not; the end callback then hears how it went.
    /// </summary>
    public abstract class LocomotionAction
    {
        public Action<bool> _actionEndCallback;

        /// <summary>
        /// Whether another action may end this one early.
        /// </summary>
        public bool _canCancel = true;

        protected Locomotion locomotion;

        public bool IsRunning { get; private set; }

        protected Transform Target => locomotion != null ? locomotion.targetTrans : null;

        public void AddLocomotion(Locomotion owner)
        {
            locomotion = owner;
        }

        internal void Begin()
        {
            IsRunning = true;
        }

        internal void Step(float deltaTime)
        {
            if (Target == null)
            {
                End(false);
                return;
            }

            OnStep(deltaTime);
        }

        protected abstract void OnStep(float deltaTime);

        public void End(bool success)
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            OnEnd();
            var callback = _actionEndCallback;
            callback?.Invoke(success);
        }

        protected virtual void OnEnd()
        {
        }

        /// <summary>
        /// Turns the target on the ground plane towards the direction, by the lerp rate (0 to 1
        /// per frame; 1 at once).
        /// </summary>
        protected void FaceTowards(Vector3 direction, float lerpRate)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f)
            {
                return;
            }

            var rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            Target.rotation = lerpRate > 0f && lerpRate < 1f ? Quaternion.Slerp(Target.rotation, rotation, lerpRate) : rotation;
        }
    }

    /// <summary>
    /// Walks to a position over the nav mesh; it ends with success on arrival, or without when
    /// the time runs out or there is no path.
    /// </summary>
    public class ActionPathFindNative : LocomotionAction
    {
        private bool _autoRotate = true;
        private float _lerpRate = 0.2f;
        private Vector3? _lookTarget;
        private float _timeout = -1f;
        private float _elapsed;

        public void SetRotationConf(bool autoRotate, float lerpRate = -1f)
        {
            _autoRotate = autoRotate;
            if (lerpRate > 0f)
            {
                _lerpRate = lerpRate;
            }
        }

        /// <summary>
        /// Sets the destination; false when the agent cannot take it.
        /// </summary>
        public bool SetTargetPos(Vector3 position, Vector3? lookTarget = null, float timeout = -1f)
        {
            _lookTarget = lookTarget;
            _timeout = timeout;
            _elapsed = 0f;
            var agent = locomotion != null ? locomotion.navMeshAgent : null;
            if (agent == null || !agent.isActiveAndEnabled)
            {
                End(false);
                return false;
            }

            agent.isStopped = false;
            bool accepted = agent.SetDestination(position);
            if (!accepted)
            {
                End(false);
            }

            return accepted;
        }

        protected override void OnStep(float deltaTime)
        {
            var agent = locomotion.navMeshAgent;
            if (agent == null || !agent.isActiveAndEnabled)
            {
                End(false);
                return;
            }

            _elapsed += deltaTime;
            if (_timeout > 0f && _elapsed >= _timeout)
            {
                agent.ResetPath();
                End(false);
                return;
            }

            if (_autoRotate)
            {
                var direction = _lookTarget.HasValue ? _lookTarget.Value - Target.position : agent.velocity;
                FaceTowards(direction, _lerpRate);
            }

            if (!agent.pathPending && agent.remainingDistance <= Mathf.Max(agent.stoppingDistance, 0.05f))
            {
                End(true);
            }
        }

        protected override void OnEnd()
        {
            var agent = locomotion != null ? locomotion.navMeshAgent : null;
            if (agent != null && agent.isActiveAndEnabled && agent.hasPath && agent.remainingDistance > agent.stoppingDistance)
            {
                agent.ResetPath();
            }
        }
    }

    /// <summary>
    /// Moves straight to a point at a set speed, without the nav mesh.
    /// </summary>
    public class ActionMoveTo : LocomotionAction
    {
        private bool _rotate = true;
        private float _lerpRate = 0.2f;
        private Vector3 _target;
        private float _speed;

        public void SetRotate(bool rotate, float lerpRate = -1f)
        {
            _rotate = rotate;
            if (lerpRate > 0f)
            {
                _lerpRate = lerpRate;
            }
        }

        /// <summary>
        /// The point and the speed; the callback hears whether the point was reached.
        /// </summary>
        public void SetTargetAndVelo(Vector3 target, float speed, bool rotate, Action<bool> callback)
        {
            _target = target;
            _speed = speed;
            _rotate = _rotate || rotate;
            if (callback != null)
            {
                _actionEndCallback = callback;
            }
        }

        protected override void OnStep(float deltaTime)
        {
            var position = Target.position;
            var toTarget = _target - position;
            float step = _speed * deltaTime;
            if (toTarget.magnitude <= step || _speed <= 0f)
            {
                Target.position = _target;
                End(true);
                return;
            }

            if (_rotate)
            {
                FaceTowards(toTarget, _lerpRate);
            }

            Target.position = position + toTarget.normalized * step;
        }
    }

    /// <summary>
    /// Turns on the ground plane to a heading at a set speed (degrees a second).
    /// </summary>
    public class ActionPlaneXZRotTo : LocomotionAction
    {
        public float _rotateSpeed = 360f;

        private float _targetDeg;

        public void SetTargetDeg(float degree)
        {
            _targetDeg = degree;
        }

        protected override void OnStep(float deltaTime)
        {
            var euler = Target.eulerAngles;
            float next = Mathf.MoveTowardsAngle(euler.y, _targetDeg, _rotateSpeed * deltaTime);
            Target.rotation = Quaternion.Euler(euler.x, next, euler.z);
            if (Mathf.Abs(Mathf.DeltaAngle(next, _targetDeg)) < 0.5f)
            {
                End(true);
            }
        }
    }

    /// <summary>
    /// Pushes the target on the ground plane at a velocity, for a time (or until ended when the
    /// time is negative).
    /// </summary>
    public class ActionMoveDirect : LocomotionAction
    {
        private Vector3 _velocity;
        private bool _rotate;
        private float _time = -1f;
        private float _elapsed;

        public void SetVeloXZ(Vector3 velocity, bool rotate, float time)
        {
            velocity.y = 0f;
            _velocity = velocity;
            _rotate = rotate;
            _time = time;
            _elapsed = 0f;
        }

        protected override void OnStep(float deltaTime)
        {
            var offset = _velocity * deltaTime;
            var agent = locomotion.navMeshAgent;
            if (agent != null && agent.isActiveAndEnabled)
            {
                agent.Move(offset);
            }
            else
            {
                Target.position += offset;
            }

            if (_rotate)
            {
                FaceTowards(_velocity, 1f);
            }

            _elapsed += deltaTime;
            if (_time >= 0f && _elapsed >= _time)
            {
                End(true);
            }
        }
    }
}
