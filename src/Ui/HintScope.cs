namespace PeakSentinel.Ui
{
    /// <summary>
    /// Whom a setting protects right now, for the hint line under it.
    /// </summary>
    public enum HintScope
    {
        LogOnly,
        Everyone,
        You,
        NeedsHost,
        NotNeeded,
        Local
    }
}
