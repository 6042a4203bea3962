// Stand-in for the engine's player loop: simulated time, the script messages in the engine's order,
// coroutines and end-of-frame destruction. EngineLoop is not part of the engine's API: the host
// and the tests step it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly HashSet<Behaviour> onEnabled = new HashSet<Behaviour>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static float fixedAccumulator;

        /// <summary>While true (a scene being built), Awake and OnEnable wait for <see cref="EndLoading"/>.</summary>
        public static bool Loading { get; private set; }

        /// <summary>Set by Application.Quit: the host stops stepping.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Forgets every object and resets the clock (a new player).</summary>
        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.isDestroyed = true;
                foreach (var c in go.components) c.isDestroyed = true;
            }
            objects.Clear(); coroutines.Clear(); destroyQueue.Clear();
            awoken.Clear(); started.Clear(); onEnabled.Clear();
            fixedAccumulator = 0f; QuitRequested = false; Loading = false;
            Time.Reset();
        }

        public static void BeginLoading() => Loading = true;

        /// <summary>Makes the object a prefab: an asset outside the scene that never runs; its copies are active as it is authored.</summary>
        public static void MakePrefab(GameObject go) => go.isPrefab = true;

        public static void EndLoading()
        {
            Loading = false;
            foreach (var go in objects.ToList()) HierarchyActivityChanged(go, false);
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static IEnumerable<Component> AllComponents() =>
            objects.Where(o => !o.isDestroyed).SelectMany(o => o.components).Where(c => !c.isDestroyed).ToList();

        static IEnumerable<Behaviour> LiveBehaviours() =>
            AllComponents().OfType<Behaviour>().Where(b => b.isActiveAndEnabled).ToList();

        internal static void ComponentAdded(Component c)
        {
            if (!Loading && c is Behaviour b && c.gameObject.activeInHierarchy) Activate(b);
        }

        static void Activate(Behaviour b)
        {
            if (awoken.Add(b)) Send(b, "Awake");
            if (b.enabled && !b.isDestroyed && b.gameObject.activeInHierarchy && onEnabled.Add(b)) Send(b, "OnEnable");
        }

        static void Deactivate(Behaviour b)
        {
            if (onEnabled.Remove(b)) Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (Loading || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b); else Deactivate(b);
        }

        /// <summary>Sends Awake/OnEnable or OnDisable through a subtree whose activity may have changed.</summary>
        internal static void HierarchyActivityChanged(GameObject go, bool wasActive)
        {
            if (Loading) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive && !(now && go.components.OfType<Behaviour>().Any(b => !awoken.Contains(b)))) return;
            foreach (var c in go.components.ToList())
            {
                if (!(c is Behaviour b)) continue;
                if (now) Activate(b);
                else
                {
                    Deactivate(b);
                    if (b is MonoBehaviour mb) StopCoroutines(co => co.Owner == mb);
                }
            }
            foreach (Transform child in go.transform) HierarchyActivityChanged(child.gameObject, wasActive && child.gameObject.activeSelf);
        }

        internal static void Send(Component target, string message)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                string key = t.FullName + ":" + message;
                if (!messages.TryGetValue(key, out MethodInfo m))
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    messages[key] = m;
                }
                if (m == null) continue;
                try
                {
                    object r = m.Invoke(target, null);
                    if (r is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException);
                }
                return;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        /// <summary>A routine waiting on a finished coroutine goes on in the same frame.</summary>
        internal static void ResumeWaiters(Coroutine finished)
        {
            foreach (var co in coroutines.Where(c => !c.Done && c.Waiting == finished).ToList()) co.Advance();
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(which).ToList()) co.Finish();
        }

        internal static void ScheduleDestroy(Object obj, float delay) =>
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        /// <summary>Runs one frame of <paramref name="deltaSeconds"/> (unscaled).</summary>
        public static void Step(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);
            Input.NextFrame();
            FrameStart?.Invoke();
            fixedAccumulator += Time.deltaTime;
            // Time.deltaTime keeps the frame's value inside FixedUpdate here, unlike Unity, which
            // reports fixedDeltaTime as deltaTime during FixedUpdate.
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                FixedStep?.Invoke();
                foreach (var b in LiveBehaviours()) Send(b, "FixedUpdate");
            }
            // Start reaches a new behaviour only after this frame's FixedUpdate calls, so a
            // behaviour can get FixedUpdate before its Start here; Unity calls Start before a
            // behaviour's first FixedUpdate.
            foreach (var b in LiveBehaviours())
            {
                if (started.Add(b)) Send(b, "Start");
            }
            foreach (var b in LiveBehaviours()) Send(b, "Update");
            foreach (var p in AllComponents().OfType<ParticleSystem>().Where(p => p.gameObject.activeInHierarchy)) p.Simulate(Time.deltaTime);
            RunCoroutines(false);
            foreach (var b in LiveBehaviours()) Send(b, "LateUpdate");
            RunCoroutines(true);
            FrameEnd?.Invoke();
            DestroyDue();
        }

        /// <summary>Called at the start of each frame, before the scripts (the network stand-in reads here).</summary>
        public static event Action FrameStart;

        /// <summary>Called at the end of each frame (the network stand-in sends state here).</summary>
        public static event Action FrameEnd;

        /// <summary>Called once per fixed step before FixedUpdate (the physics stand-in hooks in here).</summary>
        public static event Action FixedStep;

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.Done) continue;
                if (co.Owner == null || !co.Owner.gameObject.activeInHierarchy) { co.Finish(); continue; }
                if ((co.Waiting is WaitForEndOfFrame) == endOfFrame && co.Ready()) co.Advance();
            }
            coroutines.RemoveAll(c => c.Done);
        }

        static void DestroyDue()
        {
            var due = destroyQueue.Where(d => d.Value <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.Value <= Time.time);
            foreach (var d in due)
            {
                if (d.Key is GameObject go) DestroyTree(go);
                else if (d.Key is Component c && !c.isDestroyed)
                {
                    // A single Behaviour gets OnDestroy here even if it was never awoken, while
                    // DestroyTree below checks awoken; Unity sends OnDestroy only to objects that
                    // were previously active.
                    if (c is Behaviour b) { Deactivate(b); Send(b, "OnDestroy"); }
                    c.isDestroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else if (d.Key != null) d.Key.isDestroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.isDestroyed) return;
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToList())
            {
                if (c is Behaviour b)
                {
                    Deactivate(b);
                    if (awoken.Contains(b)) Send(b, "OnDestroy");
                }
                c.isDestroyed = true;
            }
            go.isDestroyed = true;
            go.transform.Detach();
            objects.Remove(go);
            StopCoroutines(co => co.Owner == null);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = 0f;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // realtimeSinceStartup moves by the simulated step, not by wall-clock time as in
            // Unity.
            realtimeSinceStartup += dt;
            // deltaTime has no upper bound here, unlike Unity, which clamps it to
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Routine { get; }
        internal object Waiting { get; private set; }
        internal bool Done { get; private set; }

        internal void Finish() { Done = true; stack.Clear(); }

        internal bool Ready()
        {
            switch (Waiting)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.Done;
                case WWW w: return w.isDone;
                default: return true;
            }
        }

        /// <summary>Runs the routine up to its next yield; a yielded IEnumerator runs nested.</summary>
        internal void Advance()
        {
            Waiting = null;
            while (!Done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish();
                    return;
                }
                if (Done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finish();
                        EngineLoop.ResumeWaiters(this);
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is Coroutine c && c.Done) continue;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                Waiting = current;
                return;
            }
        }
    }
}
