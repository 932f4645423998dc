// Stand-in for UniTask's async method builders (Cysharp.Threading.Tasks.CompilerServices), here thin wrappers over the BCL Task builders.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>
    /// Each builder forwards every step to the BCL AsyncTaskMethodBuilder and wraps that builder's
    /// Task in a UniTask. Async UniTask methods therefore run on ordinary Task machinery rather
    /// than on UniTask's own pooled builders.
    /// </summary>
    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder m_Builder;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { m_Builder = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(m_Builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => m_Builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);
        public void SetResult() => m_Builder.SetResult();
        public void SetException(Exception exception) => m_Builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> m_Builder;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { m_Builder = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(m_Builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => m_Builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);
        public void SetResult(T result) => m_Builder.SetResult(result);
        public void SetException(Exception exception) => m_Builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
