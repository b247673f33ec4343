// Stand-in of Unity's UnityEngine.Time: clocks advanced by EngineLoop.RunFrame, all settable by the host and tests.
namespace UnityEngine;

public static class Time
{
    const float DefaultDeltaTime = 1f / 60f;
    const float DefaultFixedDeltaTime = 0.02f;

    // Kept in double so that long runs do not drift.
    static double s_time;
    static double s_unscaledTime;
    static double s_realtimeSinceStartup;
    static double s_timeSinceLevelLoad;

    /// <summary>Scaled game time: advances by deltaTime × timeScale each frame.</summary>
    public static float time
    {
        get => (float)s_time;
        set => s_time = value;
    }

    public static float unscaledTime
    {
        get => (float)s_unscaledTime;
        set => s_unscaledTime = value;
    }

    public static float realtimeSinceStartup
    {
        get => (float)s_realtimeSinceStartup;
        set => s_realtimeSinceStartup = value;
    }

    public static float timeSinceLevelLoad
    {
        get => (float)s_timeSinceLevelLoad;
        set => s_timeSinceLevelLoad = value;
    }

    /// <summary>The length of one frame, unscaled.</summary>
    public static float deltaTime { get; set; } = DefaultDeltaTime;

    /// <summary>FixedUpdate runs once per this much scaled time.</summary>
    public static float fixedDeltaTime { get; set; } = DefaultFixedDeltaTime;

    public static float timeScale { get; set; } = 1f;

    public static int frameCount { get; private set; }

    internal static void Advance()
    {
        double step = deltaTime;
        s_time += step * timeScale;
        s_unscaledTime += step;
        s_realtimeSinceStartup += step;
        s_timeSinceLevelLoad += step * timeScale;
        frameCount++;
    }

    internal static void Reset()
    {
        s_time = 0;
        s_unscaledTime = 0;
        s_realtimeSinceStartup = 0;
        s_timeSinceLevelLoad = 0;
        deltaTime = DefaultDeltaTime;
        fixedDeltaTime = DefaultFixedDeltaTime;
        timeScale = 1f;
        frameCount = 0;
    }
}
