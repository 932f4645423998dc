// Stand-in for DOTween's tween manager and its hidden DontDestroyOnLoad component whose Update/LateUpdate/FixedUpdate advance the tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Keeps a flat list of root tweens and makes one DontDestroyOnLoad runner object on the first
    /// Add. The list and the runner are dropped when EngineLoop.AfterReset fires. Each Update steps
    /// the tweens of that update type by the scaled or unscaled delta, then removes the killed
    /// ones.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static TweenRunner s_Runner;

        static TweenManager()
        {
            EngineLoop.AfterReset += () => { s_Tweens.Clear(); s_Runner = null; };
        }

        internal static void Add(Tween t)
        {
            s_Tweens.Add(t);
            if (s_Runner != null) return;
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Runner = go.AddComponent<TweenRunner>();
        }

        internal static void Remove(Tween t) => s_Tweens.Remove(t);

        internal static void Update(UpdateType type)
        {
            float dt = type == UpdateType.Fixed ? Time.fixedDeltaTime * Time.timeScale : Time.deltaTime;
            float udt = type == UpdateType.Fixed ? Time.fixedUnscaledDeltaTime : Time.unscaledDeltaTime;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active || !t.m_Playing || t.m_UpdateType != type || t.m_Parent != null) continue;
                if (t.m_PlayPending)
                {
                    t.m_PlayPending = false;
                    Tween.Fire(t.m_OnPlay);
                    if (!t.m_Active || !t.m_Playing) continue;
                }
                t.Goto(t.m_Elapsed + (t.m_Unscaled ? udt : dt));
                if (t.m_Active && t.m_Complete)
                {
                    t.m_Playing = false;
                    if (t.m_AutoKill) t.KillNow();
                }
            }
            s_Tweens.RemoveAll(t => !t.m_Active);
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active || t.m_Parent != null || !ReferenceEquals(t.m_Target, target)) continue;
                action(t);
                n++;
            }
            return n;
        }
    }

    internal sealed class TweenRunner : MonoBehaviour
    {
        private void Update() => TweenManager.Update(UpdateType.Normal);
        private void LateUpdate() => TweenManager.Update(UpdateType.Late);
        private void FixedUpdate() => TweenManager.Update(UpdateType.Fixed);
    }
}
