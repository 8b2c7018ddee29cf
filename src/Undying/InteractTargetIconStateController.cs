/*
 * Shows or hides a FadeIcon for an interactable from sight callbacks. The icon is wanted when the
 * sight distance is below 1 and the target is available, or whenever the target reports progress
 * above 0. It is always hidden while Anling exists and is crazy. Only changes are forwarded to the
 * icon.
 */
using Undying.Interaction;
using UnityEngine;

namespace Undying
{
    public class InteractTargetIconStateController : MonoBehaviour
    {
        [SerializeField]
        private SightTarget sightTarget;
        
        [SerializeField]
        private GameObject interactTarget;

        [SerializeField]
        private FadeIcon fadeIcon;
        
        private IInteractTarget _interactTarget;

        private bool _active;

        private void Start()
        {
            if (interactTarget != null)
            {
                _interactTarget = interactTarget.GetComponent<IInteractTarget>();
            }
            
            // Pushes the initial false state, so the FadeIcon finishes hiding itself on its next
            // Update.
            UpdateActive(_active);
        }

        public void OnSightUpdate()
        {
            if (sightTarget == null)
            {
                return;
            }
            
            if (_interactTarget == null)
            {
                return;
            }

            var ace = false;
            if (_interactTarget is IProgressReader readResource)
            {
                // Any positive progress keeps the icon showing, even when the target is far away
                // or unavailable.
                if (readResource._Progress > 0)
                {
                    ace = true;
                }
            }
            
            // Distance is an integer, so 0 qualifies and 1 does not. The default of -1, before any
            // distance report, also qualifies.
            var active = (sightTarget.Distance < 1 && _interactTarget?.Available == true) || ace;

            if (Service.CharacterService.GetAnling() != null && Service.AnlingService.IsCrazy)
            {
                active = false;
            }
            
            if (_active != active)
            {
                UpdateActive(active);
            }
        }

        /// <summary>
        /// Leaving sight hides the icon even if progress is still running.
        /// </summary>
        public void OnSightExit()
        {
            UpdateActive(false);
        }

        private void UpdateActive(bool active)
        {
            _active = active;
            
            if (fadeIcon == null)
                return;
            
            fadeIcon.SetActive(active);
        }
    }
}
