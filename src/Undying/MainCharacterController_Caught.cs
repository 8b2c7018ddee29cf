/*
 * Forwards each caught tick to the current catch context, doing nothing when not caught.
 */
namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        // 如果主角被抓住主角需要执行的逻辑
        private void CatchUpdate(float deltaTime)
        {
            CatchContext?.CatchUpdate(deltaTime);
        }
    }
}
