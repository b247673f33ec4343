// B10 host-only world events, B11 revive without a source, B12 build spam, B14 balloon ties.
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Zorro.Core;

namespace PeakSentinel.Tests;

/// <summary>
/// Tests that drive a Lobby through text scripts (room, player, rpc, move, wait, spawn, call, key,
/// click) and then read its Log, Sent and Findings to decide whether a world event from one sender
/// was let through or refused. Most cases end in AssertJudged, which checks both the sender's
/// finding text and, through LastRpcRan, whether the game ran that sender's latest RPC. Scripts are
/// '|'-joined strings split into commands, so every prefix ends in '|'. Settings changed with
/// lobby.Set apply to every later Run on the same lobby.
/// </summary>
public class WorldAuditTests
{
    // Characters stand at (actor, 1, 0): Me 1, Bob 2, Carol 3; the Host of a joined room is actor 1, Me 2.
    const string Hosting = "room lobby|player Bob|player Carol|";
    /// <summary>
    /// Makes Me a guest in the Host's room, so refusals from here on are worded for a non-host,
    /// such as "not the host" or "only the host can remove it".
    /// </summary>
    const string Guest = "join lobby Host|player Bob|";
    /// <summary>
    /// Appended after Hosting or Guest, so the TiedBalloon exists before the row's own steps run.
    /// </summary>
    const string Balloon = "place TiedBalloon 0 0 0|";

    [Fact]
    public void AGuestMovingTheFogIsDroppedAndFixSendsTheHostsFogBack()
    {
        using var lobby = new Lobby();
        // Me hosts the room here, so fog arguments from Bob are judged as a non-host moving the
        // fog.
        lobby.Run("room lobby", "player Bob", "rpc Bob OrbFogHandler RPCA_SyncFog 50.0 true");
        Assert.Contains("BLOCKED Bob (actor 2): moved the fog", lobby.Log);
        Assert.Contains("[dropped] rpc RPCA_SyncFog from Bob", lobby.Log);

        // The sent fog line must carry the host's own values (900, False), not Bob's 50.0 and
        // true, which shows Fix resends local state rather than replaying the dropped RPC.
        lobby.Run("key F6", "wait 0.3", "click Fix");
        Assert.Contains(lobby.Sent, line => line.StartsWith("RPC RPCA_SyncFog on view ") && line.EndsWith(" to All: 900, False"));
    }

    [Theory]
    [InlineData(Hosting + "rpc Bob Campfire Extinguish_Rpc", "Bob", "tried to extinguish a campfire")]
    [InlineData(Hosting + "rpc Bob ShakyRock ShakeRock", "Bob", "shook a rock from afar")]
    [InlineData(Hosting + "move Bob 20 0 0|wait 0.1|rpc Bob ShakyRock ShakeRock", "Bob", null)]
    [InlineData(Hosting + "move Bob 20 0 0|wait 0.1|rpc Bob ShakyIcicleIce ShakeRock", "Bob", "shook an icicle from afar")]
    [InlineData(Hosting + "rpc Bob BananaPeel RPCA_TriggerBanana id:Carol", "Bob", "made slip on a banana: Carol, stood them back up for everyone")]
    [InlineData(Hosting + "rpc Carol BananaPeel RPCA_TriggerBanana id:Carol", "Carol", null)]
    [InlineData(Hosting + "rpc Bob Bob RPCEndGame", "Bob", "forced the game to end")]
    [InlineData(Hosting + "move Bob 0 1000 0|wait 0.1|rpc Bob Bob RPCEndGame", "Bob", null)]
    [InlineData(Hosting + "move Bob 0 1000 0|wait 0.1|rpc Bob Carol RPCEndGame", "Bob", "forced the game to end")]
    [InlineData(Hosting + "spawn Me \"0_Items/Flare\" at (0,1000,0)|send Item SetFlareLitRPC|rpc Bob Item TriggerHelicopter", "Bob", null)]
    [InlineData(Hosting + "spawn Me \"0_Items/Flare\"|call GameLevel Hold Bob Item|move Bob 0 1000 0|wait 0.1|rpc Bob Item TriggerHelicopter", "Bob", null)]
    [InlineData(Guest + "rpc Host DayNightManager RPCA_SyncTime 3 12.5", "Host", null)]
    [InlineData(Guest + "rpc Bob DayNightManager RPCA_SyncTime 3 12.5", "Bob", "blocked in your game only (you are not the host): changed the time of day")]
    public void EachWorldEventIsLetThroughOnlyFromTheSenderItsRuleAllows(string script, string sender, string refused)
    {
        using var lobby = new Lobby();
        // Each piece after the split is one script command, run in order.
        lobby.Run(script.Split('|'));
        AssertJudged(lobby, sender, refused);
    }

