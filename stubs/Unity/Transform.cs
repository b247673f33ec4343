// Stand-in of Unity's UnityEngine.Transform and RectTransform: the hierarchy (parent, ordered children), position and scale; the UI layout values are only held.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    readonly List<Transform> _children = new();
    Transform _parent;
    // Relative to the parent's position; rotation and scale do not move children here.
    Vector3 _offset;

    public Vector3 position
    {
        get => _parent == null ? _offset : _parent.position + _offset;
        set => _offset = _parent == null ? value : value - _parent.position;
    }

    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent => _parent;

    public int childCount => _children.Count;

    public Transform GetChild(int index) => _children[index];

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        for (Transform at = parent; at != null; at = at._parent)
            if (at == this) return;
        bool wasActive = gameObject.activeInHierarchy;
        Vector3 world = position;
        Detach();
        _parent = parent;
        parent?._children.Add(this);
        if (worldPositionStays) position = world;
        // Reparenting under an active object activates this one, which wakes its behaviours.
        if (!wasActive && gameObject.activeInHierarchy)
            gameObject.WakeTree();
    }

    public void SetAsFirstSibling()
    {
        if (_parent == null) return;
        _parent._children.Remove(this);
        _parent._children.Insert(0, this);
    }

    internal void Detach()
    {
        _parent?._children.Remove(this);
        _parent = null;
    }

    // A RectTransform added to an object replaces its Transform and takes over its place in the hierarchy.
    internal void TakeOver(Transform old)
    {
        _parent = old._parent;
        _offset = old._offset;
        localScale = old.localScale;
        if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
        foreach (Transform child in old._children)
        {
            child._parent = this;
            _children.Add(child);
        }
        old._children.Clear();
        old._parent = null;
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

    public Vector2 offsetMin { get; set; }

    public Vector2 offsetMax { get; set; }

    public Vector2 anchoredPosition { get; set; }

    /// <summary>No layout runs here: the rect is the size delta around the pivot.</summary>
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
}
