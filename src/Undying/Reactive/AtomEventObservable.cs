/*
 * Bridges Unity Atoms events to IObservable: AsObservable wraps an event, and each Subscribe
 * registers the observer's OnNext as an event listener. It returns a Subscription that unregisters
 * that same listener. The Action overload of Subscribe wraps a plain callback in an
 * ActionObserver, so callers can subscribe with a lambda. Only values flow through, because error
 * and completion are ignored.
 */
using System;
using UnityAtoms;

namespace Undying.Reactive
{
    /// <summary>
    /// Atoms events as observables: subscribing registers a listener, disposing the subscription
    /// unregisters it.
    /// </summary>
    public static class AtomEventObservable
    {
        public static IObservable<T> AsObservable<T>(this AtomEvent<T> atomEvent)
        {
            return new EventObservable<T>(atomEvent);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T>(onNext));
        }

        private class EventObservable<T> : IObservable<T>
        {
            private readonly AtomEvent<T> _event;

            public EventObservable(AtomEvent<T> atomEvent)
            {
                _event = atomEvent;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                // Kept in a local so that Unregister is handed the very delegate that was
                // registered.
                Action<T> listener = observer.OnNext;
                _event.Register(listener);
                return new Subscription(() => _event.Unregister(listener));
            }
        }

        private class ActionObserver<T> : IObserver<T>
        {
            private readonly Action<T> _onNext;

            public ActionObserver(Action<T> onNext)
            {
                _onNext = onNext;
            }

            public void OnNext(T value)
            {
                _onNext(value);
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }

        private class Subscription : IDisposable
        {
            private Action _dispose;

            public Subscription(Action dispose)
            {
                _dispose = dispose;
            }

            public void Dispose()
            {
                // Cleared after the first call, so disposing twice unregisters only once.
                _dispose?.Invoke();
                _dispose = null;
            }
        }
    }
}
