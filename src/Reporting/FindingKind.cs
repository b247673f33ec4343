namespace PeakSentinel.Reporting;

/// <summary>
/// What a finding says. ReportExport writes these names as they are, padded to "Suspicious".
/// </summary>
public enum FindingKind
{
    /// <summary>Information only, nothing wrong; adds to no count.</summary>
    Notice,
    /// <summary>Rests on a heuristic and may be wrong.</summary>
    Suspicious,
    /// <summary>Something no unmodified client could have produced.</summary>
    Cheat,
    Blocked,
    Recovered,
    Kicked,
    /// <summary>A fix or a hand action of the local player; adds to no count.</summary>
    Fix
}
