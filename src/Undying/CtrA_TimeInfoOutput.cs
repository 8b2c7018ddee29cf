/*
 * Copies the game clock from the time service into four shared floats (total seconds, hour, minute
 * and day), then succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Control")]
    [TaskDescription("导出当前的时间")]
    public class CtrA_TimeInfoOutput : BehaviorDesigner.Runtime.Tasks.Action
	{
		public SharedFloat _outputTotalSecond;
		public SharedFloat _outputHour;
		public SharedFloat _outputMinute;
		public SharedFloat _outputTotalDay;

        public override TaskStatus OnUpdate()
        {
            // Each value is cast to float, which holds whole numbers exactly only up to
            // 16,777,216.
            _outputTotalSecond.Value = (float)TimeService.GetGameTotalSeconds();
            _outputHour.Value = (float)TimeService.GetCurrentHour();
            _outputMinute.Value = (float)TimeService.GetCurrentMinutes();
            _outputTotalDay.Value = (float)TimeService.GetCurrentDay();

            return TaskStatus.Success;
        }
    }
}
