/*
 * Decides when the user gives up on its shared target. When FindTarget first returns null, the
 * timer restarts with _lostingTime. If a target is found again before it expires, the countdown is
 * dropped; once it expires, the shared target is cleared and the task succeeds. While the target
 * is held or the timer runs, the task returns Failure.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SF;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHC_TargetLost : BHC_Base
    {
        public SharedTransform _targetTrans;
        //丢失目标后记忆时间
        public float _lostingTime = 12f;

        private STimer _timer = new STimer();

        private bool _isLosting = false;//是否丢失
        private bool _lost = false;

        public override void OnEnd()
        {
            // Clearing _lost lets the next run check the target again; _isLosting and the timer
            // keep their state.
            _lost = false;
        }

        public override TaskStatus OnUpdate()
        {
            Transform target = _targetTrans.Value;
            if (target == null)
            {
                // A target that is already empty counts as lost.
                return TaskStatus.Success;
            }

            //已经丢失目标跳过一切
            if (_lost)
            {
                return TaskStatus.Success;
            }

            if (!_isLosting)//最初策划需求是没有找到目标进入待机一段时间后丢失目标
            {
                if (user.FindTarget() == null)
                {
                    _isLosting = true;
                    _timer.Restart(_lostingTime);
                }
            }
            else
            {
                // The expiry check comes before the search, so once the time is over the target is
                // dropped even if FindTarget would now return one.
                if (_timer.OverTime())
                {
                    //丢失目标
                    _targetTrans.Value = null;
                    _lost = true;
                    _isLosting = false;
                    return TaskStatus.Success;
                }

                //变成有目标了
                if (user.FindTarget() != null)
                {
                    _isLosting = false;
                }
            }

            return TaskStatus.Failure;
        }
    }

}
