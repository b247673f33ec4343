// Stand-in of Steamworks.NET (Steamworks namespace): Steam is running, the local Steam id, and persona names the host program sets.
using System.Collections.Generic;

namespace Steamworks;

public struct CSteamID
{
    public ulong m_SteamID;

    public CSteamID(ulong id)
    {
        m_SteamID = id;
    }
}

public static class SteamAPI
{
    public static bool IsSteamRunning() => true;
}

public static class SteamUser
{
    /// <summary>Our own Steam id (host program and tests set it).</summary>
    public static ulong LocalSteamId { get; set; } = 76561197960287930UL;

    public static CSteamID GetSteamID() => new CSteamID(LocalSteamId);
}

public static class SteamFriends
{
    private const string Unknown = "[unknown]";

    private static readonly Dictionary<ulong, string> s_personaNames = new Dictionary<ulong, string>();

    /// <summary>True while the name is still being fetched; false once it is known.</summary>
    public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) =>
        !s_personaNames.ContainsKey(steamIDUser.m_SteamID);

    public static string GetFriendPersonaName(CSteamID steamIDFriend) =>
        s_personaNames.TryGetValue(steamIDFriend.m_SteamID, out string name) ? name : Unknown;

    /// <summary>The Steam name of that id becomes known (host program and tests).</summary>
    public static void SetPersonaName(ulong steamId, string name) => s_personaNames[steamId] = name;

    /// <summary>No name is known any more (host program and tests).</summary>
    public static void ClearPersonaNames() => s_personaNames.Clear();
}
