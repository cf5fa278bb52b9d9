// Stand-in for the Unity engine: the coroutine scheduler. A coroutine runs at once up to its
// first yield, then resumes in the phase its yield names: null (after Update), WaitForSeconds
// (scaled time), WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, another
// Coroutine or AsyncOperation; a yielded IEnumerator runs nested, in place.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Coroutines
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            s_Running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co) => co.m_Done = true;

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running)
                if (ReferenceEquals(co.m_Owner, owner)) co.m_Done = true;
        }

        internal static void Resume(Phase phase)
        {
            Coroutine[] all = s_Running.ToArray();
            foreach (var co in all)
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                if (Ready(co, phase)) Step(co);
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            switch (co.m_Wait)
            {
                case Wait.NextFrame: return phase == Phase.Update && Engine.FrameCount > co.m_Frame;
                case Wait.Scaled: return phase == Phase.Update && Engine.ScaledTimeExact >= co.m_Until;
                case Wait.Realtime: return phase == Phase.Update && Engine.RealtimeSinceStartup >= co.m_Until;
                case Wait.EndOfFrame: return phase == Phase.EndOfFrame;
                case Wait.Fixed: return phase == Phase.FixedUpdate;
                case Wait.Other: return phase == Phase.Update && co.m_WaitOn.m_Done;
                case Wait.Async: return phase == Phase.Update && co.m_Async.isDone;
                default: return false;
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.m_Done = true;
                    return;
                }
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                    continue;
                }
                object yielded = top.Current;
                switch (yielded)
                {
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        co.m_Wait = Wait.Scaled;
                        co.m_Until = Engine.ScaledTimeExact + w.m_Seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        co.m_Wait = Wait.Realtime;
                        co.m_Until = Engine.RealtimeSinceStartup + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_Wait = Wait.Fixed;
                        return;
                    case Coroutine other:
                        co.m_Wait = Wait.Other;
                        co.m_WaitOn = other;
                        return;
                    case AsyncOperation op:
                        co.m_Wait = Wait.Async;
                        co.m_Async = op;
                        return;
                    default:
                        co.m_Wait = Wait.NextFrame;
                        co.m_Frame = Engine.FrameCount;
                        return;
                }
            }
        }

        internal enum Wait { NextFrame, Scaled, Realtime, EndOfFrame, Fixed, Other, Async }
    }
}

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal UnityStandIn.Coroutines.Wait m_Wait;
        internal double m_Until;
        internal int m_Frame;
        internal Coroutine m_WaitOn;
        internal AsyncOperation m_Async;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// This is a plain YieldInstruction that the scheduler matches by type, while Unity's
    /// WaitForSecondsRealtime is a CustomYieldInstruction with keepWaiting and a settable waitTime.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// Only isDone and completed exist here, and only Complete sets isDone, while Unity's
    /// AsyncOperation also reports progress, priority and allowSceneActivation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }

        /// <summary>Raised when the operation is done (at once for a handler added after that).</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            m_Completed?.Invoke(this);
        }
    }

    /// <summary>
    /// Only these members exist here, while Unity's Time also has smoothDeltaTime,
    /// maximumDeltaTime, timeSinceLevelLoad and more.
    /// </summary>
    public static class Time
    {
        public static float time => UnityStandIn.Engine.Time;
        public static float deltaTime => UnityStandIn.Engine.DeltaTime;
        public static float unscaledTime => UnityStandIn.Engine.UnscaledTime;
        public static float unscaledDeltaTime => UnityStandIn.Engine.UnscaledDeltaTime;
        public static float realtimeSinceStartup => UnityStandIn.Engine.RealtimeSinceStartup;
        public static int frameCount => UnityStandIn.Engine.FrameCount;
        /// <summary>
        /// fixedDeltaTime is read-only here and is changed through Engine.FixedDeltaTime, while
        /// Unity lets scripts assign Time.fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime => UnityStandIn.Engine.FixedDeltaTime;
        public static float fixedTime => UnityStandIn.Engine.FixedTime;
        public static float timeScale { get => UnityStandIn.Engine.TimeScale; set => UnityStandIn.Engine.TimeScale = value; }
    }
}
