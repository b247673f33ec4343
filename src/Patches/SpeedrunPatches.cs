using System.Collections.Generic;
using HarmonyLib;
using PeakSentinel.Speedrun;
using UnityEngine;

namespace PeakSentinel.Patches;

[HarmonyPatch]
public static class SpeedrunPatches
{
    private const string SpawnItemsMethod = "SpawnItems";

    // LootData exposes no caller, so the spawner that calls it is remembered.
    private static Spawner _spawning;

    /// <summary>
    /// Both spawner kinds are patched with the same prefix, which takes a Spawner as its instance.
    /// Harmony takes one target per patch method, so the berry bush's own SpawnItems gets a twin.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Spawner), SpawnItemsMethod)]
    public static void NoteSpawner(Spawner __instance) => _spawning = __instance;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(BerryBush), SpawnItemsMethod)]
    public static void NoteBerryBush(Spawner __instance) => NoteSpawner(__instance);

    /// <summary>
    /// A finalizer runs even when SpawnItems throws. Without it, a failed spawn would leave a stale
    /// spawner, and later rolls would be credited to it.
    /// </summary>
    [HarmonyFinalizer]
    [HarmonyPatch(typeof(Spawner), SpawnItemsMethod)]
    public static void ForgetSpawner() => _spawning = null;

    [HarmonyFinalizer]
    [HarmonyPatch(typeof(BerryBush), SpawnItemsMethod)]
    public static void ForgetBerryBush() => ForgetSpawner();

    [HarmonyPostfix]
    [HarmonyPatch(typeof(LootData), nameof(LootData.GetRandomItems))]
    public static void RecordLoot(SpawnPool spawnPool, bool canRepeat, List<GameObject> __result)
    {
        // Rolls made outside a spawner's SpawnItems call are not recorded.
        if (_spawning == null || SentinelHooks.Loot == null) return;
        // Luggage is recorded as a chest under its display name. Any other spawner is recorded as
        // map items under its object name.
        if (_spawning is Luggage luggage)
            SentinelHooks.Loot.RecordChest(luggage.displayName, spawnPool, canRepeat, __result);
        else
            SentinelHooks.Loot.RecordMapItems(_spawning.name, spawnPool, canRepeat, __result);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(LootData), nameof(LootData.GetRandomItem))]
    public static void RecordMapItem(SpawnPool spawnPool, GameObject __result)
    {
        // Single-item rolls made during luggage spawning are not recorded here.
        if (_spawning != null && _spawning is not Luggage && SentinelHooks.Loot != null)
            SentinelHooks.Loot.RecordMapItem(_spawning.name, spawnPool, __result);
    }

    /// <summary>
    /// The ledger restarts whenever a run starts.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(RunManager), nameof(RunManager.StartRun))]
    public static void StartLedger() => SentinelHooks.Loot?.StartRun();
}
