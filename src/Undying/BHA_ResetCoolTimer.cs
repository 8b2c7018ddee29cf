/*
 * On each update, starts a cool-down of _time on the user's cool timer at _timerIndex, then
 * succeeds; a negative index skips the cool-down.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_ResetCoolTimer : BHA_Base
    {
        public float _time = 10;

        public int _timerIndex = 0;


        public override TaskStatus OnUpdate()
        {

            if (_timerIndex >= 0)
            {
                user.GetCoolTimer(_timerIndex).StartCoolDown(_time);
            }


            return TaskStatus.Success;
        }
    }
}
