// Stand-in of Unity's UnityEngine.Component, Behaviour and MonoBehaviour: a component knows its object and looks up its neighbours.
using System;

namespace UnityEngine;

public class Component : Object
{
    // The object AddComponent is attaching to while the component's constructor runs.
    [ThreadStatic] internal static GameObject Attaching;

    public Component()
    {
        gameObject = Attaching;
    }

    public GameObject gameObject { get; }

    public Transform transform => gameObject.transform;

    internal override string GetName() => gameObject != null ? gameObject.name : base.GetName();

    internal override void SetName(string value)
    {
        if (gameObject != null) gameObject.name = value;
        else base.SetName(value);
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public Component GetComponent(Type type) => gameObject.GetComponent(type);

    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

    public T[] GetComponents<T>() => gameObject.GetComponents<T>();

    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);

    /// <summary>This object, then its ancestors; inactive objects are skipped, as in Unity.</summary>
    public T GetComponentInParent<T>()
    {
        for (Transform at = transform; at != null; at = at.parent)
        {
            if (!at.gameObject.activeInHierarchy) continue;
            T found = at.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return default;
    }

    internal override void DestroyNow()
    {
        if (Destroyed || this is Transform) return;
        gameObject.RemoveComponent(this);
    }
}

public class Behaviour : Component
{
    /// <summary>A disabled behaviour gets no Update or FixedUpdate.</summary>
    public bool enabled { get; set; } = true;

    public bool isActiveAndEnabled => enabled && !Destroyed && gameObject.activeInHierarchy;
}

/// <summary>Its messages (Awake, Update, FixedUpdate, OnDestroy, OnTriggerStay) are found by name, private ones too.</summary>
public class MonoBehaviour : Behaviour
{
    /// <summary>Set once Awake has been sent; OnDestroy is sent only to behaviours that had it.</summary>
    internal bool Awoken { get; set; }
}
