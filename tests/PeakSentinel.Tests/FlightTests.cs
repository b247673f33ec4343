// D1-D3, E1, F1: flight with snap-back, horizontal over-speed, the under-map reveal, the environment marks that excuse
// movement, and infinite stamina.
using System.Linq;
using PeakSentinel.Reporting;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace PeakSentinel.Tests;

public class FlightTests
{
    const string Sprint = "state Bob isSprinting true;state Bob avarageVelocity (5,0,0)";

    [Theory]
    [InlineData("room lobby", true, true)]
    [InlineData("room lobby", false, false)]
    [InlineData("join lobby Host", true, false)]
    public void HoveringPlayerIsReportedAndOnlyAHostWithBlockFlightSnapsThemBack(string setup, bool blockFlight, bool snapBack)
    {
        using var lobby = Settled(setup);
        lobby.Set("Cheat detection", "BlockFlight", blockFlight);
        lobby.Run("move Bob 2 10 0", "wait 4");
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob"
            && finding.Kind == (snapBack ? FindingKind.Recovered : FindingKind.Suspicious)
            && finding.Text.Contains("is flying: 1.5 s without gravity, 10.0 m above the ground, vertical speed 0.0 m/s"));
        Assert.Equal(snapBack, lobby.Sent.Any(line => line.StartsWith("RPC WarpPlayerRPC on view")));
        Assert.Equal(snapBack ? 1.3f : 10f, GameLevel.Find("Bob").transform.position.y, 3);
    }

    // Height over time: start + speed·t − gravity·t²/2.
    [Theory]
    [InlineData(10f, 0f, 0f, true)] // hovering
    [InlineData(40f, -5f, 0f, true)] // sinking slowly at a steady speed
    [InlineData(10f, 40f, 9.81f, false)] // thrown up, rising and falling under gravity
    [InlineData(80f, -10f, 0f, false)] // falling at terminal speed
    [InlineData(1f, 0f, 0f, false)] // standing
    public void OnlyAPlayerInMidAirWhoseFallDoesNotSpeedUpIsFlying(float start, float speed, float gravity, bool flying)
    {
        using var lobby = Settled();
        Fly(time => new Vector3(2f, start + speed * time - gravity / 2f * time * time, 0f), 4f);
        Assert.Equal(flying, lobby.Findings.Any(finding => finding.Name == "Bob" && finding.Text.Contains("is flying")));
    }

    [Theory]
    [InlineData(20f, "moves too fast: 20.0 m/s horizontally for 1.0 s (limit 12 m/s) (heuristic, may be wrong)")]
    [InlineData(10f, null)] // a sprint
    [InlineData(250f, null)] // 25 m between samples: teleports, not speed
    public void PlayerWhoKeepsAHorizontalSpeedAboveTheRunLimitIsReported(float speed, string report)
    {
        using var lobby = Settled();
        Fly(time => new Vector3(2f, 1f, speed * time), 3f);
        Assert.Equal(report, lobby.Findings.SingleOrDefault(finding => finding.Name == "Bob" && finding.Text.StartsWith("moves too fast"))?.Text);
    }

    [Fact]
    public void PlayerHiddenUnderTheMapIsShownWhereTheyStandAndReportedOnce()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob");
        var hidden = new CharacterSyncData { hipLocation = new float3(5f, -6000f, 5f), groundPos = new float3(5f, 0f, 5f) };
        GameLevel.Find("Bob").GetComponent<CharacterSyncer>().Receive(hidden);
        GameLevel.Find("Bob").GetComponent<CharacterSyncer>().Receive(hidden);
        Assert.Equal(new Vector3(5f, 1f, 5f), GameLevel.Find("Bob").transform.position);
        Assert.Single(lobby.Log.Split('\n'), line => line.Contains("BLOCKED Bob (actor 2): turned invisible: sent their position as -6000 m"
            + " below the map (Admin_menukz invisibility), shown where they stand instead"));
    }

    // Each of these would be reported elsewhere: hovering (flight), a long knock-down by another player, ending the game.
    [Theory]
    [InlineData("move Bob 200 5 0;wait 4")] // anti-gravity sphere
    [InlineData("place WindChillZone -100 0 0;move Bob -100 5 0;wait 4")]
    [InlineData("move Bob 0 5 -200;wait 4")] // push zone
    [InlineData("move Bob -200 5 -200;wait 4")] // in the waterfall
    [InlineData("move Bob 50 1 0;call ScoutCannon RPCA_LaunchTarget id:Bob;move Bob 50 10 0;wait 4")]
    [InlineData("move Bob 200 1 200;wait 0.1;rpc Carl Bob RPCA_Fall 5.0")] // held by the fly trap
    [InlineData("move Bob 0 1000 3;wait 0.1;rpc Bob Bob RPCEndGame")] // beside the peak's portal
    public void MovementTheEnvironmentCausesIsExcused(string lines)
    {
        using var lobby = Settled();
        lobby.Run(lines.Split(';'));
        Assert.DoesNotContain(lobby.Findings, finding => finding.Name is "Bob" or "Carl");
    }

    [Fact]
    public void SprinterWhoseStaminaNeverGoesDownIsReported()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob", "state Bob isSprinting true", "state Bob avarageVelocity (5,0,0)",
            "state Bob currentStamina 0.8", "wait 5");
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Kind == FindingKind.Suspicious
            && finding.Text.Contains("stamina does not go down: sprinting for 4.0 s at stamina 0.80"));
    }

    [Theory]
    [InlineData("state Bob isClimbing true", 0.8f, 0f, true)]
    [InlineData(Sprint, 0.8f, 0.02f, false)] // spent
    [InlineData(Sprint + ";state Bob avarageVelocity (2,0,0)", 0.8f, 0f, false)] // too slow for a sprint
    [InlineData(Sprint + ";state Bob isGrounded false", 0.8f, 0f, false)] // in the air
    [InlineData(Sprint + ";state Bob dead true", 0.8f, 0f, false)]
    [InlineData(Sprint, 0.05f, 0f, false)] // nearly empty
    public void OnlyStaminaThatStaysUpWhileClimbingOrSprintingIsReported(string effort, float start, float dropPerHalfSecond, bool reported)
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob");
        lobby.Run(effort.Split(';'));
        for (int step = 0; step < 10; step++)
        {
            GameLevel.Find("Bob").data.currentStamina = start - step * dropPerHalfSecond;
            EngineLoop.Run(0.5f);
        }
        Assert.Equal(reported, lobby.Findings.Any(finding => finding.Name == "Bob" && finding.Text.Contains("stamina does not go down")));
    }

    // Bob and Carl join, and the game runs past the 15 s in which a new character is not checked.
    static Lobby Settled(string setup = "room lobby")
    {
        var lobby = new Lobby();
        lobby.Run(setup, "player Bob", "player Carl", "wait 16");
        return lobby;
    }

    // Bob's body sync arrives every frame for that long, his position at each time since the start.
    static void Fly(System.Func<float, Vector3> path, float seconds)
    {
        float start = Time.time;
        while (Time.time < start + seconds)
        {
            GameLevel.Move("Bob", path(Time.time - start));
            EngineLoop.RunFrame();
        }
    }
}
