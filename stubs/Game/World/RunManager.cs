// Stand-in of the game's RunManager: the run's clock (StartRun is patched; RPC_SyncTime sets it).
using System.Runtime.CompilerServices;
using UnityEngine;

public class RunManager : MonoBehaviour
{
    /// <summary>The run manager of the current run, or null; a new one means a new attempt.</summary>
    public static RunManager Instance;

    /// <summary>Whether the clock runs (the game keeps it private; src reads it by reflection).</summary>
    private bool timerActive;

    public float TimeSinceRunStarted;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (timerActive)
        {
            TimeSinceRunStarted += Time.deltaTime;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>The run starts: its clock starts from zero.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartRun()
    {
        TimeSinceRunStarted = 0f;
        timerActive = true;
    }

    public void RPC_SyncTime(float time, bool timerActive)
    {
        TimeSinceRunStarted = time;
        this.timerActive = timerActive;
    }
}
