// B1 and V: the rules the RPC audits rest on: the router's error path, trust and RpcList indexes, the state ledger's
// replay, and the victim answer (host or client, block on or off, our own body put right).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PeakSentinel.Network;
using PeakSentinel.Patches;
using Photon.Pun;
using Xunit;

namespace PeakSentinel.Tests;

public class RpcRouterTests
{
    // A defective audit, hung on the live router (its list of audits is private).
    sealed class ThrowingAudit : IRpcAudit
    {
        public bool Watches(string method) => method == "RPC_SyncSkeleton";

        public bool Inspect(RpcCall call) => throw new InvalidOperationException();
    }

    [Fact]
    public void AnAuditThatThrowsDropsTheCallAndTracesAnAuditError()
    {
        using var lobby = new Lobby();
        lobby.Set("Debug", "TraceFile", true);
        var audits = (List<IRpcAudit>)typeof(RpcRouter).GetField("_audits", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SentinelHooks.Router);
        audits.Add(new ThrowingAudit());
        lobby.Run("room lobby", "player Bob", "rpc Bob Bob RPC_SyncSkeleton true");
        Assert.Contains("[dropped] rpc RPC_SyncSkeleton from Bob", lobby.Log);
        Assert.False(GameLevel.Find("Bob").data.isSkeleton);
        Assert.Contains("AUDIT ERROR Bob#2: ThrowingAudit failed on RPC_SyncSkeleton (InvalidOperationException), the call was dropped",
            File.ReadAllText(Path.Combine(lobby.Root, "BepInEx", "PeakSentinel.log")));
    }

    [Fact]
    public void ATrustedSenderIsNeverDroppedOnlyNoticed()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob", "player Eve");
        SentinelHooks.Report.Trust.Trust(PhotonNetwork.PlayerList.Single(player => player.NickName == "Bob"));
        // The item audit refuses this whoever sends it; the router lets a trusted sender through.
        lobby.Run("rpc Bob Eve RPC_SpawnItemInHandMaster s:Rope", "rpc Bob Me RPCA_PassOut", "wait 0.6");
        Assert.Contains("[ran] RPC_SpawnItemInHandMaster on view 3001 from #02 'Bob'", lobby.Log);
        Assert.Contains("notice Bob (actor 2): spawned 'Rope' into the hands of Eve (trusted by you, allowed)", lobby.Log);
        Assert.True(Character.localCharacter.data.passedOut);
        Assert.DoesNotContain("[dropped]", lobby.Log);
        Assert.DoesNotContain(lobby.Sent, line => line.StartsWith("RPC "));
    }

    [Fact]
    public void AMethodSentAsItsRpcListIndexIsAuditedAsByName()
    {
        using var lobby = new Lobby();
        PhotonNetwork.PhotonServerSettings.RpcList.AddRange(new[] { "RPCA_Die", "JumpRpc" });
        lobby.Run("room lobby", "player Bob", "player Eve", "rpc Bob Eve JumpRpc");
        Assert.Contains("BLOCKED Bob (actor 2): made Eve jump", lobby.Log);
        Assert.Contains("[dropped] rpc JumpRpc from Bob", lobby.Log);
    }

    [Fact]
    public void TheLedgerReplaysTheNewestAllowedStateOfEachPlayer()
    {
        using var lobby = new Lobby();
        // Kept: Bob's own crouch (the newest one) and petrification. Not kept: his broken statuses
        // (refused), his passing out (an event, not a state) and Eve's empty inventory for him (not
        // his owner nor the host, though let through while the room is fresh).
        lobby.Run("room lobby", "player Bob", "player Eve",
            "rpc Bob Bob RPCA_SetCrouch false", "rpc Bob Bob RPCA_SetCrouch true", "rpc Bob Bob RPC_SyncPetrify 40",
            "rpc Bob Bob SyncStatusesRPC bytes:00000000", "rpc Bob Bob RPCA_PassOut",
            "rpc Eve Bob SyncInventoryRPC bytes:03000000FFFFFFFFFFFFFFFFFFFF false",
            "state Bob isCrouching false", "state Bob petrifyAmount 0",
            "key F6", "wait 0.3", "click Players", "wait 0.3", "click Bob > Resync", "wait 0.3");
        Assert.Contains("ACTION Bob: resynced on your side: 2 state RPCs replayed", lobby.Log);
        CharacterData bob = GameLevel.Find("Bob").data;
        Assert.True(bob.isCrouching);
        Assert.Equal(40, bob.petrifyAmount);
    }

    [Theory]
    [InlineData("room lobby", "Me", true, "BLOCKED Bob (actor 2): knocked out Me", false)]
    [InlineData("room lobby", "Me", false, "CHEAT Bob (actor 2): knocked out Me", true)]
    [InlineData("room lobby", "Eve", false, "CHEAT Bob (actor 2): knocked out Eve", true)]
    [InlineData("join lobby Host", "Eve", true, "CHEAT Bob (actor 3): knocked out Eve (their own game still applies it, only the host can undo it)", true)]
    public void TheVictimAnswerFollowsWhoIsHitWhoIsHostAndTheBlockSetting(string room, string victim, bool block, string line, bool applied)
    {
        using var lobby = new Lobby();
        lobby.Set("Cheat detection", "BlockHarmToOthers", block);
        lobby.Run(room, "player Bob", "player Eve", "rpc Bob " + victim + " RPCA_PassOut");
        Assert.Contains(line, lobby.Log);
        Assert.Equal(applied, GameLevel.Find(victim).data.passedOut);
        // Only a blocked hit on our own body is mirrored to the others at once and, half a second
        // later, followed by our whole state.
        bool mine = victim == "Me" && block;
        Assert.Equal(mine, lobby.Sent.Contains("RPC RPCA_UnPassOut on view 1001 to Others"));
        lobby.Run("wait 0.6");
        Assert.Equal(mine, lobby.Sent.Contains("RPC RPCA_SetCrouch on view 1001 to Others: False"));
        // A hit left standing carries the undo as its Fix button.
        Assert.Equal(applied, lobby.Findings.Last().Repair != null);
    }

    [Fact]
    public void ADelayedCallThatThrowsDoesNotStopTheLaterResync()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob");
        Lobby.Live<DelayedCalls>().After(7, 0f, () => throw new InvalidOperationException("its object is gone"));
        lobby.Run("wait 0.1", "rpc Bob Me RPCA_PassOut", "wait 0.6");
        Assert.Contains("RPC RPCA_SetCrouch on view 1001 to Others: False", lobby.Sent);
    }
}
