/*
 * GOAP action that holds the partner while stunned. It is usable whenever the partner exists and
 * IsStun is set. It plays the stun effect in PrePerform, stays Running until IsStun clears, and
 * stops the effect on success or failure.
 */
using SGoap;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class StunAction : Action
    {
        [SerializeField] private ParticleSystem stunVFX;
        public override bool IsUsable()
        {
            var cody = CharacterService.GetPartnerPlayer();
            if (cody == null)
            {
                return false;
            }

            if (cody.IsStun)
            {
                return true;
            }

            return false;
        }

        public override bool PrePerform()
        {
            stunVFX.Play();

            return true;
        }
        
        public override EActionStatus Perform()
        {
            // The stun flag is read afresh each tick, so the action ends on the first tick after
            // the stun clears.
            if (CharacterService.GetPartnerPlayer().IsStun)
            {
                return EActionStatus.Running;
            }

            return EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            stunVFX.Stop();

            return true;
        }

        public override void OnFailed()
        {
            stunVFX.Stop();
        }
    }
}
