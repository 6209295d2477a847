// Stand-in for NGUI's EventDelegate: a callback held either as a delegate or as a target and a method
// name. The method is found by reflection on the target's class and its bases (private ones too) and
// invoked with the values of its parameters. A name that does not exist is logged once and does nothing.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;
        public Type expectedType = typeof(void);
        object mValue;

        public Parameter() { }
        public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
        public Parameter(object val) { mValue = val; }

        // The value set, or else the object itself (or the named field/property of it).
        public object value
        {
            get
            {
                if (mValue != null) return mValue;
                if (obj == null) return null;
                if (string.IsNullOrEmpty(this.field)) return obj;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                Type t = obj.GetType();
                PropertyInfo p = t.GetProperty(this.field, flags);
                if (p != null) return p.GetValue(obj, null);
                FieldInfo f = t.GetField(this.field, flags);
                return f != null ? f.GetValue(obj) : null;
            }
            set { mValue = value; }
        }
    }

    MonoBehaviour mTarget;
    string mMethodName;
    Parameter[] mParameters;
    Callback mCallback;
    MethodInfo mMethod;
    bool mCached;
    bool mWarned;

    public bool oneShot = false;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

    public MonoBehaviour target
    {
        get { return mTarget; }
        set { mTarget = value; mCallback = null; mCached = false; mParameters = null; }
    }

    public string methodName
    {
        get { return mMethodName; }
        set { mMethodName = value; mCallback = null; mCached = false; mParameters = null; }
    }

    public Parameter[] parameters
    {
        get
        {
            if (!mCached) Cache();
            return mParameters;
        }
    }

    public bool isValid
    {
        get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
    }

    public bool isEnabled
    {
        get
        {
            if (mCallback != null) return true;
            return mTarget != null && mTarget.enabled;
        }
    }

    void Set(Callback call)
    {
        mTarget = call != null ? call.Target as MonoBehaviour : null;
        mMethodName = call != null ? call.Method.Name : null;
        mCallback = call;
        mMethod = null;
        mParameters = new Parameter[0];
        mCached = true;
    }

    public void Set(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        mCallback = null;
        mMethod = null;
        mParameters = null;
        mCached = false;
    }

    // Finds the method by name on the target's class, walking up to its bases.
    void Cache()
    {
        mCached = true;
        if (mCallback != null) return;
        mMethod = null;
        if ((object)mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                                       BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == mMethodName && !m.IsGenericMethodDefinition) { mMethod = m; break; }
                }
            }
        }
        ParameterInfo[] infos = mMethod != null ? mMethod.GetParameters() : new ParameterInfo[0];
        mParameters = new Parameter[infos.Length];
        for (int i = 0; i < infos.Length; ++i)
        {
            mParameters[i] = new Parameter();
            mParameters[i].expectedType = infos[i].ParameterType;
        }
    }

    public bool Execute()
    {
        if (!mCached) Cache();
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mMethod == null)
        {
            if (!mWarned && (object)mTarget != null && !string.IsNullOrEmpty(mMethodName))
            {
                mWarned = true;
                Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
            }
            return false;
        }
        ParameterInfo[] infos = mMethod.GetParameters();
        object[] args = new object[infos.Length];
        for (int i = 0; i < infos.Length; ++i)
        {
            Parameter p = (mParameters != null && i < mParameters.Length) ? mParameters[i] : null;
            args[i] = Convert(p != null ? p.value : null, infos[i].ParameterType);
        }
        try
        {
            mMethod.Invoke(mMethod.IsStatic ? null : mTarget, args);
        }
        catch (TargetInvocationException ex)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
        }
        return true;
    }

    static object Convert(object val, Type type)
    {
        if (val == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(val)) return val;
        if (type.IsEnum) return Enum.ToObject(type, val);
        if (val is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            return System.Convert.ChangeType(val, type);
        return val;
    }

    public void Clear()
    {
        mTarget = null;
        mMethodName = null;
        mCallback = null;
        mMethod = null;
        mParameters = null;
        mCached = false;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return !isValid;
        if (obj is Callback)
        {
            Callback cb = (Callback)obj;
            if (mCallback != null) return mCallback.Equals(cb);
            return (object)mTarget == cb.Target && mMethodName == cb.Method.Name;
        }
        EventDelegate del = obj as EventDelegate;
        if (del == null) return false;
        if (ReferenceEquals(this, del)) return true;
        if (mCallback != null || del.mCallback != null)
            return mCallback != null && mCallback.Equals(del.mCallback);
        return (object)mTarget == (object)del.mTarget && mMethodName == del.mMethodName;
    }

    public override int GetHashCode() { return 0; }

    /// <summary>
    /// The type name keeps its namespace and a delegate without a MonoBehaviour target shows its
    /// method name, whereas NGUI strips the namespace and shows "[delegate]" in that case.
    /// </summary>
    public override string ToString()
    {
        if (mTarget != null) return mTarget.GetType() + "/" + mMethodName;
        return mMethodName;
    }

    // Runs each entry of the list; one-shot entries are removed after they ran. An exception in one
    // entry is logged and the others still run.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                try { del.Execute(); }
                catch (Exception ex) { Debug.LogException(ex); }
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot) { list.RemoveAt(i); continue; }
            }
            ++i;
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        if (list == null) return false;
        foreach (EventDelegate del in list)
            if (del != null && del.isValid) return true;
        return false;
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        if (list == null) return;
        list.Clear();
        list.Add(del);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        // A null list gives null silently here, whereas NGUI logs a warning first.
        if (list == null) return null;
        foreach (EventDelegate d in list)
            if (d != null && d.Equals(callback)) return d;
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev != null && ev.oneShot); }

    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        // The given object itself goes into the list and its oneShot is overwritten, and a null
        // list is ignored silently, whereas NGUI adds a new EventDelegate copied from it (or its
        // callback) with the flag set on the copy, and warns on a null list.
        if (list == null || ev == null) return;
        foreach (EventDelegate d in list)
            if (d != null && d.Equals(ev)) return;
        ev.oneShot = oneShot;
        list.Add(ev);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Equals(callback)) { list.RemoveAt(i); return true; }
        }
        return false;
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Equals(ev)) { list.RemoveAt(i); return true; }
        }
        return false;
    }
}
