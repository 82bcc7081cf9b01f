// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and coroutines.
// Plain C#: Instantiate copies public fields through reflection, messages are found by name, and the frame loop
// that drives them lives in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) { objectName = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        /// <summary>A destroyed object compares equal to null, though the reference is still there.</summary>
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Only the name is returned here. Unity's Object.ToString adds the type in parentheses
        /// after the name.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, position, rotation, parent);

        /// <summary>The object goes at the end of the frame, or once t seconds of scaled time have passed.</summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (!IsNull(obj)) World.destroyQueue.Add((obj, Time.time + t));
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject g in World.objects)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (Component c in g.components)
                    if (c is T t && !c.destroyed) return t;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        /// <summary>
        /// Any string is accepted here. Unity throws a UnityException when a tag not defined in its
        /// Tag Manager is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
            World.objects.Add(this);
        }

        public GameObject() : this("New Game Object") { }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentT)
                    if (!t.gameObject.active) return false;
                return true;
            }
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            c.OnAttach();
            if (c is MonoBehaviour b && activeInHierarchy) World.Enable(b);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) World.Register(b);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (!was && now) World.Activate(this);
            else if (was && !now) World.Deactivate(this);
        }

        /// <summary>The stand-in's own: calls a message on every enabled behaviour of this object while it is active.</summary>
        internal void Send(string message, object arg)
        {
            if (destroyed || !activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour b && b.isEnabled && !b.destroyed) Messages.Call(b, message, arg);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        internal override string GetName() => gameObject.name;
        internal override void SetName(string value) { gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string t) => gameObject.CompareTag(t);

        /// <summary>The stand-in's own: runs once the component sits on its GameObject.</summary>
        internal virtual void OnAttach() { }

        /// <summary>The stand-in's own: runs when the component is destroyed.</summary>
        internal virtual void OnDetach() { }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour b && gameObject.activeInHierarchy)
                {
                    if (value) World.Enable(b);
                    else Messages.Call(b, "OnDisable", null);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            World.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in World.coroutines)
                if (c.owner == (object)this) c.done = true;
        }

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        int readyFrame;
        float readyTime;
        Coroutine waitFor;

        internal bool Ready => (waitFor == null || waitFor.done) && Time.frameCount >= readyFrame && Time.time >= readyTime;

        /// <summary>Runs the iterator to its next yield and notes what it waits for.</summary>
        internal void Step()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { World.Report(e); more = false; }
            if (!more) { done = true; return; }
            object y = routine.Current;
            readyFrame = Time.frameCount + 1;
            readyTime = y is WaitForSeconds w ? Time.time + w.seconds : 0;
            waitFor = y as Coroutine;
        }
    }

    /// <summary>Finds messages by name on the most derived class that declares them, public or not.</summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
            cache[(type, name)] = found;
            return found;
        }

        internal static void Call(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { World.Report(e.InnerException); }
        }
    }

    /// <summary>Copies a GameObject's hierarchy as Instantiate does: public fields, references inside the copy remapped.</summary>
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            // A null original throws a NullReferenceException here, where Unity throws an
            // ArgumentException. An Object that is neither a GameObject nor a Component fails the
            // cast with an InvalidCastException, though Unity can instantiate assets such as a
            // ScriptableObject.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root = CopyTree(source, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                foreach (FieldInfo f in Fields(from.GetType()))
                    f.SetValue(to, Remap(f.GetValue(from), map));
                if (from is Behaviour fb) ((Behaviour)to).isEnabled = fb.isEnabled;
            }
            root.name = source.name + "(Clone)";
            Transform t = root.transform;
            if (parent != null) t.SetParent(parent, false);
            t.position = position ?? source.transform.position;
            t.rotation = rotation ?? source.transform.rotation;
            foreach ((Component from, Component to) in pairs) to.OnAttach();
            if (root.activeInHierarchy) World.Activate(root);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name) { active = source.active, tag = source.tag, layer = source.layer };
            map[source] = copy;
            Transform from = source.transform, to = copy.transform;
            map[from] = to;
            to.lp = from.lp;
            to.lr = from.lr;
            to.ls = from.ls;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in from.children)
            {
                if (child.gameObject.destroyed) continue;
                Transform ct = CopyTree(child.gameObject, map, pairs).transform;
                ct.parentT = to;
                to.children.Add(ct);
            }
            return copy;
        }

        static FieldInfo[] Fields(Type type)
        {
            // Only public instance fields are copied here. Unity's copy also takes private fields
            // marked [SerializeField], and leaves out public fields marked [NonSerialized], which
            // this stub copies.
            if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
                fieldCache[type] = fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            return fields;
        }

        /// <summary>Points references inside the copy at their copies; arrays, lists and [Serializable] classes are copied.</summary>
        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object) return value;
            Type type = value.GetType();
            if (value is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object o in list) copy.Add(Remap(o, map));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type);
                foreach (FieldInfo f in Fields(type)) f.SetValue(copy, Remap(f.GetValue(value), map));
                return copy;
            }
            // A value of any other type, such as a Dictionary, is shared with the original here.
            // Unity does not serialize such fields, so its copy never receives the original's
            // instance.
            return value;
        }
    }
}
