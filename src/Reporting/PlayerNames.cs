
namespace PeakSentinel.Reporting;
using Photon.Realtime;

/// <summary>
/// Player names for the report, with a fallback for when a name is not loaded yet.
/// </summary>
public static class PlayerNames
{
    private const string Unknown = "unknown";

    public static string Name(Player player)
    {
        if (player == null) return Unknown;
        // An empty nickname shows as, for example, "actor 3".
        return string.IsNullOrEmpty(player.NickName) ? $"actor {player.ActorNumber}" : player.NickName;
    }

    /// <summary>
    /// A null player gives 0, the same actor that LogAction uses for actions without a player, so
    /// both share one record.
    /// </summary>
    public static int Actor(Player player) => player != null ? player.ActorNumber : 0;
}
