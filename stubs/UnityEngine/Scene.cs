// Stand-in for the Unity engine's scene (UnityEngine.dll), which cannot run here: GameObjects with
// components, Awake when a component is added, Destroy after which the object compares equal to
// null, coroutines, and Engine, the stand-in's own driver through which the host plays frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }

        // Unity destroys at the end of the frame; here it happens at once.
        public static void Destroy(Object obj)
        {
            if (obj != null) obj.DestroyNow();
        }

        internal virtual void DestroyNow() { _destroyed = true; }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        private static readonly Mesh SphereMesh = new Mesh { name = "Sphere" };
        internal readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            _components.Add(transform);
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb) mb.SendMessage("Awake");
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
                if (c is T t && !c._destroyed) return t;
            return default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> all = new List<T>();
            Collect(all, includeInactive);
            return all.ToArray();
        }

        private void Collect<T>(List<T> all, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in _components)
                if (c is T t && !c._destroyed) all.Add(t);
            foreach (Transform child in transform._children) child.gameObject.Collect(all, includeInactive);
        }

        // A sphere with its collider; the mesh is only a named holder, since nothing draws here.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = SphereMesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<SphereCollider>();
            return go;
        }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            base.DestroyNow();
            foreach (Transform child in transform._children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in _components) c._destroyed = true;
            transform.SetParent(null, false);
            Engine.Objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            base.DestroyNow();
            gameObject._components.Remove(this);
        }
    }

    // Positions and scales nest; rotation is carried for the code that sets it, and the facing
    // that rays need is kept in forward, so all shapes here stay axis-aligned.
    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);
        public Transform parent => _parent;
        public Transform root => _parent == null ? this : _parent.root;
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition);
            set
            {
                if (_parent == null) { localPosition = value; return; }
                Vector3 s = _parent.lossyScale, d = value - _parent.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position;
            _parent?._children.Remove(this);
            _parent = parent;
            _parent?._children.Add(this);
            if (worldPositionStays) position = pos;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == parent) return true;
            return false;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<string, MethodInfo> Messages = new Dictionary<string, MethodInfo>();

        // As in Unity, the routine runs at once up to its first yield, then one step a frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine { _owner = this, _routine = routine };
            if (routine.MoveNext()) Engine.Routines.Add(co);
            return co;
        }

        internal void SendMessage(string message)
        {
            string key = GetType().FullName + "." + message;
            if (!Messages.TryGetValue(key, out MethodInfo m))
                Messages[key] = m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) ((Action)Delegate.CreateDelegate(typeof(Action), this, m))();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    // The stand-in's own driver, in place of the engine's player loop.
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();

        public static IReadOnlyList<GameObject> GameObjects => Objects;

        // One frame: time moves on, Update runs on the active, enabled MonoBehaviours, and each
        // running coroutine takes one step.
        public static void RunFrame(float deltaTime)
        {
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (GameObject go in Objects.ToArray())
                foreach (Component c in go._components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed && mb.enabled && go.activeInHierarchy) mb.SendMessage("Update");
            foreach (Coroutine co in Routines.ToArray())
                if (co._owner == null || !co._routine.MoveNext()) Routines.Remove(co);
        }

        // Empties the scene, as a new game process would; time keeps running.
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray()) Object.Destroy(go);
            Routines.Clear();
        }
    }
}
