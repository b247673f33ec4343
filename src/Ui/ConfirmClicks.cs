using System.Collections.Generic;

namespace PeakSentinel.Ui;

/// <summary>Two clicks before a destructive button does anything, the first re-labelled to ask.</summary>
public sealed class ConfirmClicks
{
    /// <summary>
    /// Only one actor is armed per action, and arming it for a new actor replaces the old one.
    /// </summary>
    private readonly Dictionary<string, int> _armed = new();

    /// <summary>Bumps whenever a button changes, so the shell learns to redraw its rows.</summary>
    public int Version { get; private set; }

    /// <returns>True when this click lands inside the confirmation window.</returns>
    public bool Confirm(string action, int actor)
    {
        // This bumps on every click, arming or confirming, so the label changes in both cases.
        Version++;
        if (_armed.TryGetValue(action, out var waiting) && waiting == actor)
        {
            _armed.Remove(action);
            return true;
        }

        // Any click that does not confirm arms the action for this actor.
        _armed[action] = actor;
        return false;
    }

    /// <summary>The resting label, or the confirmation label while the click is armed.</summary>
    public string LabelOf(string action, int actor, string label, string confirmLabel)
    {
        return _armed.TryGetValue(action, out var waiting) && waiting == actor ? confirmLabel : label;
    }
}
