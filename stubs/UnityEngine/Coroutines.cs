// Stand-in for Unity's coroutine machinery: YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, AsyncOperation, plus the scheduler and Invoke timers the EngineHost loop drives.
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
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A finished operation (nothing here loads in the background).</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone
        {
            // Always true here; in Unity it stays false until the operation ends.
            get { return true; }
        }
    }

    /// <summary>A running coroutine: one enumerator of one MonoBehaviour, and what it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal bool done;
        internal object waitingOn;
        internal int resumeFrame;
        internal float resumeTime;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started: the routine is null");
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.root = routine;
            c.methodName = methodName;
            running.Add(c);
            Resume(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.owner == (object)owner && match(c))
                {
                    End(c);
                }
            }
        }

        /// <summary>Stops every coroutine of the owner (destroyed or deactivated).</summary>
        internal static void StopAll(MonoBehaviour owner)
        {
            Stop(owner, c => true);
        }

        static void End(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        /// <summary>Runs the routine to its next yield and records what it waits on.</summary>
        internal static void Resume(Coroutine c)
        {
            if (c.done)
            {
                return;
            }
            if (c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy)
            {
                End(c);
                return;
            }
            bool more;
            try
            {
                more = c.root.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.done)
            {
                return;
            }
            if (!more)
            {
                End(c);
                foreach (Coroutine w in c.waiters.ToArray())
                {
                    if (w.waitingOn == c)
                    {
                        w.waitingOn = null;
                        Resume(w);
                    }
                }
                return;
            }
            object y = c.root.Current;
            c.waitingOn = y;
            c.resumeFrame = Time.frameCount + 1;
            if (y is WaitForSeconds)
            {
                c.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.resumeFrame = Engine.inStep && !Engine.pastEndOfFrame ? Time.frameCount : Time.frameCount + 1;
            }
            else if (y is IEnumerator)
            {
                Coroutine child = Start(c.owner, (IEnumerator)y, null);
                c.waitingOn = child;
                y = child;
            }
            if (y is Coroutine)
            {
                Coroutine child = (Coroutine)y;
                if (child.done)
                {
                    c.waitingOn = null;
                }
                else
                {
                    child.waiters.Add(c);
                }
            }
        }

        /// <summary>Resumes every coroutine that is due in this part of the frame.</summary>
        internal static void RunDue(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || Time.frameCount < c.resumeFrame)
                {
                    continue;
                }
                object y = c.waitingOn;
                bool due;
                if (y is WaitForEndOfFrame)
                {
                    due = endOfFrame;
                }
                else if (endOfFrame)
                {
                    due = false;
                }
                else if (y is WaitForSeconds)
                {
                    due = Time.time >= c.resumeTime;
                }
                else if (y is Coroutine)
                {
                    due = ((Coroutine)y).done;
                }
                else if (y is WWW)
                {
                    due = ((WWW)y).isDone;
                }
                else if (y is AsyncOperation)
                {
                    due = ((AsyncOperation)y).isDone;
                }
                else
                {
                    due = true;
                }
                if (due)
                {
                    Resume(c);
                }
            }
        }
    }

    internal static class Invokes
    {
        sealed class Pending
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal float due;
        }

        static readonly List<Pending> pending = new List<Pending>();

        internal static void Clear()
        {
            pending.Clear();
        }

        internal static void Add(MonoBehaviour owner, string methodName, float time)
        {
            Pending p = new Pending();
            p.owner = owner;
            p.methodName = methodName;
            p.due = Time.time + time;
            pending.Add(p);
        }

        internal static void Cancel(MonoBehaviour owner, string methodName)
        {
            pending.RemoveAll(p => p.owner == (object)owner && (methodName == null || p.methodName == methodName));
        }

        internal static void RunDue()
        {
            foreach (Pending p in pending.ToArray())
            {
                if (!pending.Contains(p) || Time.time < p.due)
                {
                    continue;
                }
                pending.Remove(p);
                if (p.owner.isDestroyed)
                {
                    continue;
                }
                MethodInfo m = Messages.Find(p.owner.GetType(), p.methodName, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + p.owner.GetType().Name + "." + p.methodName + " couldn't be called.");
                    continue;
                }
                Messages.Call(p.owner, m, null);
            }
        }
    }
}
