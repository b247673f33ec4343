using HarmonyLib;
using PeakSentinel.Ui;
using Portningsbolaget;

namespace PeakSentinel.Patches;
using Photon.Realtime;

[HarmonyPatch]
public static class PauseMenuPatches
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(PlayerUI), nameof(PlayerUI.Initialize))]
    // The row is reused, so Initialize runs again with a new player; the badge follows
    // rather than keeping the first one it was given.
    public static void AddAvatarBadge(PlayerUI __instance, Player player)
    {
        // No badge is added while findings or mutes are unset, or when the row has no player.
        if (SentinelHooks.Findings == null || SentinelHooks.Mutes == null || player == null) return;
        // The existing badge is reused so that repeated Initialize calls never stack a second
        // component on the same row.
        if (!__instance.TryGetComponent(out AvatarBadge badge))
            badge = __instance.gameObject.AddComponent<AvatarBadge>();
        badge.Initialize(__instance.playerAvatar, player, SentinelHooks.Findings, SentinelHooks.Mutes);
    }
}
