// Stand-in for UniTask's UniTask and UniTask<T> (Cysharp.Threading.Tasks): awaitable structs over Task, with the frame waits the code calls.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Task m_Task;

        internal UniTask(Task task) { m_Task = task; }

        public static UniTask CompletedTask => default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        // Completes inside a later EngineLoop.Step, at the given point of that frame.
        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<bool>();
            LoopScheduler.OnNextFrame(() => LoopScheduler.Add(timing, () => Finish(tcs, cancellationToken)));
            return new UniTask(tcs.Task);
        }

        // Completes at the next pass of the loop through the given point (this frame if not passed yet).
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            var tcs = new TaskCompletionSource<bool>();
            LoopScheduler.Add(timing, () => Finish(tcs, default));
            return new UniTask(tcs.Task);
        }

        private static bool Finish(TaskCompletionSource<bool> tcs, CancellationToken ct)
        {
            if (ct.IsCancellationRequested) tcs.TrySetCanceled(ct);
            else tcs.TrySetResult(true);
            return true;
        }

        /// <summary>
        /// Awaiting the same value more than once works in this stub, because it wraps a Task; a
        /// real UniTask may be awaited only once.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter((m_Task ?? Task.CompletedTask).GetAwaiter());

        public void Forget()
        {
            var awaiter = GetAwaiter();
            if (awaiter.IsCompleted) Report(awaiter);
            else awaiter.UnsafeOnCompleted(() => Report(awaiter));
        }

        private static void Report(Awaiter awaiter)
        {
            try { awaiter.GetResult(); }
            catch (OperationCanceledException) { }
            catch (Exception e) { Debug.LogException(e); }
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter m_Awaiter;
            internal Awaiter(TaskAwaiter awaiter) { m_Awaiter = awaiter; }
            public bool IsCompleted => m_Awaiter.IsCompleted;
            public void GetResult() => m_Awaiter.GetResult();
            public void OnCompleted(Action continuation) => m_Awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Awaiter.UnsafeOnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> m_Task;

        internal UniTask(Task<T> task) { m_Task = task; }

        public Awaiter GetAwaiter() => new Awaiter((m_Task ?? Task.FromResult(default(T))).GetAwaiter());

        public void Forget()
        {
            var awaiter = GetAwaiter();
            if (awaiter.IsCompleted) Report(awaiter);
            else awaiter.UnsafeOnCompleted(() => Report(awaiter));
        }

        private static void Report(Awaiter awaiter)
        {
            try { awaiter.GetResult(); }
            catch (OperationCanceledException) { }
            catch (Exception e) { Debug.LogException(e); }
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter<T> m_Awaiter;
            internal Awaiter(TaskAwaiter<T> awaiter) { m_Awaiter = awaiter; }
            public bool IsCompleted => m_Awaiter.IsCompleted;
            public T GetResult() => m_Awaiter.GetResult();
            public void OnCompleted(Action continuation) => m_Awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Awaiter.UnsafeOnCompleted(continuation);
        }
    }
}
