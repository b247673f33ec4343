// H1-H7, H14-H16: kick, ban and the ban list, the Bans page, mute, the campfire, bring, trust, presence, cheat-mod
// markers, identity; and the rules of the ban list's file and import and of the mute list's catch-up.
using System.IO;
using System.Linq;
using PeakSentinel.Patches;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PeakSentinel.Tests;

/// <summary>
/// Every test builds its own Lobby and disposes it at the end. It drives the lobby with script
/// lines, then checks the log, the traffic sent, the text on screen or the ban file on disk.
/// </summary>
public class ProtectionTests
{
    /// <summary>
    /// Bob's account in every test that needs one. The ban file, the Bans page and the copied list
    /// all show this same string, so any test that seeds or checks a ban of Bob must use this
    /// value.
    /// </summary>
    const string BobId = "76561198000000002";

    /// <summary>
    /// Path of the ban list under the lobby's root folder. RootWithBans writes to the same relative
    /// path, so if one of them changes, the other must change with it.
    /// </summary>
    static string BansFile(Lobby lobby) => Path.Combine(lobby.Root, "BepInEx", "config", "PeakSentinel.bans.txt");


    /// <summary>A new root folder whose ban list already holds these lines (for a lobby started on it).</summary>
    static string RootWithBans(params string[] lines)
    {
        // Each call makes a new temporary folder, so tests that seed bans never share or overwrite
        // one another's file.
        string root = Directory.CreateTempSubdirectory("peaksentinel-test-").FullName;
        // The config folder is created first because File.WriteAllLines does not create missing
        // directories.
        Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
        // Each argument becomes one line of the file. An empty string gives a blank line, which
        // the load test below expects the list to skip.
        File.WriteAllLines(Path.Combine(root, "BepInEx", "config", "PeakSentinel.bans.txt"), lines);
        // The caller passes this root to new Lobby(root), so that lobby starts with these bans
        // already loaded.
        return root;
    }


