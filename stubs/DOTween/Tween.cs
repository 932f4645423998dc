// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening): time, ease, loops and callbacks, advanced by the tween runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Each tween registers with TweenManager when it is built and moves only through Goto. Goto
    /// runs Startup once and clamps the time to the length of all loops. It then splits that time
    /// into a loop index and a local time and passes them to the subclass's Apply, which plays odd
    /// loops backwards under Yoyo. ValueTweener reads its start value on the first Goto. A Sequence
    /// places each child at a fixed offset and drives the children from its own eased position.
    /// </summary>
    public abstract class Tween
    {
        internal float m_Duration;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal UpdateType m_UpdateType;
        internal bool m_Unscaled;
        internal bool m_AutoKill = true;
        internal object m_Target;
        internal Sequence m_Parent;
        internal bool m_Active = true, m_Playing = true, m_PlayPending = true, m_Started, m_Complete;
        internal float m_Elapsed;
        internal TweenCallback m_OnStart, m_OnPlay, m_OnPause, m_OnComplete, m_OnKill;

        internal Tween() { TweenManager.Add(this); }

        internal float FullDuration => m_Duration <= 0f ? 0f : m_Loops < 0 ? float.PositiveInfinity : m_Duration * m_Loops;

        internal abstract void Startup();
        internal abstract void Apply(float local, bool backwards, int loop);

        // Moves to the given time from the start (all loops), starting the tween first if needed.
        internal void Goto(float time, bool callbacks = true)
        {
            if (!m_Active) return;
            if (m_Target is UnityEngine.Object o && o == null) { KillNow(); return; } // safe mode: a destroyed target's tween is killed (its OnKill runs)
            bool wasPlaying = m_Playing;
            if (!m_Started)
            {
                m_Started = true;
                try { Startup(); } catch (Exception e) { Fail(e); return; }
                if (callbacks) Fire(m_OnStart);
                if (!m_Active) return;
            }
            float full = FullDuration;
            m_Elapsed = Math.Clamp(time, 0f, full);
            int loop;
            float local;
            if (m_Elapsed >= full) { loop = Math.Max(1, m_Loops) - 1; local = m_Duration; }
            else
            {
                loop = (int)(m_Elapsed / m_Duration);
                local = m_Elapsed - loop * m_Duration;
                if (m_Loops > 0 && loop >= m_Loops) { loop = m_Loops - 1; local = m_Duration; }
            }
            bool backwards = m_LoopType == LoopType.Yoyo && (loop & 1) == 1;
            try { Apply(local, backwards, loop); } catch (Exception e) { Fail(e); return; }
            if (!m_Active || (wasPlaying && !m_Playing)) return;
            if (m_Elapsed >= full && !m_Complete)
            {
                m_Complete = true;
                if (callbacks) Fire(m_OnComplete);
            }
        }

        internal void CompleteNow(bool callbacks)
        {
            if (!m_Active || m_Parent != null || (m_Loops < 0 && m_Duration > 0f)) return;
            Goto(FullDuration, callbacks);
            if (m_Active && m_Complete) { m_Playing = false; if (m_AutoKill) KillNow(); }
        }

        internal virtual void KillNow()
        {
            if (!m_Active) return;
            m_Active = false;
            m_Playing = false;
            Fire(m_OnKill);
        }

        private void Fail(Exception e)
        {
            Debug.LogWarning("DOTween: a tween's target or setter failed, the tween is killed: " + e);
            KillNow();
        }

        // DOTween's safe mode (on by default) takes care of an error inside a tween callback: it is reported as a warning, not thrown.
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was taken care of (safe mode): " + e); }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> m_Getter;
        private readonly Action<T> m_Setter;
        private readonly Func<T, T, float, T> m_Lerp;
        private readonly T m_End;
        private T m_Start;

        internal ValueTweener(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp, object target)
        {
            m_Getter = getter; m_Setter = setter; m_End = end; m_Duration = duration; m_Lerp = lerp; m_Target = target;
        }

        internal override void Startup() => m_Start = m_Getter();

        internal override void Apply(float local, bool backwards, int loop)
        {
            float f = m_Duration <= 0f ? 1f : local / m_Duration;
            if (backwards) f = 1f - f;
            m_Setter(m_Lerp(m_Start, m_End, EaseMath.Evaluate(m_Ease, f)));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> m_Items = new List<(float, Tween)>();
        private int m_LastLoop;

        internal Sequence() { m_Ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            if (t == null || !t.m_Active || t.m_Parent != null || ReferenceEquals(t, this)) return this;
            t.m_Parent = this;
            if (t.m_Loops < 0) t.m_Loops = 1;
            TweenManager.Remove(t);
            m_Items.Add((m_Duration, t));
            m_Duration += t.FullDuration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            if (interval > 0f) m_Duration += interval;
            return this;
        }

        internal override void Startup() { }

        internal override void Apply(float local, bool backwards, int loop)
        {
            if (loop != m_LastLoop)
            {
                m_LastLoop = loop;
                foreach (var item in m_Items) item.tween.m_Complete = false;
            }
            float pos = m_Duration <= 0f ? 0f : EaseMath.Evaluate(m_Ease, (backwards ? m_Duration - local : local) / m_Duration) * m_Duration;
            bool wasPlaying = m_Playing;
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (!m_Active || (wasPlaying && !m_Playing)) return;
                var (start, t) = m_Items[i];
                if (pos < start && !t.m_Started) continue;
                t.Goto(pos - start);
            }
        }

        internal override void KillNow()
        {
            if (!m_Active) return;
            m_Active = false;
            m_Playing = false;
            foreach (var item in m_Items.ToArray()) item.tween.KillNow();
            Fire(m_OnKill);
        }
    }
}
