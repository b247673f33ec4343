using System.Collections.Generic;
using UnityEngine;

namespace PeakSentinel.Detection.Flight;

/// <summary>
/// Measures a player's horizontal speed over a window: the flat distance covered since the
/// oldest position inside the window, over the time it took.
/// </summary>
public sealed class HorizontalSpeed
{
    // A step longer than this is a teleport, so the path starts over.
    private const float TeleportStep = 20f;

    // Positions are kept this much longer than the window.
    private const float Slack = 0.3f;

    private readonly Dictionary<int, List<(float Time, Vector3 Position)>> _paths = new();

    public float Measure(int actor, float now, Vector3 position, float window)
    {
        if (!_paths.TryGetValue(actor, out List<(float Time, Vector3 Position)> path))
        {
            path = new List<(float Time, Vector3 Position)>();
            _paths[actor] = path;
        }
        // A flat step of more than 20 m between samples clears the path, so a warp is not read as
        // speed.
        if (path.Count > 0 && Flat(position - path[path.Count - 1].Position) > TeleportStep)
        {
            path.Clear();
        }
        path.Add((now, position));
        // Positions are kept for window + Slack seconds so that one of them is at least a full
        // window old.
        while (path.Count > 0 && now - path[0].Time > window + Slack)
        {
            path.RemoveAt(0);
        }

        // The newest position that is at least a window old, or the oldest one kept.
        (float Time, Vector3 Position) start = path[0];
        for (int i = path.Count - 1; i >= 0; i--)
        {
            if (now - path[i].Time >= window)
            {
                start = path[i];
                break;
            }
        }

        // Less than half a window of history tells nothing yet.
        float elapsed = now - start.Time;
        // With a 1 s window, the first 0.5 s of a new path reads 0 m/s.
        return elapsed < window * 0.5f ? 0f : Flat(position - start.Position) / elapsed;
    }

    public void Forget(int actor)
    {
        _paths.Remove(actor);
    }

    private float Flat(Vector3 offset)
    {
        return new Vector2(offset.x, offset.z).magnitude;
    }
}
