/*
 * Sensor whose Update clears WantHoldHands when the character is at home or in low mood, and
 * otherwise leaves the value unchanged.
 */
namespace Undying
{
    public class WantHoldHandsSensor : AIBasicSensor
    {
        public bool WantHoldHands { get; private set; }
        public override bool Value => WantHoldHands;

        [UnityEngine.SerializeField] private LowAttributeSensor lowMoodSensor;
        [UnityEngine.SerializeField] private HomeSensor homeSensor;
        
        private void Update()
        {
            if (homeSensor.AtHome)
            {
                WantHoldHands = false;
                return;
            }

            if (lowMoodSensor.IsLowAttribute)
            {
                WantHoldHands = false;
            }
        }
    }
}
