// Stand-in for the engine's coroutines: Coroutine, YieldInstruction, WaitForSeconds (scaled time),
// WaitForSecondsRealtime (unscaled), WaitForEndOfFrame, waiting on a Coroutine and running a nested IEnumerator.
// A stand-in.
using System;
using System.Collections;
using System.Collections.Generic;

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

    /// <summary>
    /// WaitForSecondsRealtime derives from YieldInstruction in this stub, unlike Unity, where it is
    /// a CustomYieldInstruction and so also an IEnumerator; the runner here recognises it by type
    /// instead.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Scaled, Unscaled, EndOfFrame, Routine, Operation }

        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool finished;
        internal bool completed;
        internal Wait wait;
        internal int yieldFrame;
        internal double until;
        internal AsyncOperation operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        // Runs at once up to the first yield.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.finished)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.finished = true;
                    return;
                }
                if (co.finished)
                {
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Complete(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    if (other.completed)
                    {
                        continue;
                    }
                    // A stopped coroutine never completes, so whoever waits on it waits for ever, as in the engine.
                    other.waiters.Add(co);
                    co.wait = Coroutine.Wait.Routine;
                    return;
                }
                co.yieldFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w:
                        co.wait = Coroutine.Wait.Scaled;
                        co.until = Time.timeD + w.seconds;
                        break;
                    case WaitForSecondsRealtime w:
                        co.wait = Coroutine.Wait.Unscaled;
                        co.until = Time.unscaledD + w.seconds;
                        break;
                    case WaitForEndOfFrame _:
                        co.wait = Coroutine.Wait.EndOfFrame;
                        break;
                    case AsyncOperation op:
                        co.wait = Coroutine.Wait.Operation;
                        co.operation = op;
                        break;
                    default:
                        co.wait = Coroutine.Wait.NextFrame;
                        break;
                }
                return;
            }
        }

        static void Complete(Coroutine co)
        {
            co.finished = true;
            co.completed = true;
            foreach (Coroutine waiter in co.waiters)
            {
                if (!waiter.finished)
                {
                    Advance(waiter);
                }
            }
            co.waiters.Clear();
        }

        // Resumes the coroutines whose wait is over: the per-frame pass after Update, or the end-of-frame pass.
        internal static void Run(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (!co.finished && Ready(co, endOfFrame))
                {
                    Advance(co);
                }
            }
            running.RemoveAll(c => c.finished);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            const double epsilon = 1e-7;
            if (co.wait == Coroutine.Wait.EndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || Time.frameCount <= co.yieldFrame)
            {
                return false;
            }
            switch (co.wait)
            {
                case Coroutine.Wait.NextFrame:
                    return true;
                case Coroutine.Wait.Scaled:
                    return Time.timeD + epsilon >= co.until;
                case Coroutine.Wait.Unscaled:
                    return Time.unscaledD + epsilon >= co.until;
                case Coroutine.Wait.Operation:
                    return co.operation.isDone;
                default:
                    return false;
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running)
            {
                if (ReferenceEquals(co.owner, owner))
                {
                    co.finished = true;
                }
            }
        }

        internal static void StopAll(GameObject go)
        {
            foreach (Coroutine co in running)
            {
                if (ReferenceEquals(co.owner.go, go))
                {
                    co.finished = true;
                }
            }
        }

        internal static void Reset() => running.Clear();
    }
}
