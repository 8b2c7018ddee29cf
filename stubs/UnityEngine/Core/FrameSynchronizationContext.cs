// Stand-in for the engine's main-thread synchronization context: continuations posted to it run on the frame loop.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace StandIn
{
    // Awaits on plain .NET tasks (Task.Yield, Task.Delay) resume here, on the next frame, as in the engine.
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue =
            new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        // Drops what was posted and not yet run.
        internal void Clear() => queue.Clear();

        // Runs what was posted before this frame's run; what those post runs next frame.
        internal void Run()
        {
            for (var n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