    [Fact]
    public void OnlyTheOwnerOfARopeMayDetachIt()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob", "player Carol");
        // Ownership is set directly on the Rope's PhotonView, so Bob's detach counts as the
        // owner's and Carol's does not.
        Lobby.Live<Rope>().GetComponent<PhotonView>().Owner = GameLevel.Find("Bob").photonView.Owner;
        lobby.Run("rpc Bob Rope Detach_Rpc");
        AssertJudged(lobby, "Bob", null);
        lobby.Run("rpc Carol Rope Detach_Rpc");
        AssertJudged(lobby, "Carol", "detached a rope");
    }

    [Fact]
    public void OnlyOnceTheHelicopterIsSummonedMayAnyoneTriggerIt()
    {
        using var lobby = new Lobby();
        // Before the PeakHandler flag is set, Bob triggering the helicopter with Me's flare is
        // refused.
        lobby.Run("room lobby", "player Bob", "spawn Me \"0_Items/Flare\"", "rpc Bob Item TriggerHelicopter");
        AssertJudged(lobby, "Bob", "triggered the rescue helicopter");
        Singleton<PeakHandler>.Instance.summonedHelicopter = true;
        lobby.Run("rpc Bob Item TriggerHelicopter");
        // LastRpcRan is used alone because Bob's earlier finding stays in Findings, and
        // AssertJudged with null would fail on it.
        Assert.True(LastRpcRan(lobby, "Bob"));
    }

    [Fact]
    public void AReviveOfMeWithNoSourceIsDroppedAndIStayDead()
    {
        using var lobby = new Lobby();
        // Me is marked dead first, and the test then checks Me's dead flag as well as the log, so
        // a dropped revive must leave the game state untouched.
        lobby.Run("room lobby", "player Bob", "state Me dead true", "rpc Bob Me RPCA_ReviveAtPosition (1,1,0) true 0");
        Assert.Contains("BLOCKED Bob (actor 2): revived Me with no source (no statue, effigy, Book of Bones or skeleton)", lobby.Log);
        Assert.True(GameLevel.Find("Me").data.dead);
    }

    // Carol's skeleton lies at (10,1,0), 8 m from Bob.
    [Theory]
    [InlineData("rpc Bob Carol RPCA_ReviveAtPosition (3,1,0) true 0", "Bob", "revived Carol with no source")]
    [InlineData("rpc Bob Carol RPCA_ReviveAtPosition (10,1,0) true 0", "Bob", null)]
    [InlineData("move Bob 30 0 0|wait 0.1|rpc Bob Carol RPCA_ReviveAtPosition (10,1,0) true 0", "Bob", "revived Carol with no source")]
    [InlineData("rpc Bob Me RPCA_ReviveAtPosition (10,1,0) true 0", "Bob", "revived Me with no source")]
    [InlineData("rpc Carol Carol RPCA_ReviveAtPosition (3,1,0) true 0", "Carol", null)]
    [InlineData("wait 21|rpc Carol Carol RPCA_ReviveAtPosition (3,1,0) true 0", "Carol", "revived themselves with no source")]
    [InlineData("wait 21|rpc Carol Carol RPCA_ReviveAtPosition (3,1,0) true 0", "Carol", null, Segment.TheVoid)]
    public void AReviveNeedsASourceByTheSpot(string script, string sender, string refused, Segment segment = Segment.Beach)
    {
        using var lobby = new Lobby();
        // The skeleton comes from Carol and gets a one-unit collider centred at (10,1,0). A revive
        // of Carol at that spot passes, one at (3,1,0) does not, and a revive of Me there is
        // refused because the skeleton is Carol's. Carol reviving herself passes at first, but
        // after wait 21 it is refused except on Segment.TheVoid.
        lobby.Run("room lobby", "player Bob", "player Carol", "place Skelleton 10 1 0", "call Skelleton SpawnFrom Carol");
        Lobby.Live<Skelleton>().gameObject.AddComponent<Collider>().bounds = new Bounds(new Vector3(10f, 1f, 0f), Vector3.one);
        // Rows without a segment argument use Beach, through the parameter default.
        Singleton<MapHandler>.Instance.currentSegment = segment;
        lobby.Run(script.Split('|'));
        AssertJudged(lobby, sender, refused);
    }

    [Fact]
    public void RevivesOfOthersFollowTheHostOnlySwitchAndMineTheirOwn()
    {
        using var lobby = new Lobby();
        // With HostOnlyEvents off, Bob's revive of Carol passes, while a revive of Me is still
        // blocked under the separate BlockRevivesOfMe switch.
        lobby.Set("Cheat detection", "HostOnlyEvents", false);
        lobby.Run("room lobby", "player Bob", "player Carol", "rpc Bob Carol RPCA_ReviveAtPosition (3,1,0) true 0");
        AssertJudged(lobby, "Bob", null);
        lobby.Run("rpc Bob Me RPCA_ReviveAtPosition (3,1,0) true 0");
        AssertJudged(lobby, "Bob", "blocked: revived Me");

        // Turning that switch off downgrades the finding to a CHEAT line and lets the RPC run.
        lobby.Set("Cheat detection", "BlockRevivesOfMe", false);
        lobby.Run("rpc Bob Me RPCA_ReviveAtPosition (3,1,0) true 0");
        Assert.Contains("CHEAT Bob (actor 2): revived Me with no source", lobby.Log);
        Assert.True(LastRpcRan(lobby, "Bob"));
    }

    [Fact]
    public void ASeventhBuildInAMinuteIsDropped()
    {
        using var lobby = new Lobby();
        // Seven identical builds in one instant: six run, and the seventh is dropped with a
        // message quoting the limit 6 and the target character's name.
        lobby.Run("room lobby", "player Bob", "repeat 7 rpc Bob Bob CreatePrefabRPC (1,2,3)");
        Assert.Equal(6, lobby.Log.Split('\n').Count(line => line.StartsWith("[ran] CreatePrefabRPC")));
        Assert.Contains("BLOCKED Bob (actor 2): built 7 things in a minute ('Character [Bob : 2]'), more than 6", lobby.Log);
        Assert.Contains("[dropped] rpc CreatePrefabRPC from Bob", lobby.Log);
    }

    [Fact]
    public void BuildsCountInASlidingMinuteAndAnotherPlayersItemIsNeverAllowed()
    {
        using var lobby = new Lobby();
        // With the limit at 2, the builds at t=0 pass and the one at t=30 is refused as a third in
        // the minute. At t=60.5 the two t=0 builds have left the minute, so the next one runs.
        lobby.Set("Flood", "MaxBuildsPerMinute", 2);
        lobby.Run("room lobby", "player Bob", "repeat 2 rpc Bob Bob CreatePrefabRPC (1,2,3)");
        AssertJudged(lobby, "Bob", null);
        lobby.Run("wait 30", "rpc Bob Bob CreatePrefabRPC (1,2,3)");
        AssertJudged(lobby, "Bob", "built 3 things in a minute");
        lobby.Run("wait 30.5", "rpc Bob Bob CreatePrefabRPC (1,2,3)");
        Assert.True(LastRpcRan(lobby, "Bob"));

        // Building with Me's Blowgun is refused. After BlockBuildSpam is switched off it is still
        // reported, as CHEAT, but the RPC runs, so only the blocking follows the switch.
        lobby.Run("spawn Me \"0_Items/Blowgun\"", "rpc Bob Item CreatePrefabRPC (1,2,3)");
        AssertJudged(lobby, "Bob", "built 'Blowgun' with an item of Me");
        lobby.Set("Cheat detection", "BlockBuildSpam", false);
        lobby.Run("rpc Bob Item CreatePrefabRPC (1,2,3)");
        Assert.Contains("CHEAT Bob (actor 2): built 'Blowgun' with an item of Me", lobby.Log);
        Assert.True(LastRpcRan(lobby, "Bob"));
    }

    [Fact]
    public void ABalloonTiedOntoAnotherPlayerIsRemovedForEveryone()
    {
        using var lobby = new Lobby();
        // Tying onto another player is undone: a RECOVERED finding, an event raised to Others, and
        // no live TiedBalloon left.
        lobby.Run("room lobby", "player Bob", "player Carol", "place TiedBalloon 0 0 0", "rpc Bob TiedBalloon RPC_Init id:Carol 0 1", "wait 0.1");
        Assert.Contains("RECOVERED Bob (actor 2): tied a balloon onto Carol, removed the balloon for everyone", lobby.Log);
        Assert.Contains(lobby.Sent, line => line.StartsWith("RaiseEvent 204 to Others"));
        Assert.Null(Lobby.Live<TiedBalloon>());
    }

    [Theory]
    [InlineData(Hosting + Balloon + "wait 5|rpc Bob TiedBalloon RPC_Init id:Bob 0 1", null)]
    [InlineData(Hosting + Balloon + "rpc Bob TiedBalloon RPC_Init id:Bob 0 6", "tied a balloon with an invalid color 6 (breaks it for everyone), always blocked")]
    [InlineData(Hosting + Balloon + "wait 16|rpc Bob TiedBalloon RPC_Init id:Bob 0 1", "tied a balloon to themselves without holding one, removed for everyone")]
    [InlineData(Hosting + Balloon + "wait 16|spawn Me \"0_Items/Balloon\"|call GameLevel Hold Bob Item|rpc Bob TiedBalloon RPC_Init id:Bob 0 1", null)]
    [InlineData(Hosting + Balloon + "wait 16|spawn Me \"0_Items/Balloon\"|rpc Carol Item SendFeedDataRPC id:Carol id:Bob 5 1.0|rpc Bob TiedBalloon RPC_Init id:Bob 0 1", null)]
    [InlineData(Hosting + Balloon + "wait 16|spawn Me \"0_Items/Balloon\"|call GameLevel Hold Bob Item|repeat 4 rpc Bob TiedBalloon RPC_Init id:Bob 0 1", "tied more than 3 balloons from one balloon, removed for everyone")]
    [InlineData(Guest + Balloon + "wait 16|rpc Bob TiedBalloon RPC_Init id:Bob 0 1", "tied a balloon to themselves without holding one (only the host can remove it)", true)]
    public void ASelfTieNeedsABalloonAndOneBalloonGivesThreeTies(string script, string refused, bool ranAnyway = false)
    {
        // The rows show that a self-tie passes within 5 s of placing, but after 16 s it needs a
        // held balloon or one fed over by Carol. Color 6 is always refused, a fourth tie from one
        // balloon exceeds the allowance of 3, and a guest only reports, so the RPC still runs.
        using var lobby = new Lobby();
        lobby.Run(script.Split('|'));
        // The run is expected whenever nothing is refused, and also for the guest row through
        // ranAnyway.
        AssertJudged(lobby, "Bob", refused, ranAnyway || refused == null);
    }


    // Refused: a finding of the sender holds that text and (unless ran) the game did not run the sender's last RPC.
    // Let through (null): no finding of the sender and the game ran it.
    static void AssertJudged(Lobby lobby, string sender, string refused, bool? ran = null)
    {
        // Only findings whose Name equals the sender count, so another player's findings never
        // affect the check.
        var findings = lobby.Findings.Where(finding => finding.Name == sender).Select(finding => finding.Text).ToList();
        // A null refusal needs no findings at all, while a text only needs one finding containing
        // it as a substring.
        if (refused == null) Assert.Empty(findings);
        else Assert.Contains(findings, text => text.Contains(refused));
        // By default the RPC must have run exactly when nothing was refused. LastRpcRan takes the
        // sender's last "[ran]" or "[dropped] rpc" log line and is true only for a "[ran]" line,
        // so it is false when no such line exists.
        Assert.Equal(ran ?? refused == null, LastRpcRan(lobby, sender));
    }

    // Whether the last of the sender's RPCs the log tells of was run by the game (not dropped).
    static bool LastRpcRan(Lobby lobby, string sender) =>
        lobby.Log.Split('\n').LastOrDefault(line => line.StartsWith("[ran]") && line.Contains($" '{sender}'")
            || line.StartsWith($"[dropped] rpc ") && line.Contains($" from {sender} ("))?.StartsWith("[ran]") == true;
}
