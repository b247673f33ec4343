using System;

namespace PeakSentinel.Reporting;

/// <summary>
/// An action that undoes what a finding reports, run when the host presses its fix button.
/// </summary>
public sealed class Repair
{
    private readonly Action _apply;

    public Repair(string action, Action apply)
    {
        Action = action;
        _apply = apply;
    }

    public string Action { get; }

    /// <summary>
    /// Runs the action on every call. Running it only once is left to the caller;
    /// SuspicionReport.Fix does this through Fixed.
    /// </summary>
    public void Apply() => _apply();
}
