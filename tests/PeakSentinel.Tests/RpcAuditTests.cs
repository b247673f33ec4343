// B1-B9: the RPC gatekeeper and its trace, checking myself, broken sync payloads, forged item RPCs, harm to another
// player's body, invalid warps and self-teleports/self-zombifies, pushes and knock-downs, forced actions, illegal carries.
using System.IO;
using System.Linq;
using PeakSentinel.Reporting;
using UnityEngine;
using Xunit;

namespace PeakSentinel.Tests;

/// <summary>
/// Each test sends RPCs between scripted players and checks what was dropped, run, traced, reported
/// or sent back.
/// </summary>
public class RpcAuditTests
{
    [Fact]
    public void RefusedRpcNeverRunsAndWatchedOrAllRpcsAreTraced()
    {
        using var lobby = new Lobby();
        lobby.Set("Debug", "TraceFile", true);
        // Bob's JumpRpc on Eve's body is refused. His skeleton sync on his own body runs.
        lobby.Run("room lobby", "player Bob", "player Eve", "rpc Bob Eve JumpRpc", "rpc Bob Bob RPC_SyncSkeleton true");
        Assert.Contains("[dropped] rpc JumpRpc from Bob", lobby.Log);
        Assert.True(GameLevel.Find("Bob").data.isSkeleton);
        // A local function, so every call reads the file again and sees lines written since the
        // last call.
        string Trace() => File.ReadAllText(Path.Combine(lobby.Root, "BepInEx", "PeakSentinel.log"));
        // A refused RPC is traced even while TraceAllRpcs is off.
        Assert.Contains("RPC JumpRpc from Bob#2 on view 3001 owned by Eve#3 args []", Trace());
        // An allowed RPC is traced only after TraceAllRpcs is turned on.
        Assert.DoesNotContain("RPC RPC_SyncSkeleton", Trace());

        lobby.Set("Debug", "TraceAllRpcs", true);
        lobby.Run("rpc Bob Bob RPC_SyncSkeleton false");
        Assert.Contains("RPC RPC_SyncSkeleton from Bob#2 on view 2001 owned by Bob#2 args [False]", Trace());
    }

    [Fact]
    public void MyOwnKillAndHostOnlySpawnAreOnlyWarnedAboutWhileCheckMyselfIsOn()
    {
        using var lobby = new Lobby();
        // As a client, Me sends a kill to Host and spawns a Tornado.
        lobby.Run("join lobby Host", "send Host RPCA_Die", "spawn Me Tornado");
        Assert.Contains("SELF-CHECK Me: killed Host (your own action, only a warning: nothing was blocked)", lobby.Log);
        Assert.Contains("SELF-CHECK Me: spawned 'Tornado' (only the host may spawn it)", lobby.Log);
        // Self-checks are stored as Suspicious under our own actor, which is 2 as a client.
        Assert.Contains(lobby.Findings, finding => finding.Actor == 2 && finding.Kind == FindingKind.Suspicious && finding.Text.StartsWith("self-check: killed Host"));
        // The kill is still sent and applied, since a self-check never blocks.
        Assert.Contains("RPC RPCA_Die on view 1001 to All", lobby.Sent);
        Assert.True(GameLevel.Find("Host").data.dead);

        lobby.Set("Cheat detection", "CheckMyself", false);
        lobby.Run("send Host RPCA_SetDead");
        // With CheckMyself off, a second kill adds no repeat, so the count stays 1.
        Assert.Equal(1, lobby.Findings.Single(finding => finding.Text.StartsWith("self-check: killed Host")).Repeats);
    }

    [Theory]
    [InlineData("room lobby;player Bob")]
    [InlineData("join lobby Bob")]
    public void BrokenStatusPayloadIsBlockedFromAnyoneEvenTheHostAndAWholeOneRuns(string setup)
    {
        using var lobby = new Lobby();
        // The setup holds ';'-separated commands run together. In the second case Bob is the host.
        lobby.Run(setup.Split(';'));
        // A four-byte status payload is dropped, whoever sends it.
        lobby.Run("rpc Bob Bob SyncStatusesRPC bytes:00000000");
        Assert.Contains("[dropped] rpc SyncStatusesRPC from Bob", lobby.Log);
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Kind == FindingKind.Blocked
            && finding.Text.Contains("sent broken status data for Bob (it would throw errors or crash the game), always blocked"));

