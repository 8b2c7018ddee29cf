// Stand-in for UniTask's async enumerables: AsyncReactiveProperty and the Linq operators the game calls on it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public interface IUniTaskAsyncEnumerable<out T>
    {
        IUniTaskAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// UniTask's enumerator interface also extends IUniTaskAsyncDisposable and has DisposeAsync,
    /// but this one has only Current and MoveNextAsync, so nothing here ever disposes an
    /// enumerator.
    /// </summary>
    public interface IUniTaskAsyncEnumerator<out T>
    {
        T Current { get; }
        UniTask<bool> MoveNextAsync();
    }

    // A value that can be awaited for its changes: enumerating it yields the current value, then each new one.
    public class AsyncReactiveProperty<T> : IUniTaskAsyncEnumerable<T>
    {
        T value;
        event Action<T> Changed;

        public AsyncReactiveProperty(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                Changed?.Invoke(value);
            }
        }

        public override string ToString() => value?.ToString();

        public static explicit operator T(AsyncReactiveProperty<T> property) => property.value;

        public IUniTaskAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
            => new Enumerator(this, cancellationToken);

        sealed class Enumerator : IUniTaskAsyncEnumerator<T>
        {
            readonly AsyncReactiveProperty<T> parent;
            readonly CancellationToken token;
            bool first = true;
            UniTaskPromise<bool> pending;
            CancellationTokenRegistration registration;

            public Enumerator(AsyncReactiveProperty<T> parent, CancellationToken token)
            {
                this.parent = parent;
                this.token = token;
                // With no DisposeAsync, the enumerator leaves the property's Changed event only
                // when a cancellable token is cancelled; with a default token it stays subscribed
                // as long as the property lives.
                parent.Changed += OnChanged;
                if (token.CanBeCanceled)
                {
                    registration = token.Register(() =>
                    {
                        parent.Changed -= OnChanged;
                        pending?.TrySetCanceled(token);
                    });
                }
            }

            public T Current { get; private set; }

            void OnChanged(T v)
            {
                var p = pending;
                if (p == null) return;
                pending = null;
                Current = v;
                p.TrySetResult(true);
            }

            public UniTask<bool> MoveNextAsync()
            {
                if (token.IsCancellationRequested)
                {
                    var canceled = new UniTaskPromise<bool>();
                    canceled.TrySetCanceled(token);
                    return new UniTask<bool>(canceled);
                }
                if (first)
                {
                    first = false;
                    Current = parent.value;
                    return UniTask.FromResult(true);
                }
                pending = new UniTaskPromise<bool>();
                return new UniTask<bool>(pending);
            }
        }
    }
}

namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
        // Calls action for each element until the sequence ends or the token is cancelled.
        public static async UniTask ForEachAsync<T>(this IUniTaskAsyncEnumerable<T> source, Action<T> action,
            CancellationToken cancellationToken = default)
        {
            var e = source.GetAsyncEnumerator(cancellationToken);
            while (await e.MoveNextAsync())
            {
                action(e.Current);
            }
        }

        public static IUniTaskAsyncEnumerable<T> DistinctUntilChanged<T>(this IUniTaskAsyncEnumerable<T> source)
            => new Operator<T, T>(source, () =>
            {
                var has = false;
                T last = default;
                return async (e, emit) =>
                {
                    while (await e.MoveNextAsync())
                    {
                        if (has && EqualityComparer<T>.Default.Equals(last, e.Current)) continue;
                        has = true;
                        last = e.Current;
                        return emit(last);
                    }
                    return false;
                };
            });

        // Emits (previous, current) for each element after the first.
        public static IUniTaskAsyncEnumerable<(T, T)> Pairwise<T>(this IUniTaskAsyncEnumerable<T> source)
            => new Operator<T, (T, T)>(source, () =>
            {
                var has = false;
                T previous = default;
                return async (e, emit) =>
                {
                    while (await e.MoveNextAsync())
                    {
                        var current = e.Current;
                        if (!has)
                        {
                            has = true;
                            previous = current;
                            continue;
                        }
                        var pair = (previous, current);
                        previous = current;
                        return emit(pair);
                    }
                    return false;
                };
            });

        // An enumerable over its source's enumerator; each enumeration gets its own step (and state) from the factory.
        sealed class Operator<TSource, TResult> : IUniTaskAsyncEnumerable<TResult>
        {
            readonly IUniTaskAsyncEnumerable<TSource> source;
            readonly Func<Func<IUniTaskAsyncEnumerator<TSource>, Func<TResult, bool>, UniTask<bool>>> stepFactory;

            public Operator(IUniTaskAsyncEnumerable<TSource> source,
                Func<Func<IUniTaskAsyncEnumerator<TSource>, Func<TResult, bool>, UniTask<bool>>> stepFactory)
            {
                this.source = source;
                this.stepFactory = stepFactory;
            }

            public IUniTaskAsyncEnumerator<TResult> GetAsyncEnumerator(CancellationToken cancellationToken = default)
                => new Enumerator(source.GetAsyncEnumerator(cancellationToken), stepFactory());

            sealed class Enumerator : IUniTaskAsyncEnumerator<TResult>
            {
                readonly IUniTaskAsyncEnumerator<TSource> inner;
                readonly Func<IUniTaskAsyncEnumerator<TSource>, Func<TResult, bool>, UniTask<bool>> step;

                public Enumerator(IUniTaskAsyncEnumerator<TSource> inner,
                    Func<IUniTaskAsyncEnumerator<TSource>, Func<TResult, bool>, UniTask<bool>> step)
                {
                    this.inner = inner;
                    this.step = step;
                }

                public TResult Current { get; private set; }

                public UniTask<bool> MoveNextAsync() => step(inner, value =>
                {
                    Current = value;
                    return true;
                });
            }
        }
    }
}
