// Stand-in of the game's AudioLevels: each player's voice volume, by user id.
using System.Collections.Generic;

public static class AudioLevels
{
    /// <summary>The level a player has until it is changed (shown as 100%).</summary>
    private const float DefaultLevel = 0.5f;

    private static readonly Dictionary<string, float> s_levels = new Dictionary<string, float>();

    public static float GetPlayerLevel(string userId) =>
        userId != null && s_levels.TryGetValue(userId, out float level) ? level : DefaultLevel;

    public static void SetPlayerLevel(string userId, float level)
    {
        if (userId != null)
        {
            s_levels[userId] = level;
        }
    }

    /// <summary>Every player back at the default (host program and tests).</summary>
    public static void Clear() => s_levels.Clear();
}
