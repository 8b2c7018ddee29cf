/*
 * Plays an animation, idle unless another is set, and succeeds after _waitTime has passed on its
 * own timer.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using SF;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_Resume : BHA_PlayAnima
    {
        STimer _timer = new STimer();
        public float _waitTime;

        public override void OnAwake()
        {
            if (string.IsNullOrEmpty(_animaName))
            {
                _animaName = "idle";
            }
        }


        public override void OnStart()
        {
            base.OnStart();

            _timer.Restart(_waitTime);
        }

        public override TaskStatus OnUpdate()
        {
            // The base result is discarded, so the animation reaching its end does not finish the
            // task; only the timer does.
            base.OnUpdate();

            if (_timer.OverTime())
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }
}
