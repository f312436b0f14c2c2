// Plain stand-in for Unity's player loop (not the real engine; the host's API): lifecycle messages
// found by reflection, coroutines, simulated time, trigger detection, animators, end-of-frame
// destroys. One frame is one fixed step of 0.02 s (scaled by Time.timeScale).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the simulated scene for the host. Frame moves the scene through one frame's stages.
    /// Refresh and UpdateActive send Awake, OnEnable and OnDisable as activation changes, and queue
    /// Start for the next RunStarts. Destroys wait in a queue until FlushDestroys at the end of the
    /// frame. Coroutines step whenever Resume finds their yielded wait satisfied. Unlike Unity,
    /// time is never measured and Frame sends no LateUpdate.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Component> all = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        private static double fixedBacklog;

        /// <summary>Every exception thrown inside a message, coroutine or tween step (logged, then ignored, like Unity).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Invoked in the tween stage of each frame with the frame's (scaled) deltaTime.</summary>
        public static event Action<float> OnTweenStep;

        /// <summary>Invoked by Reset after the scene is gone.</summary>
        public static event Action OnReset;

        /// <summary>
        /// One frame: Starts, fixed step (FixedUpdate, WaitForFixedUpdate, triggers), Starts, Update,
        /// coroutines, tweens, animators, WaitForEndOfFrame, destroys.
        /// </summary>
        public static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            fixedBacklog += Time.deltaTime;
            while (fixedBacklog >= Time.fixedDeltaTime - 1e-6)
            {
                fixedBacklog -= Time.fixedDeltaTime;
                float dt = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Resume(c => c.wait is WaitForFixedUpdate);
                Physics2D.Step();
                Time.deltaTime = dt;
            }
            RunStarts();
            Broadcast("Update");
            Resume(c => c.waitFrame < Time.frameCount && Ready(c));
            try
            {
                OnTweenStep?.Invoke(Time.deltaTime);
            }
            catch (Exception e)
            {
                Report(e);
            }
            foreach (Component c in all.ToArray())
            {
                if (c is Animator a && !a.destroyed)
                {
                    a.Advance(Time.deltaTime);
                }
            }
            Resume(c => c.wait is WaitForEndOfFrame);
            FlushDestroys();
            Input.EndFrame();
        }

        /// <summary>Runs ceil(seconds / 0.02) frames.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / 0.02 - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Destroys every object (OnDisable/OnDestroy are sent), clears coroutines, time, input,
        /// Resources' cache, the host settings of Application and the play log, reseeds Random with
        /// 0, raises OnReset and finally clears Exceptions.
        /// </summary>
        public static void Reset()
        {
            foreach (Component c in all.ToArray())
            {
                if (c is Transform t && t._parent == null)
                {
                    DestroyNow(t.gameObject);
                }
            }
            foreach (Component c in all)
            {
                // Whatever the teardown itself created is gone too.
                c.destroyed = true;
                c.gameObject.destroyed = true;
            }
            all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            Physics2D.Reset();
            fixedBacklog = 0;
            Time.Reset();
            Input.Reset();
            Random.InitState(0);
            Resources.Reset();
            Application.Reset();
            AudioSource.Played.Clear();
            OnReset?.Invoke();
            Exceptions.Clear();
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null)
            {
                e = tie.InnerException;
            }
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- messages ----

        private static MethodInfo Find(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out MethodInfo found))
            {
                return found;
            }
            for (int pass = withArg ? 1 : 0; pass >= 0 && found == null; pass--)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.IsGenericMethod && m.GetParameters().Length == pass)
                        {
                            found = m;
                            break;
                        }
                    }
                }
            }
            return methods[(type, name, withArg)] = found;
        }

        /// <summary>Calls the message on one behaviour; exceptions are reported, not thrown.</summary>
        internal static object Send(MonoBehaviour m, string name, object arg = null, bool withArg = false)
        {
            MethodInfo mi = Find(m.GetType(), name, withArg);
            if (mi == null)
            {
                return null;
            }
            try
            {
                return mi.Invoke(m, mi.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (Exception e)
            {
                Report(e);
                return null;
            }
        }

        /// <summary>Sends to every (even disabled) behaviour of an object, as triggers and animation events do.</summary>
        internal static void SendToObject(GameObject go, string name, object arg = null, bool withArg = false)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour m && !m.destroyed && m.awoken)
                {
                    Send(m, name, arg, withArg);
                }
            }
        }

        private static void Broadcast(string name)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (m.isOn && m.started && !m.destroyed)
                {
                    Send(m, name);
                }
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (m.isOn && !m.destroyed)
                {
                    Send(m, "OnApplicationPause", paused, true);
                }
            }
        }

        private static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                MonoBehaviour[] list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour m in list)
                {
                    if (m.isOn && !m.started && !m.destroyed)
                    {
                        m.started = true;
                        if (Send(m, "Start") is IEnumerator routine)
                        {
                            StartCoroutine(m, routine);
                        }
                    }
                }
            }
        }

        // ---- activation ----

        internal static void UpdateActive(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour m)
                {
                    Refresh(m);
                }
            }
            foreach (Transform ch in go.transform.children.ToArray())
            {
                UpdateActive(ch.gameObject);
            }
        }

        /// <summary>Brings one behaviour in line with activeInHierarchy and enabled.</summary>
        internal static void Refresh(MonoBehaviour m)
        {
            if (m.destroyed)
            {
                return;
            }
            if (!m.awoken && m.gameObject.activeInHierarchy)
            {
                m.awoken = true;
                Send(m, "Awake");
                if (m.destroyed)
                {
                    return;
                }
            }
            bool active = m.gameObject.activeInHierarchy;
            if (!active)
            {
                StopCoroutines(m);
            }
            bool want = active && m._enabled;
            if (want == m.isOn)
            {
                return;
            }
            m.isOn = want;
            if (want)
            {
                if (!m.started)
                {
                    pendingStart.Add(m);
                }
                Send(m, "OnEnable");
            }
            else
            {
                Send(m, "OnDisable");
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        private static void FlushDestroys()
        {
            if (pendingDestroy.Count == 0)
            {
                return;
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list)
                {
                    DestroyNow(o);
                }
            }
            all.RemoveAll(c => c.destroyed);
            behaviours.RemoveAll(m => m.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                Transform t = go.transform;
                if (t._parent != null)
                {
                    t._parent.children.Remove(t);
                    t._parent = null;
                }
                DestroyTree(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform on its own is skipped silently here, while Unity also
                // refuses but logs an error telling the caller to destroy the GameObject instead.
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                }
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform ch in go.transform.children.ToArray())
            {
                DestroyTree(ch.gameObject);
            }
            foreach (Component c in go.components.ToArray())
            {
                DestroyComponent(c);
            }
            go.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c is MonoBehaviour m)
            {
                if (m.isOn)
                {
                    m.isOn = false;
                    Send(m, "OnDisable");
                }
                StopCoroutines(m);
                if (m.awoken)
                {
                    Send(m, "OnDestroy");
                }
                pendingStart.Remove(m);
            }
            c.destroyed = true;
            if (!(c is Transform))
            {
                c.gameObject.components.Remove(c);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c != null && !c.done)
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour m)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == m)
                {
                    StopCoroutine(c);
                }
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds w:
                    return Time.timeAsDouble + 1e-5 >= c.waitUntil;
                case WWW www:
                    return www.isDone;
                case WaitForFixedUpdate _:
                case WaitForEndOfFrame _:
                case Coroutine _:
                    return false;
                default:
                    return true;
            }
        }

        private static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && ready(c))
                {
                    Step(c);
                }
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    more = false;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    StopCoroutine(c);
                    Coroutine w = c.waiter;
                    if (w != null && !w.done && w.wait == c)
                    {
                        Step(w);
                    }
                    return;
                }
                object y = c.routine.Current;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds ws)
                {
                    c.waitUntil = Time.timeAsDouble + ws.seconds;
                }
                else if (y is IEnumerator nested)
                {
                    y = StartCoroutine(c.owner, nested);
                }
                c.wait = y;
                if (y is Coroutine other)
                {
                    if (other.done)
                    {
                        continue;
                    }
                    other.waiter = c;
                }
                return;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object wait;
        internal int waitFrame;
        internal double waitUntil;
        internal bool done;
        internal Coroutine waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    /// <summary>Scaled (Time.timeScale) simulated time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Simulated time: every frame lasts 0.02 s times timeScale.</summary>
    public static class Time
    {
        private static double now;

        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This is fixed at 0.02 and is read-only, while Unity's fixedDeltaTime defaults to 0.02
        /// but can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// frameCount and timeAsDouble are internal here, while Unity's Time exposes both publicly.
        /// </summary>
        internal static int frameCount { get; private set; }
        internal static double timeAsDouble { get { return now; } }

        internal static void BeginFrame()
        {
            frameCount++;
            // Real time is never measured: a timeScale of 0.5 gives 0.01 every frame, while
            // Unity's deltaTime is the measured frame time, capped by maximumDeltaTime.
            deltaTime = 0.02f * timeScale;
            now += 0.02 * timeScale;
        }

        internal static void Reset()
        {
            now = 0;
            frameCount = 0;
            timeScale = 1f;
            deltaTime = 0f;
        }
    }
}
