// Stand-in for UniTask's player-loop hooks (PlayerLoopHelper): runs waiting steps at the EngineLoop's Updating/LateUpdating points.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class LoopScheduler
    {
        private static readonly object s_Lock = new object();
        private static readonly List<Func<bool>> s_Update = new List<Func<bool>>();
        private static readonly List<Func<bool>> s_Late = new List<Func<bool>>();
        private static SynchronizationContext s_LoopContext;

        static LoopScheduler()
        {
            EngineLoop.Updating += () => Run(s_Update);
            EngineLoop.LateUpdating += () => Run(s_Late);
            EngineLoop.AfterReset += () => { lock (s_Lock) { s_Update.Clear(); s_Late.Clear(); } };
        }

        // Adds a step polled at each pass through the timing's point until it returns true.
        internal static void Add(PlayerLoopTiming timing, Func<bool> step)
        {
            var list = timing >= PlayerLoopTiming.PreLateUpdate ? s_Late : s_Update;
            lock (s_Lock) list.Add(step);
        }

        // Runs the action at the start of the next EngineLoop.Step (through the loop's SynchronizationContext).
        internal static void OnNextFrame(Action action)
        {
            var ctx = s_LoopContext;
            if (ctx != null) ctx.Post(_ => action(), null);
            else action();
        }

        private static void Run(List<Func<bool>> list)
        {
            s_LoopContext = SynchronizationContext.Current ?? s_LoopContext;
            Func<bool>[] steps;
            lock (s_Lock) { steps = list.ToArray(); list.Clear(); }
            if (steps.Length == 0) return;
            var keep = new List<Func<bool>>();
            foreach (var step in steps)
            {
                bool done;
                try { done = step(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (!done) keep.Add(step);
            }
            if (keep.Count > 0) lock (s_Lock) list.InsertRange(0, keep);
        }
    }
}
