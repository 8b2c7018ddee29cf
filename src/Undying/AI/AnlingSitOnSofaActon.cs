/*
 * AI action in which the partner sits on a nearby sofa. Each physics step, FixedUpdate searches
 * the actor layer for a sofa and may roll to allow sitting. IsUsable also requires the sofa to
 * have been played fewer than two times and not interacted with today. PrePerform starts the sit
 * animation and marks the sofa busy, Perform succeeds when the animation stops, and PostPerform or
 * OnFailed release the sofa and clear the target.
 */
using System;
using System.Diagnostics;
using Cinemachine;
using Undying.Constants;
using Undying.Service;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying.AI
{
    public class AnlingSitOnSofaActon: AIBasicAction, IPerformingAction
    {
        [SerializeField] private AnimationPlayer sitAnimationPlayer;
        /// <summary>
        /// Radius of the sphere searched for a sofa; only the first 16 overlapping colliders are
        /// examined.
        /// </summary>
        [SerializeField] private float searchRadius = 3f;
        /// <summary>
        /// Bypasses the random roll, both in FixedUpdate and in IsUsable.
        /// </summary>
        [SerializeField] private bool forceCanSit = false;

        private Stopwatch _sitReCalculateCooldown;

        private Collider[] _overlapResults = new Collider[16];

        private bool _canSit;

        private Actors.SofaBehaviour _sofaTarget;

        /// <summary>
        /// Falls back to this object's own pose, with an error log, when no sofa is held.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                if (_sofaTarget == null)
                {
                    UnityEngine.Debug.LogError("SofaTarget为空");
                    var selfTransform = transform;
                    return (selfTransform.position, selfTransform.forward, 0.001f);
                }
                var actionAnchor = _sofaTarget.GetAnchor().transform;
                return (actionAnchor.position, actionAnchor.forward, 0.001f);
            }
        }

        public float MoveSpeed => 3;
        public bool SetDestinationContinuously => false;

        private void Awake()
        {
            _overlapResults = new Collider[16];
            _sitReCalculateCooldown = new Stopwatch();
        }

        private void FixedUpdate()
        {
            // Once a sofa is held and sitting is allowed, the search stops until PostPerform or OnFailed clears it.
            if (_sofaTarget != null && (_canSit || forceCanSit))
            {
                return;
            }
            
            var find = FindSofa();

            if (find)
            {
                // Rolls only while sitting isn't allowed yet, and only when the cooldown isn't
                // running or its Elapsed.Seconds is over 5. Each roll passes with a chance of one
                // half.
                if (!_canSit)
                {
                    if (!_sitReCalculateCooldown.IsRunning || _sitReCalculateCooldown.Elapsed.Seconds > 5f)
                    {
                        if(Random.Range(0f,1f) < 0.5f)
                            SetCanSit();
                    }
                }
            }
            else
            {
                // Losing the sofa stops the cooldown, so the next sofa found gets a roll right
                // away.
                if (_sitReCalculateCooldown.IsRunning)
                    _sitReCalculateCooldown.Stop();
            }
        }

        private void SetCanSit()
        {
            _canSit = true;
            _sitReCalculateCooldown.Restart();
        }

        public override bool IsUsable()
        {
            if (_sofaTarget == null)
            {
                return false;
            }

            if (!forceCanSit && !_canSit)
            {
                return false;
            }

            if (_sofaTarget.HasPlayedCount >= 2)
            {
                return false;
            }
            
            if (_sofaTarget.InteractedToday)
            {
                return false;
            }
            
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            // Only a zombie partner has its NavAgent turned off; PostPerform and OnFailed turn it
            // back on the same way.
            if (partner is AnlingZombiePartnerController zombiePartner)
            {
                zombiePartner.NavAgent.enabled = false;
            }

            //播放动画
            sitAnimationPlayer.Play(default, partner);

            // PartnerWaitOnSofa stays true until PostPerform or OnFailed clears it.
            _sofaTarget.PartnerInteractStart(default);
            _sofaTarget.PartnerWaitOnSofa = true;
            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            if (!sitAnimationPlayer.Playing)
            {
                return SGoap.EActionStatus.Success;
            }

            return SGoap.EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            sitAnimationPlayer.Stop();
            // A completed sit reports PartnerInteractFinish, while OnFailed reports
            // PartnerInteractInterrupt instead.
            _sofaTarget.PartnerInteractFinish();
            _sofaTarget.PartnerWaitOnSofa = false;
            
            // Clearing the target lets FixedUpdate resume its search on the next step.
            _sofaTarget = null;
            
            if (CharacterService.GetPartnerPlayer() is AnlingZombiePartnerController zombiePartner)
            {
                zombiePartner.NavAgent.enabled = true;
            }
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            sitAnimationPlayer.Stop();
            _sofaTarget.PartnerInteractInterrupt();
            _sofaTarget.PartnerWaitOnSofa = false;
            
            _sofaTarget = null;
            
            if (CharacterService.GetPartnerPlayer() is AnlingZombiePartnerController zombiePartner)
            {
                zombiePartner.NavAgent.enabled = true;
            }
        }
        
        private bool FindSofa()
        {
            var radius = searchRadius;
            var count = Physics.OverlapSphereNonAlloc(transform.position, radius, _overlapResults, GameConstants.ACTOR_LAYER_MASK);
            
            // Each failed TryGetComponent writes null to the out variable, so when no sofa is
            // found the target ends up null.
            _sofaTarget = null;
            for (int i = 0; i < count; i++)
            {
                // The first collider carrying a SofaBehaviour wins, in the order the overlap
                // returned them.
                if (_overlapResults[i].TryGetComponent(out _sofaTarget))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
