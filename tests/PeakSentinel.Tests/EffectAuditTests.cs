// B13 endless item uses with status restore, B15 effects without a source, B16 status lock, B17 context recorders as excuses.
using System.Linq;
using Xunit;

namespace PeakSentinel.Tests;

public class EffectAuditTests
{
    // Characters stand at (actor, 1, 0): Me 1, Bob 2, Carol 3. Our first spawn is view 1002, the next 1003 ...
    const string Hosting = "room lobby|player Bob|player Carol|";
    const string InfiniteStamina = "rpc Bob Bob SyncAfflictionsRPC bytes:0100000001000000 1";
    const string Cold = "rpc Bob Bob SyncAfflictionsRPC bytes:0100000003000000 3";
    const string Shellshocked = "rpc Bob Bob SyncAfflictionsRPC bytes:0100000005000000 5";
    const string Berry = "spawn Me \"0_Items/Red Clusterberry\"|rpc Bob Item Consume id:Bob|";

    [Fact]
    public void ADartPastTheBlowgunsUsesIsDroppedAndTheVictimsRiseIsUndone()
    {
        using var lobby = new Lobby();
        // Five impacts against 3 uses: since 3 + 1 may run, only the fifth is dropped and
        // reported.
        lobby.Run("room lobby", "player Bob", "player Carol", "spawn Me \"0_Items/Blowgun\"",
            "repeat 5 rpc Bob Item RPC_DartImpact id:Carol");
        Assert.Contains("RECOVERED Bob (actor 2): fired 'Blowgun' more than its 3 uses (endless uses cheat), undid its effect on Carol for 20 s for everyone", lobby.Log);
        Assert.Contains("[dropped] rpc RPC_DartImpact from Bob", lobby.Log);

        // Carol's 0.5 rise in the second status comes within 20 s of the undone dart, so 1.2 s
        // later -0.5 for it goes to All over view 3001.
        lobby.Run("rpc Carol Carol RPC_ApplyStatusesFromFloatArray floats:0,0.5", "wait 1.2");
        Assert.Contains("RPC RPC_ApplyStatusesFromFloatArray on view 3001 to All: [0, -0.5, 0, 0, 0, 0]", lobby.Sent);
    }

