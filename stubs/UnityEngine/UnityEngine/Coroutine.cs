// Stand-in for Unity's Coroutine handle (engine replaced by a plain .NET stand-in).
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string MethodName;
        internal Coroutine Parent;
        internal Coroutine NestedChild;
        internal bool Finished;

        // What the coroutine waits for (set after each step).
        internal CoroutineWait Wait;
        internal int ResumeFrame;
        internal float ResumeTime;
        internal int ResumeFixedStep;
        internal object WaitTarget;

        internal Coroutine()
        {
        }
    }

    internal enum CoroutineWait
    {
        NextFrame,
        Seconds,
        EndOfFrame,
        FixedUpdate,
        Coroutine,
        AsyncOperation,
    }
}
