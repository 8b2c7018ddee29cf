/*
 * Makes Cody seek out and interact with nearby points of interest. While not working and not
 * queued, FixedUpdate picks a reachable target near the agent, and drops it once the partner
 * strays beyond searchRadius from its anchor. IsUsable then needs a live target, no battle, and no
 * danger from EnemySensor. PrePerform starts the target's interaction and turns off the NavMesh
 * agent, and Perform waits for the common animation or the target's own finish check. PostPerform
 * finishes the target and OnFailed interrupts it; both then clear it and turn the agent back on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SGoap;
using Undying.Actor;
using Undying.Constants;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class InvestigateAction : AIBasicAction, IPerformingAction, IDataBind<ObstacleAvoidanceAgent>
    {
        [SerializeField] private EnemySensor enemySensor;
        [SerializeField] private float searchRadius = 5f;
        [SerializeField] private AnimationPlayer animationPlayer;
        [SerializeField] private NavMeshAgent navMeshAgent;
        [SerializeField] private float dialogueBubbleInterval = 5f;
        
        /// <summary>
        /// Holds up to 16 colliders per search; any further hits are not seen.
        /// </summary>
        private readonly Collider[] _tempCollider = new Collider[16];
        private IPointOfInterest _investigateTarget;
        /// <summary>
        /// Stays true from PrePerform until PostPerform or OnFailed; while it is set, FixedUpdate
        /// leaves the target alone.
        /// </summary>
        private bool _working;
        private NavMeshPath _path;
        private Vector3[] _corner;
        private CancellationTokenSource _dialogueBubbleCancelTokenSource;

        private ObstacleAvoidanceAgent _avoidanceAgent;

        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                if (_investigateTarget == null)
                {
                    var t = transform;
                    return (t.position, t.forward, 0.5f);
                }

                var anchor = _investigateTarget.GetAnchor().transform;
                var forward = (_investigateTarget as MonoBehaviour).transform.position - transform.position;

                return (anchor.position, forward, 0.1f);
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => false;
        
        public IPointOfInterest InvestigatingTarget => _investigateTarget;
        
        public void Bind(ObstacleAvoidanceAgent context)
        {
            _avoidanceAgent = context;
        }
        
        private void Start()
        {
            _path = new NavMeshPath();
            _corner = new Vector3[8];
        }

        private void FixedUpdate()
        {
            if (_working)
            {
                return;
            }
            // A queued run keeps the target it was planned with, instead of a fresh search
            // replacing it.
            if (Agent.StoredActionQueue.Contains(this))
            {
                return;
            }
            
            
            // The second test catches a destroyed Unity object, which compares equal to null even
            // though the reference itself is not null.
            if (this._investigateTarget == null || (this._investigateTarget is UnityEngine.Object unityTarget && unityTarget == null))
            {
                // A search replaces the target, and the distance check waits for the next step.
                this._investigateTarget = this.SearchSurroundingPointOfInterest();
                return;
            }

            var partner = CharacterService.GetPartnerPlayer();
            if (partner == null)
            {
                return;
            }
            // With searchRadius 5, a partner 6.2 units from the anchor drops the target, and the
            // next step searches again.
            if ((partner.Position - this._investigateTarget.GetAnchor().transform.position).magnitude > searchRadius)
            {
                this._investigateTarget = null;
            }
        }

        private void OnDestroy()
        {
            // Stops any running bubble loop when this object is destroyed.
            if (_dialogueBubbleCancelTokenSource != null)
            {
                _dialogueBubbleCancelTokenSource.Cancel();
                _dialogueBubbleCancelTokenSource = null;
            }
        }

        public override bool IsUsable()
        {
            if (GameStateService.InBattle)
            {
                return false;
            }
            if (this._investigateTarget == null || (this._investigateTarget is UnityEngine.Object unityTarget && unityTarget == null))
            {
                return false;
            }
            if (enemySensor.InDanger)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            if (this._investigateTarget == null)
            {
                
                return false;
            }
            var player = CharacterService.GetCody();
            if (_investigateTarget.UseCommonAnimation)
            {
                animationPlayer.Play(default(CancellationToken),player);
            }
            _investigateTarget.PartnerInteractStart(default(CancellationToken));
            // The NavMesh agent stays off for the whole interaction; both PostPerform and OnFailed
            // must turn it back on.
            _avoidanceAgent.NativeAgent.enabled = false;
            _working = true;
            return true;
        }

        public override EActionStatus Perform()
        {
            // Danger during the interaction fails the action at once, even mid-animation.
            if (enemySensor.InDanger)
            {
                return EActionStatus.Failed;
            }
            if (_investigateTarget.UseCommonAnimation)
            {
                if (!animationPlayer.Playing)
                {
                    return EActionStatus.Success;
                }
            }
            else
            {
                if (_investigateTarget.CheckInteractFinish())
                {
                    return EActionStatus.Success;
                }
            }
            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            _investigateTarget.PartnerInteractFinish();
            // Only search points raise the found event and give one point of Search experience.
            if (_investigateTarget is SearchPointBehaviour searchPoint)
            {
                EventService.TriggerCodyFoundEvent(searchPoint.SearchPointType);
                CodyService.ChangeCodyExp(BasicAbilityType.Search, 1);
            }
            if (_dialogueBubbleCancelTokenSource != null)
            {
                _dialogueBubbleCancelTokenSource.Cancel();
                _dialogueBubbleCancelTokenSource = null;
            }

            Clear();
            _avoidanceAgent.NativeAgent.enabled = true;
            _working = false;
            return true;
        }

        public override void OnFailed()
        {
            _investigateTarget.PartnerInteractInterrupt();
            if (animationPlayer.Playing)
            {
                animationPlayer.Stop();
            }
            Clear();
            _avoidanceAgent.NativeAgent.enabled = true;
            _working = false;
        }

        private void Clear()
        {
            _investigateTarget = null;
        }

        /// <summary>
        /// Keeps the candidate with the highest priority whose NavMesh path is complete and shorter
        /// than searchRadius. Priority starts at -1, so targets of priority -1 or below never win,
        /// and a tie keeps the earlier hit. For example, with searchRadius 5, priority 5 at path
        /// length 6 loses to priority 2 at length 3.
        /// </summary>
        private IPointOfInterest SearchSurroundingPointOfInterest()
        {
            var count = Physics.OverlapSphereNonAlloc(transform.position, searchRadius, _tempCollider, GameConstants.ACTOR_LAYER_MASK);
            var priority = -1;
            IPointOfInterest bestTarget = null;
            for (var index = 0; index < count; index++)
            {
                if (!_tempCollider[index].TryGetComponent<IPointOfInterest>(out var target))
                {
                    continue;
                }

                var targetPriority = target.GetPriority();
                // Every candidate is rejected while the partner is not an ICody, so the search
                // then returns null.
                if (!(CharacterService.GetPartnerPlayer() is ICody))
                {
                    continue;
                }
                if (target is SearchPointBehaviour searchPoint && !CodyService.CheckCanDiscoverSearchPoint(searchPoint.SearchPointType))
                {
                    continue;
                }
                if (targetPriority > priority)
                {
                    // The path is only computed when the candidate would beat the current best,
                    // and only when the agent is enabled and on the NavMesh.
                    if (navMeshAgent.enabled && navMeshAgent.isOnNavMesh && navMeshAgent.CalculatePath(target.GetAnchor().transform.position, _path) && _path.status == NavMeshPathStatus.PathComplete)
                    {
                        var pathDistance = CalculatePathDistance(_path);
                        if (pathDistance < searchRadius)
                        {
                            priority = targetPriority;
                            bestTarget = target;
                        }
                    }
                }
            }

            return bestTarget;
        }

        /// <summary>
        /// Starts a bubble at once, then another each time more than dialogueBubbleInterval seconds
        /// of frame time pass. It yields between checks until the token is cancelled.
        /// </summary>
        private async Task DialogBubbleControl(CancellationToken token, SofaGameType gameType)
        {
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PartnerSearchPoint, GetWantPlayDialogueTerm(gameType));
            var timer = 0f;
            while (!token.IsCancellationRequested)
            {
                timer += Time.deltaTime;
                if (timer > dialogueBubbleInterval)
                {
                    timer = 0f;
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PartnerSearchPoint, GetWantPlayDialogueTerm(gameType));
                }
                await Task.Yield();
            }
        }

        private string GetWantPlayDialogueTerm(SofaGameType gameType)
        {
            // MagazineRead maps to Book and ChildrenOrgan to Organ; every other type gives an
            // empty string.
            var result = string.Empty;
            switch (gameType)
            {
                case SofaGameType.MagazineRead:
                    result = "Book";
                    break;
                case SofaGameType.ChildrenOrgan:
                    result = "Organ";
                    break;
                //没有可玩的沙发
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sums the straight segments between path corners; a path with fewer than two corners
        /// gives 0.
        /// </summary>
        private float CalculatePathDistance(NavMeshPath path)
        {
            var distance = 0f;
            var cornerCount = path.GetCornersNonAlloc(_corner);
            for (var index = 0; index < cornerCount - 1; index++)
            {
                var p0 = _corner[index];
                var p1 = _corner[index + 1];
                distance += Vector3.Distance(p0, p1);
            }

            return distance;
        }
    }
}
