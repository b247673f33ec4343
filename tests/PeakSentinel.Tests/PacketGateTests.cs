// G1-G3: the packet gate's flood detection and auto-mute, destroys of another player's object, character takeovers.
using System.Linq;
using PeakSentinel.Reporting;
using UnityEngine;
using Xunit;

namespace PeakSentinel.Tests;

public class PacketGateTests
{
    const string Ping = "rpc Bob Bob RPCA_Ping";

    [Fact]
    public void FlooderIsReportedAndMutedWithMuteFlooders()
    {
        using var lobby = Calm(15.5f);
        lobby.Set("Cheat detection", "MuteFlooders", true);
        for (int second = 0; second < 4; second++) lobby.Run("repeat 61 " + Ping, "wait 1.1");
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Kind == FindingKind.Blocked && finding.Text.Contains(
            "floods the network for 3 s in a row: 61 commands, 0 spawns and 0 object changes in the last second (most: RPCA_Ping x61)"));
        lobby.Run("rpc Bob Bob RPC_SyncSkeleton true");
        Assert.Contains("[dropped] rpc RPC_SyncSkeleton from Bob", lobby.Log);
        Assert.False(GameLevel.Find("Bob").data.isSkeleton);
    }

    // Five seconds of the same traffic, the second gap given; the 15 s calm starts at Bob's first counted event.
    [Theory]
    [InlineData("repeat 61 " + Ping, 15.5f, 1.1f, true)]
    [InlineData("repeat 60 " + Ping, 15.5f, 1.1f, false)] // at the limit
    [InlineData("repeat 21 spawn Bob Nothing", 15.5f, 1.1f, true)]
    [InlineData("repeat 16 event Bob 204 {0=99999}", 15.5f, 1.1f, true)]
    [InlineData("repeat 50 " + Ping + ";repeat 15 event Bob 204 {0=99999}", 15.5f, 1.1f, false)] // each kind under its own limit
    [InlineData("repeat 61 " + Ping, 15.5f, 2.5f, false)] // a quiet second ends the streak
    [InlineData("repeat 61 " + Ping, 9f, 1.1f, false)] // within the calm
    public void FloodIsEachKindOverItsLimitForSecondsInARowAfterTheCalm(string second, float calm, float secondGap, bool flood)
    {
        using var lobby = Calm(calm);
        for (int count = 0; count < 5; count++)
        {
            lobby.Run(second.Split(';'));
            EngineLoop.Run(count == 1 ? secondGap : 1.1f);
        }
        Assert.Equal(flood, lobby.Findings.Any(finding => finding.Name == "Bob" && finding.Text.Contains("floods the network")));
    }

    [Fact]
    public void DestroyOfAnotherPlayersCharacterIsDropped()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob", "player Carl", "event Bob 204 {0=id:Carl}", "wait 0.1");
        Assert.Contains("[dropped] event 204 from Bob", lobby.Log);
        Assert.NotNull(GameLevel.Find("Carl"));
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Kind == FindingKind.Blocked
            && finding.Text.EndsWith("destroyed the character of Carl"));
    }

    [Fact]
    public void TakeoverOfMyCharacterIsDroppedEvenFromTheHost()
    {
        using var lobby = new Lobby();
        lobby.Run("join lobby Host", "event Host 209 ints:id:Me", "event Host 210 ints:id:Me");
        Assert.Contains("[dropped] event 209 from Host", lobby.Log);
        Assert.Contains("[dropped] event 210 from Host", lobby.Log);
        Assert.Contains(lobby.Findings, finding => finding.Name == "Host" && finding.Kind == FindingKind.Blocked
            && finding.Text.EndsWith("tried to take control of the character of Me"));
    }

    // What passes: one's own character, a scene object nobody owns, anything the host destroys, a takeover of oneself.
    [Theory]
    [InlineData("room lobby;player Bob", "event Bob 204 {0=id:Bob}")]
    [InlineData("room lobby;player Bob", "event Bob 204 {0=id:Campfire}")]
    [InlineData("join lobby Host", "event Host 204 {0=id:Me}")]
    [InlineData("join lobby Host;player Bob", "event Bob 209 ints:id:Bob")]
    public void DestroyPassesForOwnSceneOrHostObjectsAndTakeoverForOnesOwnCharacter(string setup, string line)
    {
        using var lobby = new Lobby();
        lobby.Run(setup.Split(';'));
        lobby.Run(line);
        Assert.DoesNotContain("[dropped]", lobby.Log);
        Assert.DoesNotContain(lobby.Findings, finding => finding.Kind != FindingKind.Notice);
    }

    // Bob joins and sends his first counted event, which starts the gate's calm; then the game runs that long.
    static Lobby Calm(float seconds)
    {
        var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob", Ping);
        EngineLoop.Run(seconds);
        return lobby;
    }
}
