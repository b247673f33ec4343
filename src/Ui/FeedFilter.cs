namespace PeakSentinel.Ui;

/// <summary>What the report feed is showing: the notice toggle, the follow toggle, the search box.</summary>
public sealed class FeedFilter
{
    /// <summary>Off hides notices on every tab.</summary>
    public bool ShowNotices { get; set; } = true;

    /// <summary>Whether a player's feed stays pinned to the newest finding or holds still to read.</summary>
    public bool FollowNewest { get; set; } = true;

    /// <summary>
    /// This is held as typed. FindingFeed trims it, and an empty search matches every finding.
    /// </summary>
    public string Search { get; set; } = string.Empty;
}
