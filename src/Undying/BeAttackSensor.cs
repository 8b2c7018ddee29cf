/*
 * Turns a damage event into a short-lived true reading. Each time beAttackEvent fires while the
 * partner is alive and not attacking, Value stays true for duration seconds, counted down in
 * Update.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class BeAttackSensor : AIBasicSensor
    {
        [SerializeField] private VoidEvent beAttackEvent;
        [SerializeField] private float duration = 1f;

        private float timer;

        public override bool Value => timer > 0;

        private void Start()
        {
            beAttackEvent.Register(OnAttack);
        }

        private void OnDestroy()
        {
            beAttackEvent.Unregister(OnAttack);
        }

        private void Update()
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
        }

        private void OnAttack()
        {
            var partner = Service.CharacterService.GetPartnerPlayer();
            if (partner.Dead)
            {
                return;
            }
            if (partner.IsAttacking())
            {
                return;
            }
            // A new hit restarts the window rather than extending it: with duration 1 and 0.3 s
            // left, the timer goes back to 1.
            timer = duration;
        }
    }
}
