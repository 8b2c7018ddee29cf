using Cysharp.Threading.Tasks;
using System;
using Undying.GameCharacter.Performance;

namespace Undying.Service
{
    /// <summary>
    /// The queue of scripted performances (cut scenes); the performance system assigns the *Impl delegates.
    /// </summary>
    public static class PerformanceService
    {
        public static Action<IPerformance> AddPerformanceToQueueImpl;
        public static Func<IPerformance> GetCurrentPerformanceImpl;
        public static Func<int> GetQueuePerformanceCountImpl;
        public static Func<UnityEngine.Playables.PlayableDirector, UniTask> PlayPerformanceImpl;
        public static Action SkipCurrentPerformanceImpl;

        public static IPerformance CurrentPerformance => GetCurrentPerformanceImpl?.Invoke();

        /// <summary>
        /// True while a performance plays or waits in the queue.
        /// </summary>
        public static bool InPerformance =>
            CurrentPerformance != null || (GetQueuePerformanceCountImpl != null && GetQueuePerformanceCountImpl() > 0);

        public static void AddPerformanceToQueue(IPerformance performance)
        {
            AddPerformanceToQueueImpl?.Invoke(performance);
        }

        public static UniTask PlayPerformance(UnityEngine.Playables.PlayableDirector director)
        {
            return PlayPerformanceImpl(director);
        }
    }
}
