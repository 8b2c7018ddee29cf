/*
 * Offers a "let's go" option on touch doors when a partner exists, neither character is sick, and
 * the shared Anling–Cody distance exceeds partnerDistance. Choosing it fires a Bolt custom event
 * on the door.
 */
using System.Threading;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Undying.Actor;
using Undying.Service;
using Bolt;
using Cinemachine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Undying.GameCharacter;

namespace Undying.Interaction
{
    public class GoInteract : InteractOptionProvider
    {
        [SerializeField] 
        private FloatVariable anlingCodyDistance;

        [SerializeField]
        private float partnerDistance = 5.0f;
        
        protected override string ButtonString => "FirstAction";

        public override string Description => LanguageService.GetTranslation("Interact_Title_Letsgo");
        
        /// <summary>
        /// Holds the focus seen at the last door check. Update clears it when focus moves, so the
        /// next CheckInteract does a full check.
        /// </summary>
        private IInteractTarget lastFocus = null;
        private bool lastRes = false;
        
        private void Update()
        {
            if (InteractSystem.Instance.CurrentFocus != lastFocus)
            {
                lastFocus = null;
            }
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Example: a distance of 3 with partnerDistance 5 is too close, so the option is
            // refused.
            bool isValidDistance = anlingCodyDistance.Value > partnerDistance;
            // While focus is unchanged and the distance is too small, the door is not offered,
            // without rechecking partner or sickness.
            if (InteractSystem.Instance.CurrentFocus == lastFocus && !isValidDistance)
            {
                return false;
            }

            if (interactTarget is TouchDoorBehaviour)
            {
                lastFocus = InteractSystem.Instance.CurrentFocus;
                bool valid = Service.CharacterService.PartnerExist && !CodyService.IsSickness && !AnlingService.IsSickness;
                lastRes = valid && isValidDistance;
                return lastRes;
            }
            return false;
        }
        
        
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is TouchDoorBehaviour doorBehaviour)
            {
                // The door's own Bolt graph handles "GoInteract"; this class does nothing more.
                CustomEvent.Trigger(doorBehaviour.gameObject, "GoInteract");
            }
        }
        
    }
}
