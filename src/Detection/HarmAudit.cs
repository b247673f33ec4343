/*
 * Audits incoming RPCs that act on a character's body, and either lets each one through or refuses
 * it through the VictimGuard. Inspect first handles checks that do not depend on who the victim
 * is: a warp to an invalid position, and a player warping or zombifying their own character. Every
 * other call passes unless harm detection is on and the sender is neither the owner, the host nor
 * the local player. In that case the switch looks for an explanation (an item, cannibalism,
 * cooking, known forces) and otherwise refuses. A refusal can carry a Recovery that sends an
 * undoing RPC, built from the victim's state as it was when the call was inspected.
 */
using System.Collections.Generic;
using HarmonyLib;
using Peak;
using Photon.Pun;
using PeakSentinel.Compat;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection;
using Photon.Realtime;

/// <summary>
/// Settles what a player may do to someone else's body: kill it, knock it out, curse it,
/// teleport it or send it flying. What an item explains is let through; the rest is refused
/// and, where possible, undone.
/// </summary>
public sealed class HarmAudit : IRpcAudit {
    /// <summary>
    /// Forces below this magnitude pass without further checks; from 1500 up, only LegitForces
    /// explaining the force lets it through.
    /// </summary>
    const float FlingForce = 1500f;
    /// <summary>
    /// These tag strings go to the guard or report with each refusal, so findings of one kind share
    /// one label.
    /// </summary>
    const string KillsTag = "kills other players";
    const string KnocksOutTag = "knocks out other players";
    const string CursesTag = "zombifies or petrifies other players";
    const string TeleportsTag = "teleports other players";
    const string FlingsTag = "flings other players";
    const string InfinityTag = "warps players to infinity";
    /// <summary>
    /// Applies to each axis on its own: a destination with any |coordinate| of 100000 or more fails
    /// IsSane, and so does infinity, since Mathf.Abs(infinity) &lt; 100000 is false.
    /// </summary>
    const float MaxWorldCoordinate = 100000f;

    /// <summary>How close to another player a teleport destination must be to count as next to them.</summary>
    const float NextToPlayer = 3f;

    /// <summary>How far from a teleport destination a thrown warp item of the sender may lie.</summary>
    const float WarpItemReach = 6f;
    /// <summary>
    /// Compared as a square: the squared distance between the two centres must be at most 6 * 6 =
    /// 36.
    /// </summary>
    const float EatReach = 6f;
    /// <summary>
    /// Tolerance below the game's cannibal hunger threshold: the eater's hunger may sit up to 0.05
    /// under it and still count.
    /// </summary>
    const float HungerMargin = 0.05f;

    /// <summary>The spores a player must carry before turning into a zombie counts as earned.</summary>
    const float ZombieSpores = 0.4f;
    const string SelfTeleportTag = "teleports themselves";

    /// <summary>How long after a revive a skeleton is given back.</summary>
    const float SkeletonReturnSeconds = 1f;

    /// <summary>
    /// The only method names Watches accepts; of these, only RPCA_AddForceToBodyPart reaches the
    /// switch's default branch in Inspect.
    /// </summary>
    static readonly HashSet<string> Methods = new HashSet<string> {
        "RPCA_Die", "RPCA_SetDead", "RPCA_PassOut", "RPCA_Zombify", "RPC_PetrifyInstantly",
        "RPC_SyncPetrify", "WarpPlayerRPC", "RPCA_AddForceAtPosition", "RPCA_AddForceToBodyPart",
        "RocketExplodeRPC"
    };

    /// <summary>
    /// Collaborators arrive through the constructor and are never replaced.
    /// </summary>
    readonly ItemLocator _locator;
    readonly LegitForces _forces;
    readonly CookingEchoes _cooking;
    readonly TrueAscentState _ascent;
    readonly CheatKills _kills;
    readonly DelayedCalls _later;
    readonly SuspicionReport _report;
    readonly VictimGuard _guard;
    readonly DetectionSettings _detection;