    /// <summary>
    /// The first click only arms the button. The kick must not go out until the second click on the
    /// relabelled "Confirm kick?" button.
    /// </summary>
    [Fact]
    public void KickButtonKicksOnlyOnTheConfirmingSecondClick()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob UserID=" + BobId);
        lobby.OpenTab("Players");
        lobby.Run("click Bob > Kick", "wait 0.3");
        // After the first click alone, no line starting with "Kick" may have been sent.
        Assert.DoesNotContain(lobby.Sent, line => line.StartsWith("Kick"));
        lobby.Run("click Bob > Confirm kick?", "wait 0.3");
        // Bob is actor 2 because the room's creator, Me, is actor 1. The kick names the actor
        // number and the nickname.
        Assert.Contains("Kick #02 'Bob'", lobby.Sent);
        Assert.Contains("ACTION Bob: kicked with the Kick button", lobby.Log);
    }

    [Fact]
    public void BanWritesTheListKicksAndKeepsTheBannedPlayerOut()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob UserID=" + BobId);
        lobby.OpenTab("Players");
        lobby.Run("click Bob > Ban", "wait 0.3", "click Bob > Confirm ban?", "wait 0.3");
        // The file holds exactly one line: account, tab, name, tab, and a timestamp to the minute.
        // TrimEnd removes the line end so the anchored pattern covers the whole text.
        Assert.Matches($@"^{BobId}\tBob\t\d{{4}}-\d\d-\d\d \d\d:\d\d$", File.ReadAllText(BansFile(lobby)).TrimEnd());
        Assert.Contains("KICKED Bob (actor 2): was banned by you", lobby.Log);
        Assert.Contains("Kick #02 'Bob'", lobby.Sent);

        // Bob comes back as a new actor, number 3. The 1.1 s wait passes before the check that the
        // ban list kicked him on join.
        lobby.Run("player Bob UserID=" + BobId, "wait 1.1");
        Assert.Contains("KICKED Bob (actor 3): is on your ban list", lobby.Log);
        Assert.Contains("Kick #03 'Bob'", lobby.Sent);
    }

    [Fact]
    public void BannedPlayerIsOnlyMutedWhileWeAreNotTheHost()
    {
        // The seed line has only an account and a name, with no date.
        using var lobby = new Lobby(RootWithBans(BobId + "\tBob"));
        // Me joins as a client, so the host is actor 1, Me is 2 and Bob is 3. Without host rights
        // the ban can only mute Bob on our side, and his pass-out RPC is dropped.
        lobby.Run("join lobby Host", "player Bob UserID=" + BobId, "wait 1.1", "rpc Bob Bob RPCA_PassOut");
        Assert.Contains("notice Bob (actor 3): muted (banned): what they send is ignored on your side", lobby.Log);
        Assert.Contains("[dropped] rpc RPCA_PassOut from Bob", lobby.Log);
        // No kick is even tried while we are not the host.
        Assert.DoesNotContain("KICKED", lobby.Log);
    }

    [Fact]
    public void BansPageListsUnbansCopiesAndAddsFromTheClipboard()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob UserID=" + BobId);
        lobby.OpenTab("Players");
        // The ban and its confirm are followed by a switch to the Bans tab.
        lobby.Run("click Bob > Ban", "click Bob > Confirm ban?", "click Bans", "wait 0.3");
        Assert.Contains("Banned players (kicked on join while you host): 1", Lobby.Screen());
        Assert.Contains($"Bob   ({BobId})", Lobby.Screen());

        lobby.Run("click Copy list", "wait 0.3");
        // The copied text uses the file's own line format, so Add from clipboard can read it back
        // as it is.
        Assert.StartsWith(BobId + "\tBob\t", GUIUtility.systemCopyBuffer);
        Assert.Contains("Copied 1 bans to the clipboard", Lobby.Screen());

        lobby.Run("click Bob > Unban", "wait 0.3");
        Assert.Contains("nobody is banned", Lobby.Screen());
        // Removing the only ban leaves the file in place but empty, with not even a line end.
        Assert.Equal(string.Empty, File.ReadAllText(BansFile(lobby)));
        Assert.Contains($"ACTION Bob: unbanned ({BobId})", lobby.Log);

        // The clipboard still holds the line copied above, so this one click restores Bob's ban
        // with his name and date.
        lobby.Run("click Add from clipboard", "wait 0.3");
        Assert.Contains("Added 1 new bans from the clipboard", Lobby.Screen());
        Assert.StartsWith(BobId + "\tBob\t", File.ReadAllText(BansFile(lobby)));
    }

    [Fact]
    public void BanListLoadsItsFileAndAPasteKeepsWhatIsAlreadyThere()
    {
        using var lobby = new Lobby(RootWithBans(
            "111\tAnna\t2024-01-02 03:04",
            "222",                                     // only an account: named after it, no date
            "333\tCarl\tthe\tThird\t2024-05-06 07:08", // a name with tabs keeps its date
            "444\t2024-01-02 03:04",                   // two parts: the date is the name
            "\tNobody\t2024-01-02 03:04",              // no account: skipped
            "",
            "111\tAnna B\t2025-01-01 00:00"));         // a later line of the file wins
        lobby.Run("room lobby");
        lobby.OpenTab("Bans");
        string screen = Lobby.Screen();
        // The count is 4 (111, 222, 333, 444). The line with no account and the blank line are
        // dropped, and the second 111 line replaces the first instead of adding a fifth entry.
        Assert.Contains("Banned players (kicked on join while you host): 4", screen);
        // Both the name and the date come from the later 111 line. The page shows the date on the
        // line under the name.
        Assert.Contains("Anna B   (111)\nbanned 2025-01-01 00:00", screen);
        Assert.Contains("222   (222)\nban date unknown", screen);
        // The first part is the account and the last part is the date. Every part in between, with
        // its tabs, forms the name.
        Assert.Contains("Carl\tthe\tThird   (333)\nbanned 2024-05-06 07:08", screen);
        // With only two parts, the second one is taken as the name even though it looks like a
        // date, so no date is known.
        Assert.Contains("2024-01-02 03:04   (444)\nban date unknown", screen);

        // Windows line ends, an account already banned, the same account twice in one paste (the first wins).
        GUIUtility.systemCopyBuffer = "111\tImpostor\r\n555\tEve\t2024-02-02 02:02\r\n\r\n555\tEve again\r\n";
        // Of the four pasted lines, 111 is already banned and is skipped, the blank line is
        // skipped, and the second 555 loses to the first. Only Eve is added.
        lobby.Run("click Add from clipboard", "wait 0.3");
        Assert.Contains("Added 1 new bans from the clipboard", Lobby.Screen());
        string[] file = File.ReadAllLines(BansFile(lobby));
        // The existing 111 entry keeps its name and date. The pasted "Impostor" name does not
        // overwrite it.
        Assert.Contains("111\tAnna B\t2025-01-01 00:00", file);
        Assert.Contains("555\tEve\t2024-02-02 02:02", file);
        // An entry loaded with only an account is written back with the account as its name and
        // with no date field.
        Assert.Contains("222\t222", file);
        // Four loaded entries plus Eve make five lines. The file is rewritten whole, so the
        // skipped and duplicate lines of the seed are gone from it.
        Assert.Equal(5, file.Length);
    }

    [Fact]
    public void MuteDropsTheirTrafficAndUnmuteCatchesUp()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob UserID=" + BobId);
        lobby.OpenTab("Players");
        // While Bob is muted he sends one RPC and one raw event 7. Then his entry is opened to see
        // the count of ignored packets.
        lobby.Run("click Bob > Mute", "wait 0.3",
            "rpc Bob Bob RPCA_PassOut", "event Bob 7 1", "click Bob #2", "wait 0.3");
        Assert.Contains("[dropped] rpc RPCA_PassOut from Bob", lobby.Log);
        Assert.Contains("[dropped] event 7 from Bob", lobby.Log);
        // The dropped pass-out never changed Bob's state on our side.
        Assert.False(GameLevel.Find("Bob").data.passedOut);
        // The RPC and the event each count as one ignored packet.
        Assert.Contains("· muted, 2 packets ignored", Lobby.Screen());

        lobby.Run("click Unmute", "wait 0.3");
        // On unmute the held pass-out is applied. Only 1 item is replayed, so event 7 was counted
        // as ignored but is not replayed.
        Assert.True(GameLevel.Find("Bob").data.passedOut);
        Assert.Contains("notice Bob (actor 2): unmuted: what they did while muted was applied here (1 replayed)", lobby.Log);
        // Traffic after the unmute runs normally, so a later un-pass-out takes effect at once.
        lobby.Run("rpc Bob Bob RPCA_UnPassOut");
        Assert.False(GameLevel.Find("Bob").data.passedOut);
    }

    [Fact]
    public void UnmuteReplaysSpawnsRemovalsAndTheNewestStateOnce()
    {
        using var lobby = new Lobby();
        lobby.Set("Protection", "BlockCheatSpawns", false); // Bob's items out of nowhere stay
        lobby.Run("room lobby", "player Bob UserID=" + BobId, "spawn Bob \"0_Items/Flare\"");
        // The mute is set straight through the hooks, with no clicks. PlayerList[1] is Bob, the
        // second player after Me.
        SentinelHooks.Mutes.Mute(PhotonNetwork.PlayerList[1], "by you");
        lobby.Run(
            "event Bob 204 {0=2002}",                 // removes the flare spawned before the mute
            "spawn Bob \"0_Items/Balloon\"",          // view 2003: kept, built on unmute
            "spawn Bob \"0_Items/Blowgun\"",          // view 2004 ...
            "event Bob 204 {0=2004}",                 // ... and its removal cancel each other
            "rpc Bob Bob RPCA_SetCrouch true",
            "rpc Bob Bob RPCA_SetCrouch false",       // only the newest state of a view counts
            "rpc Bob Bob RPCA_PassOut");
        // While Bob is muted nothing of his runs: the flare from before the mute still exists and
        // the balloon has not been built.
        Assert.NotNull(PhotonView.Find(2002));
        Assert.Null(PhotonView.Find(2003));

        SentinelHooks.Mutes.Unmute(PhotonNetwork.PlayerList[1]);
        // One engine frame runs after the unmute before the replayed results are checked.
        EngineLoop.RunFrame();
        // Seven actions shrink to four. The blowgun's spawn and its removal cancel out, and the
        // two crouches collapse into the newest one.
        Assert.Contains("(4 replayed)", lobby.Log);   // the removal, the spawn, the pass-out, the crouch
        Assert.Null(PhotonView.Find(2002));
        Assert.Equal("Balloon", PhotonView.Find(2003).gameObject.name);
        Assert.Null(PhotonView.Find(2004));
        // Exactly one crouch ran, and it was the last one sent (false) on Bob's view.
        Assert.Single(lobby.Log.Split('\n'), line => line.StartsWith("[ran] RPCA_SetCrouch"));
        Assert.Contains("[ran] RPCA_SetCrouch on view 2001 from #02 'Bob': False", lobby.Log);
    }

    [Fact]
    public void CampfireLightsWithMutedPlayersFarAway()
    {
        using var lobby = new Lobby();
        // Bob and Carl are moved far beyond the 10 m range used below, so each would keep the fire
        // from lighting.
        lobby.Run("room lobby", "player Bob UserID=" + BobId, "player Carl UserID=76561198000000003",
            "move Bob 100 1 0", "move Carl 0 1 -60");
        // The test uses the first Campfire among the engine's objects. First throws if the level
        // has none.
        Campfire fire = EngineLoop.GameObjects.Select(thing => thing.GetComponent<Campfire>()).First(found => found != null);
        SentinelHooks.Mutes.Mute(PhotonNetwork.PlayerList[1], "by you");
        // With Bob muted only Carl is missing. The printout lists missing players with their
        // distance and leaves Bob out.
        Assert.False(fire.EveryoneInRange(out string printout, 10f));
        Assert.DoesNotContain("Bob", printout);
        Assert.Contains("Carl 65m", printout);

        SentinelHooks.Mutes.Mute(PhotonNetwork.PlayerList[2], "by you");
        // Once both are muted nobody counts as missing, so both overloads return true and the
        // printout is empty.
        Assert.True(fire.EveryoneInRange(10f));
        Assert.True(fire.EveryoneInRange(out printout, 10f));
        Assert.Equal(string.Empty, printout);
    }

    [Fact]
    public void BringToMeWarpsThePlayerAboveTheHostAfterTheConfirm()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob UserID=" + BobId);
        lobby.OpenTab("Players");
        lobby.Run("click Bob > Bring to me");
        // Nothing is sent after the first click, before the confirm.
        Assert.DoesNotContain(lobby.Sent, line => line.Contains("WarpPlayerRPC"));
        lobby.Run("click Bob > Confirm bring?");
        // The warp goes to All on Bob's view 2001, so every client moves Bob to the point given.
        Assert.Contains("RPC WarpPlayerRPC on view 2001 to All: (1.00, 2.00, 0.00), True", lobby.Sent);
        Assert.Contains("ACTION Bob: brought to you with Bring to me", lobby.Log);
    }

    [Fact]
    public void TrustedPlayerIsAllowedUntilDistrusted()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "player Bob UserID=" + BobId);
        lobby.OpenTab("Players");
        // The Trust button in Bob's entry turns trust on. While he is trusted, his kill of Me runs
        // and is logged only as a notice.
        lobby.Run("click Bob #2", "wait 0.3", "click Trust this player", "wait 0.3", "rpc Bob Me RPCA_Die");
        Assert.Contains("ACTION Bob: trusted: Sentinel does not block, undo or kick anything they do", lobby.Log);
        Assert.Contains("notice Bob (actor 2): killed Me (trusted by you, allowed)", lobby.Log);
        Assert.Contains("[ran] RPCA_Die on view 1001 from #02 'Bob'", lobby.Log);

        // Me is set alive again, and the same button now removes the trust, so the second kill is
        // blocked and dropped.
        lobby.Run("state Me dead false", "click Trust this player", "wait 0.3", "rpc Bob Me RPCA_Die");
        Assert.Contains("ACTION Bob: no longer trusted", lobby.Log);
        Assert.Contains("BLOCKED Bob (actor 2): killed Me", lobby.Log);
        Assert.Contains("[dropped] rpc RPCA_Die from Bob", lobby.Log);
    }

    [Theory]
    [InlineData("room lobby", "Me (actor 1): you are the host: the lobby is protected by your Peak Sentinel")]
    [InlineData("join lobby Host peaksentinel.version=1.1.5", "Host (actor 1): the host runs Peak Sentinel 1.1.5: the lobby is protected")]
    [InlineData("join lobby Host", "Host (actor 1): the host has no Peak Sentinel: the lobby is not protected")]
    public void PresenceAnnouncesOurVersionAndTellsWhetherTheHostRunsSentinel(string enter, string verdict)
    {
        using var lobby = new Lobby();
        // The wait stops just under 3 s: the version has been announced, but the verdict about the
        // host is not logged yet.
        lobby.Run(enter, "wait 2.9");
        // Our own version goes out as a custom property sent for 'Me'.
        Assert.Contains(lobby.Sent, line => line.EndsWith("'Me': {\"peaksentinel.version\": \"1.1.6\"}"));
        Assert.DoesNotContain(verdict, lobby.Log);
        // The extra 0.2 s passes the 3 s mark, and the verdict then appears as a notice.
        lobby.Run("wait 0.2");
        Assert.Contains("notice " + verdict, lobby.Log);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CheatModMarkerIsReportedAndKickedOnlyWithTheKickSwitch(bool kick)
    {
        using var lobby = new Lobby();
        lobby.Set("Cheat detection", "KickCheatModUsers", kick);
        // Bob carries one marker property and Carl another. The short wait lets both be checked.
        lobby.Run("room lobby", "player Bob CherryUser=1", "player Carl AdvancedConsoleUser=1", "wait 0.1");
        Assert.Contains((kick ? "KICKED" : "CHEAT") + " Bob (actor 2): is a Cherry cheat user", lobby.Log);
        // A kick of Bob is sent exactly when the switch is on.
        Assert.Equal(kick, lobby.Sent.Contains("Kick #02 'Bob'"));
        Assert.Contains("SUSPICIOUS Carl (actor 3): is a PeakConsole user", lobby.Log);
        // Carl's marker is only suspicious and is never kicked, whatever the switch says.
        Assert.DoesNotContain("Kick #03 'Carl'", lobby.Sent);
    }

    [Fact]
    public void IdentityAuditReportsRenamesSteamNamesAndBorrowedSteamIds()
    {
        using var lobby = new Lobby();
        // Eve uses our own Steam ID, Carl and Dan share one, Bob is renamed after he was first
        // seen, and Carl's Steam name is changed. All checks follow the 5 s wait.
        lobby.Run("room lobby", "player Bob UserID=" + BobId, "player Eve UserID=" + Steamworks.SteamUser.LocalSteamId,
            "player Carl UserID=76561198000000003", "player Dan UserID=76561198000000003", "wait 0.1",
            "rename Bob Bobby", "steam Carl Charles", "wait 5");
        Assert.Contains("CHEAT Bobby (actor 2): changed their name mid-game (first seen as 'Bob')", lobby.Log);
        Assert.Contains("CHEAT Eve (actor 3): uses your Steam ID (impersonation)", lobby.Log);
        // A shared ID is reported once for each holder, and each report names the other holder.
        Assert.Contains("CHEAT Carl (actor 4): uses the same Steam ID as Dan (impersonation)", lobby.Log);
        Assert.Contains("CHEAT Dan (actor 5): uses the same Steam ID as Carl (impersonation)", lobby.Log);
        Assert.Contains("SUSPICIOUS Carl (actor 4): the in-game name differs from the Steam name 'Charles'", lobby.Log);
        // The rename finding keeps the first name in its stored text, not only in the log.
        Assert.Contains(lobby.Findings, finding => finding.Text.Contains("first seen as 'Bob'"));
    }
}
