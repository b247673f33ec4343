// I1-I4: the findings pipeline and the feed, the Fix button, the debug trace file, the Log tab; and the rules of the
// report's repeat merging, the sparing of local and trusted players, the feed's de-duplication and the log capacity.
using System.IO;
using System.Linq;
using System.Text;
using PeakSentinel.Patches;
using PeakSentinel.Reporting;
using Photon.Pun;
using UnityEngine.EventSystems;
using Xunit;

namespace PeakSentinel.Tests;

/// <summary>
/// Each test drives one lobby and reads its log, findings, feed lines, trace files or screen text.
/// </summary>
public class ReportingTests
{
    const string Bob = "player Bob UserID=76561198000000002";
    /// <summary>
    /// Host-only end of the game, sent by Bob. The tests expect it to be blocked.
    /// </summary>
    const string EndGame = "rpc Bob Me RPCEndGame";
    /// <summary>
    /// Fog change sent by Bob on the fog handler. It is reported as moving the fog, and the shown
    /// tests find it carries a repair.
    /// </summary>
    const string Fog = "rpc Bob OrbFogHandler RPCA_SyncFog 5.0 true";


    /// <summary>
    /// Counts the feed lines for one player. The nick sits inside a color tag, so it is matched
    /// between '&gt;' and '&lt;'.
    /// </summary>
    static int FeedLines(Lobby lobby, string who) =>
        lobby.Log.Split('\n').Count(line => line.StartsWith("[feed]") && line.Contains(">" + who + "<"));

    // The plug-in keeps the trace open for writing while the test reads it.
    static string Trace(Lobby lobby, string name = "PeakSentinel.log")
    {
        // FileShare.ReadWrite is what lets the open succeed while the writer still holds the file.
        // A read-only share would conflict with that writer.
        using var file = new FileStream(Path.Combine(lobby.Root, "BepInEx", name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // Disposing the FileStream at the end of the method also releases what this reader holds.
        return new StreamReader(file).ReadToEnd();
    }

    [Fact]
    public void AFindingReachesTheLogTheFindingListAndTheFeedInRed()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", Bob, EndGame);
        // Blocked findings are written to the log at Warning level.
        Assert.Contains("[Warning:Peak Sentinel] BLOCKED Bob (actor 2): forced the game to end", lobby.Log);
        FindingLog.Finding finding = Assert.Single(lobby.Findings);
        Assert.Equal(("Bob", "blocked: forced the game to end", FindingKind.Blocked), (finding.Name, finding.Text, finding.Kind));
        // ProblemsOf sums the findings of actor 2 into a problem phrase and a count of blocked
        // ones.
        Assert.Equal("breaks host-only game events, 1 blocked", SentinelHooks.Findings.ProblemsOf(2));
        // The feed line is rich text: the Sentinel tag, the nick, the shield sprite, the kind in
        // blue and, for a blocked finding, the text in red.
        Assert.Contains("[feed] <color=#5AA9FF>[Sentinel]</color> <color=#FFD060>Bob</color> <sprite=\"PeakSentinelIcons\" name=\"shield\"> "
            + "<color=#5AA9FF>blocked: </color><color=#FF6060>forced the game to end</color>", lobby.Log);
    }

    [Fact]
    public void TheFixButtonSendsTheRepairToEveryoneAndRecordsTheFixInGreen()
    {
        using var lobby = new Lobby();
        // As host, F6 and one click on Fix in the fog finding's row are enough.
        lobby.Run("room lobby", Bob, Fog, "key F6", "wait 0.3", "click Fix", "wait 0.3");
        // The repair sets the fog back to 900 with false and goes to All, so every client's fog is
        // reset, not only ours.
        Assert.Contains("RPC RPCA_SyncFog on view 4 to All: 900, False", lobby.Sent);
        Assert.Contains("FIX fix: put the fog back (after: Bob blocked: moved the fog)", lobby.Log);
        // The fix is recorded as its own finding under Me and shows green in the feed.
        Assert.Contains("<color=#FFD060>Me</color> <color=#70DC70>fix: put the fog back</color>", lobby.Log);
        Assert.Contains("Fixed", EventSystem.VisibleTexts());
        Assert.Contains("Me: fix: put the fog back", Lobby.Screen());
    }

    [Fact]
    public void AsAClientTheFixAsksTwiceAndAFixedFindingCannotBeFixedAgain()
    {
        using var lobby = new Lobby();
        lobby.Run("join lobby Host", Bob, Fog, "key F6", "wait 0.3", "click Fix", "wait 0.3");
        // As a client the first click only relabels the button with a warning and sends nothing.
        Assert.Contains("Not host! Fix?", EventSystem.VisibleTexts());
        Assert.DoesNotContain(lobby.Sent, line => line.StartsWith("RPC RPCA_SyncFog"));
        lobby.Run("click Not host! Fix?", "wait 0.3");
        // The second click sends exactly one repair.
        Assert.Single(lobby.Sent, line => line.StartsWith("RPC RPCA_SyncFog"));
        Assert.Contains("Fixed", EventSystem.VisibleTexts());
        // Clicking the Fixed button throws because it is locked, so a finding can be fixed only
        // once.
        Assert.Contains("is locked", Assert.Throws<System.ArgumentException>(() => EventSystem.Click("Fixed")).Message);
    }

    [Fact]
    public void TheTraceFileGetsRpcsAndFindingsOnlyWhileTraceFileIsOn()
    {
        using var lobby = new Lobby();
        // The trace file exists from the start, but it stays empty while TraceFile is off.
        Assert.Equal(string.Empty, Trace(lobby));
        lobby.Set("Debug", "TraceFile", true);
        lobby.Run("room lobby", Bob, Fog);
        lobby.Set("Debug", "TraceFile", false);
        // This end-game comes after tracing is turned off, so the assertion below finds none of it
        // in the trace.
        lobby.Run(EndGame);
        string trace = Trace(lobby);
        // A trace line shows the sender as nick#actor, the view, its owner (printed as null for
        // this view) and the arguments.
        Assert.Contains("] RPC RPCA_SyncFog from Bob#2 on view 4 owned by null args [5, True]", trace);
        Assert.Contains("] BLOCKED Bob#2: moved the fog", trace);
        Assert.DoesNotContain("the game to end", trace);
    }

    [Theory]
    [InlineData(4, false)]
    [InlineData(12, true)]
    public void ARestartKeepsThePreviousTraceOnlyWhenItHoldsAKilobyteOrMore(int findings, bool kept)
    {
        string root, before;
        // The first lobby is disposed before a second one starts on the same root. That start is
        // when the old trace is either kept or dropped.
        using (var lobby = new Lobby())
        {
            root = lobby.Root;
            lobby.Set("Debug", "TraceFile", true);
            // Twelve fog findings make the trace a kilobyte or more; four do not.
            lobby.Run("room lobby", Bob, $"repeat {findings} {Fog}");
            before = Trace(lobby);
        }
        using var restarted = new Lobby(root);
        // The previous trace is kept under the -prev name only when it was big enough.
        Assert.Equal(kept, File.Exists(Path.Combine(root, "BepInEx", "PeakSentinel-prev.log")));
        if (kept) Assert.Equal(before, Trace(restarted, "PeakSentinel-prev.log"));
        // In both cases the new trace starts without the old findings.
        Assert.DoesNotContain("moved the fog", Trace(restarted));
    }

    [Fact]
    public void TheLogTabResizesSearchesExportsAndClears()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", Bob, "player Carl", EndGame, "rpc Carl Me RPCEndGame", "key F6", "wait 0.3",
            "type \"Keep at most\" 120", "wait 0.3");
        Assert.Contains("Stored findings: 2 / 120", EventSystem.VisibleTexts());
        // The typed capacity is saved to the Manager MaxLogEntries setting. Bind with default 0
        // returns the value already stored.
        Assert.Equal(120, lobby.Config.Bind("Manager", "MaxLogEntries", 0, string.Empty).Value);

