/*
 * Compares each player's identity against itself across a match, using a MonoBehaviour that scans
 * the room every five seconds of unscaled time while name-spoofing detection is on. Initialize
 * must run before the first Update, because Update reads the settings it sets. Renames are checked
 * for every player, while the Steam name and Steam ID checks run only for players on the local
 * player's platform. Per-room memory is cleared whenever the room name changes, and _reported
 * keeps each Steam finding from being repeated on later scans.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Steamworks;
using UnityEngine;

using SteamId = System.UInt64;

namespace PeakSentinel.Detection;
using Photon.Realtime;

/// <summary>
/// A player's identity against itself through the match: renaming mid-game, an in-game name
/// that differs from the Steam name of the player's Steam ID, and a Steam ID that is the local
/// player's own or another player's.
/// </summary>
public sealed class IdentityAudit : MonoBehaviour {
    /// <summary>
    /// Unscaled time, so the scan interval is not affected by the game's time scale.
    /// </summary>
    const float ScanSeconds = 5f;
    const string UserIdProperty = "UserID";
    /// <summary>
    /// A persona equal to this is skipped, like an empty one.
    /// </summary>
    const string UnknownPersona = "[unknown]";
    const string SpoofTag = "spoofs a name or Steam ID";
    const string SteamNameKey = "steam name:";
    const string SteamIdKey = "steam id:";

    /// <summary>
    /// The first nickname seen per actor is kept for the report text; _lastNames holds the latest
    /// one so each change is reported once.
    /// </summary>
    readonly Dictionary<int, string> _firstNames = new();
    readonly Dictionary<int, string> _lastNames = new();
    /// <summary>
    /// Keys combine the actor number and a prefixed note; a false Add suppresses a repeat report.
    /// </summary>
    readonly HashSet<(int Actor, string Note)> _reported = new();
    SuspicionReport _report;
    DetectionSettings _detection;
    string _room;
    float _nextScan;

    /// <summary>Hands the audit its report and settings.</summary>
    /// <param name="report">Where findings go.</param>
    /// <param name="detection">Which checks are switched on.</param>
    public void Initialize(SuspicionReport report, DetectionSettings detection) {
        _report = report;
        _detection = detection;
    }

    void Update() {
        if (!_detection.NameSpoofing.Value || !PhotonNetwork.InRoom || Time.unscaledTime < _nextScan) return;
        _nextScan = Time.unscaledTime + ScanSeconds;
        // A new room means new actor numbers, so every per-player record is dropped.
        if (_room != PhotonNetwork.CurrentRoom.Name) {
            _room = PhotonNetwork.CurrentRoom.Name;
            _firstNames.Clear();
            _lastNames.Clear();
            _reported.Clear();
        }
        // The local player is checked only when CheckMyself is on.
        foreach (Player player in PhotonNetwork.PlayerList)
            if (!player.IsLocal || _detection.CheckMyself.Value) Check(player);
    }

    void Check(Player player) {
        CheckRename(player);
        if (!PlayerPlatforms.SharesMine(player)) return; // a cross-platform ID means nothing here
        CheckSteamName(player);
        CheckSteamId(player);
    }

    /// <summary>
    /// A name change from "A" to "B" is reported once with first "A"; a later change to "C" is
    /// reported again, still naming "A".
    /// </summary>
    void CheckRename(Player player) {
        if (!_firstNames.TryGetValue(player.ActorNumber, out string first)) {
            _firstNames[player.ActorNumber] = player.NickName;
            _lastNames[player.ActorNumber] = player.NickName;
            return;
        }
        // a change is reported once, not again on every scan of the same match
        if (_lastNames[player.ActorNumber] == player.NickName) return;
        _lastNames[player.ActorNumber] = player.NickName;
        _report.Refuse(player, FindingCategory.Cheats, SpoofTag,
            "changed their name mid-game (first seen as '" + first + "')", block: false);
    }

    void CheckSteamName(Player player) {
        if (!TrySteamId(player, out SteamId id)) return;
        CSteamID steamId = new(id);
        if (SteamFriends.RequestUserInformation(steamId, bRequireNameOnly: true)) return; // not cached yet
        string persona = SteamFriends.GetFriendPersonaName(steamId);
        // Matching ignores case; the persona is part of the dedup key, so a different persona
        // later is reported again.
        if (string.IsNullOrEmpty(persona) || persona == UnknownPersona
            || string.Equals(persona, player.NickName, StringComparison.OrdinalIgnoreCase)
            || !_reported.Add((player.ActorNumber, SteamNameKey + persona))) return;
        string note = "the in-game name differs from the Steam name '" + persona
            + "' of their Steam ID (name spoofing or a Steam rename)";
        _report.Tag(player, SpoofTag);
        _report.Suspect(player, FindingCategory.Cheats, note, blocked: false);
    }

    /// <summary>
    /// An actor gets at most one Steam ID report per ID, because both checks share the same dedup
    /// key.
    /// </summary>
    void CheckSteamId(Player player) {
        if (player.CustomProperties[UserIdProperty] is not string userId || userId.Length == 0) return;
        // Null when Steam is not running, so a non-empty userId can never match it.
        string ownId = SteamAPI.IsSteamRunning() ? SteamUser.GetSteamID().m_SteamID.ToString() : null;
        if (!player.IsLocal && userId == ownId && _reported.Add((player.ActorNumber, SteamIdKey + userId))) {
            _report.Refuse(player, FindingCategory.Cheats, SpoofTag, "uses your Steam ID (impersonation)",
                block: false);
            return;
        }
        // Other players are compared by their UserID property, and the local player is left out of
        // this loop.
        foreach (Player other in PhotonNetwork.PlayerList)
            if (other.ActorNumber != player.ActorNumber && !other.IsLocal
                && other.CustomProperties[UserIdProperty] is string otherId && otherId == userId
                && _reported.Add((player.ActorNumber, SteamIdKey + userId)))
                _report.Refuse(player, FindingCategory.Cheats, SpoofTag, "uses the same Steam ID as "
                    + PlayerNames.Name(other) + " (impersonation)", block: false);
    }

    bool TrySteamId(Player player, out SteamId id) {
        // Stays 0 whenever Steam is off or the property is missing or does not parse.
        id = 0;
        return SteamAPI.IsSteamRunning() && player.CustomProperties[UserIdProperty] is string userId
            && SteamId.TryParse(userId, out id);
    }
}
