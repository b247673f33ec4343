using PeakSentinel.Reporting;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection;
using Photon.Realtime;

/// <summary>
/// Keeps the sentinel's own ban list in force.
///
/// A kicked player can rejoin from the room list, so players are matched by account against the
/// ban list, muted, and removed again when the local player is the host.
///
/// Removal is reported through <see cref="SuspicionReport.Kick"/>.
/// </summary>
public sealed class BanGuard : MonoBehaviour
{
    private const string BannedTag = "banned";
    private const string MuteReason = "banned";
    private const string BannedByYou = "was banned by you";
    private const float ScanSeconds = 1f;

    private SuspicionReport _report;
    private BanList _bans;
    private MuteList _mutes;
    private PlayerKicker _kicker;
    private float _nextScan;

    public void Initialize(SuspicionReport report, BanList bans, MuteList mutes, PlayerKicker kicker)
    {
        _report = report;
        _bans = bans;
        _mutes = mutes;
        _kicker = kicker;
    }

    /// <summary>
    /// Once a second is enough: the ban list is checked against who is in the room.
    /// A player with no account has nothing to match, so they are left alone.
    /// </summary>
    private void Update()
    {
        // Unscaled time keeps the scan at once a second whatever the time scale.
        if (Time.unscaledTime < _nextScan || !PhotonNetwork.InRoom) return;
        _nextScan = Time.unscaledTime + ScanSeconds;

        foreach (var player in PhotonNetwork.PlayerList)
        {
            if (player.IsLocal) continue;
            // Contains is false for an empty or missing account id, so such players are never
            // matched.
            if (!_bans.Contains(player.UserId)) continue;

            // Checked first so a banned player is not muted again every second.
            if (!_mutes.IsMuted(player)) _mutes.Mute(player, MuteReason);
            // Skipped while a kick is under way, so a pending removal is not reported and sent
            // again each second. A client only mutes.
            if (PhotonNetwork.IsMasterClient && !_kicker.IsKicking(player)) Remove(player);
        }
    }

    /// <summary>
    /// The context-menu Ban. The mute is immediate and local; the kick goes out only when
    /// the local player is the host.
    /// </summary>
    public void Ban(Player player)
    {
        // Saved to disk at once, so the ban holds even if the session ends before the kick.
        _bans.Ban(player.UserId, PlayerNames.Name(player));
        _mutes.Mute(player, MuteReason);

        if (PhotonNetwork.IsMasterClient)
        {
            _report.Kick(player, FindingCategory.Cheats, BannedTag, BannedByYou);
            _kicker.Kick(player);
        }
        else
        {
            _report.Tag(player, BannedTag);
            // Flag does not tag, so the tag is added here. With blocked set and no host role, the
            // finding reads as blocked in our game only.
            _report.Flag(player, FindingCategory.Cheats, BannedByYou, true);
        }
    }

    private void Remove(Player player)
    {
        _report.Kick(player, FindingCategory.Cheats, BannedTag, "is on your ban list");
        _kicker.Kick(player);
    }
}
