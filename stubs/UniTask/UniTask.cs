// Stand-in for UniTask: async UniTaskVoid methods and DelayFrame, resumed by the engine stand-in's player loop.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update }

    public readonly struct UniTask : INotifyCompletion
    {
        readonly int frame;

        UniTask(int frame) => this.frame = frame;

        /// <summary>
        /// delayTiming is ignored: continuations resume in EngineLoop.RunFrame after Update
        /// whatever timing is passed, unlike UniTask, which runs them at that player loop timing.
        /// </summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update) => new UniTask(Time.frameCount + delayFrameCount);

        public UniTask GetAwaiter() => this;
        public bool IsCompleted => false;
        public void OnCompleted(Action continuation) => EngineLoop.Schedule(frame, continuation);
        public void GetResult() { }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }
        public void SetException(Exception exception) => Debug.LogError(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            IAsyncStateMachine boxed = stateMachine;
            awaiter.OnCompleted(boxed.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }
}
