// Stand-in of BepInEx's BepInEx.Paths: the folders BepInEx knows, set by the host program or a test to real folders.
namespace BepInEx;

public static class Paths
{
    /// <summary>The BepInEx folder (trace, run journal, reports).</summary>
    public static string BepInExRootPath { get; set; }

    /// <summary>The BepInEx/config folder (the plug-ins' .cfg files, the ban list).</summary>
    public static string ConfigPath { get; set; }

    /// <summary>The game's managed assembly folder.</summary>
    public static string ManagedPath { get; set; }
}
