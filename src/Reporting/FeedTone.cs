namespace PeakSentinel.Reporting;

/// <summary>
/// The colour a line takes in the chat feed.
/// </summary>
public enum FeedTone
{
    Notice,
    Good,
    Suspect,
    Cheat
}
