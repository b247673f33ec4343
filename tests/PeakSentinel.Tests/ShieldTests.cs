// H8-H13: the resync buttons and desync fixer, taking the host back, the kick shield and its Needs chains, the
// carry and dagger shields, the hand guard, the body-sync hold-count repair.
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace PeakSentinel.Tests;

/// <summary>
/// Each test sets the shield switches, drives one lobby and checks bodies, sent traffic and the
/// log.
/// </summary>
public class ShieldTests
{
    static Character Body(string nick) => GameLevel.Find(nick);

    /// <summary>
    /// True when a [ran] line exists for the method. The trailing space stops a longer method name
    /// from matching.
    /// </summary>
    static bool Ran(Lobby lobby, string method) => lobby.Log.Contains("[ran] " + method + " ");

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DesyncFixerSnapsABodyBackToWhereItsOwnerSaysOnlyWithTheSetting(bool fix)
    {
        using var lobby = new Lobby();
        lobby.Set("Other", "FixDesyncedPlayers", fix);
        lobby.Run("room lobby", "player Bob", "move Bob 5 1 0");
        // The body is moved 55 m on our side only, while Bob's own data still puts him at 5, 1, 0.
        Body("Bob").transform.position = new Vector3(60f, 1f, 0f);
        lobby.Run("wait 0.1");
        // 60 − 5 = 55 m, the distance the notice reports.
        Assert.Equal(fix ? new Vector3(5f, 1f, 0f) : new Vector3(60f, 1f, 0f), Body("Bob").Center);
        Assert.Equal(fix, lobby.Log.Contains(
            "notice Bob (actor 2): body went crazy on your side only (desync): snapped back 55 m to where they really are, on your side"));

        // A warp that runs here too (a bring) is not undone before Bob's own sync data answers it.
        lobby.Run("send Bob WarpPlayerRPC (50,1,0) true", "wait 0.1");
        // The body stays at 50 even with the fixer on.
        Assert.Equal(new Vector3(50f, 1f, 0f), Body("Bob").Center);
    }

