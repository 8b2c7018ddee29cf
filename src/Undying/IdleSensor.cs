/*
 * Reports true once the agent has stayed on IdleAction for more than idleTime seconds. Any other
 * action resets the count, and a missing agent or goal pauses it.
 */
using UnityEngine;

namespace Undying
{
    public class IdleSensor : AIBasicSensor
    {
        [SerializeField] private float idleTime = 9.375f;
        private float timer;
        public override bool Value => timer > idleTime;

        private void Update()
        {
            if (Agent == null)
            {
                return;
            }

            if (Agent.CurrentGoal == null)
            {
                return;
            }

            if (Agent.CurrentAction is IdleAction)
            {
                timer += Time.deltaTime;
            }
            else
            {
                timer = 0;
            }
        }
    }
}
