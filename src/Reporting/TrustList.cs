using System.Collections.Generic;

namespace PeakSentinel.Reporting;
using Photon.Realtime;

/// <summary>
/// Players the local player trusts, by account. What they do is recorded only as a notice,
/// so a false positive or a known friend is never blocked or reported as a cheat.
/// </summary>
public sealed class TrustList
{
    private readonly HashSet<string> _trusted = new HashSet<string>();

    /// <summary>
    /// Goes up on every change, so a view that lists these players can tell without comparing.
    /// </summary>
    public int Version { get; private set; }

    /// <summary>
    /// A player without an account id is never trusted. Matching by account keeps trust across name
    /// changes.
    /// </summary>
    public bool Trusts(Player player) => player != null && !string.IsNullOrEmpty(player.UserId) && _trusted.Contains(player.UserId);

    public void Trust(Player player)
    {
        // Version goes up only when the set actually changes, so trusting the same player twice is
        // not seen as a change.
        if (player != null && !string.IsNullOrEmpty(player.UserId) && _trusted.Add(player.UserId)) Version++;
    }

    public void Distrust(Player player)
    {
        if (player != null && !string.IsNullOrEmpty(player.UserId) && _trusted.Remove(player.UserId)) Version++;
    }
}
