namespace PeakSentinel.Reporting;

/// <summary>
/// Groupings of finding kinds.
/// </summary>
public static class FindingKinds
{
    /// <summary>
    /// The kinds that say the mod stepped in against a player: blocked, recovered or kicked.
    /// </summary>
    public static bool IsProtection(FindingKind kind) =>
        kind == FindingKind.Blocked || kind == FindingKind.Recovered || kind == FindingKind.Kicked;
}
