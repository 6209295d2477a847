// Stand-in only: what Unity's serializer does for the scripts. Instantiate copies a hierarchy and the serialized fields of
// its components (public or [SerializeField]; every field of the stand-ins' own types), remapping references inside the
// copied hierarchy; scene builds and prefab factories get blank placeholders in the serialized fields left null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// Instantiate runs in three steps. CopyTree rebuilds the hierarchy with blank components
        /// and maps each old object to its copy by reference. Every copied component's fields are
        /// then filled through CopyValue, which swaps in the copy for any reference found in that
        /// map. Only after that is ComponentAdded raised for each component. Field lists are cached
        /// per type.
        /// </summary>
        const int MaxPlaceholderDepth = 2;
        static readonly Assembly s_stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_copyFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();

        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object);
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var e = t.GetGenericArguments()[0];
                return !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(e);
            }
            if (t.Assembly == typeof(object).Assembly || t.IsGenericType || t.IsAbstract) return false;
            if (t.Assembly == s_stubs) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        // fields Unity would serialize (for scripts) or every field (for the stand-ins' own components)
        static FieldInfo[] CopyFields(Type type)
        {
            FieldInfo[] r;
            if (s_copyFields.TryGetValue(type, out r)) return r;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && !IsCoreType(t) && t != typeof(Transform); t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly == s_stubs || IsSerializedField(f)) list.Add(f);
                }
            return s_copyFields[type] = list.ToArray();
        }

        // serialized fields of a script type (not of the stand-ins' own types), for placeholders
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] r;
            if (s_serialized.TryGetValue(type, out r)) return r;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && !IsCoreType(t) && t.Assembly != s_stubs; t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                    if (IsSerializedField(f)) list.Add(f);
            return s_serialized[type] = list.ToArray();
        }

        static object NewSerializable(Type t)
        {
            try
            {
                return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            var o = v as Object;
            if (o != null) { object r; return map.TryGetValue(o, out r) ? r : o; }
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            var a = v as Array;
            if (a != null && a.Rank == 1)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            // [Serializable] classes are copied, the stand-ins' own too (NGUI's EventDelegate: its target is remapped)
            if (depth < 7 && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                var n = NewSerializable(t);
                if (n == null) return v;
                foreach (var f in t.Assembly == s_stubs ? CopyFields(t) : SerializedFields(t)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> made)
        {
            var go = new GameObject(src.m_name);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform;
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            foreach (var c in src.m_components)
            {
                if (c.m_destroyed || c is Transform) continue;
                var d = go.AddComponentInternal(c.GetType());
                if (d == null) continue;
                map[c] = d;
                made.Add(new KeyValuePair<Component, Component>(c, d));
                var b = c as Behaviour;
                if (b != null) ((Behaviour)d).m_enabled = b.m_enabled;
            }
            foreach (var child in src.transform.m_children.ToArray()) CopyTree(child.m_gameObject, t, map, made);
            return go;
        }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject;
            if (srcGo == null && original is Component) srcGo = ((Component)original).m_gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                copy.m_name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<KeyValuePair<Component, Component>>();
            var root = CopyTree(srcGo, null, map, made);
            foreach (var kv in made)
                foreach (var f in CopyFields(kv.Value.GetType()))
                {
                    try { f.SetValue(kv.Value, CopyValue(f.GetValue(kv.Key), map, 0)); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            root.m_name = srcGo.m_name + "(Clone)";
            root.transform.localPosition = position ?? srcGo.transform.position;
            root.transform.localRotation = rotation ?? srcGo.transform.rotation;
            foreach (var kv in made) ComponentAdded(kv.Value);
            return (Object)map[original];
        }

        // Unity's serializer never leaves these null: engine-object fields get a blank child object, strings "",
        // arrays and lists empty ones, [Serializable] classes a new instance
        static void FillSerializedFields(List<Component> start)
        {
            var depth = new Dictionary<Component, int>(ReferenceEqualityComparer.Instance);
            var work = new List<Component>();
            foreach (var c in start) if (!depth.ContainsKey(c)) { depth[c] = 0; work.Add(c); }
            for (int i = 0; i < work.Count; i++)
            {
                var c = work[i];
                if (c.m_destroyed || c.GetType().Assembly == s_stubs) continue;
                int before = s_deferred.Count;
                FillObject(c, c, depth[c], 0);
                for (int k = before; k < s_deferred.Count; k++)
                    if (!depth.ContainsKey(s_deferred[k])) { depth[s_deferred[k]] = depth[c] + 1; work.Add(s_deferred[k]); }
            }
        }

        static void FillObject(object target, Component owner, int depth, int nesting)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                try
                {
                    var v = f.GetValue(target);
                    var t = f.FieldType;
                    if (v != null && !(v is Object && (Object)v == null)) 
                    {
                        if (nesting < 5 && !t.IsValueType && !(v is Object) && !(v is string) && !(v is IEnumerable) && t.Assembly != s_stubs)
                            FillObject(v, owner, depth, nesting + 1);
                        continue;
                    }
                    if (v != null) continue;
                    object n = null;
                    // Strings, arrays and lists get empty values as in Unity, but a null
                    // AnimationCurve gets a one-second ramp, where Unity gives an empty curve with
                    // no keys.
                    if (t == typeof(string)) n = "";
                    else if (t.IsArray) n = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) n = Activator.CreateInstance(t);
                    // A curve that the missing scene would have held: a plain 0..1 ramp over one second.
                    else if (t == typeof(AnimationCurve)) n = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                    else if (t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        // Unity leaves an unassigned GameObject or component reference null. Here
                        // it gets a new child of the owner named after the field, with the
                        // component added, unless the owner's placeholder depth has reached
                        // MaxPlaceholderDepth.
                        if (depth >= MaxPlaceholderDepth) continue;
                        var go = new GameObject(f.Name);
                        go.transform.SetParent(owner.transform, false);
                        n = t == typeof(GameObject) ? (object)go : t == typeof(Transform) ? go.transform : (object)go.AddComponent(t);
                    }
                    else if (!typeof(Object).IsAssignableFrom(t) && nesting < 5 && IsSerializableType(t) && t.Assembly != s_stubs)
                    {
                        n = NewSerializable(t);
                        if (n != null) FillObject(n, owner, depth, nesting + 1);
                    }
                    if (n != null) f.SetValue(target, n);
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
