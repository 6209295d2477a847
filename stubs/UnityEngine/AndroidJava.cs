// Stand-in for the Unity engine's Android bridge (AndroidJavaObject, AndroidJavaClass): no Java here. Calls do nothing
// and give empty values: "" for strings, an inert object for object results (never null), zero/false otherwise.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className ?? "";
        }

        internal static T Empty<T>(string name)
        {
            Type t = typeof(T);
            if (t == typeof(string)) return (T)(object)"";
            if (t == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(name);
            if (t == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
            if (t.IsArray) return (T)(object)Array.CreateInstance(t.GetElementType(), 0);
            return default(T);
        }

        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Empty<ReturnType>(className + "." + methodName); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Empty<ReturnType>(className + "." + methodName); }
        public FieldType GetStatic<FieldType>(string fieldName) { return Empty<FieldType>(className + "." + fieldName); }

        public void Dispose() { }

        public override string ToString() { return className; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
