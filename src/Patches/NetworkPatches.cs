/*
 * Harmony patches on Photon's receive and send paths, and on a few game components, hand raw
 * network data to the hooks in SentinelHooks. A prefix that returns false skips the original
 * Photon method, so a refused event, RPC or instantiation never reaches the game. With a null
 * hook, everything passes.
 */
using ExitGames.Client.Photon;
using HarmonyLib;
using PeakSentinel.Detection;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

namespace PeakSentinel.Patches;
using Photon.Realtime;

[HarmonyPatch]
public static class NetworkPatches
{
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PhotonNetwork), "OnEvent")]
    public static bool GateEvent(EventData photonEvent) =>
        SentinelHooks.Gate == null || SentinelHooks.Gate.Allow(photonEvent);

    [HarmonyPrefix]
    [HarmonyPatch(typeof(PhotonNetwork), "ExecuteRpc")]
    public static bool InspectRpc(Hashtable rpcData, Player sender) =>
        SentinelHooks.Router == null || SentinelHooks.Router.Inspect(rpcData, sender);

    /// <summary>
    /// Returns nothing, so outgoing RPCs are only noted and checked, never blocked.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PhotonView), "RPC", typeof(string), typeof(RpcTarget), typeof(object[]))]
    public static void NoteOwnRpc(PhotonView __instance, string methodName, object[] parameters)
    {
        SentinelHooks.Hands?.NoteOutgoing(methodName);
        SentinelHooks.Router?.InspectOwn(__instance, methodName, parameters);
    }

    // The Player overload never calls the RpcTarget one, so it needs its own hook.
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PhotonView), "RPC", typeof(string), typeof(Player), typeof(object[]))]
    public static void CheckOwnDirectRpc(PhotonView __instance, string methodName, object[] parameters) =>
        SentinelHooks.Router?.InspectOwn(__instance, methodName, parameters);

    [HarmonyPrefix]
    [HarmonyPatch(typeof(PhotonNetwork), "NetworkInstantiate", typeof(Hashtable), typeof(Player))]
    public static bool FilterIncomingInstantiate(Hashtable networkEvent, Player creator, ref GameObject __result)
    {
        // A missing timestamp falls back to the current server time and a missing instantiation ID
        // to 0. On refusal, __result is set to null so the caller gets no object.
        if (SentinelHooks.Instantiate != null && networkEvent != null &&
            !SentinelHooks.Instantiate.AllowCreate(creator,
                networkEvent[(byte)0] as string,
                networkEvent[(byte)6] is int time ? time : PhotonNetwork.ServerTimestamp,
                networkEvent[(byte)7] is int instantiateId ? instantiateId : 0,
                networkEvent[(byte)5] as object[])) { __result = null; return false; }
        return true;
    }

    /// <summary>
    /// Runs as a postfix, so the audit sees the object that was actually created, or null.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(PhotonNetwork), "NetworkInstantiate", typeof(InstantiateParameters), typeof(bool), typeof(bool))]
    public static void InspectInstantiate(InstantiateParameters parameters, bool instantiateEvent, GameObject __result)
    {
        SentinelHooks.Instantiate?.Inspect(parameters.creator, __result, instantiateEvent, parameters.timestamp);
        // CheckOwnSpawn runs only on calls made with instantiateEvent false.
        if (!instantiateEvent)
            SentinelHooks.Instantiate?.CheckOwnSpawn(parameters.creator, parameters.prefabName);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(CharacterSyncer), "OnDataReceived")]
    public static void RevealHidden(CharacterSyncer __instance, ref CharacterSyncData data)
    {
        // Both results are computed before the test, so Reveal runs even when Repair already
        // changed the data, and Reveal sees the repaired copy.
        var holdCountRepaired = SentinelHooks.BodySync != null && SentinelHooks.BodySync.Repair(__instance.m_character, ref data);
        var revealed = SentinelHooks.Invisibility != null && SentinelHooks.Invisibility.Reveal(__instance.m_character, ref data);
        if (holdCountRepaired || revealed)
            __instance.RemoteValue = Optionable<CharacterSyncData>.Some(data); // the syncer reads RemoteValue, not the method argument
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(PlayerConnectionLog), "Awake")]
    public static void RememberFeed(PlayerConnectionLog __instance)
    {
        // Keeps the latest log instance, replacing any earlier one.
        if (SentinelHooks.Report != null) SentinelHooks.Report.Feed = __instance;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(GUIManager), "UpdateWindowStatus")]
    public static void FreeCursorForWindow(GUIManager __instance)
    {
        // An open window needs a free cursor, and input must not reach the player behind it.
        if (SentinelHooks.Window == null || !SentinelHooks.Window.IsOpen) return;
        // This postfix runs after the game has set both flags, so these values override the game's
        // own choice while the window is open.
        __instance.windowShowingCursor = true;
        __instance.windowBlockingInput = true;
    }
}
