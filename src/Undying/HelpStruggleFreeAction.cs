/*
 * Sends the partner to the main player when something has caught them, to kick them free. IsUsable
 * needs the main player to be an ICatcherTarget with a catch context, Cody not barred from
 * attacking, and CodyService.HasLeave unset. ActionAnchor then picks whichever side of the caught
 * player has the shorter NavMesh path and faces the catcher. Perform succeeds when the catch ends
 * or the animation finishes, and OnKick adds to the QTE count of a zombie catch.
 */
using System.Threading;
using SGoap;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class HelpStruggleFreeAction : AIBasicAction, IPerformingAction, IDataBind<ObstacleAvoidanceAgent>
    {
        [SerializeField] private AnimationPlayer animationPlayer;
        [SerializeField] private int qteCountIncrease = 1;

        private ICatcherTarget _helpTarget;
        private ObstacleAvoidanceAgent avoidanceAgent;
        private UnityEngine.AI.NavMeshPath _path;
        private Vector3[] _corners;

        /// <summary>
        /// Needs _helpTarget from IsUsable and _path from Start. With no catcher, it returns this
        /// object's own transform.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var anchorPos = _helpTarget.Position;
                if (_helpTarget.CatchContext?.Catcher == null)
                {
                    var t = transform;
                    return (t.position, t.forward, 0.5f);
                }
                var catcher = _helpTarget.CatchContext.Catcher;
                var targetCharacter = _helpTarget.Entity;
                var targetRight = targetCharacter.transform.right;
                // The candidate spots sit half a unit to the target's right or left and half a
                // unit ahead of it.
                var point0 = anchorPos + targetRight * 0.5f + _helpTarget.Forward * 0.5f;
                var point1 = anchorPos + -targetRight * 0.5f + _helpTarget.Forward * 0.5f;
                // Both queries share _path, so each length is measured before the next
                // CalculatePath overwrites it.
                var calculatedPoint0 = avoidanceAgent.NativeAgent.CalculatePath(point0, _path);
                var point0Distance = 0f;
                if (calculatedPoint0)
                {
                    point0Distance = Calculate3dPathLength(_path);
                }
                var calculatedPoint1 = avoidanceAgent.NativeAgent.CalculatePath(point1, _path);
                var point1Distance = 0f;
                if (calculatedPoint1)
                {
                    point1Distance = Calculate3dPathLength(_path);
                }

                // The shorter path wins; for example, 2.4 against 3.1 picks point0. If only one
                // spot is reachable it is used, and if neither is, the caught player's own
                // position stays the anchor.
                if (calculatedPoint0 && calculatedPoint1)
                {
                    anchorPos = point0Distance < point1Distance ? point0 : point1;
                }
                else if (calculatedPoint0)
                {
                    anchorPos = point0;
                }
                else if (calculatedPoint1)
                {
                    anchorPos = point1;
                }

                var forward = (catcher.Position - anchorPos).normalized;
                return (anchorPos, forward, 0.1f);
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => true;

        private void Start()
        {
            _path = new UnityEngine.AI.NavMeshPath();
            _corners = new Vector3[8];
        }

        public void Bind(ObstacleAvoidanceAgent context)
        {
            avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            // Blocks only a Cody that is an IPartnerCody with AllowAttack false; other Cody types
            // pass this check.
            if (CharacterService.GetCody() is IPartnerCody { AllowAttack: false })
            {
                return false;
            }
            _helpTarget = CharacterService.GetMainPlayer() as ICatcherTarget;
            if (_helpTarget == null)
            {
                return false;
            }

            if (CodyService.HasLeave)
            {
                return false;
            }

            return _helpTarget.CatchContext != null && base.IsUsable();
        }

        public override bool PrePerform()
        {
            // The catch can end between IsUsable and the start of the action, so it is checked
            // again here.
            if (_helpTarget.CatchContext == null)
            {
                return false;
            }
            var partner = CharacterService.GetPartnerPlayer();
            animationPlayer.Play(default(CancellationToken), partner);
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.LoveAnling);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            // A released player counts as success, and the target reference is dropped.
            if (_helpTarget.CatchContext == null)
            {
                _helpTarget = null;
                return EActionStatus.Success;
            }
            
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            animationPlayer.Stop();
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            animationPlayer.Stop();
            base.OnFailed();
        }

        public void OnKick()
        {
            // Only a ZombieCatchContext gets the increase, by qteCountIncrease (default 1); other
            // catch contexts ignore the kick.
            if (_helpTarget.CatchContext is ZombieCatchContext zombieCatchContext)
            {
                zombieCatchContext.IncreaseCaughtQteCount(qteCountIncrease);
            }
        }

        /// <summary>
        /// Sums the straight segments between corners: (0,0,0), (3,0,0), (3,0,4) give 3 + 4 = 7. At
        /// most 8 corners fit in _corners, and fewer than two corners give 0.
        /// </summary>
        private float Calculate3dPathLength(UnityEngine.AI.NavMeshPath path)
        {
            var cornerCount = path.GetCornersNonAlloc(_corners);
            if (cornerCount == 0)
            {
                return 0;
            }
            cornerCount = Mathf.Min(cornerCount, _corners.Length);
            var distance = 0f;
            for (var index = 0; index < cornerCount - 1; index++)
            {
                distance += Vector3.Distance(_corners[index], _corners[index + 1]);
            }

            return distance;
        }
    }
}
