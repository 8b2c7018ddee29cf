/*
 * Extends SF.Locomotion with four actions: path finding, move-to, Y rotation and direct XZ
 * movement. Awake creates and configures each action, and the public methods later run or remove
 * them by LocomotionType. It also offers two path-length queries on the NavMeshAgent.
 * GetPathLength installs the computed path on the agent and keeps the previous one in oriPath, so
 * ResetCalculatedPath can restore it. GetPathLengthNonAlloc reuses the _path and _corners buffers
 * allocated in Awake, so it must not run before Awake. Both queries return 999 for a partial path
 * or an empty corner list that is complete or invalid.
 */
using SF;
using SF.LocomotionActions;
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class CompLocomotion : SF.Locomotion
    {
        /// <summary>
        /// Rotation lerp rate handed to the path-find and move-to actions; it is read only in
        /// Awake.
        /// </summary>
        public float _lerpRate = 0.2f;

        /// <summary>
        /// 转身速度
        /// </summary>
        public float _rotateSpeed = 360f;
        /// <summary>
        /// When false, both StartRotYTo overloads return without starting a rotation, because the
        /// Vector3 overload calls the float one.
        /// </summary>
        public bool canRotate = true;

        /// <summary>
        /// 寻路默认停止距离
        /// </summary>
        public float stopDistance;

        /// <summary>
        /// Creates every action up front, so later Get/Run calls find them already configured. It
        /// also allocates the reusable path and the eight-slot corner buffer for
        /// GetPathLengthNonAlloc.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ActionPathFindNative actionPathFind = this.GetOrCreateLocomotionAction<ActionPathFindNative>(LocomotionType.Action_PathFind);
            actionPathFind.SetRotationConf(true, this._lerpRate);
            ActionMoveTo actionMoveTo = this.GetOrCreateLocomotionAction<ActionMoveTo>(LocomotionType.Action_Move);
            actionMoveTo.SetRotate(true, this._lerpRate);
            ActionPlaneXZRotTo actionRotTo = this.GetOrCreateLocomotionAction<ActionPlaneXZRotTo>(LocomotionType.Action_Rotate);
            actionRotTo._rotateSpeed = this._rotateSpeed;
            this.GetOrCreateLocomotionAction<ActionMoveDirect>(LocomotionType.Action_MoveDirect);
            _path = new NavMeshPath();
            _corners = new Vector3[8];
        }

        public bool IsPathFindRunning()
        {
            return this.CheckLocomotionActionRunning(LocomotionType.Action_PathFind);
        }

        public bool IsRotateYRunning()
        {
            return this.CheckLocomotionActionRunning(LocomotionType.Action_Rotate);
        }

        public bool IsMoveToRunning()
        {
            return this.CheckLocomotionActionRunning(LocomotionType.Action_Move);
        }

        /// <summary>
        /// Returns whether SetTargetPos accepted the target. The arrival callback is assigned even
        /// when it is null, so any earlier callback is dropped.
        /// </summary>
        public bool StartPathFind(Vector3 pos, bool enableAutoRot = true, Vector3? targetV3 = null, float timeout = -1f, Action<bool> arrivedCallback = null)
        {
            ActionPathFindNative actionPathFind = this.RunLocomotionAction<ActionPathFindNative>(LocomotionType.Action_PathFind);
            actionPathFind.SetRotationConf(enableAutoRot);
            bool accepted = actionPathFind.SetTargetPos(pos, targetV3, timeout);
            actionPathFind._actionEndCallback = arrivedCallback;
            return accepted;
        }

        /// <summary>
        /// Clears the callback only if it is the same delegate, so one caller cannot remove a
        /// callback another caller set.
        /// </summary>
        public void RemoveArrivedCallback(Action<bool> target)
        {
            ActionPathFindNative actionPathFind = this.GetOrCreateLocomotionAction<ActionPathFindNative>(LocomotionType.Action_PathFind);
            if (actionPathFind._actionEndCallback == target)
            {
                actionPathFind._actionEndCallback = null;
            }
        }

        public void RemoveArrivedCallback()
        {
            ActionPathFindNative actionPathFind = this.GetOrCreateLocomotionAction<ActionPathFindNative>(LocomotionType.Action_PathFind);
            actionPathFind._actionEndCallback = null;
        }

        /// <summary>
        /// Returns this so calls can be chained. For example, stopDis 0 with stopDistance 1.5 gives
        /// the agent a stopping distance of 1.5.
        /// </summary>
        public CompLocomotion SetPathFind(float speed, float augularSpeed, float acce, float stopDis = 0)
        {
            this.navMeshAgent.speed = speed;
            this.navMeshAgent.angularSpeed = augularSpeed;
            this.navMeshAgent.acceleration = acce;
            this.navMeshAgent.stoppingDistance = stopDis > 0 ? stopDis : this.stopDistance;
            return this;
        }

        public void StartRotYTo(float targetDeg, bool force = false, Action<bool> callback = null, float lerpRate = -1f)
        {
            if (!canRotate)
            {
                return;
            }
            // force is passed to RunLocomotionAction. The new callback replaces any previous one.
            ActionPlaneXZRotTo actionRotTo = this.RunLocomotionAction<ActionPlaneXZRotTo>(LocomotionType.Action_Rotate, force);
            actionRotTo.SetTargetDeg(targetDeg);
            actionRotTo._actionEndCallback = callback;
        }

        public void StopRotYTo()
        {
            this.RemoveLocomotionAction<ActionPlaneXZRotTo>(LocomotionType.Action_Rotate);
        }

        /// <summary>
        /// This locomotion has no dash, so a turn never starts one; targetEnableDash (false where a
        /// caller turns in place) changes nothing here.
        /// </summary>
        public void StartRotYTo(Vector3 targetPos, bool force = false, Action<bool> callback = null, float lerpRate = -1f, bool targetEnableDash = true)
        {
            // GetRadPlaneXZ returns radians in the XZ plane, and 57.29578 is 180/π. For example,
            // π/2 rad becomes 90 degrees.
            float rad = SUtils.GetRadPlaneXZ(this.targetTrans, targetPos);
            this.StartRotYTo(rad * 57.29578f, force, callback, lerpRate);
        }

        /// <summary>
        /// Turns the obstacle off and removes path finding before running the direct move, so the
        /// move is not started while path finding is still active.
        /// </summary>
        public void MoveDirectXZ(UnityEngine.Vector3 velo, float time = -1f, bool force = false)
        {
            this.SetObstacleEnable(false);
            this.RemoveLocomotionAction<ActionPathFindNative>(LocomotionType.Action_PathFind);
            ActionMoveDirect actionMoveDirect = this.RunLocomotionAction<ActionMoveDirect>(LocomotionType.Action_MoveDirect, force);
            actionMoveDirect.SetVeloXZ(velo, false, time);
        }

        /// <summary>
        /// 叠加一个不可取消的平面位移，会停止寻路
        /// </summary>
        public void MoveDirectXZParallel(UnityEngine.Vector3 velo, float time = -1f)
        {
            this.RemoveLocomotionAction<ActionPathFindNative>(LocomotionType.Action_PathFind);
            // Builds a fresh action instead of taking the one from RunLocomotionAction. It is
            // marked not cancelable before it is added.
            ActionMoveDirect actionMoveDirect = new ActionMoveDirect();
            actionMoveDirect.AddLocomotion(this);
            actionMoveDirect._canCancel = false;
            actionMoveDirect.SetVeloXZ(velo, false, time);
            this.AddLocomotionAction(actionMoveDirect);
        }

        public void StopDirectXZ()
        {
            this.RemoveLocomotionAction<ActionMoveDirect>(LocomotionType.Action_MoveDirect);
        }

        public void MoveTo(UnityEngine.Vector3 target, float velo)
        {
            ActionMoveTo actionMoveTo = this.RunLocomotionAction<ActionMoveTo>(LocomotionType.Action_Move, false);
            actionMoveTo.SetTargetAndVelo(target, velo, false, null);
        }

        public void StopMoveTo()
        {
            this.RemoveLocomotionAction<ActionMoveTo>(LocomotionType.Action_Move);
        }

        /// <summary>
        /// The agent's path from before the last GetPathLength call; ResetCalculatedPath puts it
        /// back.
        /// </summary>
        private NavMeshPath oriPath;

        /// <summary>
        /// SetPath leaves the computed path on the agent until ResetCalculatedPath runs. The agent
        /// position is prepended and the target appended, then the segments are summed. For
        /// example, position (0,0,0), corners (0,0,0),(0,0,3),(4,0,3) and target (4,0,3) give
        /// 0+0+3+4+0 = 7.
        /// </summary>
        public float GetPathLength(Vector3 targetAtPos)
        {
            oriPath = this.navMeshAgent.path;
            NavMeshPath path = new NavMeshPath();

            // 通过CalculatePath计算路径
            navMeshAgent.CalculatePath(targetAtPos, path);
            navMeshAgent.SetPath(path);

            // 如果没有完整路径，则返回999
            if (navMeshAgent.pathStatus == NavMeshPathStatus.PathPartial)
            {
                return 999f;
            }

            // An empty corner list that reports complete or invalid is also treated as unreachable.
            if (path.corners.Length == 0)
            {
                // With no corners and any other status, the code falls through, and the result is
                // the straight distance from the position to the target.
                if (navMeshAgent.pathStatus == NavMeshPathStatus.PathComplete || path.status == NavMeshPathStatus.PathInvalid)
                {
                    return 999f;
                }
            }

            // 记录NavMeshAgent的当前位置，并添加到路径的最前端
            Vector3[] completePath = new Vector3[path.corners.Length + 2];
            completePath[0] = transform.position;
            completePath[completePath.Length - 1] = targetAtPos;

            // 复制路径中的每个点
            for (int i = 0; i < path.corners.Length; i++)
            {
                completePath[i + 1] = path.corners[i];
            }

            // 计算完整路径的长度
            float length = 0.0f;
            for (int i = 0; i < completePath.Length - 1; i++)
            {
                length += Vector3.Distance(completePath[i], completePath[i + 1]);
            }
            return length;
        }

        private NavMeshPath _path;
        private Vector3[] _corners;
        /// <summary>
        /// Does not change the agent's path. It sums only between corners, without adding the agent
        /// position or the target.
        /// </summary>
        public float GetPathLengthNonAlloc(Vector3 targetAtPos)
        {
            navMeshAgent.CalculatePath(targetAtPos, _path);
            int capacity = _path.GetCornersNonAlloc(_corners);
            // GetCornersNonAlloc reports the path's full corner count, which can exceed the
            // buffer. Clamping to 8 keeps the loop in bounds, so longer paths are measured only up
            // to their eighth corner.
            capacity = Mathf.Min(capacity, _corners.Length);
            // 如果没有完整路径，则返回999
            if (_path.status == NavMeshPathStatus.PathPartial)
            {
                return 999f;
            }

            if (capacity == 0)
            {
                if (_path.status == NavMeshPathStatus.PathComplete || _path.status == NavMeshPathStatus.PathInvalid)
                {
                    return 999f;
                }
            }

            // 计算完整路径的长度
            float length = 0.0f;
            // A single corner gives a length of 0.
            for (int i = 0; i < capacity - 1; i++)
            {
                length += Vector3.Distance(_corners[i + 1], _corners[i]);
            }
            return length;
        }

        /// <summary>
        /// If GetPathLength has never run, there is nothing to restore.
        /// </summary>
        public void ResetCalculatedPath()
        {
            if (oriPath == null)
            {
                return;
            }
            this.navMeshAgent.SetPath(oriPath);
        }

        /// <summary>
        /// Sets only speed, unlike SetPathFind, which also sets angular speed, acceleration and
        /// stopping distance.
        /// </summary>
        public void SetSpeed(float speed)
        {
            this.navMeshAgent.speed = speed;
        }
    }
}
