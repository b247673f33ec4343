using System.Collections.Generic;
using Peak;
using Photon.Pun;
using PeakSentinel.Network;
using UnityEngine;

namespace PeakSentinel.Detection;

/// <summary>
/// Remembers the view ID of whoever a dagger's feed data named as its victim,
/// so a check can tell whether a character was stabbed in the last few seconds.
/// </summary>
public sealed class DaggerFeeds : IRpcAudit
{
    const float FeedSeconds = 5f;

    private readonly Dictionary<int, float> _stabbedAt = new();

    public bool Watches(string method) => method == "SendFeedDataRPC";

    public bool Inspect(RpcCall call)
    {
        var victim = call.ViewAt(1);
        // Only feed data from a view with Action_SacrificeFriend counts as a stab. The view in
        // argument 1 is taken as the victim.
        if (victim != null && call.View != null && call.View.TryGetComponent(out Action_SacrificeFriend _))
            _stabbedAt[victim.ViewID] = Time.time;

        // This audit only records and never blocks the call.
        return true;
    }

    /// <summary>
    /// Entries are keyed by view ID, and a stab counts for 5 seconds.
    /// </summary>
    public bool StabbedRecently(Character character) =>
        character != null && _stabbedAt.TryGetValue(character.photonView.ViewID, out var at) && Time.time - at < FeedSeconds;
}
