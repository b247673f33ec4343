// Stand-in of Unity's UnityEngine.Events: UnityAction delegates and UnityEvents whose Invoke calls each listener.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<T0>(T0 arg0);

public class UnityEvent
{
    readonly List<UnityAction> _listeners = new();

    public void AddListener(UnityAction call) => _listeners.Add(call);

    /// <summary>Calls the listeners in the order they were added.</summary>
    public void Invoke()
    {
        foreach (UnityAction listener in _listeners.ToArray())
            listener();
    }
}

public class UnityEvent<T0>
{
    readonly List<UnityAction<T0>> _listeners = new();

    public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

    public void Invoke(T0 arg0)
    {
        foreach (UnityAction<T0> listener in _listeners.ToArray())
            listener(arg0);
    }
}
