// Stand-in for the Unity engine: coroutines, yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingOn;
        internal int waitFrame;
        internal float resumeAt;
        internal bool finished;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public sealed class WaitUntil
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        /// <summary>
        /// WaitUntil is not a CustomYieldInstruction in this stub and Tick polls this member only
        /// for WaitUntil, so any other custom yield object waits a single frame, whereas Unity
        /// polls keepWaiting on every CustomYieldInstruction.
        /// </summary>
        internal bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    // An operation that finishes later (scene loading here; web requests in the Networking stand-in).
    // A subclass either overrides isDone or calls SetDone(); the player loop then raises `completed`
    // on the loop thread and resumes coroutines that yielded the operation.
    public class AsyncOperation
    {
        private volatile bool done;
        private float currentProgress;
        private bool completedRaised;
        private Action<AsyncOperation> completedHandlers;

        public AsyncOperation()
        {
            allowSceneActivation = true;
            PlayerLoop.TrackAsync(this);
        }

        public virtual bool isDone
        {
            get { return done; }
        }

        public virtual float progress
        {
            get { return isDone ? 1f : currentProgress; }
        }

        public bool allowSceneActivation { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (completedRaised)
                    value(this);
                else
                    completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        protected internal void SetProgress(float value)
        {
            currentProgress = value;
        }

        protected internal void SetDone()
        {
            done = true;
        }

        // Raises `completed` once, when done. Returns true when the operation needs no more polling.
        internal bool RaiseCompletedIfDone()
        {
            if (completedRaised)
                return true;
            if (!isDone)
                return false;
            completedRaised = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            if (handlers != null)
            {
                try
                {
                    handlers(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return true;
        }
    }

    // Runs the coroutines of all MonoBehaviours.
    internal static class Coroutines
    {
        private enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Child,
            Custom,
            Async
        }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear()
        {
            foreach (Coroutine c in running)
                c.finished = true;
            running.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            running.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            if (c.finished)
                return;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.finished)
                return;
            if (!more)
                Finish(c);
            else
                SetWait(c, c.routine.Current);
        }

        private static void Finish(Coroutine c)
        {
            c.finished = true;
            running.Remove(c);
            List<Coroutine> waiters = new List<Coroutine>(c.waiters);
            c.waiters.Clear();
            foreach (Coroutine w in waiters)
                Advance(w);
        }

        private static Wait KindOf(Coroutine c)
        {
            object y = c.waitingOn;
            if (y is WaitForSeconds)
                return Wait.Seconds;
            if (y is WaitForEndOfFrame)
                return Wait.EndOfFrame;
            if (y is Coroutine)
                return Wait.Child;
            if (y is WaitUntil)
                return Wait.Custom;
            if (y is AsyncOperation)
                return Wait.Async;
            return Wait.NextFrame;
        }

        private static void SetWait(Coroutine c, object y)
        {
            c.waitFrame = Time.frameCount;
            if (y is IEnumerator nested)
                y = Start(c.owner, nested);
            c.waitingOn = y;
            if (y is WaitForSeconds w)
                c.resumeAt = Time.time + w.seconds;
            if (y is Coroutine child)
            {
                if (child.finished)
                    c.waitingOn = null;
                else
                    child.waiters.Add(c);
            }
        }

        // Resumes the coroutines whose wait is over; endOfFrame selects the WaitForEndOfFrame ones.
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.finished)
                    continue;
                if (!Object.IsAlive(c.owner) || !c.owner.gameObject.activeInHierarchy)
                {
                    c.finished = true;
                    running.Remove(c);
                    continue;
                }
                Wait kind = KindOf(c);
                if (endOfFrame != (kind == Wait.EndOfFrame))
                    continue;
                bool ready;
                switch (kind)
                {
                    case Wait.NextFrame:
                        ready = Time.frameCount > c.waitFrame;
                        break;
                    case Wait.Seconds:
                        ready = Time.time >= c.resumeAt && Time.frameCount > c.waitFrame;
                        break;
                    case Wait.EndOfFrame:
                        ready = true;
                        break;
                    case Wait.Child:
                        ready = false;
                        break;
                    case Wait.Custom:
                        try
                        {
                            ready = !((WaitUntil)c.waitingOn).keepWaiting;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            c.finished = true;
                            running.Remove(c);
                            continue;
                        }
                        break;
                    case Wait.Async:
                        ready = ((AsyncOperation)c.waitingOn).isDone;
                        break;
                    default:
                        ready = true;
                        break;
                }
                if (ready)
                    Advance(c);
            }
        }

        private static void StopOne(Coroutine c)
        {
            c.finished = true;
            running.Remove(c);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, owner))
                StopOne(routine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (ReferenceEquals(c.owner, owner))
                    StopOne(c);
            }
        }
    }
}
