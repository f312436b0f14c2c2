// Plain stand-in for Unity's Object (not the real engine): names, Unity's null semantics for
// destroyed objects, Instantiate (deep clone of a GameObject tree with reference remapping),
// Destroy (end of frame) and FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Object holds the destroyed flag behind the null-like == and bool tests. The Find methods
    /// scan Engine.all, so they see components only. Instantiate hands off to Cloner, which clones
    /// the GameObject tree in two passes. CloneTree first creates every GameObject and component
    /// and maps each original to its clone. Only then are the fields of non-Transform components
    /// copied with the full map, so that references into the tree land on the clones.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object o) { return o is Object other ? this == other : o == null && IsNull(this); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Unity puts the type's full name in the parentheses, such as UnityEngine.GameObject,
        /// where this stub uses the short name.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static T Instantiate<T>(T original) where T : Object
        {
            // A null original gives a NullReferenceException here, where Unity throws an
            // ArgumentException. An Object that is neither a GameObject nor a Component gives an
            // InvalidCastException here, where Unity clones it.
            return (T)Cloner.Clone(original);
        }

        /// <summary>Removed at the end of the frame (a GameObject with its whole subtree).</summary>
        public static void Destroy(Object obj)
        {
            Engine.QueueDestroy(obj);
        }

        /// <summary>First component of type T on an active GameObject, in creation order.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            // Only components are scanned, so T = GameObject gives null here, while Unity finds
            // active GameObjects as well.
            foreach (Component c in Engine.all)
            {
                if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>Components of type T on active GameObjects, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            // As above, T = GameObject gives an empty array here, unlike Unity.
            foreach (Component c in Engine.all)
            {
                if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// Instantiate's deep copy. Components get the fields Unity would serialize (public or
    /// [SerializeField], not [NonSerialized], of serializable types); stand-in components get all
    /// their own fields. References into the cloned tree are remapped, also inside arrays, lists,
    /// [Serializable] classes/structs and delegate targets; other references are kept.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly Stubs = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> SerializableCache = new Dictionary<Type, bool>();
        private static readonly Dictionary<Type, bool> RefsCache = new Dictionary<Type, bool>();

        /// <summary>
        /// Clones the whole GameObject of original (a GameObject or a Component) and returns the
        /// clone of original, a root object at the original's world position.
        /// </summary>
        public static Object Clone(Object original)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, c.GetType(), map, 0);
                }
            }
            root.name = src.name + "(Clone)";
            root.transform.localPosition = src.transform.position;
            Engine.UpdateActive(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, false);
            go.tag = src.tag;
            go.layer = src.layer;
            go._active = src._active;
            map[src] = go;
            Transform st = src.transform, dt = go.transform;
            dt.localPosition = st.localPosition;
            dt.localScale = st.localScale;
            dt.localEulerAngles = st.localEulerAngles;
            CopyFields(st, dt, st.GetType(), map, 0);
            map[st] = dt;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var n = (Component)CreateInstance(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)n)._enabled = b._enabled;
                }
                go.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in st.children)
            {
                if (!child.destroyed)
                {
                    CloneTree(child.gameObject, map).transform.Attach(dt, false);
                }
            }
            return go;
        }

        private static object CreateInstance(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(type))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (FieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (t.Assembly == Stubs
                        || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && IsSerializable(f.FieldType, true)))
                    {
                        list.Add(f);
                    }
                }
            }
            return FieldCache[type] = list.ToArray();
        }

        private static bool IsSerializable(Type t, bool allowCollection)
        {
            if (SerializableCache.TryGetValue(t, out bool known) && allowCollection)
            {
                return known;
            }
            bool result;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                result = true;
            }
            else if (t.IsArray)
            {
                result = allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                result = allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            }
            else
            {
                result = IsDeepCopied(t);
            }
            if (allowCollection)
            {
                SerializableCache[t] = result;
            }
            return result;
        }

        private static bool IsDeepCopied(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsPrimitive || (t.Namespace ?? "").StartsWith("System"))
            {
                return false;
            }
            if (t.Assembly == Stubs)
            {
                return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine.Events";
            }
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out object m) ? m : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum)
            {
                return v;
            }
            if (v is Delegate d)
            {
                return RemapDelegate(d, map);
            }
            if (depth >= 10)
            {
                return v;
            }
            if (v is Array a)
            {
                Type et = t.GetElementType();
                if (et.IsPrimitive || et == typeof(string))
                {
                    return a.Clone();
                }
                Array na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    nl.Add(CopyValue(e, map, depth + 1));
                }
                return nl;
            }
            if (!IsDeepCopied(t) || (t.IsValueType && !HasRefs(t)))
            {
                return v;
            }
            object n = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : CreateInstance(t);
            CopyFields(v, n, t, map, depth + 1);
            return n;
        }

        private static bool HasRefs(Type t)
        {
            if (!RefsCache.TryGetValue(t, out bool r))
            {
                RefsCache[t] = false;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    r |= !ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && HasRefs(ft));
                }
                RefsCache[t] = r;
            }
            return r;
        }

        private static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            bool changed = false;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target is Object target && map.TryGetValue(target, out object clone))
                {
                    p = Delegate.CreateDelegate(part.GetType(), clone, part.Method);
                    changed = true;
                }
                result = Delegate.Combine(result, p);
            }
            return changed ? result : d;
        }
    }
}