        // The search ignores case: "carl" finds Carl's line and hides Bob's.
        lobby.Run("type \"Search nick or text...\" carl", "wait 0.3");
        Assert.Contains("Carl:  blocked: forced the game to end", Lobby.Screen());
        Assert.DoesNotContain("Bob:", Lobby.Screen());

        lobby.Run("click Export", "wait 0.3");
        // The status text holds the saved file's path after "Saved: ".
        string saved = EventSystem.VisibleTexts().Single(text => text.StartsWith("Saved: "));
        byte[] bytes = File.ReadAllBytes(saved.Substring("Saved: ".Length));
        string[] report = Encoding.UTF8.GetString(bytes).Split('\n');
        // The export is written without a UTF-8 byte order mark, whose first byte would be 0xEF.
        Assert.NotEqual(0xEF, bytes[0]);
        Assert.Matches(@"^Peak Sentinel report, \d{4}-\d\d-\d\d \d\d:\d\d:\d\d, room lobby, 2 findings", report[0]);
        // Each entry line holds a time, then kind and category in padded columns, then nick, actor
        // and text.
        Assert.EndsWith("] Blocked    Cheats   Bob (actor 2): blocked: forced the game to end", report[1].TrimEnd());

        // The search is emptied first, then Clear removes the stored findings.
        lobby.Run("type \"Search nick or text...\" \"\"", "click Clear", "wait 0.3");
        Assert.Contains("no findings yet", EventSystem.VisibleTexts());
        // Clear empties only the stored list. Bob's summary still counts his blocked finding.
        Assert.Equal("breaks host-only game events, 1 blocked", SentinelHooks.Findings.ProblemsOf(2));
    }

    [Fact]
    public void TheSameFindingSoonAgainIsCountedAsARepeatUnlessItHasARepairOrIsOutOfTheLast20()
    {
        using var lobby = new Lobby();
        // Bob's two end-games merge into one entry. Carl's is another player's. The two fog
        // findings stay apart because each carries a repair.
        lobby.Run("room lobby", Bob, "player Carl", EndGame, EndGame, "rpc Carl Me RPCEndGame", "repeat 2 " + Fog);
        Assert.Equal(new[] { ("Bob", 2), ("Carl", 1), ("Bob", 1), ("Bob", 1) }, lobby.Findings.Select(f => (f.Name, f.Repeats)));
        // The summary counts every blocked occurrence: Bob's 2 end-games plus 2 fog changes make
        // 4.
        Assert.Equal("breaks host-only game events, 4 blocked", SentinelHooks.Findings.ProblemsOf(2));
        lobby.Run("key F6", "wait 0.3");
        // A merged entry shows ×2 and the time of the last repeat.
        Assert.Matches(@"Bob:  blocked: forced the game to end  ×2 \(last \d\d:\d\d:\d\d\)", Lobby.Screen());

        // Sixteen more fog findings bring the list to 4 + 16 = 20. The first entry is still among
        // the last 20, so the end-game merges into it and reaches 3.
        lobby.Run("repeat 16 " + Fog, EndGame);
        Assert.Equal((20, 3), (lobby.Findings.Count, lobby.Findings[0].Repeats));
        // One more fog makes 21 entries and pushes the first entry out of the last 20. The next
        // end-game then starts a new entry: 22 in all, the first still at 3, the last at 1.
        lobby.Run(Fog, EndGame);
        Assert.Equal((22, 3, 1), (lobby.Findings.Count, lobby.Findings[0].Repeats, lobby.Findings[^1].Repeats));
    }

    [Fact]
    public void ALocalCulpritGetsASelfCheckAndATrustedOneANoticeAndNeitherIsBlocked()
    {
        using var lobby = new Lobby();
        // As a client, Me sends the fog RPC itself. It is only self-checked and still goes out.
        lobby.Run("join lobby Host", Bob, "send OrbFogHandler RPCA_SyncFog 5.0 true");
        Assert.Contains("[Warning:Peak Sentinel] SELF-CHECK Me: moved the fog (your own action, only a warning: nothing was blocked)", lobby.Log);
        Assert.Contains("<color=#FFD060>Me</color> <sprite=\"PeakSentinelIcons\" name=\"shield\"> <color=#5AA9FF>self-check: </color><color=#FFA040>", lobby.Log);
        Assert.Contains("RPC RPCA_SyncFog on view 4 to All: 5, True", lobby.Sent);

        // Bob is trusted straight through the hooks. As a client he is actor 3.
        SentinelHooks.Report.Trust.Trust(PhotonNetwork.PlayerList.Single(player => player.NickName == "Bob"));
        lobby.Run(Fog);
        Assert.Contains("[Info   :Peak Sentinel] notice Bob (actor 3): moved the fog (trusted by you, allowed)", lobby.Log);
        Assert.Contains("[ran] RPCA_SyncFog on view 4 from #03 'Bob'", lobby.Log);
        // Notices about a trusted player never reach the feed.
        Assert.Equal(0, FeedLines(lobby, "Bob"));
        FindingLog.Finding notice = lobby.Findings[^1];
        Assert.Equal((FindingKind.Notice, null), (notice.Kind, notice.Repair));
        // The summary names the problem but adds no blocked count for a trusted notice.
        Assert.Equal("breaks host-only game events", SentinelHooks.Findings.ProblemsOf(3));
    }

    [Fact]
    public void TheFeedShowsTheSameLineOfTheSamePlayerOnlyOnceIn2Seconds()
    {
        using var lobby = new Lobby();
        // Bob's second end-game comes 1.9 s after his first and is held back. Carl's line has the
        // same text but is another player's, so it shows.
        lobby.Run("room lobby", Bob, "player Carl", EndGame, "wait 1.9", EndGame, "rpc Carl Me RPCEndGame");
        Assert.Equal((1, 1), (FeedLines(lobby, "Bob"), FeedLines(lobby, "Carl")));
        // After 2.1 s in all, the same line of Bob's shows again.
        lobby.Run("wait 0.2", EndGame);
        Assert.Equal(2, FeedLines(lobby, "Bob"));
    }

    [Theory]
    [InlineData("10", 50, 50)]
    [InlineData("9000", 5000, 60)]
    [InlineData("lots", 500, 60)]
    public void TheLogCapacityIsClampedTo50Through5000AndDropsTheOldest(string typed, int capacity, int stored)
    {
        using var lobby = new Lobby();
        // One end-game and 59 fog findings give 60 stored entries before a capacity is typed.
        lobby.Run("room lobby", Bob, EndGame, "repeat 59 " + Fog, "key F6", "wait 0.3", $"type \"Keep at most\" {typed}", "wait 0.3");
        // "10" is raised to 50 and the 10 oldest are dropped. "9000" is cut to 5000. "lots" is not
        // a number and gives 500. The last two keep all 60.
        Assert.Contains($"Stored findings: {stored} / {capacity}", EventSystem.VisibleTexts());
        Assert.Equal(capacity, lobby.Config.Bind("Manager", "MaxLogEntries", 0, string.Empty).Value);
        // The oldest finding, the end-game, survives only when nothing was dropped.
        Assert.Equal(stored == 60, lobby.Findings[0].Text.EndsWith("forced the game to end"));
    }
}