        // Six statuses, the last (Hot) at 0.5.
        lobby.Run("rpc Bob Bob SyncStatusesRPC bytes:06000000" + string.Concat(Enumerable.Repeat("00000000", 5)) + "0000003F");
        // Index 5 is the sixth status.
        Assert.Equal(0.5f, GameLevel.Find("Bob").refs.afflictions.currentStatuses[5]);
    }

    [Fact]
    public void ForcedInventoryGiftIsBlockedAndTheRealInventoryPushedBack()
    {
        using var lobby = new Lobby();
        // Eve pushes Bob an inventory with item 1 in his first slot.
        lobby.Run("room lobby", "player Bob", "player Eve", "rpc Eve Bob SyncInventoryRPC bytes:030000000100FFFFFFFFFFFFFFFF true");
        Assert.Contains("BLOCKED Eve (actor 3): forced a new inventory onto Bob (item give cheat)", lobby.Log);
        Assert.Contains(lobby.Findings, finding => finding.Category == FindingCategory.Items && finding.Kind == FindingKind.Blocked);
        // Bob's first slot stays empty on our side.
        Assert.True(GameLevel.Find("Bob").player.itemSlots[0].IsEmpty());
        // Bob's real inventory is pushed to Others, with false as the last argument.
        Assert.Contains(lobby.Sent, line => line.StartsWith("RPC SyncInventoryRPC on view 2001 to Others:") && line.EndsWith("False"));
    }

    [Fact]
    public void KillOfAnotherPlayerIsUndoneForEveryoneByTheHost()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob", "player Eve", "rpc Bob Eve RPCA_Die");
        Assert.Contains("RECOVERED Bob (actor 2): killed Eve, revived Eve where they stood for everyone", lobby.Log);
        Assert.Contains(lobby.Sent, line => line.StartsWith("RPC RPCA_ReviveAtPosition on view 3001 to All"));
        // Eve is alive again after the revive sent to All.
        Assert.False(GameLevel.Find("Eve").data.dead);
    }

    [Theory]
    [InlineData("rpc Bob Eve WarpPlayerRPC (NaN,0,0) false", false, "warped Eve to an invalid position (NaN, 0.00, 0.00) (black screen), always blocked, returned Eve to where they stood for everyone")]
    [InlineData("rpc Bob Bob WarpPlayerRPC (100,2,3) false", true, "teleported themselves to (100.00, 2.00, 3.00) with no warp item, sent back for everyone")]
    [InlineData("rpc Bob Bob RPCA_Zombify", true, "turned themselves into a zombie with no spores (console command or cheat)")]
    public void InvalidWarpSelfTeleportAndSelfZombifyAreRefused(string rpc, bool harmChecks, string action)
    {
        using var lobby = new Lobby();
        // Each case sets HarmToOthers. The invalid warp is blocked even with it off.
        lobby.Set("Cheat detection", "HarmToOthers", harmChecks);
        lobby.Run("room lobby", "player Bob", "player Eve");
        // The body checked is the RPC's target, the third word of the script line. Its position is
        // noted before the RPC.
        Transform body = GameLevel.Find(rpc.Split(' ')[2]).transform;
        Vector3 before = body.position;
        lobby.Run(rpc);
        Assert.Contains("Bob (actor 2): " + action, lobby.Log);
        // The fourth word is the RPC name. No [ran] line for it from Bob may appear.
        Assert.DoesNotContain(lobby.Log.Split('\n'), line => line.StartsWith("[ran] " + rpc.Split(' ')[3]) && line.Contains("'Bob'"));
        Assert.Equal(before, body.position);
    }

    [Fact]
    public void KnockDownIsUndoneAndAPushRightAfterTheirOwnForceIsABlast()
    {
        using var lobby = new Lobby();
        // Falls right after the level loads are let through; wait that out.
        lobby.Run("room lobby", "player Bob", "player Eve", "wait 16", "rpc Bob Eve RPCA_Fall 5.0");
        Assert.Contains("RECOVERED Bob (actor 2): knocked Eve down for 5.0 s (no kick, nothing they threw hit them), stood Eve back up for everyone", lobby.Log);
        Assert.Contains("RPC RPCA_UnFall on view 3001 to All", lobby.Sent);
        Assert.Equal(0f, GameLevel.Find("Eve").data.fallSeconds);

        // Bob pushes himself first, then pushes Eve right after. That push is blocked as a blast.
        lobby.Run("rpc Bob Bob RPCA_AddForceAtPosition (10,0,0) (0,0,0)", "rpc Bob Eve RPCA_AddForceAtPosition (10,0,0) (0,0,0)");
        Assert.Contains("BLOCKED Bob (actor 2): blasted Eve away with no explosive", lobby.Log);
        Assert.Contains("[dropped] rpc RPCA_AddForceAtPosition from Bob", lobby.Log);
    }

    [Fact]
    public void StatusesForcedOnAnotherPlayerAreRefused()
    {
        using var lobby = new Lobby();
        // Index 1 at 0.5 is reported as Hunger +50%.
        lobby.Run("room lobby", "player Bob", "player Eve", "rpc Bob Eve RPC_ApplyStatusesFromFloatArray floats:0,0.5");
        Assert.Contains("BLOCKED Bob (actor 2): made Eve get statuses: Hunger +50% (a host-only command, the game ignores it from anyone else)", lobby.Log);
        // Eve's Hunger stays at 0.
        Assert.Equal(0f, GameLevel.Find("Eve").refs.afflictions.currentStatuses[1]);
    }

    [Fact]
    public void CarryOfADeadPlayerIsDroppedForEveryone()
    {
        using var lobby = new Lobby();
        // Eve is set dead before Bob starts carrying her.
        lobby.Run("room lobby", "player Bob", "player Eve", "state Eve dead true", "rpc Bob Bob RPCA_StartCarry view:Eve");
        Assert.Contains("RECOVERED Bob (actor 2): picked up Eve while they were dead, dropped them for everyone", lobby.Log);
        // The drop goes to All on Bob's view 2001 and names Eve's view 3001.
        Assert.Contains("RPC RPCA_Drop on view 2001 to All: view 3001", lobby.Sent);
        Assert.False(GameLevel.Find("Eve").data.isCarried);
    }
}
