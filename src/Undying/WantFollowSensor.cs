/*
 * Sensor that decides each frame whether the partner wants to follow the main player. Being too
 * far away, not being in low mood, or the forced hold-hands flag always sets WantFollow.
 * Otherwise, in low mood and close by, the wish can drop: at once when hands are not held, or
 * through a random roll paced by a cooldown while they are.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class WantFollowSensor : AIBasicSensor, IDataBind<IPartner>
    {
        public bool WantFollow { get; private set; }
        public override bool Value => WantFollow;

        [SerializeField] private LowAttributeSensor lowMoodSensor;
        [SerializeField] private AroundMainPlayerSensor farAroundMainPlayerSensor;
        [SerializeField] private HoldHandsController holdHandsController;
        [SerializeField] private BoolVariable forceHoldHands;
        [SerializeField] private float lowMoodCheckCooldownTime = 5f;
        [SerializeField] private float lowMoodStopHoldHandsRate = 1f;

        /// <summary>
        /// Starts at 0, so the first low-mood check while holding hands happens on the first frame
        /// that reaches it.
        /// </summary>
        private float lowMoodCheckCooldownTimer = 0f;
        
        
        private IPartner partner;

        public void Bind(IPartner context)
        {
            this.partner = context;
        }

        private void Update()
        {
            if (CheckShouldWantFollow())
            {
                WantFollow = true;
                return;
            }

            if (WantFollow && lowMoodSensor.IsLowAttribute)
            {
                if (holdHandsController.HoldHandsActive)
                {
                    // With a cooldown of 5 and a rate of 0.3, a partner in low mood holding hands
                    // has a 30% chance to stop following every 5 seconds. The default rate of 1
                    // stops it at the first check.
                    if (lowMoodCheckCooldownTimer > 0f)
                    {
                        lowMoodCheckCooldownTimer -= Time.deltaTime;
                    }
                    if (lowMoodCheckCooldownTimer <= 0f)
                    {
                        lowMoodCheckCooldownTimer = lowMoodCheckCooldownTime;
                        if (CheckIsLowMood())
                        {
                            var random = UnityEngine.Random.Range(0f, 1f);
                            Debug.Log($"尝试因心情不好而中断牵手,随机数:{random},几率:{lowMoodStopHoldHandsRate}");
                            if (random < lowMoodStopHoldHandsRate)
                            {
                                Debug.Log("心情不好停止牵手");
                                WantFollow = false;
                                return;
                            }
                        }
                    }
                }
                else if(!CheckForceHoldHands()) 
                {
                    WantFollow = false;
                }
            }
            
        }

        /// <summary>
        /// Clears the flag only until the next Update, which sets it again if any condition in
        /// CheckShouldWantFollow holds.
        /// </summary>
        public void StopFollow()
        {
            WantFollow = false;
        }

        private bool CheckIsLowMood()
        {
            return lowMoodSensor.IsLowAttribute;
        }

        private bool CheckShouldWantFollow()
        {
            if (farAroundMainPlayerSensor.TooFarFromMainPlayer)
            {
                return true;
            }
            
            if (!lowMoodSensor.IsLowAttribute)
            {
                return true;
            }
            
            if (CheckForceHoldHands())
            {
                return true;
            }
            
            return false;
        }
        private bool CheckForceHoldHands()
        {
            return forceHoldHands.Value;
        }
    }
}
