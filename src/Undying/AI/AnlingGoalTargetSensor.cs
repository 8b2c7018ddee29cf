/*
 * Goal target sensor that reports the agent's current goal target and keeps an obstacle avoidance
 * agent handed in through Bind.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.AI
{
    public class AnlingGoalTargetSensor : GoalTargetSensorBase, IDataBind<ObstacleAvoidanceAgent>
    {
        private ObstacleAvoidanceAgent avoidanceAgent;

        public void Bind(ObstacleAvoidanceAgent context)
        {
            avoidanceAgent = context;
        }

        protected override object GetGoalTarget()
        {
            return Agent.GetCurrentGoalTarget();
        }
    }
}
