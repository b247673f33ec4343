// Stand-in of the game's GameUtils: the expected time scale, and the host's RPCs for ascent, run settings and resources.
using UnityEngine;

public class GameUtils : MonoBehaviour
{
    /// <summary>The time scale the game itself sets; it never slows or speeds the game here.</summary>
    public static float GetTimeScale() => 1f;

    public void RPC_SyncAscent(int ascent)
    {
        Ascents.currentAscent = ascent;
    }

    public void RPC_SyncRunSettings(byte[] settingData)
    {
    }

    public void RPC_SpawnResourceAtPosition()
    {
    }
}
