/*
 * A move step that walks the partner to the anchor of the next performing action in the agent's
 * plan, then turns the partner to face the anchor's direction. PrePerform finds that next action
 * in the stored action queue; Perform moves and rotates toward its anchor; PostPerform and
 * OnFailed clear it. FixedUpdate separately sets the aroundPerformingActionAnchorState state on
 * the agent while the character is within 0.5 of the anchor, and removes it otherwise. CanAbort
 * lets the planner drop the move once the target action is no longer usable.
 */
using System.Linq;
using SGoap;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class CharacterMoveAndRotateAction : MoveActionBase, IDataBind<IPartner>, IDataBind<CharacterAIAgent> 
    {
        private IPartner _player;
        private CharacterAIAgent _aiAgent;

        [SerializeField] private StringReference aroundPerformingActionAnchorState;
        [SerializeField] private bool drawGizmos;
        [SerializeField] private AnimationPlayer offMeshLinkMoveAnimationPlayer;
        [SerializeField] private bool printSpeed;

        public void Bind(IPartner context)
        {
            _player = context;
        }

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }

        public bool Rotating => _aroundTarget;
        
        /// <summary>
        /// A reused buffer of 10 slots; only the first 10 queued actions are ever examined.
        /// </summary>
        private Action[] _actionArray;

        private void Awake()
        {
            _actionArray = new Action[10];
        }

        private void FixedUpdate()
        {
            if (_aiAgent == null)
            {
                return;
            }
            
            if (_nextAction == null)
            {
                _aiAgent.States.RemoveState(aroundPerformingActionAnchorState.Value);
                return;
            }
            
            var (posVal, _, offset) = _nextAction.ActionAnchor;
            var pathFindFinish = CheckPathFindEnd(posVal, 0.5f);
            if (!pathFindFinish)
            {
                _aiAgent.States.RemoveState(aroundPerformingActionAnchorState.Value);
            }
            else
            {
                _aiAgent.States.SetState(aroundPerformingActionAnchorState.Value, 1);
            }
        }

        public override bool IsUsable()
        {
            // Needs a partner player that currently allows movement.
            var player = CharacterService.GetPartnerPlayer();
            return player != null && player.AllowMove && base.IsUsable();
        }

        public override bool PrePerform()
        {
            _nextAction = null;
            _aroundTarget = false;
            // The buffer is cleared first so entries left over from a longer earlier queue cannot
            // be mistaken for current ones.
            for (int i = 0; i < _actionArray.Length; i++)
            {
                _actionArray[i] = null;
            }
            // Copies at most as many queued actions as the array holds.
            var copyIndex = 0;
            foreach (var queuedAction in _aiAgent.StoredActionQueue.Take(_actionArray.Length))
            {
                _actionArray[copyIndex++] = queuedAction;
            }
            // The search stops one slot early because this action needs a successor. For the queue
            // [this, Attack, X], maxIndex is 3: i=0 matches and j=1 picks Attack. If this action
            // is found only in the last examined slot, or not at all, PrePerform returns false.
            var maxIndex = Mathf.Min(_aiAgent.StoredActionQueue.Count, _actionArray.Length);
            for (var i = 0; i < maxIndex - 1; i++)
            {
                if (_actionArray[i] == this)
                {
                    for (var j = i + 1; j < maxIndex; j++)
                    {
                        if (_actionArray[j] is IPerformingAction performingAction)
                        {
                            _nextAction = performingAction;
                            break;
                        }
                    }
                    // Only the first occurrence of this action in the queue is used.
                    break;
                }
            }
            
            if (_nextAction == null)
            {
                return false;
            }
            return true;
        }

        private bool _aroundTarget;
        public override EActionStatus Perform()
        {
            if (_nextAction == null)
            {
                return EActionStatus.Success;
            }
            // The anchor is snapped to the NavMesh within 5 units across all areas (-1); if that
            // fails, the partner does not move and the action keeps running.
            var isOnNavMesh = NavMesh.SamplePosition(_nextAction.ActionAnchor.position, out var navMeshHit, 5, -1);
            _aroundTarget = isOnNavMesh && _player.MoveToward(navMeshHit.position, _nextAction.MoveSpeed, Time.deltaTime, _nextAction.ActionAnchor.offsetRange);
            if (_aroundTarget)
            {
                var playerTransform = CharacterService.GetPartnerPlayer().GetTransform();
                var dir = _nextAction.ActionAnchor.forward;
                // Both directions are flattened so the turn is around the vertical axis only.
                dir.y = 0;
                var targetRot = Quaternion.LookRotation(dir);
                var curDir = playerTransform.forward;
                curDir.y = 0;
                // The angle is measured before this frame's turn of up to 360 degrees per second,
                // so Success is returned on a frame that began within 5 degrees of the target
                // direction.
                var rotReset = Vector3.Angle(curDir, dir) < 5;
                playerTransform.rotation = Quaternion.RotateTowards(playerTransform.transform.rotation, targetRot, Time.deltaTime * 360);
                if (rotReset)
                {
                    return EActionStatus.Success;
                }
                else
                {
                    return EActionStatus.Running;
                }
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            _nextAction = null;
            return true;
        }

        public override void OnFailed()
        {
            if (CharacterService.GetPartnerPlayer() is IMoveActionFailedHandler moveActionFailedHandler)
            {
                // The handler may receive null if the failure happens before a next action was
                // found.
                moveActionFailedHandler.OnMoveActionFailed(_nextAction);
            }

            _nextAction = null;
            base.OnFailed();
        }

        public override bool CanAbort()
        {
            // The target action is checked through its own IsUsable, so the move is abandoned once
            // the action it leads to can no longer run.
            if (_nextAction is Action action)
            {
                if (!action.IsUsable())
                {
                    return true;
                }
            }
            return base.CanAbort();
        }

        private void OnDrawGizmos()
        {
            if (drawGizmos && _nextAction != null)
            {
                Gizmos.DrawSphere(_nextAction.ActionAnchor.position, 0.1f);
                Gizmos.DrawLine(transform.position, _nextAction.ActionAnchor.position);
            }
        }

        /// <summary>
        /// Straight-line distance, including height; FixedUpdate calls this with 0.5.
        /// </summary>
        private bool CheckPathFindEnd(Vector3 targetPos, float aroundDistance)
        {
            return Vector3.Distance(transform.position, targetPos) < aroundDistance;
        }
        
        private bool CheckAroundAnchorPosition()
        {
            return Vector3.Distance(transform.position, _nextAction.ActionAnchor.position) <= _nextAction.ActionAnchor.offsetRange;
        }
    }
}
