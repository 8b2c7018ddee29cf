/*
 * Offers a drainage option only while the target DrainageBehaviour reports Available; choosing it
 * just forwards to that target's OnInteracted.
 */
using System.Threading;
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    public class DrainageInteract : InteractOptionProvider
    {
        protected override string ButtonString => "FirstAction";
        public override string Description
        {
            get
            {
                return LanguageService.GetTranslation("InteractData_Drainage");
            }
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is DrainageBehaviour drainageBehaviour)
            {
                // An unavailable drainage point, or any other target, hides the option.
                if (drainageBehaviour.Available)
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is DrainageBehaviour drainageBehaviour)
            {
                drainageBehaviour.OnInteracted();
            }
        }
    }
}
