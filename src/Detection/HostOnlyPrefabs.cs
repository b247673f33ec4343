using System.Collections.Generic;
using PeakSentinel.Network;
using UnityEngine;

namespace PeakSentinel.Detection;

/// <summary>
/// Which spawnable prefabs belong to the host rather than to one player: free mobs, which are
/// not items, and the host's events (tumbleweeds, tornadoes, bee swarms, ghost balls). Each
/// prefab path is looked up once and remembered.
/// </summary>
public sealed class HostOnlyPrefabs {
    /// <summary>
    /// False results are cached too, so a path that loads nothing is tried only once.
    /// </summary>
    readonly Dictionary<string, bool> _hostOnly = new();

    public bool IsHostOnly(string prefabPath) {
        // A null or empty path is never host-only.
        if (string.IsNullOrEmpty(prefabPath)) return false;
        if (_hostOnly.TryGetValue(prefabPath, out bool known)) return known;
        GameObject prefab = Resources.Load<GameObject>(prefabPath);
        // Inactive children count, so a component on a disabled child still marks the prefab.
        known = prefab != null && (IsFreeMob(prefab) || prefab.GetComponentInChildren<TumbleWeed>(true) != null
            || prefab.GetComponentInChildren<Tornado>(true) != null
            || prefab.GetComponentInChildren<BeeSwarm>(true) != null
            || prefab.GetComponentInChildren<Peak.GhostBall>(true) != null);
        _hostOnly[prefabPath] = known;
        return known;
    }

    /// <summary>
    /// A mob that is also an item does not count as a free mob.
    /// </summary>
    bool IsFreeMob(GameObject prefab)
        => prefab.GetComponentInChildren<Mob>(true) != null
            && prefab.GetComponentInChildren<Item>(true) == null;
}
