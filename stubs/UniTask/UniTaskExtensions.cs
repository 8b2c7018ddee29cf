// Stand-in for UniTask's extensions: Forget, coroutine bridging, AsyncLazy and the destroy-bound cancellation token.
using System;
using System.Collections;
using System.Threading;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        // Runs the task without awaiting it; a failure is logged when it happens.
        public static void Forget(this UniTask task)
        {
            var promise = task.promise;
            if (promise == null) return;
            promise.OnCompleted(() =>
            {
                if (promise.Status == UniTaskStatus.Faulted) UniTaskScheduler.PublishUnobserved(promise.Error);
            });
        }

        public static void Forget<T>(this UniTask<T> task) => ((UniTask)task).Forget();

        // A coroutine that waits for the task, for `yield return` in a MonoBehaviour coroutine.
        public static IEnumerator ToCoroutine(this UniTask task)
        {
            while (task.Status == UniTaskStatus.Pending) yield return null;
            if (task.Status == UniTaskStatus.Faulted) UniTaskScheduler.PublishUnobserved(task.promise.Error);
        }
    }

    public static class UniTaskCancellationExtensions
    {
        // Cancelled when the GameObject is destroyed (at once if it already is).
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
            => gameObject == null ? new CancellationToken(true) : AsyncDestroyTrigger.For(gameObject).CancellationToken;

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
            => component == null ? new CancellationToken(true) : component.gameObject.GetCancellationTokenOnDestroy();

        // Cancels the source when the GameObject is destroyed.
        public static void RegisterRaiseCancelOnDestroy(this CancellationTokenSource source, GameObject gameObject)
            => gameObject.GetCancellationTokenOnDestroy().Register(source.Cancel);
    }

    // An async method started on its first await and shared by every later await.
    public class AsyncLazy
    {
        Func<UniTask> factory;
        UniTask task;

        public AsyncLazy(Func<UniTask> factory)
        {
            this.factory = factory;
        }

        public UniTask Task
        {
            get
            {
                if (factory != null)
                {
                    var f = factory;
                    factory = null;
                    task = f();
                }
                return task;
            }
        }

        public UniTask.Awaiter GetAwaiter() => Task.GetAwaiter();
    }
}

namespace Cysharp.Threading.Tasks.Triggers
{
    // Hung on a GameObject: its token is cancelled when the object is destroyed.
    [DisallowMultipleComponent]
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        readonly CancellationTokenSource source = new CancellationTokenSource();

        public CancellationToken CancellationToken => source.Token;

        internal static AsyncDestroyTrigger For(GameObject gameObject)
        {
            var found = gameObject.GetComponent<AsyncDestroyTrigger>();
            return found != null ? found : gameObject.AddComponent<AsyncDestroyTrigger>();
        }

        internal override void OnDestroyObject()
        {
            source.Cancel();
            base.OnDestroyObject();
        }
    }
}
