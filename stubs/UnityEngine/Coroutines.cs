// Stand-in for the engine's coroutine types (YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, AsyncOperation) and the stepping of a coroutine: what a yielded value makes
// it wait for. EngineHost's frame loop resumes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Operations here finish at once (Resources.UnloadUnusedAssets).
    public class AsyncOperation : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Done }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        internal Wait m_Wait;
        // Frame in which the routine last yielded: it resumes in a later frame.
        internal int m_WaitFrame;
        internal float m_ResumeTime;
        object m_WaitObject;
        PropertyInfo m_IsDone;
        // Coroutines waiting for this one to end, resumed as soon as it does.
        readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }

        // Whether the frame loop's coroutine pass (after Update) resumes it in this frame.
        internal bool ReadyAfterUpdate()
        {
            if (m_Done || Time.frameCount <= m_WaitFrame)
                return false;
            switch (m_Wait)
            {
                case Wait.NextFrame:
                    return true;
                case Wait.Seconds:
                    return Time.time >= m_ResumeTime;
                case Wait.Done:
                    return (bool)m_IsDone.GetValue(m_WaitObject, null);
            }
            return false;
        }

        internal bool WaitsForEndOfFrame
        {
            get { return !m_Done && m_Wait == Wait.EndOfFrame; }
        }

        // Runs the routine to its next yield and notes what it waits for.
        internal void Step()
        {
            while (!m_Done)
            {
                bool more;
                try
                {
                    more = m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Messages.Report(e);
                    Stop();
                    return;
                }
                if (m_Done)
                    return;
                if (!more)
                {
                    Stop();
                    foreach (Coroutine waiter in m_Waiters.ToArray())
                    {
                        if (!waiter.m_Done)
                            waiter.Step();
                    }
                    m_Waiters.Clear();
                    return;
                }
                object current = m_Routine.Current;
                m_WaitFrame = Time.frameCount;
                IEnumerator nested = current as IEnumerator;
                Coroutine other = current as Coroutine;
                if (nested != null)
                    other = m_Owner.StartCoroutine(nested);
                if (other != null)
                {
                    if (other.m_Done)
                    {
                        if (nested != null)
                            continue;
                        m_Wait = Wait.NextFrame;
                        return;
                    }
                    m_Wait = Wait.Routine;
                    other.m_Waiters.Add(this);
                    return;
                }
                WaitForSeconds seconds = current as WaitForSeconds;
                if (seconds != null)
                {
                    m_Wait = Wait.Seconds;
                    m_ResumeTime = Time.time + seconds.m_Seconds;
                    return;
                }
                if (current is WaitForEndOfFrame)
                {
                    m_Wait = Wait.EndOfFrame;
                    return;
                }
                // Anything with an isDone flag (a download) is waited for.
                m_IsDone = current == null ? null : current.GetType().GetProperty("isDone", typeof(bool));
                if (m_IsDone != null)
                {
                    m_Wait = Wait.Done;
                    m_WaitObject = current;
                    return;
                }
                m_Wait = Wait.NextFrame;
                return;
            }
        }
    }
}
