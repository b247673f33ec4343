// Stand-in of the game's RunSettings: the run's custom settings, plain values the host sets.
using System.Collections.Generic;

public static class RunSettings
{
    /// <summary>The setting ids src names; the game casts others from their numbers (e.g. 20010).</summary>
    public enum SETTINGTYPE
    {
        Custom_SpawnGrappleItem = 20001,
        Custom_Kicks = 20002,
    }

    /// <summary>The item the grapple mode starts everyone with.</summary>
    public static string GRAPPLE_MODE_ITEM = GrappleItem;

    private const string GrappleItem = "RescueHook";

    private static readonly Dictionary<SETTINGTYPE, int> Values = new Dictionary<SETTINGTYPE, int>();

    /// <summary>The setting's value; 0 when it was never set.</summary>
    public static int GetValue(SETTINGTYPE setting, bool printDebug = true) =>
        Values.TryGetValue(setting, out int value) ? value : 0;

    /// <summary>Host-facing: sets a setting for the run.</summary>
    public static void SetValue(SETTINGTYPE setting, int value) => Values[setting] = value;

    /// <summary>No setting set, the grapple item as at start (GameLevel.ResetWorld).</summary>
    internal static void Reset()
    {
        Values.Clear();
        GRAPPLE_MODE_ITEM = GrappleItem;
    }
}
