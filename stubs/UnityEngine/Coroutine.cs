// Stand-in for Unity's coroutine and yield instruction types; EngineLoop runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Coroutine keeps a stack of nested enumerators for EngineLoop to step through and records
    /// what the last yield waits for. Wait picks the phase to resume in and, for timed waits, the
    /// time to resume at. Ready then tests that time, another coroutine's Done flag, keepWaiting or
    /// isDone, and treats any other value, null included, as ready at once.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal EngineLoop.WaitPhase Phase;
        object waitingFor;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Owner = owner;
            Routine = routine;
            MethodName = methodName;
            Stack.Push(routine);
        }

        internal void Wait(object current)
        {
            waitingFor = current;
            Phase = current is WaitForEndOfFrame ? EngineLoop.WaitPhase.EndOfFrame
                : current is WaitForFixedUpdate ? EngineLoop.WaitPhase.FixedUpdate : EngineLoop.WaitPhase.Update;
            WaitForSeconds seconds = current as WaitForSeconds;
            if (seconds != null) resumeAt = Time.time + seconds.seconds;
            WaitForSecondsRealtime realtime = current as WaitForSecondsRealtime;
            if (realtime != null) resumeAt = Time.realtimeSinceStartup + realtime.waitTime;
        }

        internal bool Ready()
        {
            if (waitingFor is WaitForSeconds) return Time.time >= resumeAt;
            if (waitingFor is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= resumeAt;
            if (waitingFor is Coroutine) return ((Coroutine)waitingFor).Done;
            if (waitingFor is CustomYieldInstruction) return !((CustomYieldInstruction)waitingFor).keepWaiting;
            if (waitingFor is AsyncOperation) return ((AsyncOperation)waitingFor).isDone;
            return true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }

        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }
}
