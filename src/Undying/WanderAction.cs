/*
 * An SGoap action that makes a partner character wander around its own position. The Bind calls
 * supply the partner and the agent. Perform then repeats a cycle: pick a random reachable point
 * within wanderRadius, walk to it at wanderSpeed, and pause for shortBreakTime. After
 * MaxWanderTime seconds it reports success. IsUsable blocks it while the Attack goal fits, and
 * PostPerform and OnFailed halt movement.
 */
using Sirenix.OdinInspector;
using SGoap;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class WanderAction : Action, IDataBind<IPartner>, IDataBind<CharacterAIAgent>
    {
        IPartner _player;
        private CharacterAIAgent _aiAgent;
        [SerializeField] private float wanderRadius = 5;
        /// <summary>
        /// 3.75 × 3 = 11.25 s, the same length as MaxWanderTime.
        /// </summary>
        [SerializeField] private float cooldownTime = 3.75f * 3;
        /// <summary>
        /// The total run time per performance; Perform returns success on the first frame past it.
        /// </summary>
        const float MaxWanderTime = 3.75f * 3;
        [SerializeField] private IdleSensor idleSensor;
        [SerializeField] private FloatReference wanderSpeed;
        [SerializeField] private float shortBreakTime = 3;
        [SerializeField] private bool drawWanderDestination;

        public void Bind(IPartner context)
        {
            _player = context;
        }

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }
        
        public override float CooldownTime => cooldownTime;

        Vector3 _destination;
        float _moveCooldown;
        float _wanderTotalTime;

        /// <summary>
        /// None means no destination has been chosen yet. PrePerform resets to it, so every run
        /// starts with a fresh destination.
        /// </summary>
        State _state = State.None;
        /// <summary>
        /// Created in Start and reused by CalculateDestination for every sample.
        /// </summary>
        UnityEngine.AI.NavMeshPath _path;

        private void Start()
        {
            _path = new UnityEngine.AI.NavMeshPath();
            Cooldown.Run(5f);
        }

        private void OnDrawGizmosSelected()
        {
            if (drawWanderDestination)
            {
                Gizmos.DrawSphere(_destination, 0.1f);
            }
        }

        public override bool IsUsable()
        {
            // An Attack goal that fits blocks wandering before any other check runs.
            if (_aiAgent.GetGoalInstance("Attack").GoalConditionFit)
            {
                return false;
            }

            // A true idle sensor makes the action usable without the partner, buff or base checks.
            if (idleSensor.Value)
            {
                return true;
            }
            
            var player = CharacterService.GetPartnerPlayer();
            if (player == null)
            {
                return false;
            }

            // A partner carrying the DontMove buff cannot wander.
            if (player.HasBuff("DontMove"))
            {
                return false;
            }
            
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            _state = State.None;
            _wanderTotalTime = 0;
            _moveCooldown = 0;
            return true;
        }

        public override EActionStatus Perform()
        {
            _wanderTotalTime += Time.deltaTime;
            // Checked before the state switch, so the frame that crosses the limit does no
            // movement.
            if (_wanderTotalTime > MaxWanderTime)
            {
                return EActionStatus.Success;
            }

            switch (_state)
            {
                case State.None:
                    ChangeStateToMove();
                    break;
                case State.Move:
                    // MoveToward reports true once the partner is within 0.1 of the destination,
                    // which starts the pause.
                    if (_player.MoveToward(_destination, wanderSpeed, Time.deltaTime, 0.1f))
                    {
                        ChangeStateToShortBreak();
                    }
                    break;
                case State.ShortBreak:
                    // Example: with a shortBreakTime of 3, about 3 s of frames pass before a new
                    // destination is chosen.
                    _moveCooldown += Time.deltaTime;
                    if (_moveCooldown > shortBreakTime)
                    {
                        ChangeStateToMove();
                        _moveCooldown = 0;
                    }
                    break;
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            StopMove();
            return true;
        }

        public override void OnFailed()
        {
            StopMove();
            base.OnFailed();
        }

        private void StopMove()
        {
            // The partner is brought to a halt by moving it toward its own current position.
            _player.MoveToward(_player.Position, wanderSpeed, Time.deltaTime, 0.1f);
        }

        private Vector3 CalculateDestination(Undying.GameCharacter.Player.IPlayer player)
        {
            Vector3 center = player.Position;
            bool success = false;
            int safety = 0;
            Vector3 point = transform.position;
            // Tries up to 100 random samples; the first one with a complete NavMesh path is used.
            while (!success && safety < 100)
            {
                // Example: a wanderRadius of 5 and a unit-circle sample of (0.2, -0.6) give an
                // offset of (1, 0, -3) from the partner on the ground plane.
                Vector2 randomPoint = UnityEngine.Random.insideUnitCircle * wanderRadius;
                point = center + new Vector3(randomPoint.x, 0, randomPoint.y);
                if (player.CalculatePath(point, _path) && _path.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
                {
                    success = true;
                }
                safety++;
            }
            // If all 100 samples fail, the last one is still returned, so the partner may head for
            // a point without a complete path.
            if(safety >= 100)
            {
                Debug.Log("无法找到合适的Wander位置");
            }
            return point;
        }

        private void ChangeStateToMove()
        {
            _state = State.Move;
            _destination = CalculateDestination(_player);
        }

        private void ChangeStateToShortBreak()
        {
            _state = State.ShortBreak;
            // Resets the pause timer so that every break lasts the full shortBreakTime.
            _moveCooldown = 0;
        }

        public enum State
        {
            None,
            Move,
            ShortBreak
        }
    }
}
