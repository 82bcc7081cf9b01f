// Stand-in for Unity's player loop, Time, Input and Debug. Host is the stand-in's own handle, not Unity's: the
// example and the tests use it to run frames, hold buttons and axes, and clear the world.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The stand-in's own host handle (not part of Unity's API).</summary>
    public static class Host
    {
        public const float frameTime = 1f / 60f;

        /// <summary>Runs that many frames of 1/60 s.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) World.Frame();
        }

        /// <summary>Buttons and axes held from the next frame on; a non-zero value holds a button.</summary>
        public static void SetInput(IDictionary<string, float> held)
        {
            Input.pending = new Dictionary<string, float>(held);
        }

        /// <summary>Empties the world: objects, coroutines, time, input and physics.</summary>
        public static void Clear()
        {
            foreach (GameObject g in World.objects)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            World.objects.Clear();
            World.behaviours.Clear();
            World.starting.Clear();
            World.coroutines.Clear();
            World.destroyQueue.Clear();
            Camera.all.Clear();
            Time.Reset();
            World.fixedAccumulator = 0;
            Input.pending = Input.current = Input.previous = new Dictionary<string, float>();
            Physics.Clear();
        }

        public static void NameLayer(int layer, string name) { LayerMask.names[layer] = name; }

        /// <summary>Every live component of type T on an active object (enabled, for behaviours).</summary>
        public static IEnumerable<T> FindAll<T>() where T : Component =>
            World.objects.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>())
                .Where(c => !c.destroyed && (!(c is Behaviour b) || b.isEnabled)).ToList();
    }

    /// <summary>The objects of the world and the frame that drives them.</summary>
    static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object, float)> destroyQueue = new List<(Object, float)>();
        internal static double fixedAccumulator;

        internal static void Report(Exception e) { Console.Error.WriteLine(e); }

        /// <summary>Only behaviours that have Update or FixedUpdate are kept for the frame.</summary>
        internal static void Register(MonoBehaviour b)
        {
            Type t = b.GetType();
            if (Messages.Find(t, "Update") != null || Messages.Find(t, "FixedUpdate") != null) behaviours.Add(b);
        }

        /// <summary>Awake once, then OnEnable, for each behaviour of an object that has become active, and its active children.</summary>
        internal static void Activate(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed) Enable(b);
            foreach (Transform child in g.transform.children.ToArray())
                if (child.gameObject.active) Activate(child.gameObject);
        }

        internal static void Enable(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Messages.Call(b, "Awake", null);
            }
            if (!b.isEnabled || b.destroyed || !b.gameObject.activeInHierarchy) return;
            Messages.Call(b, "OnEnable", null);
            if (!b.started) starting.Add(b);
        }

        /// <summary>OnDisable for an object leaving the hierarchy's active part; its coroutines stop.</summary>
        internal static void Deactivate(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed && b.isEnabled) Messages.Call(b, "OnDisable", null);
            foreach (Coroutine co in coroutines)
                if (co.owner.gameObject == (object)g) co.done = true;
            foreach (Transform child in g.transform.children.ToArray())
                if (child.gameObject.active) Deactivate(child.gameObject);
        }

        static void Remove(GameObject g)
        {
            if (g.destroyed) return;
            if (g.activeInHierarchy) Deactivate(g);
            g.transform.parentT?.children.Remove(g.transform);
            g.transform.parentT = null;
            // Objects leave here with no OnDestroy message. Unity follows OnDisable with OnDestroy
            // on the behaviours of a destroyed object.
            MarkDestroyed(g);
        }

        static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (Component c in g.components)
            {
                c.destroyed = true;
                c.OnDetach();
            }
            foreach (Transform child in g.transform.children) MarkDestroyed(child.gameObject);
        }

        static void Remove(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b && b.isEnabled && c.gameObject.activeInHierarchy) Messages.Call(b, "OnDisable", null);
            c.destroyed = true;
            c.OnDetach();
            c.gameObject.components.Remove(c);
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.isEnabled && b.gameObject.activeInHierarchy;

        /// <summary>Start, fixed steps with physics, Update, coroutines, then what was destroyed goes.</summary>
        internal static void Frame()
        {
            Time.frameCount++;
            Input.previous = Input.current;
            Input.current = Input.pending;

            foreach (MonoBehaviour b in starting.ToArray())
            {
                if (b.started || !Live(b)) continue;
                b.started = true;
                Messages.Call(b, "Start", null);
            }
            starting.RemoveAll(b => b.started || b.destroyed);

            fixedAccumulator += Host.frameTime * Time.timeScale;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }

            // deltaTime here is always 1/60 s times timeScale. Unity measures the real time each
            // frame took.
            Time.deltaTime = Host.frameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // This stub only ever sends FixedUpdate and Update. Unity also sends LateUpdate after
            // every Update of the frame, which never runs here.
            CallAll("Update");

            int count = coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (c.Ready) c.Step();
            }
            coroutines.RemoveAll(c => c.done);

            for (int i = 0; i < destroyQueue.Count; i++)
            {
                (Object o, float at) = destroyQueue[i];
                if (at > Time.time) continue;
                destroyQueue.RemoveAt(i--);
                if (o is GameObject g) Remove(g);
                else if (o is Component c) Remove(c);
                else o.destroyed = true;
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && Live(b)) Messages.Call(b, message, null);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;

        internal static void Reset()
        {
            deltaTime = time = 0;
            frameCount = 0;
            timeScale = 1;
        }
    }

    public static class Input
    {
        internal static Dictionary<string, float> pending = new Dictionary<string, float>();
        internal static Dictionary<string, float> current = pending, previous = pending;

        static bool Held(Dictionary<string, float> set, string name) => set.TryGetValue(name, out float v) && v != 0;

        /// <summary>
        /// A name that was never set gives false here. Unity throws an ArgumentException for a
        /// button not set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName) => Held(current, buttonName);
        public static bool GetButtonDown(string buttonName) => Held(current, buttonName) && !Held(previous, buttonName);
        /// <summary>
        /// This returns the held value at once. Unity's GetAxis smooths keyboard and button axes by
        /// their sensitivity and gravity, so its value ramps toward the held one over several
        /// frames.
        /// </summary>
        public static float GetAxis(string axisName) => current.TryGetValue(axisName, out float v) ? v : 0;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
    }
}
