/*
 * Evaluates true exactly when the linked HelpStruggleFreeAction reports itself usable, without
 * reading the context.
 */
using Ludiq;
using SGoap;
using Undying;
using UnityEngine;

public class CrouchAbortEvaluator : UsableEvaluator
{
    [SerializeField] private HelpStruggleFreeAction helpStruggleFreeAction;
    public override bool Evaluate(IContext context)
    {
        if (helpStruggleFreeAction.IsUsable())
        {
            return true;
        }
        else
        {
            return false;
        }

    }
}
