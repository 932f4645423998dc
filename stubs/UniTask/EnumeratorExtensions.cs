// Stand-in for UniTask's coroutine bridge (Cysharp.Threading.Tasks.EnumeratorAsyncExtensions): ToUniTask runs an IEnumerator as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class EnumeratorAsyncExtensions
    {
        private static CoroutineHost s_Host;

        // Runs the enumerator as a coroutine of that behaviour; completes when it ends, fails with its exception.
        public static UniTask ToUniTask(this IEnumerator enumerator, MonoBehaviour coroutineRunner)
            => Run(enumerator, coroutineRunner, default);

        // Runs the enumerator on a hidden DontDestroyOnLoad behaviour; cancellation stops it.
        public static UniTask ToUniTask(this IEnumerator enumerator, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (s_Host == null)
            {
                var go = new GameObject("[UniTask]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Host = go.AddComponent<CoroutineHost>();
            }
            return Run(enumerator, s_Host, cancellationToken);
        }

        private static UniTask Run(IEnumerator enumerator, MonoBehaviour runner, CancellationToken ct)
        {
            if (enumerator == null) throw new ArgumentNullException(nameof(enumerator));
            if (runner == null) throw new ArgumentNullException(nameof(runner));
            var tcs = new TaskCompletionSource<bool>();
            if (ct.IsCancellationRequested) { tcs.TrySetCanceled(ct); return new UniTask(tcs.Task); }
            if (ct.CanBeCanceled)
            {
                var registration = ct.Register(() => tcs.TrySetCanceled(ct));
                tcs.Task.ContinueWith(_ => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }
            if (runner.StartCoroutine(Drive(enumerator, tcs)) == null)
            {
                tcs.TrySetException(new InvalidOperationException("ToUniTask: the coroutine couldn't be started on '" + runner.name + "' (inactive or destroyed)."));
                return new UniTask(tcs.Task);
            }
            // a coroutine whose behaviour is destroyed never ends: cancel the task then
            LoopScheduler.Add(PlayerLoopTiming.Update, () =>
            {
                if (tcs.Task.IsCompleted) return true;
                if (runner != null) return false;
                tcs.TrySetCanceled();
                return true;
            });
            return new UniTask(tcs.Task);
        }

        // Steps the enumerator and its nested enumerators itself (so their exceptions reach the task); other yields go to the engine.
        private static IEnumerator Drive(IEnumerator root, TaskCompletionSource<bool> tcs)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                if (tcs.Task.IsCompleted) yield break;
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { tcs.TrySetException(e); yield break; }
                if (!moved) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                yield return top.Current;
            }
            tcs.TrySetResult(true);
        }

        private sealed class CoroutineHost : MonoBehaviour { }
    }
}