    public HarmAudit(SuspicionReport report, VictimGuard guard, DetectionSettings detection, ItemLocator locator, LegitForces forces, CookingEchoes cooking, TrueAscentState ascent, CheatKills kills, DelayedCalls later) {
        _later = later;
        _guard = guard;
        _kills = kills;
        _ascent = ascent;
        _forces = forces;
        _cooking = cooking;
        _locator = locator;
        _report = report;
        _detection = detection;
    }

    public bool Watches(string method) => Methods.Contains(method);

    public bool Inspect(RpcCall call) {
        // Runs before any settings gate and ignores who sent the call, so a warp to an invalid
        // spot is refused even when players warp themselves; only the host attaches a Return
        // recovery.
        if (call.Method == "WarpPlayerRPC" && call.Sender != null && !call.FromLocal
            && call.Argument(0) is Vector3 destination && !IsSane(destination))
            return _guard.Refuse(call.Sender, call.Component<Character>(), FindingCategory.Cheats, InfinityTag,
                "warped " + PlayerNames.Name(call.Owner) + " to an invalid position " + destination + " (black screen), always blocked", block: true,
                recovery: PhotonNetwork.IsMasterClient ? Return(call.Component<Character>(), PlayerNames.Name(call.Owner)) : null);
        // The owner moving their own character, outside the host and this client, is judged by
        // CheckSelfWarp rather than by the victim switch.
        if (call.Method == "WarpPlayerRPC" && _detection.HarmToOthers.Value && call.FromOwner && !call.FromHost
            && !call.FromLocal && call.Argument(0) is Vector3 despatched)
            return CheckSelfWarp(call, despatched);
        if (call.Method == "RPCA_Zombify" && _detection.HarmToOthers.Value && call.FromOwner && !call.FromHost && !call.FromLocal)
            return CheckSelfZombify(call);
        // From here on, only calls from a remote non-host sender acting on someone else's
        // character are judged; true passes the call.
        if (!_detection.HarmToOthers.Value || call.Sender == null || call.Owner == null
            || call.FromOwner || call.FromHost || call.FromLocal) return true;
        string victim = PlayerNames.Name(call.Owner);
        Character character = call.Component<Character>();
        switch (call.Method) {
            case "RPCA_Die":
                // A death the victim brought on themselves or that is already done is passed
                // before cannibalism or refusal is considered.
                if (IsDeathEcho(character)) return true;
                if (IsCannibalism(call, character)) {
                    // eating someone with cannibalism turned on was always allowed
                    _report.Notice(call.Sender, FindingCategory.Cheats, "ate " + victim + " (cannibalism is on for them)");
                    return true;
                }
                return RefuseKill(call, character, victim);

            case "RPCA_SetDead":
                // Unlike RPCA_Die, no echo or cannibalism check applies here.
                return RefuseKill(call, character, victim);

            case "RPCA_PassOut":
                return Refuse(call, character, KnocksOutTag, "knocked out " + victim,
                    WakeUp(character, victim));

            case "RPCA_Zombify":
                return Refuse(call, character, CursesTag, "zombified " + victim);

            case "RPC_PetrifyInstantly":
                return Refuse(call, character, CursesTag, "petrified " + victim,
                    Revive(call.Sender, character, victim));

            case "RPC_SyncPetrify":
                return Refuse(call, character, CursesTag,
                    $"set the petrification of {victim} to {call.Argument(0)}%", Unpetrify(character, victim));

            case "WarpPlayerRPC":
                // A recent cooked warp item explains the teleport, so the sender is not blamed.
                if (_cooking.Explains<Action_WarpToRandomPlayer>(character)) return true;
                return Refuse(call, character, TeleportsTag, "teleported " + victim + " to " + call.Argument(0),
                    Return(character, victim));

            case "RocketExplodeRPC":
                return Refuse(call, character, FlingsTag, "set off an explosion on " + victim,
                    Return(character, victim));

            case "RPCA_AddForceAtPosition":
                return CheckFling(call, victim, call.MagnitudeAt(0), character);

            default:
                // Body-part forces take the larger of the two vector arguments: magnitudes 200 and
                // 1800 give 1800, which reaches CheckFling at or above the 1500 threshold.
                return CheckFling(call, victim, Mathf.Max(call.MagnitudeAt(1), call.MagnitudeAt(2)), character);
        }
    }

