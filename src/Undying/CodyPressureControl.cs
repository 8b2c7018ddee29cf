/*
 * Lowers Cody's pressure while at home, and adds pressure when Cody strays too far from the main
 * player. On each physics step it counts down a one-second cooldown. Once the cooldown has run out
 * and the level service reports being at home, it takes 100 off Cody's pressure and restarts the
 * cooldown. TryAddTooFarPressure is a separate entry point that returns whether it added the
 * configured amount.
 */
using UnityEngine;
using UnityEngine.Scripting;
using UnityAtoms.BaseAtoms;
using Undying.GameCharacter;

namespace Undying
{
    public class CodyPressureControl : MonoBehaviour
    {
        [SerializeField]
        CodyPartnerController cody = null;
        [SerializeField]
        FloatConstant tooFarPressureIncreasePerMinute = null;
        float cooldownTimer = 0.0f;
        void Start()
        {
            
        }

        void FixedUpdate()
        {
            if(cooldownTimer > 0.0f)
            {
                cooldownTimer -= Time.fixedDeltaTime;
            }

            if(cooldownTimer <= 0.0f)
            {
                if(Service.LevelService.CheckInHome())
                {
                    CodyService.ChangeCodyPressure(-100.0f);
                    // With a fixedDeltaTime of 0.02, the home reduction repeats about every 50
                    // physics steps.
                    cooldownTimer = 1.0f;
                }
            }
        }

        [Preserve]
        public bool TryAddTooFarPressure()
        {
            var player = Service.CharacterService.GetMainPlayer();
            if (player == null)
                return false;
            // If cody does not implement ICarrierUser, the cast yields null and the check counts
            // as not riding.
            if ((cody as ICarrierUser)?.IsRideOnCarrier ?? false)
                return false;
            if (Vector3.Distance(cody.Position, player.Position) > 20.0f)
            {
                // Adds the constant once per successful call, so the rate depends on how often
                // callers invoke this.
                cody.AddAttributeValue("Pressure", tooFarPressureIncreasePerMinute.Value, AttributeChangeType.Permanent);
                return true;
            }
            return false;
        }
    }
}
