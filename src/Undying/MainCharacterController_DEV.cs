/*
 * Debugging helpers that print the state machine's states and run the lock-on choice from the
 * current position, which steps past an existing lock exactly as the switch button does.
 */
using UnityEngine;

namespace Undying
{
    // Dev
    public abstract partial class MainCharacterController<T>
    {
        /// <summary>
        /// 打印状态机里的状态
        /// </summary>
        private void PrintStates()
        {
            _stateMachine.PrintStates();
        }

        /// <summary>
        /// 测试挑选敌人的逻辑
        /// </summary>
        /// <returns></returns>
        private IAimTarget TestCalculateLockOnTarget()
        {
            return CalculateLockOnTargetByDistance(transform.position);
        }
    }
}
