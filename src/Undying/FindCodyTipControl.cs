/*
 * Shows tips while Cody is away, timed in fixed steps. Until Cody is found, it repeats
 * "CodyLeaveHome", and it marks Cody found with "CodyIsThere" once the tracked distance falls
 * between 0.7 and tipMaxDistance. After that it repeats "NeedCheckCody". When Cody is back, both
 * timers reset, so the next absence shows its first tip at once.
 */
using Undying.GameCharacter;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class FindCodyTipControl : MonoBehaviour
    {
        [SerializeField] private BoolVariable foundCody;
        [SerializeField] private FloatVariable distance;
        [SerializeField] private FloatConstant tipMaxDistance;

        private float codyLeaveTipCooldown;
        private float leaveCodyIsNearCooldown;

        private void FixedUpdate()
        {
            if (CheckCodyLeave())
            {
                if (!foundCody.Value)
                {
                    if (codyLeaveTipCooldown > 0f)
                    {
                        codyLeaveTipCooldown -= Time.fixedDeltaTime;
                    }
                    if (codyLeaveTipCooldown <= 0f)
                    {
                        UIService.ShowInform("CodyLeaveHome");
                        // Counts down by fixedDeltaTime and fires at zero or below: with 0.02 s
                        // steps the tip repeats every 1875 steps. It starts at 0, so the first tip
                        // is immediate.
                        codyLeaveTipCooldown = 37.5f;
                    }
                
                    if (distance.Value > 0.7f && distance.Value < tipMaxDistance.Value)
                    {
                        foundCody.Value = true;
                        UIService.ShowInform("CodyIsThere");
                    }
                }
                else
                {
                    if (leaveCodyIsNearCooldown > 0f)
                    {
                        leaveCodyIsNearCooldown -= Time.fixedDeltaTime;
                    }
                    if (leaveCodyIsNearCooldown <= 0f)
                    {
                        UIService.ShowInform("NeedCheckCody");
                        leaveCodyIsNearCooldown = 4f;
                    }
                }
            }
            else
            {
                codyLeaveTipCooldown = 0f;
                leaveCodyIsNearCooldown = 0f;
            }
        }

        private bool CheckCodyLeave()
        {
            return CodyService.HasLeave;
        }
    }
}
