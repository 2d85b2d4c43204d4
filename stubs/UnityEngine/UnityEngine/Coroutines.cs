// Stand-in for Unity's coroutine scheduler (runs the IEnumerators started by MonoBehaviour.StartCoroutine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Coroutines
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName, Coroutine parent)
        {
            Coroutine co = new Coroutine();
            co.Owner = owner;
            co.Routine = routine;
            co.MethodName = methodName;
            co.Parent = parent;
            _running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (!co.Finished && ReferenceEquals(co.Owner, owner) && match(co))
                {
                    Kill(co);
                }
            }
        }

        private static void Kill(Coroutine co)
        {
            co.Finished = true;
            _running.Remove(co);
            if (co.NestedChild != null && !co.NestedChild.Finished)
            {
                Kill(co.NestedChild);
            }
        }

        internal static void Clear()
        {
            _running.Clear();
        }

        private static void Step(Coroutine co)
        {
            if (co.Finished)
            {
                return;
            }
            bool moved;
            try
            {
                moved = co.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                moved = false;
            }
            if (co.Finished)
            {
                return;
            }
            if (!moved)
            {
                Finish(co);
                return;
            }
            Wait(co, co.Routine.Current);
        }

        private static void Finish(Coroutine co)
        {
            co.Finished = true;
            _running.Remove(co);
            Coroutine parent = co.Parent;
            if (parent != null && !parent.Finished && parent.Wait == CoroutineWait.Coroutine && ReferenceEquals(parent.WaitTarget, co))
            {
                parent.WaitTarget = null;
                parent.NestedChild = null;
                Step(parent);
            }
        }

        private static void Wait(Coroutine co, object instruction)
        {
            co.WaitTarget = null;
            co.ResumeFrame = Time.frameCount + 1;
            if (instruction == null)
            {
                co.Wait = CoroutineWait.NextFrame;
                return;
            }
            WaitForSeconds seconds = instruction as WaitForSeconds;
            if (seconds != null)
            {
                co.Wait = CoroutineWait.Seconds;
                co.ResumeTime = Time.time + seconds.Seconds;
                return;
            }
            if (instruction is WaitForEndOfFrame)
            {
                co.Wait = CoroutineWait.EndOfFrame;
                co.ResumeFrame = Player.InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                return;
            }
            if (instruction is WaitForFixedUpdate)
            {
                co.Wait = CoroutineWait.FixedUpdate;
                co.ResumeFixedStep = Player.FixedStep + 1;
                return;
            }
            Coroutine other = instruction as Coroutine;
            if (other != null)
            {
                if (other.Finished)
                {
                    co.Wait = CoroutineWait.NextFrame;
                    return;
                }
                co.Wait = CoroutineWait.Coroutine;
                co.WaitTarget = other;
                if (other.Parent == null)
                {
                    other.Parent = co;
                }
                return;
            }
            AsyncOperation operation = instruction as AsyncOperation;
            if (operation != null)
            {
                co.Wait = operation.isDone ? CoroutineWait.NextFrame : CoroutineWait.AsyncOperation;
                co.WaitTarget = operation;
                return;
            }
            IEnumerator nested = instruction as IEnumerator;
            if (nested != null)
            {
                Coroutine child = new Coroutine();
                child.Owner = co.Owner;
                child.Routine = nested;
                child.Parent = co;
                co.Wait = CoroutineWait.Coroutine;
                co.WaitTarget = child;
                co.NestedChild = child;
                _running.Add(child);
                Step(child);
                return;
            }
            co.Wait = CoroutineWait.NextFrame;
        }

        // After Update: yield null, WaitForSeconds, AsyncOperation and anything not handled elsewhere.
        internal static void RunUpdatePhase()
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co.Finished)
                {
                    continue;
                }
                bool resume = false;
                switch (co.Wait)
                {
                    case CoroutineWait.NextFrame:
                        resume = Time.frameCount >= co.ResumeFrame;
                        break;
                    case CoroutineWait.Seconds:
                        resume = Time.frameCount >= co.ResumeFrame && Time.time >= co.ResumeTime;
                        break;
                    case CoroutineWait.AsyncOperation:
                        resume = ((AsyncOperation)co.WaitTarget).isDone;
                        break;
                    case CoroutineWait.Coroutine:
                        resume = co.WaitTarget == null || ((Coroutine)co.WaitTarget).Finished;
                        break;
                }
                if (resume)
                {
                    Step(co);
                }
            }
        }

        internal static void RunFixedPhase()
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (!co.Finished && co.Wait == CoroutineWait.FixedUpdate && Player.FixedStep >= co.ResumeFixedStep)
                {
                    Step(co);
                }
            }
        }

        internal static void RunEndOfFramePhase()
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (!co.Finished && co.Wait == CoroutineWait.EndOfFrame && Time.frameCount >= co.ResumeFrame)
                {
                    Step(co);
                }
            }
        }
    }
}
