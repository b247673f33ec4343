using Portningsbolaget.Platforms;

namespace PeakSentinel.Reporting;
using Photon.Realtime;

/// <summary>
/// Which platform family everyone in the room is on, read from the property the game writes when a player joins.
///
/// A player who has not announced a family counts as sharing ours.
/// </summary>
public static class PlayerPlatforms
{
    // The key the game writes on join.
    private const string PlatformProperty = "PlatformFamily";

    /// <summary>
    /// Whether the player is on our platform family, or on none that is known.
    /// </summary>
    public static bool SharesMine(Player player)
    {
        var family = FamilyOf(player);
        // A player without a known family always counts as sharing ours, so an absent property
        // never makes them look different.
        return family == PlatformUtility.PlatformFamily.None ||
               family == PlatformManager.Platform.PlatformFamily;
    }

    public static PlatformUtility.PlatformFamily FamilyOf(Player player)
    {
        // A null player, or a value that is not a string, gives None. Enum.TryParse is
        // case-sensitive here and also accepts a number, which may have no name. NameOf then gives
        // an empty string.
        var stored = player?.CustomProperties[PlatformProperty] as string;
        return stored != null && System.Enum.TryParse(stored, out PlatformUtility.PlatformFamily parsed)
            ? parsed
            : PlatformUtility.PlatformFamily.None;
    }

    /// <summary>
    /// The family as the player would say it.
    /// Empty for none or any other value.
    /// </summary>
    public static string NameOf(PlatformUtility.PlatformFamily family) => family switch
    {
        PlatformUtility.PlatformFamily.PC => "PC",
        PlatformUtility.PlatformFamily.Mac => "Mac",
        PlatformUtility.PlatformFamily.PlayStation => "PlayStation",
        PlatformUtility.PlatformFamily.Xbox => "Xbox",
        PlatformUtility.PlatformFamily.Switch => "Switch",
        PlatformUtility.PlatformFamily.Android => "Android",
        PlatformUtility.PlatformFamily.Mobile => "iOS",
        _ => string.Empty
    };
}
