// Stand-in of Unity's UnityEngine.GameObject: components, real lookups, activation and end-of-frame destruction.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

public sealed class GameObject : Object
{
    // Every game object that is not destroyed yet, in creation order.
    static readonly List<GameObject> s_live = new();

    readonly List<Component> _components = new();
    bool _activeSelf = true;

    /// <summary>Creates the Transform, then adds each listed component; a RectTransform replaces the Transform.</summary>
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        s_live.Add(this);
        transform = (Transform)Create(typeof(Transform));
        _components.Add(transform);
        foreach (Type type in components)
            AddComponent(type);
    }

    public Transform transform { get; private set; }

    /// <summary>Physics queries test it against their layer mask.</summary>
    public int layer { get; set; }

    /// <summary>
    /// Any string is accepted; Unity throws when set to a tag not defined in the project.
    /// </summary>
    public string tag { get; set; } = "Untagged";

    public bool activeSelf => _activeSelf;

    /// <summary>
    /// False once destroyed, where Unity throws MissingReferenceException on a destroyed object.
    /// </summary>
    public bool activeInHierarchy =>
        !Destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    internal static List<GameObject> Live => s_live;

    internal List<Component> Components => _components;

    public bool CompareTag(string tag) => this.tag == tag;

    /// <summary>Activating an object runs Awake on the behaviours that have not had it yet, as Unity does.</summary>
    public void SetActive(bool value)
    {
        bool was = activeInHierarchy;
        _activeSelf = value;
        if (!was && activeInHierarchy)
            WakeTree();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>Constructs the component, attaches it and, on an active object, runs its Awake at once.</summary>
    public Component AddComponent(Type componentType)
    {
        if (componentType == null) throw new ArgumentNullException(nameof(componentType));
        if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            throw new ArgumentException(componentType.FullName + " is not a component that can be added", nameof(componentType));
        if (typeof(Transform).IsAssignableFrom(componentType))
        {
            if (componentType.IsInstanceOfType(transform)) return transform;
            ReplaceTransform((Transform)Create(componentType));
            return transform;
        }

        Component component = Create(componentType);
        _components.Add(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy)
            Wake(behaviour);
        return component;
    }

    public T GetComponent<T>()
    {
        foreach (Component component in _components)
            if (component is T found && !component.Destroyed)
                return found;
        return default;
    }

    public Component GetComponent(Type type)
    {
        foreach (Component component in _components)
            if (type.IsInstanceOfType(component) && !component.Destroyed)
                return component;
        return null;
    }

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }

    public T[] GetComponents<T>()
    {
        var found = new List<T>();
        foreach (Component component in _components)
            if (component is T match && !component.Destroyed)
                found.Add(match);
        return found.ToArray();
    }

    /// <summary>Searches this object, then its descendants depth first; inactive ones only when asked.</summary>
    public T GetComponentInChildren<T>(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return default;
        T found = GetComponent<T>();
        if (found != null) return found;
        for (int index = 0; index < transform.childCount; index++)
        {
            found = transform.GetChild(index).gameObject.GetComponentInChildren<T>(includeInactive);
            if (found != null) return found;
        }
        return default;
    }

    // Builds the component with this object already set as its gameObject, so its constructor may use it.
    internal Component Create(Type type)
    {
        GameObject previous = Component.Attaching;
        Component.Attaching = this;
        try
        {
            return (Component)Activator.CreateInstance(type, nonPublic: true);
        }
        catch (TargetInvocationException error) when (error.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(error.InnerException).Throw();
            throw;
        }
        finally
        {
            Component.Attaching = previous;
        }
    }

    void ReplaceTransform(Transform replacement)
    {
        Transform old = transform;
        replacement.TakeOver(old);
        _components[_components.IndexOf(old)] = replacement;
        transform = replacement;
        old.Destroyed = true;
    }

    static void Wake(MonoBehaviour behaviour)
    {
        behaviour.Awoken = true;
        EngineLoop.Send(behaviour, "Awake", rethrow: true);
    }

    internal void WakeTree()
    {
        foreach (Component component in _components.ToArray())
            if (component is MonoBehaviour behaviour && !behaviour.Awoken && !behaviour.Destroyed && activeInHierarchy)
                Wake(behaviour);
        for (int index = 0; index < transform.childCount; index++)
        {
            GameObject child = transform.GetChild(index).gameObject;
            if (child.activeInHierarchy) child.WakeTree();
        }
    }

    internal override void DestroyNow()
    {
        if (Destroyed) return;
        var tree = new List<GameObject>();
        Collect(tree);
        // OnDestroy runs while the objects are still alive, as in Unity, and only on behaviours that had Awake.
        foreach (GameObject gameObject in tree)
            foreach (Component component in gameObject._components.ToArray())
                if (component is MonoBehaviour behaviour && behaviour.Awoken && !behaviour.Destroyed)
                    EngineLoop.Send(behaviour, "OnDestroy");
        transform.Detach();
        foreach (GameObject gameObject in tree)
        {
            gameObject.Destroyed = true;
            foreach (Component component in gameObject._components)
                component.Destroyed = true;
            s_live.Remove(gameObject);
        }
    }

    internal void RemoveComponent(Component component)
    {
        if (component is MonoBehaviour behaviour && behaviour.Awoken && !behaviour.Destroyed)
            EngineLoop.Send(behaviour, "OnDestroy");
        _components.Remove(component);
        component.Destroyed = true;
    }

    void Collect(List<GameObject> tree)
    {
        tree.Add(this);
        for (int index = 0; index < transform.childCount; index++)
            transform.GetChild(index).gameObject.Collect(tree);
    }

    /// <summary>The components of type T on every object that is active in the hierarchy, roots first.</summary>
    internal static List<T> ActiveComponents<T>()
    {
        var found = new List<T>();
        foreach (GameObject gameObject in s_live.ToArray())
            if (gameObject.transform.parent == null)
                gameObject.CollectActive(found);
        return found;
    }

    void CollectActive<T>(List<T> found)
    {
        if (Destroyed || !_activeSelf) return;
        foreach (Component component in _components)
            if (component is T match && !component.Destroyed)
                found.Add(match);
        for (int index = 0; index < transform.childCount; index++)
            transform.GetChild(index).gameObject.CollectActive(found);
    }
}