    /// <summary>
    /// Passes when there is no character, the owner holds a warp item, or a WarpOnThrow item they
    /// own lies within 6 units of the destination; &amp;&amp; binds tighter than ||, so the
    /// held-item test is one clause.
    /// </summary>
    bool CheckSelfWarp(RpcCall call, Vector3 destination) {
        Character self = call.Component<Character>();
        if (self == null || self.data.currentItem != null
            && self.data.currentItem.TryGetComponent<Action_WarpToRandomPlayer>(out _)
            || _locator.OwnedNear<WarpOnThrow>(call.Sender, destination, WarpItemReach)) return true;
        // A landing cause from TrueAscentState is noted rather than refused.
        string cause = _ascent.LandingCause(self);
        if (cause != null) {
            _report.Notice(call.Sender, FindingCategory.Cheats, "teleported themselves " + WhereTo(self, destination) + " (" + cause + ")");
            return true;
        }
        // Captured before the warp lands, so the recovery sends the player back to where they
        // stood when the call was inspected.
        Vector3 place = self.Center;
        var recovery = new Recovery("sent back", target =>
            self.photonView.RPC("WarpPlayerRPC", target, place, false));
        string action = "teleported themselves " + WhereTo(self, destination) + " with no warp item";
        // Passes a send-back recovery plus a repair made from Return, with blocking taken from the
        // setting.
        return _guard.Refuse(call.Sender, self, FindingCategory.Cheats, SelfTeleportTag, action,
            _detection.BlockHarmToOthers.Value, recovery, Return(self, PlayerNames.Name(call.Sender))?.AsRepair());
    }

    /// <summary>
    /// A death that needs no refusal: the victim is already dead, holds an item that kills its
    /// holder, or a recent item use explains it.
    /// </summary>
    bool IsDeathEcho(Character victim)
        => victim != null && (victim.data.dead || victim.data.currentItem != null
            && victim.data.currentItem.TryGetComponent<Action_Die>(out _)
            || _cooking.Explains<Action_Die>(victim));

