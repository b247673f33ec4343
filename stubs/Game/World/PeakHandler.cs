// Stand-in of the game's PeakHandler and MountainProgressHandler (Singletons): whether the rescue helicopter was
// called, and whether a position is at the peak.
using UnityEngine;
using Zorro.Core;

public class PeakHandler : Singleton<PeakHandler>
{
    public bool summonedHelicopter;
}

public class MountainProgressHandler : Singleton<MountainProgressHandler>
{
    /// <summary>From this height up, a position is at the peak.</summary>
    public float peakHeight = 1000f;

    public bool IsAtPeak(Vector3 position) => position.y >= peakHeight;
}
