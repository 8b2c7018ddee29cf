/*
 * Command telling a partner to gather from an IGatherableObject. Its target GameObject comes from
 * the gatherable itself when that is a MonoBehaviour, and is null otherwise. Accepting the command
 * makes a Cody owner re-plan at once. Aborting reports failure back to the gatherable.
 */
using UnityEngine;
using Undying.Actor;

namespace Undying
{
    public class GatherCommand : CharacterCommandBase
    {
        public IGatherableObject GatherTarget;
        
        public GatherCommand(IPartner owner, GameObject targetGameObject, IGatherableObject gatherableObject) : base(owner, targetGameObject)
        {
            GatherTarget = gatherableObject;
        }
        
        /// <summary>
        /// Ignores the GameObject passed to the constructor and reads the live gatherable instead.
        /// </summary>
        public override GameObject TargetGameObject
        {
            get
            {
                if (GatherTarget == null)
                {
                    return null;
                }

                if (GatherTarget is MonoBehaviour behaviour)
                {
                    return behaviour.gameObject;
                }

                return null;
            }
        }
        
        protected override void BeforeAccept()
        {
            var codyPartner = Owner as CodyPartnerController;
            if (codyPartner != null)
            {
                codyPartner.ForceRePlan();
            }
        }

        protected override void OnAbort()
        {
            // Reports the abort to the gather target through WorkerGatherFail.
            GatherTarget.WorkerGatherFail();
        }
    }
}
