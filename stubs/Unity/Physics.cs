// Stand-in of Unity's physics queries (UnityEngine.Physics, Collider, Rigidbody, RaycastHit): they answer
// from the bounds (which move with their objects) and layers (GameObject.layer against the int layer mask) of the
// active, enabled colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Collider : Component
{
    public bool enabled { get; set; } = true;

    // The box's centre relative to the object's position, and its size.
    Vector3 _offset, _size;

    /// <summary>The world-space box the queries test; set by whoever builds the scene, it moves with its object.</summary>
    public Bounds bounds
    {
        get => new Bounds(transform.position + _offset, _size);
        set
        {
            _offset = value.center - transform.position;
            _size = value.size;
        }
    }
}

public class Rigidbody : Component
{
    public bool isKinematic { get; set; }
}

public struct RaycastHit
{
    public float distance { get; set; }
}

public static class Physics
{
    const int AllLayers = -1;

    public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

    public static bool CheckSphere(Vector3 position, float radius, int layerMask)
    {
        foreach (Collider collider in Matching(layerMask))
            if (Distance(position, collider.bounds) <= radius)
                return true;
        return false;
    }

    /// <summary>
    /// Sweeps the sphere along the direction; hit.distance is how far its centre travelled to the first
    /// collider touched. Colliders the sphere overlaps at the start are not hit, as in Unity.
    /// </summary>
    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        float length = direction.magnitude;
        if (length <= 0f) return false;
        Vector3 unit = direction * (1f / length);
        float nearest = float.PositiveInfinity;
        foreach (Collider collider in Matching(layerMask))
        {
            Bounds box = collider.bounds;
            if (Distance(origin, box) <= radius) continue;
            // Past this point the sphere only moves away from the box.
            double reach = Math.Min(maxDistance, (box.center - origin).magnitude + box.size.magnitude + radius);
            double touch = FirstTouch(origin, unit, reach, radius, box);
            if (touch < nearest) nearest = (float)touch;
        }
        if (float.IsPositiveInfinity(nearest)) return false;
        hitInfo.distance = nearest;
        return true;
    }

    public static Collider[] OverlapSphere(Vector3 position, float radius)
    {
        var found = new List<Collider>();
        foreach (Collider collider in Matching(AllLayers))
            if (Distance(position, collider.bounds) <= radius)
                found.Add(collider);
        return found.ToArray();
    }

    /// <summary>Fills results with at most its length of colliders and returns how many.</summary>
    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
    {
        int count = 0;
        foreach (Collider collider in Matching(layerMask))
        {
            if (count == results.Length) break;
            if (Distance(position, collider.bounds) <= radius)
                results[count++] = collider;
        }
        return count;
    }

    internal static List<Collider> ActiveColliders()
    {
        List<Collider> colliders = GameObject.ActiveComponents<Collider>();
        colliders.RemoveAll(collider => !collider.enabled);
        return colliders;
    }

    static IEnumerable<Collider> Matching(int layerMask)
    {
        foreach (Collider collider in ActiveColliders())
            if ((layerMask & (1 << collider.gameObject.layer)) != 0)
                yield return collider;
    }

    // Distance from a point to a box, 0 inside it.
    static double Distance(Vector3 point, Bounds box)
    {
        Vector3 min = box.min, max = box.max;
        double dx = Math.Max(Math.Max(min.x - point.x, point.x - max.x), 0.0);
        double dy = Math.Max(Math.Max(min.y - point.y, point.y - max.y), 0.0);
        double dz = Math.Max(Math.Max(min.z - point.z, point.z - max.z), 0.0);
        return Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    // The distance to a box along a ray is convex, so its minimum is found by ternary search and the first
    // touch, before that minimum, by bisection. Infinity when the sphere never touches the box.
    static double FirstTouch(Vector3 origin, Vector3 unit, double reach, float radius, Bounds box)
    {
        double At(double t) => Distance(origin + unit * (float)t, box);
        double low = 0, high = reach;
        for (int step = 0; step < 100; step++)
        {
            double left = low + (high - low) / 3, right = high - (high - low) / 3;
            if (At(left) <= At(right)) high = right;
            else low = left;
        }
        double closest = (low + high) / 2;
        if (At(closest) > radius) return double.PositiveInfinity;
        low = 0;
        high = closest;
        for (int step = 0; step < 60; step++)
        {
            double middle = (low + high) / 2;
            if (At(middle) <= radius) high = middle;
            else low = middle;
        }
        return high;
    }
}
