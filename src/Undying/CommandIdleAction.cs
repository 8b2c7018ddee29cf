/*
 * Implements a GOAP action for command mode, usable only while a partner player exists and is in
 * command mode. Its anchor tracks the partner's command destination with continuous re-targeting.
 * Perform reports Running while within 0.5 units of that destination horizontally, and Success
 * once farther.
 */
using SGoap;
using UnityEngine;
using Undying;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 指令待机
    /// </summary>
    public class CommandIdleAction : AIBasicAction,IDataBind<ObstacleAvoidanceAgent>, IPerformingAction
    {
        public (Vector3, Vector3,float) ActionAnchor
        {
            get
            {
                var cody = CharacterService.GetPartnerPlayer();
                return (cody.CommandDestination, cody.GetTransform().forward,ArriveDistance);
            }
        }

        public float MoveSpeed => CharacterService.GetPartnerPlayer().CommandMoveSpeed;

        public bool SetDestinationContinuously => true;

        /// <summary>
        /// 目标传感器
        /// </summary>
        [SerializeField]
        private GoalTargetSensorBase goalTargetSensor;

        private ObstacleAvoidanceAgent _avoidanceAgent;


        public void Bind(ObstacleAvoidanceAgent context)
        {
            // Receives the avoidance agent through IDataBind.
            _avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            var cody = CharacterService.GetPartnerPlayer();

            if (cody == null)
            {
                return false;
            }

            if (!cody.CommandMode)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override EActionStatus Perform()
        {
            if (CheckAroundDestination())
            {
                return EActionStatus.Running;
            }
            else
            {
                return EActionStatus.Success;
            }
        }

        /// <summary>
        /// 检测自己的位置是否靠近指定destination附近0.5f米
        /// </summary>
        /// <returns></returns>
        private bool CheckAroundDestination()
        {
            Vector3 destination = ActionAnchor.Item1;
            Vector3 selfPosition = transform.position;
            // Height is ignored by copying the destination's y; for example, self (3,0,4) against
            // destination (3,2,4.3) gives a distance of 0.3, which counts as near.
            selfPosition.y = destination.y;
            return Vector3.Distance(destination,selfPosition) < 0.5f;
        }
    }
}
