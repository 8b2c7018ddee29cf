using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using SF.Ext;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_PathPointAction : BHA_PlayAnima
    {
        public string _anim = null;

        STimer _timerForNext = new STimer();

        public override void OnStart()
        {
            // Stops both pathfinding and direct movement so that the character holds still at the
            // path point.
            user.Locomotion.StopPathFind();
            user.Locomotion.StopDirectXZ();
            PlayAnimaDirect(_anim);

            // The wait length comes from the user, so each character can set its own pause at path
            // points.
            _timerForNext.Restart(user._pathPointStopTime);
        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            if (_timerForNext.overTime)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }
}
