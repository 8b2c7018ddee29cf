// Stand-in for UnityEngine.ResourceManagement: the handles of the asset system's operations, completed on the engine's frames.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    // One operation: it runs its work on the next engine frame, or at once when waited for.
    internal sealed class Operation
    {
        readonly Func<object> work;
        readonly TaskCompletionSource<object> source = new TaskCompletionSource<object>();
        readonly List<(Delegate key, Action<Operation> call)> completed = new List<(Delegate, Action<Operation>)>();
        bool hooked;

        public Operation(Func<object> work)
        {
            this.work = work;
            hooked = true;
            StandIn.Engine.OnFrame += Tick;
        }

        public object Result { get; private set; }
        public AsyncOperationStatus Status { get; private set; }
        public Exception OperationException { get; private set; }
        public bool IsDone => Status != AsyncOperationStatus.None;
        public bool Released { get; set; }
        public Task<object> Task => source.Task;

        // The caller's delegate is the key, so that it can be removed again.
        public void OnCompleted(Delegate key, Action<Operation> callback)
        {
            if (IsDone) callback(this);
            else completed.Add((key, callback));
        }

        public void RemoveCompleted(Delegate key)
        {
            var i = completed.FindLastIndex(c => Equals(c.key, key));
            if (i >= 0) completed.RemoveAt(i);
        }

        void Tick() => Complete();

        public void Complete()
        {
            if (IsDone) return;
            if (hooked)
            {
                hooked = false;
                StandIn.Engine.OnFrame -= Tick;
            }
            try
            {
                Result = work();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                OperationException = e;
                Status = AsyncOperationStatus.Failed;
                Debug.LogException(e);
            }
            if (Status == AsyncOperationStatus.Succeeded) source.TrySetResult(Result);
            else source.TrySetResult(null);
            var calls = completed.ToArray();
            completed.Clear();
            foreach (var c in calls) c.call(this);
        }
    }

    public struct AsyncOperationHandle
    {
        internal Operation op;

        internal AsyncOperationHandle(Operation op)
        {
            this.op = op;
        }

        public bool IsValid() => op != null && !op.Released;
        public bool IsDone => op == null || op.IsDone;
        public object Result => op?.Result;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public Exception OperationException => op?.OperationException;
        /// <summary>
        /// Jumps from 0 to 1 when the work runs, with none of the partial progress the asset system
        /// reports.
        /// </summary>
        public float PercentComplete => IsDone ? 1f : 0f;
        public Task<object> Task => op?.Task ?? System.Threading.Tasks.Task.FromResult<object>(null);

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                var self = this;
                op?.OnCompleted(value, _ => value(self));
            }
            remove => op?.RemoveCompleted(value);
        }

        public object WaitForCompletion()
        {
            op?.Complete();
            return Result;
        }

        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(op);
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal Operation op;

        internal AsyncOperationHandle(Operation op)
        {
            this.op = op;
        }

        public bool IsValid() => op != null && !op.Released;
        public bool IsDone => op == null || op.IsDone;
        public TObject Result => op?.Result is TObject t ? t : default;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public Exception OperationException => op?.OperationException;
        public float PercentComplete => IsDone ? 1f : 0f;

        public Task<TObject> Task
        {
            get
            {
                if (op == null) return System.Threading.Tasks.Task.FromResult(default(TObject));
                return op.Task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var self = this;
                op?.OnCompleted(value, _ => value(self));
            }
            remove => op?.RemoveCompleted(value);
        }

        public TObject WaitForCompletion()
        {
            op?.Complete();
            return Result;
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.op);
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    // A scene loaded through the asset system: loaded at once, or (not activated on load) when ActivateAsync is called.
    public struct SceneInstance
    {
        internal string name;
        internal LoadSceneMode mode;

        public Scene Scene => SceneManager.GetSceneByName(name);

        public AsyncOperation ActivateAsync()
        {
            var self = this;
            return AsyncOperation.CompleteAfterFrames(1, () =>
            {
                if (!SceneManager.GetSceneByName(self.name).IsValid()) SceneManager.LoadScene(self.name, self.mode);
            });
        }
    }
}
