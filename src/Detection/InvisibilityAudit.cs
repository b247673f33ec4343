/*
 * Catches remote players whose synced hip position is pushed far below the map, and rewrites the
 * incoming sync data in place so they appear where they stand. Reveal runs once per received sync
 * packet. The _hidden set of actor numbers makes each hiding spell report only once, and an actor
 * leaves the set as soon as they sync a normal height again.
 */
using System.Collections.Generic;
using UnityEngine;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Detection;
public sealed class InvisibilityAudit
{
    /// <summary>
    /// Any hip height below this value counts as hidden.
    /// </summary>
    private const float HiddenHeight = -5000f;
    private const float HipHeight = 1f;
    private const string Tag = "turns invisible";

    private readonly SuspicionReport _report;
    private readonly DetectionSettings _detection;
    private readonly HashSet<int> _hidden = new();

    public InvisibilityAudit(SuspicionReport report, DetectionSettings detection)
    {
        _report = report;
        _detection = detection;
    }

    public bool Reveal(Character character, ref CharacterSyncData data)
    {
        if (character == null || character.IsLocal || character.isBot) return false;
        int actor = character.photonView.Owner.ActorNumber;

        // A normal height ends the current spell, so a later dive below the map is reported again.
        if (data.hipLocation.y >= HiddenHeight) { _hidden.Remove(actor); return false; }
        if (!_detection.Flight.Value) return false;

        float underMap = data.hipLocation.y;
        // Climbers are placed at their climb point and everyone else one metre above their ground
        // point; for example, ground y 120 gives hip y 121.
        data.hipLocation = data.isClimbing ? data.climbPos : data.groundPos + new Unity.Mathematics.float3(0f, HipHeight, 0f);
        // Add returns false when the actor is already hidden, so the data is still repaired but no
        // second report is filed.
        if (!_hidden.Add(actor)) return true;

        _report.Block(character.photonView.Owner, FindingCategory.Cheats, Tag,
            $"turned invisible: sent their position as {underMap:F0} m below the map" +
            " (Admin_menukz invisibility), shown where they stand instead");
        return true;
    }
}
