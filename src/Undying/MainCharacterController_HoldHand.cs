/*
 * Decides whether the character can take part in interactions at all: it cannot while a command is
 * running, or while not in the Normal state inside the normal state machine.
 */
namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        #region 牵手 holding
        /// <summary>
        /// 判断是否有交互能力 如果没有将不考虑是否交互
        /// </summary>
        /// <returns></returns>
        public virtual bool HasInteractAbility()
        {
            if (HasCommand())
            {
                return false;
            }
            if (_stateMachine.ActiveState != normalStateMachine || normalStateMachine.ActiveState.name != "Normal")
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
