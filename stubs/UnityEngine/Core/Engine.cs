/*
 * Keeps the lists of live objects and behaviours and drives their lifecycle one frame per Step
 * call. Each frame runs, in order: posted async continuations, Start, one FixedUpdate, Update,
 * coroutines, Invoke calls, component ticks, finished operations, LateUpdate, OnGUI, end-of-frame
 * coroutines, due destroys, a pending scene load and quit handling. Destroyed objects are only
 * flagged at first and are removed from the lists at the end of the frame. Reset clears every list
 * and flag and the shared time, application and scene state.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Implemented by built-in components that need a per-frame tick (VideoPlayer and the like).</summary>
    internal interface IEngineTick
    {
        void EngineTick();
    }

    /// <summary>Posts await continuations into the engine loop, as Unity's UnitySynchronizationContext does.</summary>
    internal sealed class EngineSyncContext : SynchronizationContext
    {
        internal readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            m_Queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Engine.s_LoopThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim(false);
            Exception error = null;
            Post(s =>
            {
                try { d(s); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }, state);
            done.Wait();
            if (error != null) throw new TargetInvocationException(error);
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work queued before this call; work posted meanwhile waits for the next frame.</summary>
        internal void RunPending()
        {
            int n = m_Queue.Count;
            for (int i = 0; i < n && m_Queue.TryDequeue(out var item); i++)
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear()
        {
            while (m_Queue.TryDequeue(out _)) { }
        }
    }

    /// <summary>The engine's object registry, lifecycle and frame loop (internal side of EngineLoop).</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<IEngineTick> s_Ticks = new List<IEngineTick>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        internal static readonly EngineSyncContext s_Context = new EngineSyncContext();
        internal static Thread s_LoopThread;
        internal static bool s_QuitRequested;
        private static bool s_QuitProcessed;
        private static bool s_FocusSent;
        private static bool s_InStep;
        private static bool s_RegistryDirty;
        internal static int s_Phase; // 0 = outside frame, 1 = start/update, 2 = end of frame

        /// <summary>When set, every component added is recorded (scene builders use it).</summary>
        internal static List<Component> s_CaptureAdded;

        /// <summary>While a scene is being built, Awake/OnEnable wait until the builder returns (as a scene load does).</summary>
        internal static bool s_DeferActivation;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
            public int Frame;
        }

        // ---------------- registry ----------------

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            if (c is IEngineTick t) s_Ticks.Add(t);
            s_CaptureAdded?.Add(c);
        }

        internal static GameObject[] SnapshotGameObjects() => s_GameObjects.ToArray();

        private static void CompactRegistry()
        {
            if (!s_RegistryDirty) return;
            s_RegistryDirty = false;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Ticks.RemoveAll(t => ((Object)t).m_Destroyed);
        }

        internal static Object FindFirst(Type type, bool includeInactive)
        {
            if (type == null) return null;
            foreach (var go in s_GameObjects)
            {
                if (go.m_Destroyed) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            if (type == null) return list;
            foreach (var go in s_GameObjects)
            {
                if (go.m_Destroyed) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { list.Add(go); continue; }
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        // ---------------- messages ----------------

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != s_Context)
                SynchronizationContext.SetSynchronizationContext(s_Context);
            if (s_LoopThread == null) s_LoopThread = Thread.CurrentThread;
        }

        internal static object InvokeMessage(Component target, MethodInfo method, object[] args)
        {
            EnsureContext();
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return null;
        }

        private static void SafeCall(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---------------- activation ----------------

        internal static void AwakeAndEnable(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                SafeCall(c.Internal_Awake);
            }
            if (c.m_Destroyed || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy) return;
            if (c.Internal_Enabled && !c.m_EnabledState)
            {
                c.m_EnabledState = true;
                SafeCall(c.Internal_OnEnable);
            }
        }

        internal static void ActivateTree(GameObject go)
        {
            if (s_DeferActivation) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c.m_Destroyed) continue;
                AwakeAndEnable(c);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                if (!go.activeInHierarchy) return;
                var cg = child.m_GameObject;
                if (!cg.m_Destroyed && cg.m_ActiveSelf && ReferenceEquals(child.m_Parent, go.m_Transform)) ActivateTree(cg);
            }
        }

        internal static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (c.m_EnabledState)
                {
                    c.m_EnabledState = false;
                    SafeCall(c.Internal_OnDisable);
                }
                if (c is MonoBehaviour mb) StopAllCoroutinesOf(mb);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                var cg = child.m_GameObject;
                if (!cg.m_Destroyed && cg.m_ActiveSelf) DeactivateTree(cg);
            }
        }

        // ---------------- destruction ----------------

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (obj is Transform tr && !ReferenceEquals(tr.m_GameObject, null) && ReferenceEquals(tr.m_GameObject.m_Transform, tr))
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead ('" + tr.name + "').");
                return;
            }
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform tr when !ReferenceEquals(tr.m_GameObject, null) && ReferenceEquals(tr.m_GameObject.m_Transform, tr):
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead ('" + tr.name + "').");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_EnabledState)
            {
                c.m_EnabledState = false;
                SafeCall(c.Internal_OnDisable);
            }
            if (c.m_Awoken && !c.m_Destroyed) SafeCall(c.Internal_OnDestroy);
            if (c is MonoBehaviour mb) { StopAllCoroutinesOf(mb); CancelInvoke(mb, null); }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb2) mb2.CancelDestroyToken();
            s_RegistryDirty = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) DeactivateTree(go);
            CallOnDestroy(go);
            if (go.m_Destroyed) return;
            var parent = go.m_Transform.m_Parent;
            if (!ReferenceEquals(parent, null)) parent.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            MarkDestroyed(go);
        }

        private static void CallOnDestroy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !c.m_Awoken) continue;
                c.m_Awoken = false; // OnDestroy once
                SafeCall(c.Internal_OnDestroy);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (!child.m_GameObject.m_Destroyed) CallOnDestroy(child.m_GameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.m_Transform.m_Children.ToArray())
                MarkDestroyed(child.m_GameObject);
            foreach (var c in go.m_Components)
            {
                if (c is MonoBehaviour mb) { StopAllCoroutinesOf(mb); CancelInvoke(mb, null); }
                c.m_Destroyed = true;
                c.m_EnabledState = false;
            }
            go.m_Destroyed = true;
            s_RegistryDirty = true;
            foreach (var c in go.m_Components)
                if (c is MonoBehaviour mb) mb.CancelDestroyToken();
        }

        private static void ProcessPendingDestroy()
        {
            if (s_PendingDestroy.Count == 0) return;
            float now = Time.time;
            var due = new List<Object>();
            for (int i = 0; i < s_PendingDestroy.Count; i++)
            {
                if (s_PendingDestroy[i].time <= now)
                {
                    due.Add(s_PendingDestroy[i].obj);
                    s_PendingDestroy.RemoveAt(i);
                    i--;
                }
            }
            foreach (var o in due) DestroyNow(o);
        }

        // ---------------- coroutines ----------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            EnsureContext();
            var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Add(routine);
            owner.m_Coroutines.Add(c);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null || c.m_Done) return;
            Finish(c);
        }

        internal static void StopAllCoroutinesOf(MonoBehaviour mb)
        {
            if (mb.m_Coroutines.Count == 0) return;
            foreach (var c in mb.m_Coroutines.ToArray()) Finish(c);
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            c.m_WaitObject = null;
            c.m_Owner?.m_Coroutines.Remove(c);
        }

        private static void Advance(Coroutine c)
        {
            int guard = 0;
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { Finish(c); return; }
                if (c.m_Owner == null || c.m_Owner.m_Destroyed) { Finish(c); return; }
                IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
                    if (c.m_Stack.Count == 0) { Finish(c); ResumeWaitersOf(c); return; }
                    continue;
                }
                object y = top.Current;
                c.m_WaitFrame = Time.frameCount;
                c.m_WaitObject = null;
                switch (y)
                {
                    case null:
                        c.m_Wait = Coroutine.WaitKind.NextFrame;
                        return;
                    case WaitForSeconds ws:
                        c.m_Wait = Coroutine.WaitKind.Seconds;
                        c.m_WaitTime = Time.timeAsDouble + ws.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_Wait = Coroutine.WaitKind.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        c.m_Wait = Coroutine.WaitKind.FixedUpdate;
                        return;
                    case Coroutine other:
                        if (ReferenceEquals(other, c)) { c.m_Wait = Coroutine.WaitKind.NextFrame; return; }
                        c.m_Wait = Coroutine.WaitKind.Coroutine;
                        c.m_WaitObject = other;
                        return;
                    case AsyncOperation op:
                        c.m_Wait = Coroutine.WaitKind.AsyncOperation;
                        c.m_WaitObject = op;
                        return;
                    case IEnumerator nested:
                        if (++guard > 10000) { c.m_Wait = Coroutine.WaitKind.NextFrame; return; }
                        c.m_Stack.Add(nested);
                        continue;
                    default:
                        c.m_Wait = Coroutine.WaitKind.NextFrame;
                        return;
                }
            }
        }

        /// <summary>As in Unity, a coroutine that yielded another one goes on as soon as that one has ended, in the same frame.</summary>
        private static void ResumeWaitersOf(Coroutine ended)
        {
            foreach (var w in s_Coroutines.ToArray())
                if (!w.m_Done && w.m_Wait == Coroutine.WaitKind.Coroutine && ReferenceEquals(w.m_WaitObject, ended)) Advance(w);
        }

        private enum CoroutinePhase { Fixed, Update, EndOfFrame }

        private static void ResumeCoroutines(CoroutinePhase phase)
        {
            if (s_Coroutines.Count == 0) return;
            int frame = Time.frameCount;
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner == null || c.m_Owner.m_Destroyed) { Finish(c); continue; }
                bool ready;
                switch (c.m_Wait)
                {
                    case Coroutine.WaitKind.NextFrame:
                        ready = phase == CoroutinePhase.Update && frame > c.m_WaitFrame;
                        break;
                    case Coroutine.WaitKind.Seconds:
                        ready = phase == CoroutinePhase.Update && frame > c.m_WaitFrame && Time.timeAsDouble + 1e-6 >= c.m_WaitTime;
                        break;
                    case Coroutine.WaitKind.EndOfFrame:
                        ready = phase == CoroutinePhase.EndOfFrame;
                        break;
                    case Coroutine.WaitKind.FixedUpdate:
                        ready = phase == CoroutinePhase.Fixed && frame > c.m_WaitFrame;
                        break;
                    case Coroutine.WaitKind.Coroutine:
                        ready = phase == CoroutinePhase.Update && frame > c.m_WaitFrame && ((Coroutine)c.m_WaitObject).m_Done;
                        break;
                    case Coroutine.WaitKind.AsyncOperation:
                        ready = phase == CoroutinePhase.Update && frame > c.m_WaitFrame && IsDoneSafe((AsyncOperation)c.m_WaitObject);
                        break;
                    default:
                        ready = phase == CoroutinePhase.Update;
                        break;
                }
                if (ready) Advance(c);
            }
            s_Coroutines.RemoveAll(x => x.m_Done);
        }

        private static bool IsDoneSafe(AsyncOperation op)
        {
            try { return op.isDone; }
            catch (Exception e) { Debug.LogException(e); return true; }
        }

        // ---------------- Invoke ----------------

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { Owner = mb, Method = method, Time = Time.time + Math.Max(0f, time), Repeat = repeat, Frame = Time.frameCount });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, mb) && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
            => s_Invokes.Exists(e => ReferenceEquals(e.Owner, mb) && (method == null || e.Method == method));

        private static void ProcessInvokes()
        {
            if (s_Invokes.Count == 0) return;
            float now = Time.time;
            int frame = Time.frameCount;
            foreach (var e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.Owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (now < e.Time || frame <= e.Frame) continue;
                if (e.Repeat > 0f) e.Time += e.Repeat; else s_Invokes.Remove(e);
                var methods = Messaging.FindMethods(e.Owner.GetType(), e.Method);
                MethodInfo m = Array.Find(methods, x => x.GetParameters().Length == 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                else InvokeMessage(e.Owner, m, null);
            }
        }

        // ---------------- async operations ----------------

        internal static void TrackOperation(AsyncOperation op)
        {
            if (!s_Operations.Contains(op)) s_Operations.Add(op);
        }

        internal static bool IsTracked(AsyncOperation op) => s_Operations.Contains(op);

        private static void ProcessOperations()
        {
            if (s_Operations.Count == 0) return;
            foreach (var op in s_Operations.ToArray())
            {
                if (IsDoneSafe(op))
                {
                    s_Operations.Remove(op);
                    op.FireCompleted();
                }
            }
        }

        // ---------------- frame ----------------

        internal static void Step()
        {
            if (s_InStep) throw new InvalidOperationException("EngineLoop.Step is not re-entrant");
            s_InStep = true;
            s_LoopThread = Thread.CurrentThread;
            EnsureContext();
            try
            {
                s_Phase = 1;
                s_Context.RunPending();

                if (!s_FocusSent && s_Behaviours.Count > 0)
                {
                    s_FocusSent = true;
                    SendToBehaviours(t => t.OnApplicationFocus, new object[] { true });
                }

                // Start, for behaviours not started yet (new ones started by Start get theirs this frame too)
                for (int pass = 0; pass < 16; pass++)
                {
                    bool any = false;
                    foreach (var mb in s_Behaviours.ToArray())
                    {
                        if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledState) continue;
                        mb.m_Started = true;
                        any = true;
                        mb.Internal_Start();
                    }
                    if (!any) break;
                }

                // FixedUpdate (one fixed step per frame)
                Time.s_InFixedTimeStep = true;
                // FixedUpdate runs exactly once per Step here, whereas Unity runs it zero or more
                // times per frame, depending on how much time has passed against the fixed
                // timestep.
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledState) continue;
                    var m = mb.Messages.FixedUpdate;
                    if (m != null) InvokeMessage(mb, m, null);
                }
                ResumeCoroutines(CoroutinePhase.Fixed);
                Time.s_InFixedTimeStep = false;

                // Update
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledState) continue;
                    var m = mb.Messages.Update;
                    if (m != null) InvokeMessage(mb, m, null);
                }
                RaiseHook(EngineLoop.s_Updating);

                // coroutines (yield null, WaitForSeconds, custom instructions, operations), Invoke
                ResumeCoroutines(CoroutinePhase.Update);
                ProcessInvokes();
                foreach (var t in s_Ticks.ToArray())
                {
                    if (((Object)t).m_Destroyed) continue;
                    try { t.EngineTick(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                ProcessOperations();

                // LateUpdate
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledState) continue;
                    var m = mb.Messages.LateUpdate;
                    if (m != null) InvokeMessage(mb, m, null);
                }
                RaiseHook(EngineLoop.s_LateUpdating);

                // OnGUI (once a frame: the frame's pointer release is its one event)
                foreach (var mb in s_Behaviours.ToArray())
                {
                    // OnGUI is called once per frame here, whereas Unity calls it several times
                    // per frame, at least once for layout and once for repaint, plus once for each
                    // input event.
                    if (mb.m_Destroyed || !mb.m_Started || !mb.isActiveAndEnabled) continue;
                    var m = mb.Messages.OnGUI;
                    if (m != null) InvokeMessage(mb, m, null);
                }

                // end of frame
                s_Phase = 2;
                ResumeCoroutines(CoroutinePhase.EndOfFrame);
                ProcessPendingDestroy();
                SceneManagement.SceneManager.ProcessPendingLoad();
                if (s_QuitRequested && !s_QuitProcessed)
                {
                    s_QuitProcessed = true;
                    SendToBehaviours(t => t.OnApplicationQuit, null);
                    Application.RaiseQuitting();
                    SafeCall(PlayerPrefs.Save);
                }
                CompactRegistry();
            }
            finally
            {
                s_Phase = 0;
                Time.AdvanceFrame();
                s_InStep = false;
            }
        }

        private static void RaiseHook(Action hook)
        {
            if (hook == null) return;
            foreach (Action a in hook.GetInvocationList()) SafeCall(a);
        }

        internal static void SendToBehaviours(Func<MessageTable, MethodInfo> pick, object[] args)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Awoken || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                var m = pick(mb.Messages);
                if (m == null) continue;
                InvokeMessage(mb, m, m.GetParameters().Length == 0 ? null : args);
            }
        }

        internal static void RequestQuit()
        {
            s_QuitRequested = true;
        }

        internal static void Reset()
        {
            foreach (var go in s_GameObjects.ToArray())
            {
                foreach (var c in go.m_Components)
                {
                    c.m_Destroyed = true;
                    c.m_EnabledState = false;
                    if (c is MonoBehaviour mb) mb.m_Coroutines.Clear();
                }
                go.m_Destroyed = true;
            }
            foreach (var mb in s_Behaviours.ToArray()) mb.CancelDestroyToken();
            Application.CancelExitToken();
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Ticks.Clear();
            foreach (var c in s_Coroutines) { c.m_Done = true; c.m_Stack.Clear(); }
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Invokes.Clear();
            s_Operations.Clear();
            s_Context.Clear();
            s_LoopThread = Thread.CurrentThread;
            s_CaptureAdded = null;
            s_DeferActivation = false;
            s_QuitRequested = false;
            s_QuitProcessed = false;
            s_FocusSent = false;
            s_RegistryDirty = false;
            Time.ResetTime();
            Application.ResetState();
            PlayerPrefs.ResetCache();
            Screen.ResetState();
            GUIUtility.ResetState();
            UnityEngine.Rendering.OnDemandRendering.renderFrameInterval = 1;
            SceneManagement.SceneManager.ResetState();
        }
    }
}
