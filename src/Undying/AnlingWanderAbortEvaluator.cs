/*
 * Aborts Wander under the same conditions that abort Idle, except that wandering itself is not
 * checked. Evaluate returns true when forced hand-holding is on or the hunt, attack or execution
 * action is usable.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Wander动作条件变化的时候进行终止
    /// </summary>
    public class AnlingWanderAbortEvaluator : SGoap.UsableEvaluator
    {
        [SerializeField] private BoolVariable forceHoldHands;
        [SerializeField] private HuntAction huntAction;
        [SerializeField] private AnlingAttackAction anlingAttackAction;
        [SerializeField] private ExecutionAction executionAction;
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
            
            return false;
        }
    }
}
