/*
 * GOAP action in which the Anling attacks the target of the current ProtectGoal. IsUsable admits
 * it only when the Anling is not mad, Cody is not appeasing, the target has a complete nav path
 * and the cooldown has passed. PrePerform plays the attack animation and subscribes to the hitbox,
 * Perform runs until the animation stops, and PostPerform or OnFailed restarts the cooldown. Hits
 * between PrePerform and PostPerform damage each target at most once per attack.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using SGoap;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using Debug = UnityEngine.Debug;

namespace Undying
{
    public class ProtectAttackAction : Action, IPerformingAction, IDataBind<CharacterAIAgent>
    {
        [SerializeField] private float normalCoolDownTime = 3;
        [SerializeField] private AnimationPlayer animationPlayer;
        [SerializeField] private AnlingHitBox hitBox;
        [SerializeField] private FloatReference damage;
        [SerializeField] private NavMeshAgent navMeshAgent;
        private NavMeshPath _path;

        /// <summary>
        /// Targets already damaged in the current attack; cleared in PrePerform.
        /// </summary>
        private HashSet<IAttackTarget> _beHitTargetCache;
        /// <summary>
        /// Not running until the first attack ends, so the first attack has no cooldown.
        /// </summary>
        private Stopwatch _attackCooldown;
        
        private CharacterAIAgent _aiAgent;

        /// <summary>
        /// Heads for the target, with forward as the unnormalized vector from this object to it.
        /// When no target is reachable, it logs an error and falls back to this object's own
        /// position and facing.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                var attackTarget = GetProtectAttackTarget();
                if (attackTarget != null)
                {
                    var targetPos = attackTarget.transform.position;
                    var rotation = targetPos - transform.position;
                    return (targetPos, rotation, 1f);
                }
                
                Debug.LogError("无法到达攻击目标");
                var trans = transform;
                return (trans.position, trans.forward, 1f);
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => true;

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }

        private void Awake()
        {
            _beHitTargetCache = new HashSet<IAttackTarget>();
            _attackCooldown = new Stopwatch();
            _path = new NavMeshPath();
        }

        public override bool IsUsable()
        {
            var player = CharacterService.GetAnling();
            if(player is not IAnling anling)
            {
                return false;
            }
            if (anling.IsMad)
            {
                return false;
            }
            
            var cody = CharacterService.GetCody();
            if(cody is ICody codyC && codyC.Appeasing)
            {
                return false;
            }
            
            if (GetProtectAttackTarget() == null)
            {
                return false;
            }
            var coolDown = normalCoolDownTime;
            if (_attackCooldown.IsRunning)
            {
                // With the default 3 s, an elapsed time of 2.4 s still blocks the action.
                if(_attackCooldown.Elapsed.TotalSeconds < coolDown)
                {
                    return false;
                }
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var player = CharacterService.GetAnling();
            animationPlayer.Play(CancellationToken.None, player);
            hitBox.OnHitSomething += OnHitSomething;
            _beHitTargetCache.Clear();
            return true;
        }

        public override EActionStatus Perform()
        {
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            _attackCooldown.Restart();
            // Unsubscribing keeps hits outside an attack from dealing damage.
            hitBox.OnHitSomething -= OnHitSomething;
            return true;
        }
        
        public override void OnFailed()
        {
            _attackCooldown.Restart();
            animationPlayer.Stop();
            base.OnFailed();
        }

        private void OnHitSomething(GameObject beHitObj, Vector3 hitPos)
        {
            if (beHitObj.TryGetComponent(out IAttackTarget attackTarget))
            {
                // A hitbox that touches the same target over several frames damages it only once.
                if (_beHitTargetCache.Contains(attackTarget))
                {
                    return;
                }
                var player = CharacterService.GetAnling();
                if (attackTarget.AttackTargetType == AttackTargetType.Enemy)
                {
                    _beHitTargetCache.Add(attackTarget);
                    DamageService.CauseDamage(attackTarget, player, damage, hitPos, false);
                    Debug.Log("Anling攻击僵尸造成伤害");
                }
                else if(attackTarget.AttackTargetType == AttackTargetType.Human)
                {
                    // Humans take damage only while the Anling is mad; enemies always do.
                    if (player is IAnling { IsMad: true })
                    {
                        _beHitTargetCache.Add(attackTarget);
                        DamageService.CauseDamage(attackTarget, player, damage, hitPos, false);
                        Debug.Log("Anling攻击人类造成伤害");
                    }
                }
            }
        }

        private GameObject GetProtectAttackTarget()
        {
            // Requires Bind to have supplied the agent.
            if (_aiAgent.CurrentGoalInstance is ProtectGoal protectGoal)
            {
                var target = protectGoal.AttackTarget;
                var targetPos = target.Position;
                // Recomputed on each call into the shared _path; a partial or invalid path counts
                // as no target.
                if (navMeshAgent.CalculatePath(targetPos, _path) && _path.status == NavMeshPathStatus.PathComplete)
                {
                    return target.Entity;
                }
            }
            return null;
        }
    }
}
