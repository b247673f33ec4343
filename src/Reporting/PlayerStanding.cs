namespace PeakSentinel.Reporting;

/// <summary>
/// How a player stands by what is recorded against them. A player with no record is clean.
/// </summary>
public enum PlayerStanding
{
    Clean,
    Suspect,
    Cheater
}
