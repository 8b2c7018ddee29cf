// Stand-in for UniTask (Cysharp.Threading.Tasks): awaitable tasks whose waits complete as the engine stand-in's frames advance.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }

    // The shared completion state behind a pending UniTask: status, error and continuations.
    internal class UniTaskPromise
    {
        public UniTaskStatus Status { get; private set; }
        ExceptionDispatchInfo error;
        List<Action> continuations;
        internal Action moveNext;

        public bool IsDone => Status != UniTaskStatus.Pending;

        public bool TrySetResult() => Finish(UniTaskStatus.Succeeded, null);

        public bool TrySetException(Exception e)
        {
            if (e is OperationCanceledException) return Finish(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(e));
            return Finish(UniTaskStatus.Faulted, ExceptionDispatchInfo.Capture(e));
        }

        public bool TrySetCanceled(CancellationToken token = default)
            => Finish(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(new OperationCanceledException(token)));

        protected virtual bool Finish(UniTaskStatus status, ExceptionDispatchInfo e)
        {
            if (IsDone) return false;
            error = e;
            Status = status;
            var list = continuations;
            continuations = null;
            if (list != null)
            {
                foreach (var c in list) c();
            }
            return true;
        }

        /// <summary>
        /// Any number of continuations can wait on one promise, and a finished promise runs a new
        /// continuation at once, so a task here can be awaited many times. UniTask's own tasks may
        /// be awaited only once.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (IsDone)
            {
                continuation();
                return;
            }
            (continuations ??= new List<Action>()).Add(continuation);
        }

        public Exception Error => error?.SourceException;

        public void ThrowIfFailed()
        {
            if (Status == UniTaskStatus.Pending) throw new InvalidOperationException("The task has not completed yet.");
            error?.Throw();
        }

        // Boxes the async state machine once and keeps its MoveNext for every later await.
        internal Action GetMoveNext<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (moveNext == null)
            {
                IAsyncStateMachine box = stateMachine;
                moveNext = box.MoveNext;
            }
            return moveNext;
        }
    }

    internal class UniTaskPromise<T> : UniTaskPromise
    {
        public T Result;

        public bool TrySetResult(T result)
        {
            if (IsDone) return false;
            Result = result;
            return TrySetResult();
        }

        public T GetResult()
        {
            ThrowIfFailed();
            return Result;
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly UniTaskPromise promise;

        internal UniTask(UniTaskPromise promise)
        {
            this.promise = promise;
        }

        public UniTaskStatus Status => promise?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask task;

            public Awaiter(UniTask task)
            {
                this.task = task;
            }

            public bool IsCompleted => task.promise == null || task.promise.IsDone;

            public void GetResult() => task.promise?.ThrowIfFailed();

            public void OnCompleted(Action continuation)
            {
                if (task.promise == null) continuation();
                else task.promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskPromise<T> promise;
        readonly T result;

        public UniTask(T result)
        {
            promise = null;
            this.result = result;
        }

        internal UniTask(UniTaskPromise<T> promise)
        {
            this.promise = promise;
            result = default;
        }

        public UniTaskStatus Status => promise?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(this);

        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;

            public Awaiter(UniTask<T> task)
            {
                this.task = task;
            }

            public bool IsCompleted => task.promise == null || task.promise.IsDone;

            public T GetResult() => task.promise == null ? task.result : task.promise.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (task.promise == null) continuation();
                else task.promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    // A fire-and-forget async method: its errors are logged, never thrown to a caller.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskPromise promise;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { promise = new UniTaskPromise() };

        public UniTask Task => new UniTask(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult() => promise.TrySetResult();

        public void SetException(Exception exception) => promise.TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(promise.GetMoveNext(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(promise.GetMoveNext(ref stateMachine));
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskPromise<T> promise;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { promise = new UniTaskPromise<T>() };

        public UniTask<T> Task => new UniTask<T>(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result) => promise.TrySetResult(result);

        public void SetException(Exception exception) => promise.TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(promise.GetMoveNext(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(promise.GetMoveNext(ref stateMachine));
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        UniTaskPromise promise;

        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { promise = new UniTaskPromise() };

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult() => promise.TrySetResult();

        public void SetException(Exception exception) => UniTaskScheduler.PublishUnobserved(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(promise.GetMoveNext(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(promise.GetMoveNext(ref stateMachine));
    }

    // Where errors of forgotten tasks go: logged, as the engine's console would show them; cancellation is quiet.
    internal static class UniTaskScheduler
    {
        public static void PublishUnobserved(Exception e)
        {
            if (e is OperationCanceledException) return;
            Debug.LogException(e);
        }
    }
}
