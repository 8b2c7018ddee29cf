using Cysharp.Threading.Tasks;

namespace Undying
{
    /// <summary>
    /// Awaits on game time.
    /// </summary>
    public static class GameTask
    {
        /// <summary>
        /// Waits until game time has moved on and gives the game ticks (seconds) that passed.
        /// </summary>
        public static async UniTask<uint> GameTimeTicks()
        {
            ulong start = GameTimeLoopHelper.TotalTicks;
            while (GameTimeLoopHelper.TotalTicks == start)
            {
                await UniTask.Yield();
            }

            return (uint)(GameTimeLoopHelper.TotalTicks - start);
        }
    }
}
