// Stand-in for the Unity engine's player loop (not the engine): the host (the example, the tests)
// calls Frame() once a frame, or Run() until Application.Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 30f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static int FrameCount { get; private set; }
        public static bool Quitting { get; internal set; }

        // A clean engine: no objects, no coroutines, time at zero, PlayerPrefs read again.
        public static void Reset()
        {
            Objects.Clear();
            coroutines.Clear();
            FrameCount = 0;
            Time.time = 0f;
            Quitting = false;
            PlayerPrefs.values = null;
            Input.pressed.Clear();
            Input.next.Clear();
        }

        // One frame: Start (first time), Update, then the coroutines that are due.
        public static void Frame()
        {
            FrameCount++;
            Time.time += FrameTime;
            Input.pressed = new HashSet<KeyCode>(Input.next);
            Input.next.Clear();
            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.gameObject.activeSelf || !behaviour.enabled) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.SendMessage("Start");
                }
                behaviour.SendMessage("Update");
            }
            // Coroutines keep stepping when their object is made inactive, where Unity stops them.
            foreach (var co in coroutines.ToArray())
            {
                if (!co.done && Due(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // The frame loop at 30 frames a second until Application.Quit.
        public static void Run()
        {
            while (!Quitting)
            {
                Frame();
                // Application.targetFrameRate is ignored, where Unity honours it; the loop sleeps
                // 1/30 s after each frame's work.
                Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
            }
        }

        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>().ToArray());
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static bool Due(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.time >= co.waitUntil;
                case Coroutine inner: return inner.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.Log(string.Format("Exception in coroutine of {0}: {1}", co.owner.GetType().Name, e));
                more = false;
            }
            if (!more)
            {
                co.done = true;
                return;
            }
            co.wait = co.routine.Current;
            if (co.wait is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
            else if (co.wait is IEnumerator nested) co.wait = StartCoroutine(co.owner, nested);
        }
    }
}
