/*
 * Keeps the peak gate portals noted so far and tells whether a point lies within reach of any of
 * them.
 */
using System.Collections.Generic;
using Peak;
using UnityEngine;

namespace PeakSentinel.Detection;
public sealed class PeakPortals
{
    private readonly HashSet<PeakGatePortal> _portals = new();

    public void Note(PeakGatePortal portal) => _portals.Add(portal);

    public bool Near(Vector3 position, float reach)
    {
        // Destroyed Unity objects compare equal to null, so they are pruned on each query.
        _portals.RemoveWhere(portal => portal == null);
        foreach (var portal in _portals)
        {
            if ((portal.transform.position - position).sqrMagnitude <= reach * reach) return true;
        }
        return false;
    }
}
