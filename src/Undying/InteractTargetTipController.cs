/*
 * Shows or hides a tip object from sight callbacks. The tip is wanted only when the sight distance
 * is above 0 and the target is available, and never while Anling exists and is crazy.
 */
using Undying.Interaction;
using UnityEngine;

namespace Undying
{
    public class InteractTargetTipController : MonoBehaviour
    {
        [SerializeField]
        private GameObject interactTarget;

        [SerializeField]
        private GameObject interactTip;

        [SerializeField]
        private SightTarget sightTarget;
        
        private IInteractTarget _interactTarget;
        
        private bool _active = true;
        
        private void Start()
        {
            if (interactTarget != null)
            {
                _interactTarget = interactTarget.GetComponent<IInteractTarget>();
            }

            // Assuming the tip starts visible means the first update with a false result hides it.
            _active = true;
        }
        
        public void OnSightUpdate()
        {
            // Unlike the icon controller, this needs a distance above 0. A distance of 0 or the
            // default -1 hides the tip.
            var active = sightTarget.Distance > 0 && _interactTarget?.Available == true;
            
            if (Service.CharacterService.GetAnling() != null && Service.AnlingService.IsCrazy)
            {
                active = false;
            }
            
            if (_active != active)
            {
                UpdateActive(active);
            }
        }

        public void OnSightExit()
        {
            UpdateActive(false);
        }

        private void UpdateActive(bool active)
        {
            _active = active;
            
            // interactTip must be assigned, since it is toggled without a null check.
            interactTip.SetActive(active);
        }
    }
}
