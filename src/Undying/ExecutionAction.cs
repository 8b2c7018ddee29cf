/*
 * A GOAP action in which Anling executes the target held by the agent's "Execution" goal instance.
 * IsUsable and PrePerform both require that target to pass CheckTargetCanBeExecuted. PrePerform
 * records the target and plays the animation on Anling, and Perform runs until the animation ends.
 * OnAnimationHit deals the damage, and PostPerform clears both the recorded target and the goal's
 * target.
 */
using System.Runtime.CompilerServices;
using SGoap;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class ExecutionAction : SGoap.Action, IPerformingAction, IDataBind<CharacterAIAgent>
    {
        private CharacterAIAgent _aiAgent;
        [SerializeField] private float findRadius = 5;
        [SerializeField] private AnimationPlayer animationPlayer;
        /// <summary>
        /// The anchor is the execution target's position, facing from this transform toward it,
        /// with a range of 1. Without a target it falls back to this transform with a range of 0.5.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                if (_aiAgent.GetGoalInstance("Execution") is ExecutionGoal executionGoal)
                {
                    var goalTarget = executionGoal.ExecutionTarget;
                    if (goalTarget != null)
                    {
                        var position = goalTarget.transform.position;
                        return (position, position - transform.position, 1);
                    }
                }

                var t = transform;
                return (t.position, t.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => true;

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }

        /// <summary>
        /// Exposes findRadius to other code.
        /// </summary>
        public float FindRadius => findRadius;

        public override bool IsUsable()
        {
            // Without an "Execution" goal instance, the action is never usable.
            if (_aiAgent.GetGoalInstance("Execution") is ExecutionGoal executionGoal)
            {
                var goalTarget = executionGoal.ExecutionTarget;
                if (!CheckTargetCanBeExecuted(goalTarget))
                {
                    return false;
                }
                return base.IsUsable();
            }
            return false;
        }

        public override bool PrePerform()
        {
            if (_aiAgent.GetGoalInstance("Execution") is ExecutionGoal executionGoal)
            {
                var goalTarget = executionGoal.ExecutionTarget;
                if (!CheckTargetCanBeExecuted(goalTarget))
                {
                    return false;
                }
                // The target is recorded here so the hit lands on the target chosen at the start,
                // even if the goal's target changes during the animation.
                _executedTarget = goalTarget;
                var anling = CharacterService.GetAnling();
                animationPlayer.Play(default, anling);
                return true;
            }
            return false;
        }

        public override EActionStatus Perform()
        {
            return animationPlayer.Playing ? EActionStatus.Running : EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            if (_aiAgent.GetGoalInstance("Execution") is ExecutionGoal executionGoal)
            {
                // The goal's target is cleared so the same target is not picked again right after
                // a successful execution.
                executionGoal.ExecutionTarget = null;
            }

            _executedTarget = null;
            return true;
        }

        public override void OnFailed()
        {
            base.OnFailed();
        }

        private void OnHitSomething(GameObject beHitObj, Vector3 hitPos)
        {
            if (beHitObj.TryGetComponent(out IAttackTarget attackTarget))
            {
                if (attackTarget.AttackTargetType == AttackTargetType.Enemy)
                {
                    ICharacter anling = CharacterService.GetAnling();
                    DamageService.CauseDamage(attackTarget, anling, 100, hitPos);
                    Debug.Log($"Anling处决敌人");
                }
            }
        }

        private bool CheckTargetCanBeExecuted(GameObject goalTarget)
        {
            if (goalTarget == null) return false;

            return false;
        }

        private GameObject _executedTarget;
        /// <summary>
        /// Deals a flat 100 damage at the target's head. If the recorded target has been destroyed
        /// or has no IAttackTarget component, nothing happens.
        /// </summary>
        public void OnAnimationHit()
        {
            if (_executedTarget != null && _executedTarget.TryGetComponent(out IAttackTarget attackTarget))
            {
                ICharacter anling = CharacterService.GetAnling();
                DamageService.CauseDamage(attackTarget, anling, 100, attackTarget.HeadTransform.position);
                Debug.Log($"Anling处决敌人");
            }
        }
    }
}
