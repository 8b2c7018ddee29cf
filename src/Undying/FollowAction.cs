/*
 * Keeps the partner following the main player. While this action is the move action's next action,
 * FixedUpdate sets _currentSpeed: sneak speed when sneaking, otherwise walk or run speed depending
 * on a chase flag, ramped toward that target by acceleration. IsUsable rejects planning when the
 * Cody character is in an AI state other than None or Dead, during the first 2 seconds after
 * Start, and when the path to the main player is short and no anchor move is running. Perform
 * succeeds at once, so the action supplies destination, stop radius and speed only through its
 * IPerformingAction members.
 */
using Undying.GameCharacter;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Profiling;

namespace Undying
{
    public class FollowAction : AIBasicAction, IPerformingAction, IDataBind<ObstacleAvoidanceAgent>
    {
        /// <summary>
        /// Shared distance between the two characters, used for the chase decision; this class only
        /// reads it.
        /// </summary>
        [SerializeField]
        private FloatVariable anlingCodyDistance;
        [SerializeField]
        private float walkSpeed = 2f;
        [SerializeField]
        private float runSpeed = 3f;
        [SerializeField]
        private float sneakSpeed = 2f;
        [SerializeField]
        private float startFollowDistance = 3f;
        [SerializeField]
        private float sneakStartFollowDistance = 1f;
        [SerializeField]
        private float stopFollowDistance = 2f;
        [SerializeField]
        private float sneakStopFollowDistance = 0.5f;
        [SerializeField]
        private float acceleration = 1f;
        [SerializeField]
        private bool dontMove;
        [SerializeField]
        private MoveActionBase moveAction;
        
        [SerializeField]
        private float normalChaseDistance = 4f;
        [SerializeField]
        private float dangerChaseDistance = 2f;

        private float startTime;
        private ObstacleAvoidanceAgent _avoidanceAgent;
        private float _currentSpeed;
        private bool _chasing;
        
        public (Vector3, Vector3, float) ActionAnchor =>
            (GetFollowPosition(), base.transform.forward, GetStopFollowDistance());

        public float MoveSpeed => _currentSpeed;
        public bool SetDestinationContinuously => true;
        
        private NavMeshPath _path;
        /// <summary>
        /// Fixed buffer of 16 corners reused by OverFollowDistance; GetCornersNonAlloc fills at
        /// most its length.
        /// </summary>
        private Vector3[] _corners;

        public void Bind(ObstacleAvoidanceAgent context)
        {
            _avoidanceAgent = context;
        }

        void Start()
        {
            _path = new NavMeshPath();
            _corners = new Vector3[16];
            // Start of the 2 second grace period checked in IsUsable.
            startTime = Time.time;
        }

        void FixedUpdate()
        {
            // When another action is next, chasing resets, so a later follow starts toward walking
            // speed.
            if(moveAction.NextAction != this)
            {
                _chasing = false;
                return;
            }
            
            IPartner partner = CharacterService.GetPartnerPlayer();
            if (partner.IsSneaking)
            {
                _currentSpeed = sneakSpeed;
                // Returns before the ramp, so sneak speed applies instantly and dontMove is not
                // checked while sneaking.
                return;
            }
            
            float dt = Time.fixedDeltaTime;

            // Hysteresis: chasing starts past 4 (2 in danger) and stops under startFollowDistance
            // + 1 (4 by default) or under the chase distance if that is lower, so the speed does
            // not flicker at one threshold.
            float chaseDistance = partner.InDanger ? dangerChaseDistance : normalChaseDistance;
            if (!_chasing)
            {
                if (anlingCodyDistance.Value > chaseDistance)
                {
                    _chasing = true;
                }
            }

            else if(anlingCodyDistance.Value < Mathf.Min(startFollowDistance + 1f, chaseDistance))
            {
                _chasing = false;
            }
            
            var targetSpeed = GetFollowTargetSpeed();
            var speedDiff = targetSpeed - _currentSpeed;
            // Moves by acceleration * dt per step until within 0.1, then snaps. For example, going
            // from 2 to 3 with acceleration 1 and a 0.02 s step takes about 45 steps before the
            // snap.
            if (Mathf.Abs(speedDiff) > 0.1f)
            {
                if (speedDiff > 0f)
                {
                    _currentSpeed += acceleration * dt;
                }
                else
                {
                    _currentSpeed -= acceleration * dt;
                }
            }
            else
            {
                _currentSpeed = targetSpeed;
            }

            if (dontMove)
            {
                _currentSpeed = 0f;
            }
        }

        public override bool IsUsable()
        {
            if(CharacterService.GetCody() is IPartnerCody { CurrentAIState: not AIStateType.None and not AIStateType.Dead })
            {
                return false;
            }
            if (Time.time - startTime < 2f)
            {
                return false;
            }

            // While the anchor move is already the current action, the distance check is skipped
            // and the action stays usable. Otherwise, being within the path threshold zeroes the
            // speed and rejects.
            if (agent.CurrentAction is not MoveAndRotateToNextActionAnchorAction && !OverFollowDistance())
            {
                _currentSpeed = 0f;
                return false;
            }
            
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            _currentSpeed = 0f;
            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            return SGoap.EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            _currentSpeed = 0f;
            return base.PostPerform();
        }

        private bool OverFollowDistance()
        {
            if (_path == null)
            {
                return false;
            }
            if (_avoidanceAgent == null || _avoidanceAgent.NativeAgent == null)
            {
                return false;
            }
            bool sneaking = CharacterService.GetPartnerPlayer().IsSneaking;
            float followPathDistance = sneaking ? sneakStartFollowDistance : startFollowDistance;
            
            Vector3 pos = GetFollowPosition();
            // Measures length along the NavMesh corners rather than straight-line distance;
            // corners 2 m and 1.5 m apart sum to 3.5, over the default start distance of 3. A
            // failed path calculation counts as not over.
            if (_avoidanceAgent.NativeAgent.CalculatePath(pos, _path))
            {
                int count = _path.GetCornersNonAlloc(_corners);
                float pathDistance = 0;
                for (int i = 0; i < count - 1; i++)
                {
                    pathDistance += Vector3.Distance(_corners[i], _corners[i + 1]);
                }
                return pathDistance > followPathDistance;
            }
            return false;
        }

        public Vector3 GetFollowPosition()
        {
            return GetNormalFollowPosition();
        }

        public float GetDirectionalDistance()
        {
            return anlingCodyDistance.Value;
        }

        private float CalculateMoveSpeed()
        {
            if (!_chasing)
            {
                return walkSpeed;
            }

            return runSpeed;
        }

        private float GetFollowTargetSpeed()
        {
            return CalculateMoveSpeed();
        }

        private Vector3 GetNormalFollowPosition()
        {
            // With no main player, the follow target becomes this object's own position.
            IMainPlayer cody = CharacterService.GetMainPlayer();
            if (cody == null)
            {
                return transform.position;
            }
            return cody.Position;
        }

        private float GetStopFollowDistance()
        {
            if (CharacterService.GetPartnerPlayer().IsSneaking)
            {
                return sneakStopFollowDistance;
            }

            return stopFollowDistance;
        }
    }
}
