/*
 * An eating action built on the animation base. It plays the configured animation, or idle when
 * none is set, and flags the parent Enemy's isRat while the task runs. It finishes with success
 * once the shared attack target is missing or beyond _eatRange. Otherwise the base update decides,
 * ending when the animation nears its end. The flag is cleared on both early exits and in OnEnd.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;

namespace Undying
{
    [TaskCategory("AI")]
    [TaskDescription("针对食物属性 进行消耗")]
    public class BHA_Eat : BHA_PlayAnima
    {
        public float _eatRange = 1.2f;
        public SharedTransform _attackTarget;

        public override void OnAwake()
        {
            if (string.IsNullOrEmpty(_animaName)) 
            {
                // The base OnStart plays _animaName only when it is non-empty, so the default
                // keeps an animation playing.
                _animaName = "idle";
            }    
            base.OnAwake();
        }

        public override void OnStart()
        {
            base.OnStart();

            user.transform.parent.GetComponent<Enemy>().isRat = true; // 用于判断老鼠运动中，不会被捡起
     
        }

        public override TaskStatus OnUpdate()
        {
            Transform target = _attackTarget.Value;

            if(target == null)
            {
                user.transform.parent.GetComponent<Enemy>().isRat = false;
                return TaskStatus.Success;
            }    
         
            if (SUtils.GetDistance(target, transform) > _eatRange)
            {
                user.transform.parent.GetComponent<Enemy>().isRat = false;
                return TaskStatus.Success;
            }

            return base.OnUpdate();
        }

        public override void OnEnd()
        {
            base.OnEnd();
            user.transform.parent.GetComponent<Enemy>().isRat = false;
        }
    }
}
