// Stand-in for UniTask's factory methods (Yield, Delay, WaitUntil, ...) and its player loop, driven by StandIn.Engine's frames.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Initialization = 0,
        LastInitialization = 1,
        EarlyUpdate = 2,
        LastEarlyUpdate = 3,
        FixedUpdate = 4,
        LastFixedUpdate = 5,
        PreUpdate = 6,
        LastPreUpdate = 7,
        Update = 8,
        LastUpdate = 9,
        PreLateUpdate = 10,
        LastPreLateUpdate = 11,
        PostLateUpdate = 12,
        LastPostLateUpdate = 13,
        TimeUpdate = 14,
        LastTimeUpdate = 15
    }

    public enum DelayType
    {
        DeltaTime,
        UnscaledDeltaTime,
        Realtime
    }

    // The per-frame work of pending waits, hung on the engine stand-in's frame events. As in the engine, work
    // added during a frame first runs on the next one.
    internal static class PlayerLoop
    {
        static readonly List<(Func<bool> step, int frame)> update = new List<(Func<bool>, int)>();
        static readonly List<(Func<bool> step, int frame)> fixedUpdate = new List<(Func<bool>, int)>();

        static PlayerLoop()
        {
            StandIn.Engine.OnFrame += () => Run(update);
            StandIn.Engine.OnFixedFrame += () => Run(fixedUpdate);
            StandIn.Engine.OnReset += () =>
            {
                lock (update) update.Clear();
                lock (fixedUpdate) fixedUpdate.Clear();
            };
        }

        // step runs once a frame until it returns false.
        public static void Add(PlayerLoopTiming timing, Func<bool> step)
        {
            // Every timing except the two fixed ones shares one list that runs on the frame event.
            // So PreUpdate, Update and LastPostLateUpdate waits all run at the same point, in the
            // order they were added, unlike UniTask, which runs each timing at its own stage of
            // the player loop.
            var fixedTiming = timing == PlayerLoopTiming.FixedUpdate || timing == PlayerLoopTiming.LastFixedUpdate;
            var list = fixedTiming ? fixedUpdate : update;
            lock (list) list.Add((step, StandIn.Engine.Frame));
        }

        static void Run(List<(Func<bool> step, int frame)> list)
        {
            (Func<bool> step, int frame)[] now;
            lock (list)
            {
                if (list.Count == 0) return;
                now = list.ToArray();
                list.Clear();
            }
            var keep = new List<(Func<bool>, int)>();
            foreach (var entry in now)
            {
                if (entry.frame >= StandIn.Engine.Frame)
                {
                    keep.Add(entry);
                    continue;
                }
                try
                {
                    if (entry.step()) keep.Add(entry);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            lock (list) list.InsertRange(0, keep);
        }

        // A task that completes on the first frame where done() holds; a cancelled token cancels it.
        public static UniTask Wait(Func<bool> done, PlayerLoopTiming timing, CancellationToken token)
        {
            if (token.IsCancellationRequested) return UniTask.FromCanceled(token);
            var promise = new UniTaskPromise();
            Add(timing, () =>
            {
                if (promise.IsDone) return false;
                if (token.IsCancellationRequested)
                {
                    promise.TrySetCanceled(token);
                    return false;
                }
                bool finished;
                try
                {
                    finished = done();
                }
                catch (Exception e)
                {
                    promise.TrySetException(e);
                    return false;
                }
                if (!finished) return true;
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }
    }

    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromCanceled(CancellationToken token = default)
        {
            var promise = new UniTaskPromise();
            promise.TrySetCanceled(token);
            return new UniTask(promise);
        }

        public static AsyncLazy Lazy(Func<UniTask> factory) => new AsyncLazy(factory);

        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, default);

        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default)
            => PlayerLoop.Wait(() => true, timing, cancellationToken);

        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default)
            => Yield(PlayerLoopTiming.LastPostLateUpdate, cancellationToken);

        public static UniTask WaitForFixedUpdate(CancellationToken cancellationToken = default)
            => Yield(PlayerLoopTiming.FixedUpdate, cancellationToken);

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
            => PlayerLoop.Wait(predicate, timing, cancellationToken);

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        public static UniTask Delay(int millisecondsDelay, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), delayType, delayTiming, cancellationToken);

        // Waits the time span on the chosen clock: game time, unscaled time or real time.
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            Func<double> clock = delayType switch
            {
                DelayType.UnscaledDeltaTime => () => Time.unscaledTime,
                DelayType.Realtime => () => Time.realtimeSinceStartupAsDouble,
                _ => () => Time.time
            };
            // A negative span is not rejected here, unlike UniTask's Delay, which throws
            // ArgumentOutOfRangeException. Here end is already past, so the task completes on the
            // next frame's run, as a zero span does.
            var end = clock() + delayTimeSpan.TotalSeconds;
            return PlayerLoop.Wait(() => clock() >= end, delayTiming, cancellationToken);
        }
    }
}
