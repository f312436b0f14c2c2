// Plain stand-in for Unity's GameObject, Component, Behaviour, MonoBehaviour, Transform and
// RectTransform (not the real engine): a translation-only hierarchy (world = parent world + local;
// scale and rotation are stored, not applied) whose activation drives the lifecycle in Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject keeps its own list of components, with its Transform first. Attach also records
    /// each component in Engine.all and each MonoBehaviour in Engine.behaviours. AddComponent,
    /// Behaviour.enabled, SetActive and SetParent pass lifecycle changes on to Engine. Each
    /// Transform keeps a parent link and a child list, which the component searches walk, and
    /// activeInHierarchy follows the chain of parents.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _active = true;
        private Transform _transform;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, true) { }

        /// <summary>Pass typeof(RectTransform) to get a RectTransform as the transform.</summary>
        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect, bool unused)
        {
            this.name = name;
            _transform = rect ? new RectTransform() : new Transform();
            Attach(_transform);
        }

        public Transform transform { get { return _transform; } }
        /// <summary>
        /// Any string is stored as the tag here. Unity throws for a tag that is not defined in the
        /// project's tag list, and its CompareTag logs an error for such a tag, where this stub
        /// just compares the strings.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value; } }
        public int layer { get; set; }
        public bool activeSelf { get { return _active; } }

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object reads as inactive in this stub, where Unity throws a
                // MissingReferenceException when a destroyed object's properties are read.
                return _active && !destroyed && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);
            }
        }

        public GameObject gameObject { get { return this; } }

        public void SetActive(bool value)
        {
            if (_active != value)
            {
                _active = value;
                Engine.UpdateActive(this);
            }
        }

        public bool CompareTag(string t) { return _tag == t; }

        internal void Attach(Component c)
        {
            c._go = this;
            components.Add(c);
            Engine.all.Add(c);
            if (c is MonoBehaviour m)
            {
                Engine.behaviours.Add(m);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// On an active object Awake and OnEnable run at once. AddComponent&lt;RectTransform&gt;()
        /// replaces the plain Transform.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(_transform is RectTransform))
                {
                    ReplaceTransform();
                }
                return _transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                {
                    if (req != null && GetComponent(req) == null)
                    {
                        AddComponent(req);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour m)
            {
                Engine.Refresh(m);
            }
            return c;
        }

        private void ReplaceTransform()
        {
            Transform old = _transform;
            var rt = new RectTransform();
            rt.localPosition = old.localPosition;
            rt.localScale = old.localScale;
            rt.localEulerAngles = old.localEulerAngles;
            rt._parent = old._parent;
            if (old._parent != null)
            {
                List<Transform> siblings = old._parent.children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (Transform ch in old.children)
            {
                ch._parent = rt;
                rt.children.Add(ch);
            }
            old.children.Clear();
            old.destroyed = true;
            components.Remove(old);
            Engine.all.Remove(old);
            Attach(rt);
            components.Remove(rt);
            components.Insert(0, rt);
            _transform = rt;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>Self first, then depth first; inactive objects only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (c is T t && !c.destroyed)
                {
                    list.Add(t);
                }
            }
            foreach (Transform ch in go._transform.children)
            {
                Collect(ch.gameObject, includeInactive, list);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _go;

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go.transform; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }
        public override string name { get { return _go.name; } set { _go.name = value; } }

        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }
        public bool CompareTag(string t) { return _go.CompareTag(t); }

        /// <summary>Self first, then each parent up to the root; inactive objects only when asked.</summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    foreach (Component c in t.gameObject.components)
                    {
                        if (c is T found && !c.destroyed)
                        {
                            list.Add(found);
                        }
                    }
                }
            }
            return list.ToArray();
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        /// <summary>Disabling a MonoBehaviour sends OnDisable and stops its Update.</summary>
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    if (this is MonoBehaviour m)
                    {
                        Engine.Refresh(m);
                    }
                }
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && _go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool isOn;
        internal bool started;

        /// <summary>Runs to the first yield at once; null (and an error log) on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(routine); }

        public void StopAllCoroutines() { Engine.StopCoroutines(this); }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Transform parent { get { return _parent; } }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Attach(p, worldPositionStays);
            Engine.UpdateActive(gameObject);
        }

        internal void Attach(Transform p, bool worldStays)
        {
            Vector3 world = position;
            if (_parent != null)
            {
                _parent.children.Remove(this);
            }
            _parent = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (worldStays)
            {
                position = world;
            }
        }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException here, where Unity throws a
        /// UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>
        /// On a root transform this stub does nothing, where Unity reorders the root among its
        /// scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (_parent != null)
            {
                List<Transform> list = _parent.children;
                list.Remove(this);
                list.Insert(Math.Clamp(index, 0, list.Count), this);
            }
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        /// <summary>Identity: the stand-in's transforms neither rotate nor scale.</summary>
        public Vector3 InverseTransformVector(Vector3 v) { return v; }
    }

    /// <summary>anchoredPosition is the local x/y; sizeDelta is stored.</summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 m_SizeDelta;

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
    }
}
