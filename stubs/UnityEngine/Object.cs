// Stand-in for the Unity engine's Object: names, instance ids, the "fake null" of destroyed objects, Destroy (deferred
// to the end of the frame's phase), DestroyImmediate, DontDestroyOnLoad, Instantiate (hierarchy copy) and FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_instanceId = Interlocked.Increment(ref s_nextId);
        internal bool m_destroyed;
        internal string m_name = "";

        public string name
        {
            get { var c = this as Component; return c == null ? m_name : c.m_gameObject != null ? c.m_gameObject.m_name : ""; }
            set { var c = this as Component; if (c == null) m_name = value; else if (c.m_gameObject != null) c.m_gameObject.m_name = value; }
        }

        public int GetInstanceID() { return m_instanceId; }

        public override int GetHashCode() { return m_instanceId; }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if ((object)o == null && other != null) return false;
            return Compare(this, o);
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool Compare(Object x, Object y)
        {
            bool xNull = (object)x == null || x.m_destroyed;
            bool yNull = (object)y == null || y.m_destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y) { return Compare(x, y); }
        public static bool operator !=(Object x, Object y) { return !Compare(x, y); }
        public static implicit operator bool(Object exists) { return !Compare(exists, null); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (obj != null) EngineHost.DestroyLater(obj, t); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (obj != null) EngineHost.DestroyNow(obj, allowDestroyingAssets); }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target == null) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
        }

        public static Object Instantiate(Object original) { return EngineHost.Clone(original, null, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)EngineHost.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineHost.Clone(original, position, rotation); }

        // copy of a non-scene object (material, texture, ...): same fields, new identity
        internal Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_instanceId = Interlocked.Increment(ref s_nextId);
            copy.m_destroyed = false;
            return copy;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var c in EngineHost.LiveComponents(type, false)) return c;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type) { return new List<Object>(EngineHost.LiveComponents(type, false)).ToArray(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var c in EngineHost.LiveComponents(typeof(T), false)) list.Add((T)(Object)c);
            return list.ToArray();
        }
    }
}
