/*
 * Evaluate returns true exactly when the serialized helpStruggleFreeAction reports itself usable,
 * and ignores the context. The field is read without a null check.
 */
using Undying;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    using SGoap;

    public class HideBehindAnlingAbortEvaluator : UsableEvaluator
    {
        [SerializeField] private HelpStruggleFreeAction helpStruggleFreeAction;

        public override bool Evaluate(IContext context)
        {
            // 气泡发现小恶魔挣扎时，开始协助挣脱
            if (helpStruggleFreeAction.IsUsable())
            {
                return true;
            }


            return false;
        }
    }
}
