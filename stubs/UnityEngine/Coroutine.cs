// Stand-in for the Unity engine's YieldInstruction family (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation)
// and the stepping of one coroutine: what each yielded value waits for, and when the routine resumes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A Coroutine advances its enumerator in Resume and records in SetWait what the yielded value
    /// waits for; ReadyInUpdatePhase then tells whether that wait is over. A finished routine
    /// resumes its waiters at once, and a stopped one frees them for the next frame.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;
        bool m_allow = true;

        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_isDone ? 1f : m_progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get { return m_allow; } set { m_allow = value; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Coroutine, Poll }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly string m_methodName;
        internal bool m_done;
        internal Wait m_wait;
        internal int m_frame;
        internal float m_until;
        internal object m_waitObj;
        List<Coroutine> m_waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_routine = routine;
            m_methodName = methodName;
        }

        internal bool OwnerAlive { get { return !m_owner.m_destroyed && m_owner.m_gameObject != null && m_owner.m_gameObject.activeInHierarchy; } }

        internal void Resume()
        {
            if (m_done) return;
            if (!OwnerAlive) { Stop(); return; }
            bool more;
            try { more = m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (m_done) return;
            if (!more) { Finish(); return; }
            SetWait(m_routine.Current);
        }

        void SetWait(object y)
        {
            m_frame = Time.frameCount;
            m_waitObj = null;
            m_wait = Wait.Frame;
            if (y == null) return;
            var wfs = y as WaitForSeconds;
            if (wfs != null) { m_wait = Wait.Seconds; m_until = Time.time + wfs.m_seconds; return; }
            if (y is WaitForEndOfFrame) { m_wait = Wait.EndOfFrame; return; }
            var nested = y as IEnumerator;
            if (nested != null)
            {
                var child = new Coroutine(m_owner, nested, null);
                EngineHost.AddCoroutine(child);
                child.Resume();
                y = child;
            }
            var co = y as Coroutine;
            if (co != null)
            {
                if (co.m_done) return;
                m_wait = Wait.Coroutine;
                m_waitObj = co;
                if (co.m_waiters == null) co.m_waiters = new List<Coroutine>();
                co.m_waiters.Add(this);
                return;
            }
            if (y is YieldInstruction && !(y is AsyncOperation)) return;
            // Unity treats any other yielded object as a one-frame wait, but this polls every
            // frame any type with a public bool isDone or keepWaiting member.
            if (Poller(y.GetType()) != null) { m_wait = Wait.Poll; m_waitObj = y; }
        }

        static readonly Dictionary<Type, Func<object, bool>> s_poll = new Dictionary<Type, Func<object, bool>>();

        // a yielded object that says when it is finished: `bool isDone` (AsyncOperation, WWW) or `bool keepWaiting`,
        // as a property or a field
        static Func<object, bool> Poller(Type t)
        {
            Func<object, bool> f;
            lock (s_poll)
            {
                if (s_poll.TryGetValue(t, out f)) return f;
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                foreach (var name in new[] { "isDone", "keepWaiting" })
                {
                    bool done = name == "isDone";
                    var p = t.GetProperty(name, flags);
                    if (p != null && p.PropertyType == typeof(bool)) { f = o => (bool)p.GetValue(o, null) == done; break; }
                    var fi = t.GetField(name, flags);
                    if (fi != null && fi.FieldType == typeof(bool)) { f = o => (bool)fi.GetValue(o) == done; break; }
                }
                return s_poll[t] = f;
            }
        }

        // checked in the coroutine phase after Update
        internal bool ReadyInUpdatePhase()
        {
            switch (m_wait)
            {
                case Wait.Frame: return Time.frameCount > m_frame;
                case Wait.Seconds: return Time.frameCount > m_frame && Time.time >= m_until;
                case Wait.Poll:
                    try { return Poller(m_waitObj.GetType())(m_waitObj); }
                    catch (Exception e) { Debug.LogException(e); return true; }
                default: return false;
            }
        }

        internal void Stop()
        {
            if (m_done) return;
            m_done = true;
            // whoever waits on a stopped routine goes on at the next frame
            if (m_waiters != null)
                foreach (var w in m_waiters)
                    if (!w.m_done && w.m_waitObj == this) { w.m_wait = Wait.Frame; w.m_waitObj = null; w.m_frame = Time.frameCount; }
            m_waiters = null;
        }

        void Finish()
        {
            m_done = true;
            var waiters = m_waiters;
            m_waiters = null;
            if (waiters != null)
                foreach (var w in waiters)
                    if (!w.m_done && w.m_waitObj == this) w.Resume();
        }
    }
}