    [Fact]
    public void EachItemHasItsOwnUsesPlusOneAndItemsWithoutUsesAreNeverCounted()
    {
        using var lobby = new Lobby();
        // Blowguns 1002 and 1003 take 4 impacts each and Airplane Food 1004 takes 9: all 4 + 4 + 9
        // = 17 run and Bob stays unreported.
        lobby.Run("room lobby", "player Bob", "player Carol", "spawn Me \"0_Items/Blowgun\"", "spawn Me \"0_Items/Blowgun\"",
            "spawn Me \"0_Items/Airplane Food\"", "repeat 4 rpc Bob 1002 RPC_DartImpact id:Carol", "repeat 4 rpc Bob 1003 RPC_DartImpact id:Carol",
            "repeat 9 rpc Bob 1004 RPC_DartImpact id:Carol");
        Assert.Equal(17, lobby.Log.Split('\n').Count(line => line.StartsWith("[ran] RPC_DartImpact")));
        Assert.DoesNotContain(lobby.Findings, finding => finding.Name == "Bob");

        // A fifth impact from 1003 passes its 3 + 1 and is the first to report Bob.
        lobby.Run("rpc Bob 1003 RPC_DartImpact id:Carol");
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Text.Contains("fired 'Blowgun' more than its 3 uses"));
    }

    [Fact]
    public void TheRestoreUndoesOnlyRealRisesAndOnlyForTwentySeconds()
    {
        using var lobby = new Lobby();
        // The 0.3 rise predates the darts; of the later -0.2, 0.5 and 0.02, only the 0.5 is
        // undone.
        lobby.Run("room lobby", "player Bob", "player Carol", "spawn Me \"0_Items/Blowgun\"",
            "rpc Carol Carol RPC_ApplyStatusesFromFloatArray floats:0.3", "repeat 5 rpc Bob Item RPC_DartImpact id:Carol",
            "rpc Carol Carol RPC_ApplyStatusesFromFloatArray floats:-0.2,0.5,0.02", "wait 1.2");
        Assert.Contains("RPC RPC_ApplyStatusesFromFloatArray on view 3001 to All: [0, -0.5, 0, 0, 0, 0]", lobby.Sent);

        // Twenty seconds later the 0.4 rise is past the window, so no second restore is sent.
        lobby.Run("wait 20", "rpc Carol Carol RPC_ApplyStatusesFromFloatArray floats:0,0.4", "wait 2");
        Assert.Single(lobby.Sent, line => line.StartsWith("RPC RPC_ApplyStatusesFromFloatArray"));
    }

    [Fact]
    public void InfiniteStaminaFromNowhereIsSuspectedAfterTheGrace()
    {
        using var lobby = new Lobby();
        // 1.9 s is still within the grace; 0.2 s more makes 2.1 s and brings the report.
        lobby.Run("room lobby", "player Bob", InfiniteStamina, "wait 1.9");
        Assert.DoesNotContain("got InfiniteStamina", lobby.Log);
        lobby.Run("wait 0.2");
        Assert.Contains("SUSPICIOUS Bob (actor 2): got InfiniteStamina with no source (nothing eaten, no campfire, amulet or area item nearby, no golden Bing Bong in hand)", lobby.Log);
    }

    /// <summary>
    /// Rows: a far lollipop Bob holds, or one at his spot (2,1,0), excuses; a far one not held does
    /// not; eating it right after the effect excuses, eating it 5.1 s before does not; Shellshocked
    /// is reported without a wait; Cold is excused at the start but not after 31 s, unless a
    /// campfire was lit.
    /// </summary>
    [Theory]
    [InlineData(Hosting + "spawn Me \"0_Items/Lollipop\" at (40,1,0)|call GameLevel Hold Bob Item|" + InfiniteStamina + "|wait 2.1", null)]
    [InlineData(Hosting + "spawn Me \"0_Items/Lollipop\" at (2,1,0)|" + InfiniteStamina + "|wait 2.1", null)]
    [InlineData(Hosting + "spawn Me \"0_Items/Lollipop\" at (40,1,0)|" + InfiniteStamina + "|wait 2.1", "got InfiniteStamina with no source")]
    [InlineData(Hosting + InfiniteStamina + "|spawn Me \"0_Items/Lollipop\" at (40,1,0)|rpc Bob Item Consume id:Bob|wait 2.1", null)]
    [InlineData(Hosting + "spawn Me \"0_Items/Lollipop\" at (40,1,0)|rpc Bob Item Consume id:Bob|wait 5.1|" + InfiniteStamina + "|wait 2.1", "got InfiniteStamina with no source")]
    [InlineData(Hosting + Shellshocked, "got Shellshocked with no source")]
    [InlineData(Hosting + Cold + "|wait 2.1", null)]
    [InlineData(Hosting + "wait 31|" + Cold + "|wait 2.1", "got Cold with no source")]
    [InlineData(Hosting + "wait 31|send Campfire Light_Rpc false 0.0|" + Cold + "|wait 2.1", null)]
    public void AnEffectIsExcusedOnlyByASource(string script, string suspected)
    {
        using var lobby = new Lobby();
        lobby.Run(script.Split('|'));
        // A null expectation needs no finding for Bob; otherwise one must start with the expected
        // text.
        var found = lobby.Findings.Where(finding => finding.Name == "Bob").Select(finding => finding.Text);
        if (suspected == null) Assert.Empty(found);
        else Assert.Contains(found, text => text.StartsWith(suspected));
    }

    [Fact]
    public void APoisonThatDoesNotRiseIsAStatusLock()
    {
        using var lobby = new Lobby();
        // Nothing raises Bob's Poison in the 5.1 s after eating, so the frozen 0% is reported.
        lobby.Run((Hosting + Berry + "wait 5.1").Split('|'));
        Assert.Contains("SUSPICIOUS Bob (actor 2): ate 'Red Clusterberry' but their Poison stayed frozen at 0%, status lock", lobby.Log);
    }

    /// <summary>
    /// Only the last row locks: 4.9 s is too soon, and a fourth-status rise, death, prior statuses
    /// of 1 and 1, an earlier sync or a different food each explain the reading, while 0.99 and
    /// 0.99 do not.
    /// </summary>
    [Theory]
    [InlineData(Hosting + Berry + "wait 4.9", false)]
    [InlineData(Hosting + Berry + "rpc Bob Bob RPC_ApplyStatusesFromFloatArray floats:0,0,0,0.2|wait 5.1", false)]
    [InlineData(Hosting + Berry + "state Bob dead true|wait 5.1", false)]
    [InlineData(Hosting + "rpc Bob Bob RPC_ApplyStatusesFromFloatArray floats:1,1|" + Berry + "wait 5.1", false)]
    [InlineData(Hosting + "rpc Bob Bob SyncAfflictionsRPC bytes:0100000004000000 4|" + Berry + "wait 5.1", false)]
    [InlineData(Hosting + "spawn Me \"0_Items/Airplane Food\"|rpc Bob Item Consume id:Bob|wait 5.1", false)]
    [InlineData(Hosting + "rpc Bob Bob RPC_ApplyStatusesFromFloatArray floats:0.99,0.99|" + Berry + "wait 5.1", true)]
    public void AFrozenReadingIsALockOnlyWhenNothingExplainsIt(string script, bool locked)
    {
        using var lobby = new Lobby();
        lobby.Run(script.Split('|'));
        Assert.Equal(locked, lobby.Findings.Any(finding => finding.Text.Contains("status lock")));
    }

    // The context first goes unrecorded (the action is reported), then recorded just before the same action.
    [Theory]
    [InlineData("rpc Bob Carol RPCA_Die", "rpc Carol Carol RPCA_ReviveAtPosition (3,1,0) true 0", "Carol (actor 3): revived themselves with no source")]
    [InlineData("rpc Bob Bob AddMassAffliction (3,1,0) 20.0", "rpc Carol Carol SyncAfflictionsRPC bytes:0100000001000000 1|wait 2.1", "Carol (actor 3): got InfiniteStamina with no source")]
    public void ARecordedContextExcusesTheActionItExplains(string context, string action, string reported)
    {
        using var lobby = new Lobby();
        lobby.Run((Hosting + "wait 21|" + action).Split('|'));
        Assert.Single(lobby.Log.Split('\n'), line => line.StartsWith("[Warning") && line.Contains(reported));
        // Log keeps the first run, so still exactly one match after context and repeat means the
        // repeat raised no warning.
        lobby.Run((context + "|" + action).Split('|'));
        Assert.Single(lobby.Log.Split('\n'), line => line.StartsWith("[Warning") && line.Contains(reported));
    }
}
