/*
 * Moves the partner to the spot where the next queued performing action wants to work, then turns
 * the partner to face that action's anchor direction. PrePerform looks in the agent's stored
 * action queue for the first IPerformingAction after this action and builds the first NavMesh path
 * to its anchor. Perform runs in phases: crossing an off-mesh link with an animation, walking with
 * re-pathing, then stopping and waiting for the partner to face within 5 degrees of the anchor
 * forward. FixedUpdate runs alongside, setting or removing a state that says the agent has reached
 * the anchor, and rotating the partner during the facing phase. Bind must supply the
 * ObstacleAvoidanceAgent before any of these run, because nearly every method reads it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SGoap;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class MoveAndRotateToNextActionAnchorAction : MoveActionBase, IDataBind<ObstacleAvoidanceAgent>
    {
        /// <summary>
        /// Name of the agent state that FixedUpdate sets to 1 while the path ends at the next
        /// action's anchor and the agent is within 0.5 of the end, and removes otherwise.
        /// </summary>
        [SerializeField] private SGoap.StringReference aroundPerformingActionAnchorState;
        [SerializeField] private bool drawGizmos;
        /// <summary>
        /// Played on the partner while crossing an off-mesh link; Perform keeps returning Running
        /// until its Playing flag drops.
        /// </summary>
        [SerializeField] private AnimationPlayer offMeshLinkMoveAnimationPlayer;
        
        [SerializeField] private bool useSpeedCurve;
        [SerializeField] private AnimationCurve speedCurve;

        /// <summary>
        /// When set, Perform logs the agent's TargetSpeed on every tick of the walking phase.
        /// </summary>
        [SerializeField] private bool printSpeed;

        /// <summary>
        /// Fixed 10-slot buffer, allocated in Awake and refilled on each PrePerform; queue entries
        /// past the tenth slot are never looked at.
        /// </summary>
        private SGoap.Action[] _actionArray;

        #region 以下是NavMeshAgent缓存
        
        private ObstacleAvoidanceAgent _obstacleAvoidAgent;

        #endregion
        
        /// <summary>
        /// Anchor position that the current path was last aimed at; Perform builds a new path when
        /// the live anchor moves more than 1 unit away from it.
        /// </summary>
        private Vector3 anchorPointCache;
        
        public bool OffMeshLinkMoving
        {
            get => _offMeshLinkMoving;
            private set
            {
                if (_offMeshLinkMoving != value)
                {
                    _offMeshLinkMoving = value;
                }
            }
        }
        
        /// <summary>
        /// True once the agent is within the anchor's offset range, meaning the walking phase has
        /// ended and the facing phase has begun.
        /// </summary>
        public bool Rotating => _aroundTarget;
        
        private bool _offMeshLinkMoving;
        private bool _aroundTarget;
        
        /// <summary>
        /// Reused by TrySetPath for each path calculation so that re-pathing does not allocate a
        /// new NavMeshPath.
        /// </summary>
        private NavMeshPath _path;
        
        private void Awake()
        {
            _path = new NavMeshPath();
            _actionArray = new SGoap.Action[10];
        }

        /// <summary>
        /// Set by PrePerform or Perform when a path is invalid or ends too far short; the next
        /// Perform call turns it into EActionStatus.Failed.
        /// </summary>
        private bool _failed;

        private void FixedUpdate()
        {
            if (Agent == null)
            {
                return;
            }
            if(_nextAction == null)
            {
                // ReSharper disable once Unity.NoNullPropagation
                Agent.States.RemoveState(aroundPerformingActionAnchorState.Value);
            }
            else
            {
                (Vector3 anchorPos, Vector3 _, float _) = _nextAction.ActionAnchor;
                // Only horizontal distance counts. For example, destination (3,0,4) and anchor
                // (3,1,4.05) give a difference of 0.05 once y is zeroed, which is under the 0.1
                // limit.
                Vector3 difference = _obstacleAvoidAgent.NativeAgent.destination - anchorPos;
                difference.y = 0;
                
                if (difference.magnitude > 0.1f || !CheckPathFindEnd(0.5f))
                {
                    // ReSharper disable once Unity.NoNullPropagation
                    Agent.States.RemoveState(aroundPerformingActionAnchorState.Value);
                }
                else
                {
                    // ReSharper disable once Unity.NoNullPropagation
                    Agent.States.SetState(aroundPerformingActionAnchorState.Value, 1);
                }
            }
            
            // This rotation runs at 360 degrees per second of step time; with a 0.02 s fixed step
            // the partner turns at most 7.2 degrees per call. Perform only checks the angle and
            // relies on this code to do the turning.
            if (_aroundTarget)
            {
                Transform player = CharacterService.GetPartnerPlayer().GetTransform();
                Vector3 direction = _nextAction.ActionAnchor.Item2;
                direction.y = 0;
                Quaternion targetRotation = Quaternion.LookRotation(direction);
                player.rotation = Quaternion.RotateTowards(player.transform.rotation, targetRotation, Time.deltaTime * 360f);
            }
        }

        public void Bind(ObstacleAvoidanceAgent context)
        {
            _obstacleAvoidAgent = context;
        }

        /// <summary>
        /// Also requires that a partner exists and that its AllowMove flag is true.
        /// </summary>
        public override bool IsUsable()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            return partner is { AllowMove: true } && base.IsUsable();
        }

        public override bool PrePerform()
        {
            // Clears state left over from the previous run, so a target found in an earlier run is
            // never reused.
            _nextAction = null;
            OffMeshLinkMoving = false;
            _aroundTarget = false;
            
            // Cleared first because the copy leaves stale entries from an earlier, longer queue in
            // the unused slots.
            for (int i = 0; i < _actionArray.Length; i++)
            {
                _actionArray[i] = null;
            }

            // Copies at most as many queued actions as the array holds.
            var copyIndex = 0;
            foreach (var queuedAction in Agent.StoredActionQueue)
            {
                if (copyIndex >= _actionArray.Length) break;
                _actionArray[copyIndex++] = queuedAction;
            }

            // The loop bound is queueLength - 1 because if this action sits in the last slot,
            // nothing can follow it. For example, with slots [this, A, B] where only B is an
            // IPerformingAction, i = 0 matches, j skips A and picks B. The outer break means only
            // the first occurrence of this action is searched from.
            int queueLength = Mathf.Min(Agent.StoredActionQueue.Count, _actionArray.Length);
            for (int i = 0; i < queueLength - 1; i++)
            {
                if (_actionArray[i] != this)
                {
                    continue;
                }
                
                for (int j = i + 1; j < queueLength; j++)
                {
                    if (_actionArray[j] is IPerformingAction action)
                    {
                        _nextAction = action;
                        break;
                    }
                }
                break;
            }

            // With no performing action after this one, there is no destination, so planning of
            // this action fails.
            if (_nextAction == null)
            {
                return false;
            }

            _failed = false;
            // An invalid path does not fail PrePerform; it sets _failed, so base.PrePerform still
            // runs and Perform reports the failure on its first tick.
            if (TrySetPath(_nextAction.ActionAnchor.Item1) != NavMeshPathStatus.PathInvalid)
            {
                anchorPointCache = _nextAction.ActionAnchor.Item1;
            }
            else
            {
                _failed = true;
            }
            
            return base.PrePerform();
        }
        
        public override EActionStatus Perform()
        {
            if (_failed)
            {
                return EActionStatus.Failed;
            }
            
            if (_nextAction == null)
            {
                return EActionStatus.Success;
            }
            
            // When the agent steps onto a link, the partner is moved to the link start, turned
            // toward its end and the link animation starts. Once the animation stops,
            // CompleteOffMeshLink lets the NavMeshAgent carry on along its path. Every tick of
            // this phase returns Running.
            if (!_offMeshLinkMoving)
            {
                if (_obstacleAvoidAgent.NativeAgent.isOnOffMeshLink)
                {
                    Debug.Log("走上OffMeshLink");
                    OffMeshLinkMoving = true;
                    OffMeshLinkData offMeshLinkData = _obstacleAvoidAgent.NativeAgent.currentOffMeshLinkData;
                
                    IPartner partner = CharacterService.GetPartnerPlayer();
                    partner.SetPosition(offMeshLinkData.startPos);
                    partner.RotateTo(offMeshLinkData.endPos);

                    offMeshLinkMoveAnimationPlayer.Play(CancellationToken.None, partner);
                    return EActionStatus.Running;
                }
            }
            else
            {
                if (!offMeshLinkMoveAnimationPlayer.Playing)
                {
                    OffMeshLinkMoving = false;
                    _obstacleAvoidAgent.NativeAgent.CompleteOffMeshLink();
                    Debug.Log("完成OffMeshLink");
                }
                return EActionStatus.Running;
            }
            
            if (!_aroundTarget)
            {
                // While a path is pending, pathStatus and pathEndPosition still describe the old
                // path, so failure and re-path checks wait until it is done.
                if (!_obstacleAvoidAgent.NativeAgent.pathPending)
                {
                    Vector3 anchorPos = _nextAction.ActionAnchor.Item1;
                    // A partial path counts as a failure only if it stops more than 2 units from
                    // the anchor. For example, an end 1.5 units away keeps walking, and an end 3
                    // units away fails.
                    if (_obstacleAvoidAgent.NativeAgent.pathStatus == NavMeshPathStatus.PathPartial &&
                        Vector3.Distance(anchorPos, _obstacleAvoidAgent.NativeAgent.pathEndPosition) > 2f)
                    {
                        _failed = true;
                    }

                    // Builds a new path on every tick when the target asks for it, and otherwise
                    // only when the anchor has moved more than 1 unit from the cached point.
                    if (_nextAction.SetDestinationContinuously || Vector3.Distance(anchorPos, anchorPointCache) > 1f)
                    {
                        if (TrySetPath(anchorPos) != NavMeshPathStatus.PathInvalid)
                        {
                            anchorPointCache = anchorPos;
                        }
                        else
                        {
                            _failed = true;
                        }
                    }
                }
                
                // Obstacle avoidance is turned off and the speed is set on every walking tick, so
                // the next action's MoveSpeed is used throughout.
                _obstacleAvoidAgent.ObstacleAvoidanceEnable = false;
                _obstacleAvoidAgent.NativeAgent.speed = _nextAction.MoveSpeed;
                if (printSpeed)
                {
                    Debug.Log(_obstacleAvoidAgent.TargetSpeed);
                }
                // The facing phase starts once the remaining path distance drops below the
                // anchor's offset range, for example 0.5 for a range of 0.5.
                _aroundTarget = CheckPathFindEnd(_nextAction.ActionAnchor.Item3);
                
                Vector3 targetDirection = _obstacleAvoidAgent.NativeAgent.steeringTarget - _obstacleAvoidAgent.transform.position;
                targetDirection.y = 0;
                // Skips the turn when the steering target is straight above or below, so
                // LookRotation never gets a zero vector.
                if (targetDirection.sqrMagnitude > 0f)
                {
                    
                    var targetRotation = Quaternion.LookRotation(targetDirection, Vector3.up);
                    var t = Time.deltaTime;
                    var nextRotation = Quaternion.RotateTowards(_obstacleAvoidAgent.transform.rotation, targetRotation, 360f * (t));
                    _obstacleAvoidAgent.transform.rotation = nextRotation;
                }
                return EActionStatus.Running;
            }

            // Facing phase: the agent is stopped and the action succeeds once the partner's
            // horizontal forward is within 5 degrees of the anchor's horizontal forward.
            _obstacleAvoidAgent.StopMove();
            Transform goalPlayer =  CharacterService.GetPartnerPlayer().GetTransform();
            Vector3 dir = _nextAction.ActionAnchor.Item2;
            dir.y = 0;

            Vector3 cDir = goalPlayer.forward;
            cDir.y = 0;
            bool inDirection = Vector3.Angle(cDir, dir) < 5f;

            if (drawGizmos)
            {
                // Green is the partner's current facing and blue is the wanted facing, both drawn
                // from this component's position.
                Popcron.Gizmos.Line(transform.position, transform.position + cDir, Color.green);
                Popcron.Gizmos.Line(transform.position, transform.position + dir, Color.blue);
            }
            
            if (!inDirection)
            {
                return EActionStatus.Running;
            }
            
            return EActionStatus.Success;
        }
        
        public override bool PostPerform()
        {
            _aroundTarget = false;
            _obstacleAvoidAgent.StopMove();
            // ReSharper disable once Unity.NoNullPropagation
            _nextAction = null;
            return base.PostPerform();
        }

        /// <summary>
        /// Before clearing the target, both the partner and the target action are told which action
        /// the approach was for, if they handle move failures.
        /// </summary>
        public override void OnFailed()
        {
            _aroundTarget = false;
            _obstacleAvoidAgent.StopMove();
            
            if (_nextAction != null)
            {
                if (CharacterService.GetPartnerPlayer() is IMoveActionFailedHandler handler)
                {
                    handler.OnMoveActionFailed(_nextAction);
                }
                
                if (_nextAction is IMoveActionFailedHandler moveActionFailedHandler)
                {
                    moveActionFailedHandler.OnMoveActionFailed(_nextAction);
                }
            }

            _nextAction = null;
            
            base.OnFailed();
        }

        /// <summary>
        /// Allows an abort as soon as the target action reports itself unusable, for example after
        /// its request has been cleared.
        /// </summary>
        public override bool CanAbort()
        {
            if (_nextAction is SGoap.Action action && !action.IsUsable())
            {
                return true;
            }
            return base.CanAbort();
        }

        private void OnDrawGizmos()
        {
            if (drawGizmos)
            {
                Gizmos.DrawSphere(_obstacleAvoidAgent.NativeAgent.pathEndPosition, 0.1f);
                Gizmos.DrawLine(transform.position, _obstacleAvoidAgent.NativeAgent.pathEndPosition);
            }
        }

        /// <summary>
        /// Returns false while the NavMeshAgent is inactive or still computing a path; otherwise
        /// compares the agent's remaining distance with the given range.
        /// </summary>
        private bool CheckPathFindEnd(float aroundDistance)
        {
            if (!_obstacleAvoidAgent.NativeAgent.isActiveAndEnabled)
            {
                return false;
            }

            return !_obstacleAvoidAgent.NativeAgent.pathPending && _obstacleAvoidAgent.GetRemainDistance() < aroundDistance;
        }

        /// <summary>
        ///  当前位置和目标锚点在目标距离内
        /// </summary>
        private bool CheckAroundAnchorPosition()
        {
            // Unlike CheckPathFindEnd, this measures the straight-line distance, height included,
            // from this component's transform, and not the remaining path length.
            return Vector3.Distance(transform.position, _nextAction.ActionAnchor.Item1) <= _nextAction.ActionAnchor.Item3;
        }
        
        /// <summary>
        /// Snaps the position to the nearest NavMesh point within 2 units and then sets a path to
        /// it. The result is PathInvalid when no point is found or CalculatePath fails; otherwise
        /// it is the path's own status, which callers accept even when it is PathPartial.
        /// </summary>
        private NavMeshPathStatus TrySetPath(Vector3 position)
        {
            if (NavMesh.SamplePosition(position, out NavMeshHit hit, 2f, NavMesh.AllAreas))
            {
                Vector3 targetPosition = hit.position;
                if (_obstacleAvoidAgent.NativeAgent.CalculatePath(targetPosition, _path))
                {
                    _obstacleAvoidAgent.NativeAgent.SetPath(_path);
                    return _path.status;
                }
            }

            return NavMeshPathStatus.PathInvalid;
        }
        
        private readonly Vector3[] _corners = new Vector3[10];
    }
}
