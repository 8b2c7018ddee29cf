/*
 * Wraps the whole hiding sequence at the command level. On entry, the hide point registers the
 * partner, the partner is told about the hide point, the hit box is hidden and the enter event is
 * raised. Exit reverses each step and clears the hide point, so Setup must be called again before
 * the next entry.
 */
using Undying.Actor;
using Undying.GameSystem;
using Undying.HFSM;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class HideCommandState : StateMachineStateBehaviour
    {
        [SerializeField]
        private CodyPartnerController cody;

        [SerializeField]
        private GameObject hitBox;

        [SerializeField]
        private GameObjectEvent enterHidePointEvent;

        [SerializeField]
        private VoidEvent exitHidePointEvent;

        private HidePointBehaviour _hidePoint;

        /// <summary>
        /// Required before each entry; OnStateEnter dereferences the stored hide point.
        /// </summary>
        public void Setup(HidePointBehaviour hidePoint)
        {
            _hidePoint = hidePoint;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            _hidePoint.PlayerEnter(cody);
            cody.OnEnterHidePoint(_hidePoint.gameObject);
            // Turning the hit box off while hidden prevents hits from registering on the hiding
            // character.
            hitBox.gameObject.SetActive(false);
            enterHidePointEvent.Raise(_hidePoint.gameObject);
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            _hidePoint.PlayerExit();
            // Cleared after PlayerExit, so a second exit without a new Setup would fail.
            _hidePoint = null;
            cody.OnExitHidePoint();
            hitBox.gameObject.SetActive(true);
            exitHidePointEvent.Raise();
        }
    }
}
