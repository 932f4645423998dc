/*
 * Yield instructions a coroutine can return, and the Coroutine and AsyncOperation records the
 * engine loop advances. The CustomYieldInstruction kinds are polled through MoveNext, which
 * reports keepWaiting, and the timed variants set their deadline on the first poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A yield instruction polled once per frame until keepWaiting is false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_WaitUntilTime = -1;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0) m_WaitUntilTime = Time.realtimeSinceStartupAsDouble + waitTime;
                bool wait = Time.realtimeSinceStartupAsDouble < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1; }
    }

    public enum WaitTimeoutMode { Realtime = 0, InGameTime = 1 }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        private readonly Action m_TimeoutCallback;
        private readonly double m_Timeout = -1;
        private readonly WaitTimeoutMode m_TimeoutMode;
        private double m_Deadline = -1;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public WaitUntil(Func<bool> predicate, TimeSpan timeout, Action onTimeout, WaitTimeoutMode timeoutMode = WaitTimeoutMode.Realtime)
        {
            m_Predicate = predicate; m_Timeout = timeout.TotalSeconds; m_TimeoutCallback = onTimeout; m_TimeoutMode = timeoutMode;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_Timeout >= 0)
                {
                    double now = m_TimeoutMode == WaitTimeoutMode.Realtime ? Time.realtimeSinceStartupAsDouble : Time.timeAsDouble;
                    if (m_Deadline < 0) m_Deadline = now + m_Timeout;
                    else if (now >= m_Deadline) { m_Deadline = -1; m_TimeoutCallback?.Invoke(); return false; }
                }
                return !m_Predicate();
            }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        private readonly Action m_TimeoutCallback;
        private readonly double m_Timeout = -1;
        private readonly WaitTimeoutMode m_TimeoutMode;
        private double m_Deadline = -1;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public WaitWhile(Func<bool> predicate, TimeSpan timeout, Action onTimeout, WaitTimeoutMode timeoutMode = WaitTimeoutMode.Realtime)
        {
            m_Predicate = predicate; m_Timeout = timeout.TotalSeconds; m_TimeoutCallback = onTimeout; m_TimeoutMode = timeoutMode;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_Timeout >= 0)
                {
                    double now = m_TimeoutMode == WaitTimeoutMode.Realtime ? Time.realtimeSinceStartupAsDouble : Time.timeAsDouble;
                    if (m_Deadline < 0) m_Deadline = now + m_Timeout;
                    else if (now >= m_Deadline) { m_Deadline = -1; m_TimeoutCallback?.Invoke(); return false; }
                }
                return m_Predicate();
            }
        }
    }

    /// <summary>A running coroutine (a stack of nested enumerators) owned by a MonoBehaviour.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Coroutine, AsyncOperation }

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal bool m_Done;
        internal WaitKind m_Wait;
        internal object m_WaitObject;
        internal double m_WaitTime;
        internal int m_WaitFrame;

        internal Coroutine() { }
    }

    /// <summary>An operation that finishes later; polled by the loop, which fires <see cref="completed"/> once done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        internal Func<bool> m_IsDone;
        internal Func<float> m_GetProgress;
        private Action<AsyncOperation> m_Completed;
        internal bool m_CompletedFired;

        public AsyncOperation() { }

        internal AsyncOperation(bool done)
        {
            m_Done = done;
            m_Progress = done ? 1f : 0f;
        }

        public bool isDone => m_IsDone != null ? m_IsDone() : m_Done;

        public float progress => isDone ? 1f : (m_GetProgress != null ? m_GetProgress() : m_Progress);

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_CompletedFired || (isDone && !Engine.IsTracked(this))) { value?.Invoke(this); return; }
                m_Completed += value;
                Engine.TrackOperation(this);
            }
            remove => m_Completed -= value;
        }

        internal void FireCompleted()
        {
            if (m_CompletedFired) return;
            m_CompletedFired = true;
            var c = m_Completed;
            m_Completed = null;
            if (c == null) return;
            try { c(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        internal ResourceRequest() : base(true) { }
        public Object asset => m_Asset;
    }
}
