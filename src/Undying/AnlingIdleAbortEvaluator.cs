/*
 * Tells the planner to abort Idle when forced hand-holding is on or when the hunt, attack,
 * execution or wander action becomes usable. The checks short-circuit in that order.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Idle动作条件变化的时候进行终止
    /// </summary>
    public class AnlingIdleAbortEvaluator : SGoap.UsableEvaluator
    {
        [SerializeField] private BoolVariable forceHoldHands;
        [SerializeField] private HuntAction huntAction;
        [SerializeField] private AnlingAttackAction anlingAttackAction;
        [SerializeField] private ExecutionAction executionAction;
        [SerializeField] private WanderAction wanderAction;
        public override bool Evaluate(SGoap.IContext context)
        {
            if (forceHoldHands.Value)
            {
                return true;
            }
            
            if (huntAction.IsUsable())
            {
                return true;
            }

            if (anlingAttackAction.IsUsable() || executionAction.IsUsable())
            {
                return true;
            }
            
            // Wander counts only when its own GameObject is set active (activeSelf), so turning
            // that object off keeps Idle from being interrupted by wandering.
            if (wanderAction.gameObject.activeSelf && wanderAction.IsUsable())
            {
                return true;
            }
            return false;
        }
    }
}
