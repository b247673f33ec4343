/*
 * Harmony postfixes on game objects that move players by design mark the affected characters with
 * a reason, some with a duration, so movement checks can excuse them. One more postfix reports
 * each peak portal as it updates. Each postfix skips its mark while the hook it needs is null. Fly
 * trap victims go to the separate Traps list rather than Environment.
 */
using HarmonyLib;
using Peak;
using Photon.Pun;
using PeakSentinel.Game;
using UnityEngine;

namespace PeakSentinel.Patches;

[HarmonyPatch]
public static class EnvironmentPatches
{
    // Forces here lift or launch somebody legitimately, so the character is marked with the
    // cause instead of being judged on that movement.
    private const string AntiGravity = "anti-gravity sphere";
    private const string Wind = "wind zone";
    private const string PushZone = "push zone";
    private const string CannonLaunch = "shot from a scout cannon";
    private const string Waterfall = "waterfall";
    private const string FlyTrap = "venus fly trap";
    /// <summary>
    /// Cannon launches and rocket bursts stay marked for 8 seconds and the two emotes for 4, while
    /// the other marks pass no duration.
    /// </summary>
    private const float CannonFlightSeconds = 8f;
    private const string Jetpack = "jetpack";
    private const string RocketPack = "rocket pack";
    private const float RocketFlightSeconds = 8f;
    private const string PlayDeadEmote = "A_Scout_Emote_PlayDead";
    private const string BackFlipEmote = "A_Scout_Emote_BackFlip";
    private const string Emote = "emote (play dead or backflip)";
    private const float EmoteSeconds = 4f;

    // A launch counts when the target stands at the cannon, not somewhere across the map.
    private const float CannonReach = 6f;

    /// <summary>
    /// Called every frame a portal updates, so PeakPortals is noted repeatedly for the same portal.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(PeakGatePortal), "Update")]
    public static void NotePeakPortal(PeakGatePortal __instance)
    {
        SentinelHooks.Portals?.Note(__instance);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(AntiSphere), "FixedUpdate")]
    public static void MarkAntiGravity(AntiSphere __instance)
    {
        if (SentinelHooks.Environment == null) return;
        // Only characters the sphere lists as active are marked, not everyone near it.
        foreach (var character in __instance.ACTIVE_CHARACTERS)
            SentinelHooks.Environment.Mark(character, AntiGravity);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(WindChillZone), "FixedUpdate")]
    public static void MarkWind(WindChillZone __instance)
    {
        // An inactive wind zone marks nobody, even when characters stand inside its bounds.
        if (SentinelHooks.Environment == null || !__instance.windActive) return;
        foreach (var character in Character.AllCharacters)
            if (character != null && __instance.windZoneBounds.Contains(character.Center))
                SentinelHooks.Environment.Mark(character, Wind);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(PlayerMoveZone), "FixedUpdate")]
    public static void MarkPushZone(PlayerMoveZone __instance)
    {
        if (SentinelHooks.Environment == null) return;
        foreach (var character in Character.AllCharacters)
            if (character != null && __instance.zoneBounds.Contains(character.Center))
                SentinelHooks.Environment.Mark(character, PushZone);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CharacterMovement), "JetpackRPC")]
    public static void MarkJetpack(CharacterMovement __instance, Character ___character, float fuel)
    {
        // A burst with no fuel left, or from a character without a jetpack, earns no excuse.
        if (SentinelHooks.Environment == null || fuel <= 0f || !__instance.hasJetpack) return;
        SentinelHooks.Environment.Mark(___character, Jetpack);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CharacterMovement), "RocketRPC")]
    // There is no fuel argument to test, so a worn rocket backpack is what shows the burst was real.
    public static void MarkRocketPack(Character ___character)
    {
        var slot = ___character.player.GetBackpackSlot();
        if (SentinelHooks.Environment == null || slot.IsEmpty() || slot.backpackType != BackpackSlot.BackpackType.Rocket) return;
        SentinelHooks.Environment.Mark(___character, RocketPack, RocketFlightSeconds);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CharacterAnimations), "RPCA_PlayRemove")]
    public static void MarkFallingEmote(Character ___character, string emoteName)
    {
        if (SentinelHooks.Environment == null) return;
        // Only these two emote names are excused; any other emote name marks nothing.
        if (emoteName == PlayDeadEmote || emoteName == BackFlipEmote)
            SentinelHooks.Environment.Mark(___character, Emote, EmoteSeconds);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(VenusFlyTrap), "FixedUpdate")]
    public static void MarkFlyTrapVictim(VenusFlyTrap __instance)
    {
        // Checked every physics step; when TargetOf returns null, nothing is marked.
        var victim = GameInternals.TargetOf(__instance);
        if (SentinelHooks.Traps != null && victim != null) SentinelHooks.Traps.Mark(victim, FlyTrap);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(WaterfallTrigger), "OnTriggerStay")]
    // Only waterfalls that ragdoll somebody count.
    public static void MarkWaterfall(WaterfallTrigger __instance, Collider other)
    {
        // Runs for every collider staying in the trigger, and colliders that don't resolve to a
        // character are ignored.
        if (SentinelHooks.Environment != null && __instance.ragdoll &&
            CharacterRagdoll.TryGetCharacterFromCollider(other, out var character))
            SentinelHooks.Environment.Mark(character, Waterfall);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(ScoutCannon), "RPCA_LaunchTarget")]
    public static void MarkCannonLaunch(ScoutCannon __instance, int targetID)
    {
        // The target arrives as a view ID, which must resolve to a view carrying a Character.
        var view = PhotonNetwork.GetPhotonView(targetID);
        if (SentinelHooks.Environment == null || view == null || !view.TryGetComponent(out Character character)) return;
        // Squared distances avoid a square root: a target 5 units away gives 25, within 36, and is
        // marked; one 7 units away gives 49 and is skipped.
        if ((character.Center - __instance.transform.position).sqrMagnitude > CannonReach * CannonReach) return;
        SentinelHooks.Environment.Mark(character, CannonLaunch, CannonFlightSeconds);
    }
}
