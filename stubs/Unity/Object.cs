// Stand-in of Unity's UnityEngine.Object (fake null, deferred Destroy), HideFlags and ScriptableObject.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    // Objects handed to Destroy this frame; EngineLoop destroys them at the end of the frame.
    static readonly List<Object> s_pending = new();

    string _name = string.Empty;

    /// <summary>True once the object is really destroyed; it then compares equal to null.</summary>
    internal bool Destroyed { get; set; }

    public string name
    {
        get => GetName();
        set => SetName(value);
    }

    public HideFlags hideFlags { get; set; }

    internal virtual string GetName() => _name;

    internal virtual void SetName(string value) => _name = value;

    /// <summary>Unity defers the destruction to the end of the frame; the object stays usable until then.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null || s_pending.Contains(obj)) return;
        s_pending.Add(obj);
    }

    /// <summary>There are no scene loads here, so nothing to keep.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }

    /// <summary>Destroys what Destroy was given this frame, including what OnDestroy handlers destroy in turn.</summary>
    internal static void DestroyPending()
    {
        while (s_pending.Count > 0)
        {
            Object next = s_pending[0];
            s_pending.RemoveAt(0);
            next.DestroyNow();
        }
    }

    internal static void ClearPending() => s_pending.Clear();

    internal virtual void DestroyNow() => Destroyed = true;

    public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);

    public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

    public override bool Equals(object other) => other is Object o ? CompareBaseObjects(this, o) : other == null && Destroyed;

    public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

    public override string ToString() => name + " (" + GetType().FullName + ")";

    // A destroyed object equals null; two live objects are equal only when they are the same one.
    static bool CompareBaseObjects(Object x, Object y)
    {
        bool xNull = ReferenceEquals(x, null);
        bool yNull = ReferenceEquals(y, null);
        if (xNull && yNull) return true;
        if (yNull) return x.Destroyed;
        if (xNull) return y.Destroyed;
        return ReferenceEquals(x, y);
    }
}

[Flags]
public enum HideFlags
{
    HideAndDontSave = 61
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}
