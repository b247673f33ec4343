using HarmonyLib;
using PeakSentinel.Game;

namespace PeakSentinel.Patches
{
    /// <summary>
    /// A prefix, so the holder and the actions are noted before the behaviour runs them.
    /// </summary>
    [HarmonyPatch]
    public static class CookingPatches
    {
        /// <summary>The cooking behaviour's method that runs its actions.</summary>
        private const string TriggerMethod = "TriggerBehaviour";

        /// <summary>Notes who holds the item and which actions it is about to run.</summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(CookingBehavior_RunActions), TriggerMethod)]
        public static void NoteEchoes(CookingBehavior_RunActions __instance)
        {
            // Nothing is noted until the cooking hook is set.
            if (SentinelHooks.Cooking != null)
            {
                SentinelHooks.Cooking.Note(GameInternals.HolderOf(__instance), __instance.actionsToRun);
            }
        }
    }
}
