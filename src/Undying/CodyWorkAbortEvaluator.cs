/*
 * GOAP evaluator that returns true when the forced hand-holding variable is set, the partner
 * player is dead, or CodyService reports pressure overload, and false otherwise. The checks run in
 * that order, and the first true one ends the evaluation.
 */
namespace Undying
{
    using global::UnityAtoms.BaseAtoms;
    using SF;
    using Undying.GameCharacter;
    using Undying.Service;
    using UnityEngine;

    public class CodyWorkAbortEvaluator : SGoap.UsableEvaluator
    {
        [SerializeField]
        private BoolReference forceHoldHandsVariable;
        public override bool Evaluate(SGoap.IContext context)
        {
            var cody = CharacterService.GetPartnerPlayer();
            if (this.forceHoldHandsVariable.Value)
            {
                return true;
            }
            if (cody.Dead)
            {
                return true;
            }
            if (CodyService.PressureOverload)
            {
                return true;
            }
            return false;
        }
    }
}
