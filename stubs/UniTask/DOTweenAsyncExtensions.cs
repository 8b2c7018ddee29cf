// Stand-in for UniTask's DOTween bridge: awaiting a tween until it completes or is killed.
using System.Threading;
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    public static class DOTweenAsyncExtensions
    {
        // Completes when the tween completes or dies; a cancelled token kills the tween and cancels the task.
        public static UniTask WithCancellation(this Tween tween, CancellationToken cancellationToken)
        {
            if (cancellationToken.CanBeCanceled)
            {
                cancellationToken.Register(() => tween.Kill());
            }
            return PlayerLoop.Wait(() => !tween.active || tween.complete, PlayerLoopTiming.Update, cancellationToken);
        }
    }
}
