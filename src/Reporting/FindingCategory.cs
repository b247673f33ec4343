namespace PeakSentinel.Reporting;

/// <summary>
/// The tab whose feed shows a finding.
/// </summary>
public enum FindingCategory
{
    Items,
    Cheats,
    Other
}