    /// <summary>
    /// Passes when the character is already zombified, or when zombies may spawn and spores reach
    /// 0.4; spores of 0.3 with zombie spawning on are refused.
    /// </summary>
    bool CheckSelfZombify(RpcCall call) {
        Character self = call.Component<Character>();
        if (self == null || self.data.zombified || Ascents.shouldSpawnZombie
            && self.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Spores) >= ZombieSpores)
            return true;
        return _guard.Refuse(call.Sender, self, FindingCategory.Cheats, CursesTag,
            "turned themselves into a zombie with no spores (console command or cheat)",
            _detection.BlockHarmToOthers.Value);
    }

    /// <summary>
    /// All conditions must hold: both characters exist, the victim permits cannibalism, the eater
    /// is fully conscious, their hunger is at least the threshold minus 0.05, and the two are
    /// within 6 units.
    /// </summary>
    bool IsCannibalism(RpcCall call, Character victim) {
        Character sender = PlayerHandler.GetPlayerCharacter(call.Sender);
        if (victim == null || sender == null || !victim.data.cannibalismPermitted
            || !sender.data.fullyConscious) return false;
        if (sender.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Hunger)
            < UIPlayerNames.CANNIBAL_HUNGER_THRESHOLD - HungerMargin)
            return false;
        // eating someone from across the map is exactly what this gate exists to stop
        return (sender.Center - victim.Center).sqrMagnitude <= EatReach * EatReach;
    }

    /// <summary>The most specific thing about a teleport's destination: who is in reach of it, or the spot itself.</summary>
    string WhereTo(Character self, Vector3 destination) {
        // 3 * 3 = 9, so a character within 3 units of the destination counts.
        const float NextToPlayerSqr = NextToPlayer * NextToPlayer;

        // The first matching non-bot character other than the teleporter is named; bots and empty
        // entries are skipped.
        foreach (Character character in Character.AllCharacters)
            if (character != null && character != self && !character.isBot
                && (character.Center - destination).sqrMagnitude <= NextToPlayerSqr)
                return "next to " + PlayerNames.Name(character.photonView.Owner);
        return "to " + destination;
    }

    bool IsSane(Vector3 position) => !float.IsNaN(position.x) && !float.IsNaN(position.y)
                                     && !float.IsNaN(position.z)
                                     && Mathf.Abs(position.x) < MaxWorldCoordinate
                                     && Mathf.Abs(position.y) < MaxWorldCoordinate
                                     && Mathf.Abs(position.z) < MaxWorldCoordinate;

    /// <summary>
    /// Below 1500 the call passes; otherwise forces LegitForces explains pass; the rest are refused
    /// with no recovery but a Return repair.
    /// </summary>
    bool CheckFling(RpcCall call, string victim, float force, Character character)
        => force < FlingForce || character != null && _forces.Explains(call.Sender, character)
            ? true
            : _guard.Refuse(call.Sender, character, FindingCategory.Cheats, FlingsTag,
                $"flung {victim} with force {force:F0}", _detection.BlockHarmToOthers.Value,
                null, Return(character, victim)?.AsRepair());

    /// <summary>
    /// Shared refusal path; whether the call is blocked comes from BlockHarmToOthers.
    /// </summary>
    bool Refuse(RpcCall call, Character character, string tag, string action,
        Recovery recovery = null)
        => _guard.Refuse(call.Sender, character, FindingCategory.Cheats, tag, action,
            _detection.BlockHarmToOthers.Value, recovery);

    /// <summary>An ordinary kill, with the skeleton given back when the victim was one.</summary>
    bool RefuseKill(RpcCall call, Character character, string victim) {
        // The victim is noted with CheatKills before the refusal is decided.
        _kills.Note(character);
        return Refuse(call, character, KillsTag, "killed " + victim, Revive(call.Sender, character, victim));
    }

    /// <summary>
    /// Position, view id and skeleton state are captured now, so the revive happens where the
    /// victim stood at inspection; returns null without a character.
    /// </summary>
    Recovery Revive(Player culprit, Character character, string victim) {
        if (character == null) return null;
        Vector3 place = character.Center;
        int viewId = character.photonView.ViewID;
        // Also treated as a skeleton when _later already holds a pending call for this view id.
        bool skeleton = character.data.isSkeleton || _later.Pending(viewId);
        return new Recovery("revived " + victim + " where they stood", target => {
            character.photonView.RPC("RPCA_ReviveAtPosition", target, place, false, -1);
            // The skeleton is given back one second after the revive, keyed by view id in
            // DelayedCalls.
            if (skeleton)
                _later.After(viewId, SkeletonReturnSeconds, () => ReturnSkeleton(culprit, character, victim, target));
        }, mirrorsOnMe: true);
    }

    void ReturnSkeleton(Player culprit, Character character, string victim, RpcTarget target) {
        // Skipped when the character is gone or has died again during the delay.
        if (character == null || character.data.dead) return;
        character.photonView.RPC("RPC_SyncSkeleton", target, true);
        // The wording depends on whether the recovery went to everyone or only to the other
        // clients.
        _report.Recover(culprit, FindingCategory.Cheats, KillsTag, "killed " + victim + " as a skeleton, gave the skeleton back " + (target == RpcTarget.All ? "for everyone" : "on everyone else's screen"));
    }

    Recovery Unpetrify(Character character, string victim) {
        if (character == null) return null;
        // The amount before the refused sync is kept, so the recovery rewrites that value.
        int amount = character.data.petrifyAmount;
        return new Recovery($"returned the petrification of {victim} to {amount}%",
            target => character.photonView.RPC("RPC_SyncPetrify", target, amount), mirrorsOnMe: true);
    }

    Recovery WakeUp(Character character, string victim)
        => character == null ? null : new Recovery("woke " + victim + " up",
            target => character.photonView.RPC("RPCA_UnPassOut", target), mirrorsOnMe: true);

    /// <summary>
    /// The Return recovery warps the victim back to their centre as captured here; null without a
    /// character.
    /// </summary>
    Recovery Return(Character character, string victim) {
        if (character == null) return null;
        Vector3 place = character.Center;
        return new Recovery("returned " + victim + " to where they stood",
            target => character.photonView.RPC(
                "WarpPlayerRPC", target, place, true));
    }
}
