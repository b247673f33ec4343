using System.Collections.Generic;
using UnityEngine;

namespace PeakSentinel.Detection;

/// <summary>
/// Remembers when characters were killed, so a later check can tell whether a
/// kill happened within the last few seconds.
/// </summary>
public sealed class CheatKills
{
    const float UndoSeconds = 10f;

    private readonly Dictionary<Character, float> _killedAt = new();

    public void Note(Character victim)
    {
        // A later kill of the same victim overwrites the earlier time.
        if (victim != null) _killedAt[victim] = Time.time;
    }

    public bool Undoes(Character victim)
    {
        // A kill counts only within 10 seconds of being noted. A character never noted gives
        // false.
        return victim != null && _killedAt.TryGetValue(victim, out var at) && Time.time - at < UndoSeconds;
    }
}
