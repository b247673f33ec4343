// Stand-in of the Harmony build that ships with BepInEx: its Harmony.UnpatchSelf(), which Lib.Harmony 2.4.3 lacks.
namespace HarmonyLib;

public static class UnpatchSelfExtension
{
    /// <summary>Removes only the patches made under this instance's id.</summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
