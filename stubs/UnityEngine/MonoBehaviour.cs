// Stand-in for UnityEngine.MonoBehaviour and coroutines: StartCoroutine runs the body to its first yield at once;
// the frame loop resumes it after `yield return null` (next frame), WaitForSeconds (simulated clock) or a nested
// Coroutine (when that one finishes). Coroutines end when their behaviour is destroyed or its object deactivated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnableCalled;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (m_Destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            Engine.AddCoroutine(c);
            c.Step();
            return c;
        }

        /// <summary>Stops that coroutine only; coroutines it started keep running.</summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour m_Owner;
        private readonly IEnumerator m_Routine;
        private readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        private int m_YieldFrame;
        private double m_ResumeAt = -1;   // >= 0 while in a WaitForSeconds
        private Coroutine m_WaitingOn;    // set while in `yield return <Coroutine>`
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }

        internal MonoBehaviour Owner => m_Owner;

        /// <summary>Called once per frame after Update: resumes the coroutine if what it waits for is over.</summary>
        internal void Tick()
        {
            if (m_Done) return;
            if (!Object.IsAlive(m_Owner) || !m_Owner.gameObject.activeInHierarchy) { Stop(); return; }
            if (m_WaitingOn != null || Time.frameCount <= m_YieldFrame) return;
            if (m_ResumeAt >= 0 && Engine.Clock + 1e-6 < m_ResumeAt) return;
            Step();
        }

        /// <summary>Runs the body to its next yield and records what it waits for.</summary>
        internal void Step()
        {
            m_ResumeAt = -1;
            m_WaitingOn = null;
            bool more;
            try { more = m_Routine.MoveNext(); }
            catch (Exception e) { Engine.LogException(e); more = false; }
            if (!more) { Finish(); return; }
            m_YieldFrame = Time.frameCount;
            switch (m_Routine.Current)
            {
                case WaitForSeconds w:
                    m_ResumeAt = Engine.Clock + w.m_Seconds;
                    break;
                case Coroutine child when child != this:
                    if (!child.m_Done) { m_WaitingOn = child; child.m_Waiters.Add(this); }
                    break;
                case IEnumerator nested:
                    Coroutine started = m_Owner.StartCoroutine(nested);
                    if (started != null && !started.m_Done) { m_WaitingOn = started; started.m_Waiters.Add(this); }
                    break;
            }
        }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            Engine.RemoveCoroutine(this);
        }

        /// <summary>Ends the coroutine and resumes, at once, the coroutines that were waiting for it.</summary>
        private void Finish()
        {
            Stop();
            foreach (Coroutine w in m_Waiters.ToArray())
                if (!w.m_Done && w.m_WaitingOn == this && Object.IsAlive(w.m_Owner) && w.m_Owner.gameObject.activeInHierarchy) w.Step();
            m_Waiters.Clear();
        }
    }
}
