/*
 * Adjusts the player's NavMeshAgent avoidance priority. When enabled, Cody gets 30 and Amy 40, and
 * any other member keeps its current value. When disabled, the priority returns to 50, Unity's
 * default.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public static class AvoidenceWeightTable
    {
        public static void EnableStateAvoidence(bool enable, AnlingMainCharacterController player)
        {
            NavMeshAgent _navMeshAgent = player.NavAgent;
            // A player without a NavMeshAgent is left untouched, whether enabling or disabling.
            if (_navMeshAgent == null)
            {
                return;
            }
            if (enable == true)
            {
                switch (player.GetMemberType())
                {
                    case MemberType.Cody:
                        //躲避优先级数字越大，躲避程度越高
                        _navMeshAgent.avoidancePriority = 30;
                        break;
                    case MemberType.Amy:
                        _navMeshAgent.avoidancePriority = 40;
                        break;


                }
            }
            else
            {
                _navMeshAgent.avoidancePriority = 50;
            }
        }
    }
}
