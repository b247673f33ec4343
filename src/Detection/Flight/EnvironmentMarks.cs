using System.Collections.Generic;
using UnityEngine;

namespace PeakSentinel.Detection.Flight;

/// <summary>
/// Short-lived notes that something explained a player's movement. Each note names the cause
/// and holds only for a moment.
/// </summary>
public sealed class EnvironmentMarks
{
    // How long a mark holds when no length is given.
    private const float MarkSeconds = 1.5f;

    private readonly Dictionary<Character, (float Until, string Cause)> _marks = new();

    public void Mark(Character character, string cause)
    {
        Mark(character, cause, MarkSeconds);
    }

    public void Mark(Character character, string cause, float seconds)
    {
        if (character != null)
        {
            // A new mark replaces an earlier one for the same character, unless the earlier one
            // lasts longer.
            float until = Time.time + seconds;
            if (!_marks.TryGetValue(character, out (float Until, string Cause) mark) || mark.Until < until)
                _marks[character] = (until, cause);
        }
    }

    /// <summary>Why someone was just moved by the environment, or null.</summary>
    public string CauseOf(Character character)
    {
        // Expired marks stay in the map but read as null.
        return _marks.TryGetValue(character, out (float Until, string Cause) mark)
            && Time.time < mark.Until
            ? mark.Cause
            : null;
    }
}
