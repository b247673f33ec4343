/*
 * Polls the room every 5 seconds of unscaled time while detection of cheat-mod markers is on. On
 * each scan it checks every player's custom properties for known marker keys and skips the local
 * player unless CheckMyself is set. Each pair of actor number and key is reported only once per
 * room, and that record is cleared when the room name changes. Initialize must run before the
 * first Update, because Update reads the settings.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection;
using Player = Photon.Realtime.Player;

/// <summary>
/// Cheat mods that mark their users with a player property. Users are reported,
/// and kicked when this client is the master client and kicking is enabled.
/// Rescanned every few seconds, since the property can be set after joining.
/// </summary>
public sealed class CheatModScan : MonoBehaviour
{
    /// <summary>
    /// Interval between scans, in seconds of unscaled time.
    /// </summary>
    const float ScanSeconds = 5f;

    /// <summary>
    /// Each tuple holds the custom property key to look for and the label used as both the finding
    /// tag and its text.
    /// </summary>
    private static readonly (string Key, string Name)[] Markers =
    {
        ("CherryUser", "Cherry cheat user"),
        ("CherryOwner", "Cherry cheat owner"),
        ("AtlUser", "Atlas cheat user"),
        ("AtlOwner", "Atlas cheat owner"),
        ("pmx_ver", "PEAK-MX cheat user"),
    };

    // An admin console: reported as suspicious, never kicked.
    private static readonly (string Key, string Name)[] ConsoleMarkers =
    {
        ("AdvancedConsoleUser", "PeakConsole user"),
    };

    /// <summary>
    /// Actor numbers are only meaningful within one room, which is why Scan clears this set when
    /// the room name changes.
    /// </summary>
    private readonly HashSet<(int, string)> _reported = new();
    private SuspicionReport _report;
    private DetectionSettings _detection;
    private PlayerKicker _kicker;
    private string _room;
    private float _nextScan;

    public void Initialize(SuspicionReport report, DetectionSettings detection, PlayerKicker kicker)
    {
        _report = report;
        _detection = detection;
        _kicker = kicker;
    }

    private void Update()
    {
        // _nextScan starts at 0, so the first Update inside a room scans at once and later scans
        // follow 5 seconds apart.
        if (!_detection.CheatModMarkers.Value || Time.unscaledTime < _nextScan || !PhotonNetwork.InRoom) return;
        _nextScan = Time.unscaledTime + ScanSeconds;
        Scan();
    }

    private void Scan()
    {
        // A change of room name resets deduplication, so a player can be reported again in the new
        // room.
        if (_room != PhotonNetwork.CurrentRoom.Name)
        {
            _room = PhotonNetwork.CurrentRoom.Name;
            _reported.Clear();
        }

        foreach (var player in PhotonNetwork.PlayerList)
            if (player.IsLocal && !_detection.CheckMyself.Value)
                continue;
            else
                Check(player);
    }

    private void Check(Player player)
    {
        // ContainsKey runs first, so absent keys are never recorded. HashSet.Add returns false for
        // a pair already seen, which keeps the report to one per key.
        foreach (var (key, name) in Markers)
            if (player.CustomProperties.ContainsKey(key) && _reported.Add((player.ActorNumber, key)))
            {
                var info = $"is a {name}";
                // A player is kicked only when kicking is enabled, this client is master and the
                // report does not spare them. Otherwise they are refused with the last argument
                // false.
                if (!_detection.KickCheatModUsers.Value || !PhotonNetwork.IsMasterClient || _report.Spares(player))
                    _report.Refuse(player, FindingCategory.Cheats, name, info, false);
                else
                {
                    _report.Kick(player, FindingCategory.Cheats, name, info);
                    _kicker.Kick(player);
                    // After a kick, this player's other keys stay unrecorded, so a later scan can
                    // still report them if the player is still listed.
                    return;
                }
            }

        // Console keys get a tag and a suspicion but are never kicked, whatever the kick setting
        // says.
        foreach (var (key, name) in ConsoleMarkers)
            if (player.CustomProperties.ContainsKey(key) && _reported.Add((player.ActorNumber, key)))
            {
                _report.Tag(player, name);
                _report.Suspect(player, FindingCategory.Cheats,
                    $"is a {name}: an admin console that can teleport them, spawn items and give them god mode; fine on an honest host", false);
            }
    }
}
