/*
 * Each frame compares Cody's attribute attributeId with the threshold and flags it as low only
 * when strictly below it; for example, with a threshold of 30, a value of 29.9 is low and 30 is
 * not. While Cody's actor is unbound, or Cody is missing, the last result is kept.
 */
using UnityEngine;
using UnityAtoms.BaseAtoms;
using Undying.Actor;

namespace Undying
{
    public class LowAttributeSensor : AIBasicSensor
    {
        [SerializeField] private string attributeId;
        [SerializeField] private FloatReference newThreshold;
        private IPartner partner;

        public bool IsLowAttribute { get; private set; }

        public override bool Value => IsLowAttribute;

        private void Update()
        {
            var codyPlayer = Service.CharacterService.GetCody();
            var actor = codyPlayer as IActorBehaviour;

            if (actor != null && !actor.Bound)
            {
                return;
            }

            if (codyPlayer != null)
            {
                var value = codyPlayer.GetAttributeValue(attributeId);
                IsLowAttribute = value < newThreshold.Value;
            }
        }
    }
}
