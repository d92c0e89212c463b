// Stand-in for UniRx, handing on to System.Reactive; the Unity-bound parts follow the GameObject's destruction.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    /// <summary>
    /// Only OnNext is offered; UniRx's Subject is also an observer with OnError and OnCompleted.
    /// </summary>
    public class Subject<T> : IObservable<T>
    {
        readonly System.Reactive.Subjects.Subject<T> subject = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => subject.OnNext(value);
        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly BehaviorSubject<T> subject;

        public ReactiveProperty(T initialValue) => subject = new BehaviorSubject<T>(initialValue);

        public T Value
        {
            get => subject.Value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(subject.Value, value)) subject.OnNext(value);
            }
        }

        public void SetValueAndForceNotify(T value) => subject.OnNext(value);
        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) => Observable.Select(source, selector);

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            component.gameObject.destroyed += disposable.Dispose;
            return disposable;
        }

        public static IObservable<Unit> OnDestroyAsObservable(this Component component)
        {
            var gameObject = component.gameObject;
            // Never completes here, whereas UniRx's OnDestroyAsObservable completes after its one
            // value.
            return Observable.FromEvent(handler => gameObject.destroyed += handler, handler => gameObject.destroyed -= handler)
                .Select(_ => Unit.Default);
        }
    }
}