    [Fact]
    public void ResyncButtonsReplayTheirLastStateAndSendOurs()
    {
        using var lobby = new Lobby();
        // Bob's crouch RPC is stored, then his local state is forced back to not crouching.
        lobby.Run("room lobby", "player Bob", "rpc Bob Bob RPCA_SetCrouch true", "state Bob isCrouching false",
            "key F6", "wait 0.3", "click Players", "wait 0.3", "click Bob > Resync");
        // Resync replays the stored crouch, so he crouches again.
        Assert.True(Body("Bob").data.isCrouching);
        Assert.Contains("ACTION Bob: resynced on your side: 1 state RPCs replayed", lobby.Log);

        lobby.Run("click Resync all");
        // Bob is the only other player, so 1 player and 1 state RPC.
        Assert.Contains("ACTION everyone: resynced 1 players on your side: 1 state RPCs replayed, 0 bodies snapped back", lobby.Log);

        lobby.Run("click Me > Resync");
        // Resyncing Me sends our own crouch state (false) to Others.
        Assert.Contains("RPC RPCA_SetCrouch on view 1001 to Others: False", lobby.Sent);
        Assert.Contains("ACTION Me: resynced you for everyone: your own state was sent to the others again", lobby.Log);
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(true, false)]
    [InlineData(false, true)] // KickHostThieves needs ReclaimHost
    public void HostThiefIsReportedAndKickedOnlyOnceTheHostIsTakenBack(bool reclaim, bool kick)
    {
        using var lobby = new Lobby();
        lobby.Set("Other", "ReclaimHost", reclaim);
        lobby.Set("Other", "KickHostThieves", kick);
        // Bob takes the host after a short wait.
        lobby.Run("room lobby", "player Bob", "wait 0.1", "master Bob", "wait 0.1");
        Assert.Equal(reclaim, lobby.Sent.Contains("SetMasterClient #01 'Me'"));
        Assert.Equal(reclaim, PhotonNetwork.IsMasterClient);
        // A kick goes out only when both switches are on.
        Assert.Equal(reclaim && kick, lobby.Sent.Contains("Kick #02 'Bob'"));
        Assert.Contains(reclaim
            ? "RECOVERED Bob (actor 2): made themselves host, taking it from you: you took the host back"
            : "CHEAT Bob (actor 2): made themselves host, taking it from you", lobby.Log);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void KickShieldRefusesAKickOfMeOnlyWithIgnoreKicks(bool ignore)
    {
        using var lobby = new Lobby();
        lobby.Set("Other", "IgnoreKicks", ignore);
        // Bob kicks, then makes Me fall for 3 s and pushes Me.
        lobby.Run("room lobby", "player Bob", "rpc Bob Bob RPCA_Kick", "rpc Bob Me RPCA_Fall 3.0",
            "rpc Bob Me RPCA_AddForceAtPosition (0,0,10) (0,0,0) 1.0");
        // With the shield on the fall never lands (0 s). With it off, 3 s remain.
        Assert.Equal(ignore ? 0f : 3f, Body("Me").data.fallSeconds);
        Assert.Equal(!ignore, Ran(lobby, "RPCA_AddForceAtPosition"));
        Assert.Equal(ignore, lobby.Log.Contains("BLOCKED Bob (actor 2): kicked you while kicks are off in the run: no ragdoll and no push"));
    }

    /// <summary>Bob kicks Carl; whether Carl is stood back up for everyone (RPCA_UnFall sent).</summary>
    [Theory]
    [InlineData(true, false, true, true, false, false, true)]
    [InlineData(true, false, false, true, false, false, false)] // ShieldEveryoneFromKicks needs IgnoreKicks
    [InlineData(true, false, true, false, true, false, false)]  // ShieldEveryoneInKickMode needs ShieldEveryoneFromKicks
    [InlineData(true, true, true, true, false, false, false)]   // an honest kick only in kick mode
    [InlineData(true, true, true, true, true, false, true)]
    [InlineData(false, false, true, true, false, false, false)] // as a client only with the client switch
    [InlineData(false, false, true, true, false, true, true)]
    [InlineData(false, false, true, false, false, true, false)] // ShieldEveryoneFromKicksAsClient needs ShieldEveryoneFromKicks
    public void KickShieldStandsOthersUpOnlyAlongItsNeedsChains(bool host, bool kicksOn, bool ignore, bool everyone,
        bool inKickMode, bool asClient, bool stoodUp)
    {
        using var lobby = new Lobby();
        lobby.Set("Other", "IgnoreKicks", ignore);
        lobby.Set("Other", "ShieldEveryoneFromKicks", everyone);
        lobby.Set("Other", "ShieldEveryoneInKickMode", inKickMode);
        lobby.Set("Other", "ShieldEveryoneFromKicksAsClient", asClient);
        lobby.Run(host ? "room lobby" : "join lobby Host", "player Bob", "player Carl");
        // Sets the run's kicks on, so Bob's kick counts as honest.
        if (kicksOn) RunSettings.SetValue(RunSettings.SETTINGTYPE.Custom_Kicks, 1);
        lobby.Run("rpc Bob Bob RPCA_Kick", "rpc Bob Carl RPCA_Fall 3.0");
        int carl = Body("Carl").photonView.ViewID;
        // An RPCA_UnFall to All on Carl's view marks the stand-up.
        Assert.Equal(stoodUp, lobby.Sent.Contains($"RPC RPCA_UnFall on view {carl} to All"));
        Assert.Equal(stoodUp ? 0f : 3f, Body("Carl").data.fallSeconds);
        if (stoodUp)
            Assert.Contains((kicksOn ? "notice Bob (actor " : "RECOVERED Bob (actor ") + Body("Bob").photonView.OwnerActorNr
                + "): kicked Carl" + (kicksOn ? "" : " while kicks are off in the run") + ", stood back up for everyone", lobby.Log);
    }

    [Theory]
    [InlineData(true, false, false)]
    [InlineData(true, true, true)] // only cheat kicks are ignored while the run has kicks on
    [InlineData(false, true, false)]
    public void HonestKickOfMeIsIgnoredUnlessAllowed(bool kicksOn, bool allowHonest, bool fell)
    {
        using var lobby = new Lobby();
        lobby.Set("Other", "AllowHonestKicks", allowHonest);
        lobby.Run("room lobby", "player Bob");
        if (kicksOn) RunSettings.SetValue(RunSettings.SETTINGTYPE.Custom_Kicks, 1);
        lobby.Run("rpc Bob Bob RPCA_Kick", "rpc Bob Me RPCA_Fall 3.0");
        // Me's fall stays at 3 s only when fell is true.
        Assert.Equal(fell ? 3f : 0f, Body("Me").data.fallSeconds);
        Assert.Equal(!fell, lobby.Log.Contains("Bob (actor 2): kicked you" + (kicksOn ? ": ignored" : " while kicks are off")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CarryAndDaggerShieldsRefuseOnlyWhenOnAndLetAPassedOutCarryThrough(bool on)
    {
        using var lobby = new Lobby();
        lobby.Set("Other", "RefuseCarryWhileAwake", on);
        lobby.Set("Other", "RefuseDaggerSacrifice", on);
        // A sacrifice action is placed so the dagger RPC has a view to run on.
        lobby.Run("room lobby", "player Bob", "place Action_SacrificeFriend 0 0 0",
            "rpc Bob Bob RPCA_StartCarry view:Me",
            "rpc Bob Action_SacrificeFriend SendFeedDataRPC id:Bob id:Me 1 1.0");
        // The carry of an awake Me is refused only when the shield is on.
        Assert.Equal(on, Body("Me").data.carrier == null);
        Assert.Equal(on, lobby.Sent.Contains("RPC RPCA_Drop on view 2001 to Others: view 1001"));
        Assert.Equal(on, lobby.Log.Contains("notice Bob (actor 2): picked you up while you were awake: refused and dropped for everyone"));
        Assert.Equal(!on, Ran(lobby, "SendFeedDataRPC"));
        Assert.Equal(on, lobby.Log.Contains("notice Bob (actor 2): tried to sacrifice you with a ritual dagger: refused, you stay alive"));

        // Once Me is fully passed out, the carry goes through whatever the setting.
        lobby.Run("state Me fullyPassedOut true", "rpc Bob Bob RPCA_StartCarry view:Me");
        Assert.Equal(Body("Bob"), Body("Me").data.carrier);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void HandGuardRefusesAPickupWeNeverAskedForOnlyWhenOn(bool on)
    {
        using var lobby = new Lobby();
        lobby.Set("Protection", "RefuseForcedPickups", on);
        // The host accepts a pickup that Me never asked for.
        lobby.Run("join lobby Host", "rpc Host Me OnPickupAccepted byte:1");
        Assert.Equal(!on, Ran(lobby, "OnPickupAccepted"));
        // The item is taken out of slot 1 for everyone.
        Assert.Equal(on, lobby.Sent.Contains("RPC RPCRemoveItemFromSlot on view 2001 to All: 1"));
        Assert.Equal(on, lobby.Log.Contains(
            "notice Host (actor 1): put an item into your hands that you never asked for (someone spawned it through the host): refused and removed from your inventory"));
    }

    [Fact]
    public void HandGuardLetsOneAnswerThroughForEachAskOfTheLastFiveSeconds()
    {
        using var lobby = new Lobby();
        // The RequestPickup sent first lets one answer through.
        lobby.Run("join lobby Host", "send Me RequestPickup", "rpc Host Me OnPickupAccepted byte:1");
        Assert.True(Ran(lobby, "OnPickupAccepted"));
        // Slot 2 comes with no ask left, because the earlier one was used. Slot 3 comes after the
        // 5 s window of the new ask. Both are removed.
        lobby.Run("rpc Host Me OnPickupAccepted byte:2", "send Me RequestPickup", "wait 5.1", "rpc Host Me OnPickupAccepted byte:3");
        Assert.Equal(new[] { "2", "3" },
            lobby.Sent.Where(line => line.StartsWith("RPC RPCRemoveItemFromSlot")).Select(line => line.Substring(line.Length - 1)));
    }

    [Fact]
    public void BodySyncHoldCountIsRepairedAndReportedOncePerStretch()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob");
        CharacterSyncer syncer = Body("Bob").GetComponent<CharacterSyncer>();
        // Pairs of sent and kept counts: 7 and 5 are cut to 2, 1 passes, -3 is raised to 0, and 2
        // passes.
        foreach ((int sent, int kept) in new[] { (7, 2), (5, 2), (1, 1), (-3, 0), (2, 2) })
        {
            syncer.Receive(new CharacterSyncData { holdCount = sent });
            Assert.Equal(kept, syncer.RemoteValue.Value.holdCount);
        }
        string[] reports = lobby.Log.Split('\n').Where(line => line.StartsWith("[Warning") && line.Contains("hold count")).ToArray();
        // Only two reports: 7 starts a bad stretch and 5 continues it, 1 ends it, and -3 starts a
        // new one.
        Assert.Equal(2, reports.Length);
        Assert.StartsWith("[Warning:Peak Sentinel] BLOCKED Bob (actor 2): sent a hold count of 7 in their body sync (it would throw errors or crash the game), set to 2", reports[0]);
        // The second report is for -3, raised to 0.
        Assert.Contains("sent a hold count of -3 in their body sync (it would throw errors or crash the game), set to 0", reports[1]);
    }
}
