/*
 * Keeps a list of observers and pushes values to them; PushNext copies the list under its lock and
 * calls each observer outside it. ObservableExtensions chains onto any IObservable: each Where
 * returns a Filter whose Subscribe attaches an ActionObserver to the source and forwards only
 * values that map to non-null. ActionObserver ignores errors and completion.
 */
using System;
using System.Collections.Generic;

namespace Jallador.Runtime
{
    /// <summary>
    /// A source of values that observers subscribe to; subclasses push values with <see cref="PushNext"/>.
    /// </summary>
    public class ObservableDeprecated<T> : IObservable<T>
    {
        private List<IObserver<T>> m_observers = new List<IObserver<T>>();

        /// <summary>
        /// Hands the value to every observer.
        /// </summary>
        protected void PushNext(T value)
        {
            IObserver<T>[] observers;
            // Taking a snapshot lets an observer subscribe or unsubscribe inside OnNext without
            // changing the list being walked.
            lock (m_observers) observers = m_observers.ToArray();
            foreach (var observer in observers) observer.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (m_observers) m_observers.Add(observer);
            // List.Remove drops one matching entry, so an observer subscribed twice needs both
            // handles disposed.
            return new Disposable(() => { lock (m_observers) m_observers.Remove(observer); });
        }
    }

    /// <summary>
    /// Filters and subscriptions on observables.
    /// </summary>
    public static class ObservableExtensions
    {
        /// <summary>
        /// The events of the given kind, typed.
        /// </summary>
        public static IObservable<IEvent<T>> Where<T>(this IObservable<IEvent> source, EventDescription<T> description)
        {
            // Description is compared by reference; events of any other description map to null
            // and are dropped.
            return new Filter<IEvent, IEvent<T>>(source, e => e.Description == description ? (IEvent<T>)e : null);
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) where T : class
        {
            // Null means "drop", hence the class constraint; a null source value never reaches the
            // observer.
            return new Filter<T, T>(source, x => predicate(x) ? x : null);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T>(onNext));
        }

        private class Filter<TIn, TOut> : IObservable<TOut> where TOut : class
        {
            private IObservable<TIn> m_source;
            private Func<TIn, TOut> m_map;

            public Filter(IObservable<TIn> source, Func<TIn, TOut> map)
            {
                m_source = source;
                m_map = map;
            }

            public IDisposable Subscribe(IObserver<TOut> observer)
            {
                // Each call makes a new subscription on the source and returns its handle, so
                // disposing that handle detaches this filter.
                return m_source.Subscribe(new ActionObserver<TIn>(x => { var y = m_map(x); if (y != null) observer.OnNext(y); }));
            }
        }

        private class ActionObserver<T> : IObserver<T>
        {
            private Action<T> m_onNext;

            public ActionObserver(Action<T> onNext) { m_onNext = onNext; }

            public void OnNext(T value) { m_onNext(value); }

            public void OnError(Exception error) { }

            public void OnCompleted() { }
        }
    }
}
