// Stand-in of the game's Ascents: the difficulty level of the run and what it changes, plain values the host sets.
public static class Ascents
{
    public static int currentAscent;

    public static bool shouldSpawnZombie;

    public static float fallDamageMultiplier = 1f;

    public static float etcDamageMultiplier = 1f;

    /// <summary>Back to the first ascent's values (GameLevel.ResetWorld).</summary>
    internal static void Reset()
    {
        currentAscent = 0;
        shouldSpawnZombie = false;
        fallDamageMultiplier = 1f;
        etcDamageMultiplier = 1f;
    }
}
