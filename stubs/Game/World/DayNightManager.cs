// Stand-in of the game's DayNightManager: the day and the hour, set by the host's RPCA_SyncTime.
using UnityEngine;

public class DayNightManager : MonoBehaviour
{
    public int dayCount = 1;

    /// <summary>The hour of the day (0-24).</summary>
    public float timeOfDay = 9f;

    public void RPCA_SyncTime(int dayCount, float timeOfDay)
    {
        this.dayCount = dayCount;
        this.timeOfDay = timeOfDay;
    }
}
