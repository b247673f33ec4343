using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Reporting;

/// <summary>
/// Keeps the findings of the session, up to a configurable count, together with a per-player
/// record of tags and counts that the player list shows next to each name.
/// </summary>
public sealed class FindingLog
{
    private const string Separator = ", ";

    /// <summary>
    /// How far back the repeat check looks.
    /// A burst puts its repeats right next to the first,
    /// this bounds the walk.
    /// </summary>
    private const int RepeatLookback = 20;

    /// <summary>
    /// How long after its last occurrence the same finding still counts as a repeat, in seconds.
    /// </summary>
    private const double RepeatSeconds = 30;

    private readonly ConfigEntry<int> _capacity;
    private readonly List<Finding> _findings = new List<Finding>();
    private readonly Dictionary<int, PlayerRecord> _players = new Dictionary<int, PlayerRecord>();

    public FindingLog(ConfigEntry<int> capacity)
    {
        _capacity = capacity;
    }

    public IReadOnlyList<Finding> Findings => _findings;

    /// <summary>
    /// Goes up on every change, so a view that mirrors this list can tell without comparing.
    /// </summary>
    public int Version { get; private set; }

    public int Count => _findings.Count;
    public int Capacity => _capacity.Value;

    public void Add(int actor, string name, string text, FindingKind kind, FindingCategory category, Repair repair = null)
    {
        // A finding that keeps happening is counted again on the existing entry rather than kept again.
        var repeat = repair == null ? RepeatOf(actor, text, kind, category) : null;
        if (repeat != null)
        {
            // Only LastSeen moves, not Time. A steady burst therefore keeps matching for as long
            // as each repeat comes within 30 seconds of the one before it.
            repeat.Repeat(DateTime.Now);
        }
        else
        {
            _findings.Add(new Finding(DateTime.Now, actor, name, text, kind, category, repair));
            Trim();
        }

        // Bumped on both paths, since a repeat changes the count shown even though the list length
        // stays the same.
        Version++;

        // The counts go up on every call, repeats included, so they can be larger than the number
        // of list entries. Notice and Fix kinds add to no count.
        var record = RecordOf(actor);
        if (kind == FindingKind.Suspicious) record.Suspicious++;
        else if (kind == FindingKind.Cheat) record.Cheats++;
        else if (FindingKinds.IsProtection(kind)) record.Blocked++;
    }

    public void MarkFixed(Finding finding)
    {
        finding.Fixed = true;
        Version++;
    }

    public void Resize(int capacity)
    {
        // For example, 10 becomes 50 and 9000 becomes 5000. Lowering the capacity drops the oldest
        // findings at once.
        _capacity.Value = Mathf.Clamp(capacity, ManagerSettings.MinLogEntries, ManagerSettings.MaxLogEntries);
        Trim();
        Version++;
    }

    public void Tag(int actor, string tag)
    {
        RecordOf(actor).Tags.Add(tag);
        Version++;
    }

    public void Clear()
    {
        // Only the list is emptied. Player records, with their tags and counts, stay and still
        // show next to names.
        _findings.Clear();
        Version++;
    }

    /// <summary>
    /// What is recorded against the player, shown next to their name so the host sees at a glance
    /// how many times they were blocked and which tags they carry.
    /// Null when nothing was recorded against them.
    /// </summary>
    public string ProblemsOf(int actor)
    {
        if (!_players.TryGetValue(actor, out var record)) return null;

        var text = new StringBuilder();
        foreach (var tag in record.Tags) Append(text, tag);
        if (record.Blocked > 0) Append(text, $"{record.Blocked} blocked");
        if (record.Cheats > 0) Append(text, $"{record.Cheats} cheats");
        if (record.Suspicious > 0) Append(text, $"{record.Suspicious} suspicious");

        return text.Length == 0 ? null : text.ToString();
    }

    public PlayerStanding StandingOf(int actor)
    {
        if (!_players.TryGetValue(actor, out var record)) return PlayerStanding.Clean;
        // Any block or cheat makes a cheater, whatever the number of suspicions.
        if (record.Blocked > 0 || record.Cheats > 0) return PlayerStanding.Cheater;
        return record.Suspicious > 0 || record.Tags.Count > 0 ? PlayerStanding.Suspect : PlayerStanding.Clean;
    }

    /// <summary>
    /// A recent finding with the same player, kind, category and text, or null when there is none.
    ///
    /// Findings with a repair are never repeats, so each keeps its own fix button.
    /// </summary>
    private Finding RepeatOf(int actor, string text, FindingKind kind, FindingCategory category)
    {
        var now = DateTime.Now;
        // Walks at most the 20 newest entries. With 25 findings, that means indices 24 down to 5.
        for (var i = _findings.Count - 1; i >= 0 && i >= _findings.Count - RepeatLookback; i--)
        {
            var finding = _findings[i];
            if (finding.Repair != null) continue;
            if (finding.Actor != actor || finding.Kind != kind || finding.Category != category) continue;
            if (finding.Text != text) continue;
            // Measured from the last occurrence, not the first.
            if ((now - finding.LastSeen).TotalSeconds > RepeatSeconds) continue;
            return finding;
        }
        return null;
    }

    private void Trim()
    {
        // The capacity is a count, not an age: the oldest findings go first.
        var excess = _findings.Count - _capacity.Value;
        // For example, 105 findings with a capacity of 100 loses the 5 oldest. A merged repeat
        // never calls this, because the count does not change.
        if (excess > 0) _findings.RemoveRange(0, excess);
    }

    private PlayerRecord RecordOf(int actor)
    {
        if (!_players.TryGetValue(actor, out var record))
        {
            record = new PlayerRecord();
            _players[actor] = record;
        }
        return record;
    }

    private void Append(StringBuilder text, string part)
    {
        if (text.Length > 0) text.Append(Separator);
        text.Append(part);
    }

    public sealed class Finding
    {
        public Finding(DateTime time, int actor, string name, string text, FindingKind kind, FindingCategory category, Repair repair)
        {
            Time = time;
            Actor = actor;
            Name = name;
            Text = text;
            Kind = kind;
            Category = category;
            Repair = repair;
            LastSeen = time;
            Repeats = 1;
        }

        public DateTime Time { get; }
        public int Actor { get; }
        public string Name { get; }
        public string Text { get; }
        public FindingKind Kind { get; }
        public FindingCategory Category { get; }
        public Repair Repair { get; }
        public bool Fixed { get; set; }

        /// <summary>
        /// How often it happened, counting the first.
        /// </summary>
        public int Repeats { get; private set; } = 1;

        public DateTime LastSeen { get; private set; }

        public void Repeat(DateTime time)
        {
            Repeats++;
            LastSeen = time;
        }
    }

    private sealed class PlayerRecord
    {
        public HashSet<string> Tags { get; } = new HashSet<string>();
        public int Suspicious { get; set; }
        public int Blocked { get; set; }
        public int Cheats { get; set; }
    }
}
