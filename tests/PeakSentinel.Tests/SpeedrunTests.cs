// K1-K8: the speedrun watch (attempts and category, self-checks, integrity, loot luck, the tab, the journal, the
// run report, the overlay), then the rules they rest on (categories, luck maths, pool odds, hash chain, integrity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BepInEx;
using HarmonyLib;
using PeakSentinel.Speedrun;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PeakSentinel.Tests;

public class SpeedrunTests
{
    /// <summary>
    /// Every speedrun self-check about the local player "Me" is logged with this prefix.
    /// </summary>
    const string SelfCheck = "SELF-CHECK Me: speedrun check: ";

    [Fact]
    public void EachNewRunManagerStartsAnAttemptAndACategorySwitchIsRaisedOnce()
    {
        using var lobby = new Lobby();
        // With RecordRun on, the first attempt's START is journaled about a second after entering
        // the room, hence the 1.1 s waits.
        lobby.Set("Speedrun", "RecordRun", true);
        lobby.Run("room lobby", "wait 1.1");
        lobby.Set("Speedrun", "Category", RunCategory.Glitched);
        // Placing a new RunManager starts attempt 2, which takes the category that was set during
        // attempt 1.
        lobby.Run("wait 3", "place RunManager 0 0 0", "wait 1.1");

        // Journal lines are tab-separated. Field 1 is the kind (START, CHEST, ALERT), field 2 the
        // text and the last field the chained hash.
        string[] starts = Journal(lobby).Where(line => line.Split('\t')[1] == "START").ToArray();
        Assert.Equal(2, starts.Length);
        Assert.Contains("\tattempt 1: category NMG, ", starts[0]);
        Assert.Contains("\tattempt 2: category Glitched, ", starts[1]);
        // Single proves the switch is raised once, even though attempt 1 keeps running for more
        // than 3 s after it and a second attempt follows.
        Assert.Single(lobby.Findings, finding => finding.Text.Contains("speedrun check: category changed from NMG to Glitched during the attempt"));
        Assert.Contains(SelfCheck + "category changed from NMG to Glitched during the attempt", lobby.Log);
    }

    [Fact]
    public void MySpeedrunSelfCheckFindsMeHoveringWhileTheCheatCheckOnMyselfIsOff()
    {
        using var lobby = new Lobby();
        // Only the speedrun switch for checking myself is on, so the flying alert below can come
        // only from the speedrun side.
        lobby.Set("Cheat detection", "CheckMyself", false);
        lobby.Set("Speedrun", "CheckMyself", true);
        // The 15 s wait comes before the move; the player then hovers 20 m up for 5 s.
        lobby.Run("room lobby", "wait 15", "move Me 0 20 0", "wait 5");

        Assert.Contains("SELF-CHECK Me: is flying: ", lobby.Log);
    }

    [Theory]
    [InlineData(RunCategory.NoMajorGlitches, "NMG", true)]
    [InlineData(RunCategory.Glitched, "Glitched", false)]
    [InlineData(RunCategory.Any, "Any%", false)]
    public void OnlyNoMajorGlitchesChecksMyFlightAndFallDamage(RunCategory category, string label, bool checks)
    {
        using var lobby = new Lobby();
        lobby.Set("Cheat detection", "CheckMyself", false);
        lobby.Set("Speedrun", "CheckMyself", true);
        lobby.Set("Speedrun", "RecordRun", true);
        lobby.Set("Speedrun", "Category", category);
        lobby.Run("room lobby", "wait 15");
        // fallFactor is set on the character's movement before the fall; the expected alert names
        // the 40 % injury the game should add.
        GameLevel.Find("Me").refs.movement.fallFactor = 0.4f;
        // Falling at 20 m/s for 5 s and then landing gives both alert values: 20 m/s from the
        // velocity state, 5.0 s from the wait.
        lobby.Run("state Me isGrounded false", "state Me avarageLastFrameVelocity (0,-20,0)", "move Me 0 20 0", "wait 5",
            "move Me 1 1 0", "state Me isGrounded true", "wait 1");

        // The first journal line shows the label each preset is recorded under: NMG, Glitched or
        // Any%.
        Assert.Contains($"\tattempt 1: category {label}, ", Journal(lobby)[0]);
        Assert.Equal(checks, lobby.Log.Contains("SELF-CHECK Me: is flying: "));
        Assert.Equal(checks, lobby.Log.Contains(SelfCheck + "landed at 20 m/s after 5.0 s of falling without fall damage (the game should add about 40 % injury)"));
    }

    [Fact]
    public void ALandingThatHurtsOrABounceIsNoFallDamageAlert()
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "CheckMyself", true);
        lobby.Run("room lobby");
        Character me = GameLevel.Find("Me");
        me.refs.movement.fallFactor = 0.4f;
        lobby.Run("state Me avarageLastFrameVelocity (0,-20,0)", "state Me isGrounded false", "wait 2", "state Me isGrounded true", "wait 0.1");
        // Injury rising 0.1 s after the first landing makes that landing one that hurt, so it
        // raises no alert.
        me.refs.afflictions.currentStatuses[(int)CharacterAfflictions.STATUSTYPE.Injury] = 0.2f;
        lobby.Run("wait 1", "state Me isGrounded false", "wait 2", "state Me isGrounded true");
        // The bounce time is stamped right after the second landing, which excuses it.
        me.data.lastBouncedTime = Time.time;
        lobby.Run("wait 1");
        // Neither landing so far may produce an alert.
        Assert.DoesNotContain("landed at", lobby.Log);

        // The third landing leaves injury at the 0.2 it already had and has no bounce, so it
        // alerts. An existing injury level does not excuse a later landing.
        lobby.Run("state Me isGrounded false", "wait 2", "state Me isGrounded true", "wait 1");
        Assert.Contains(SelfCheck + "landed at 20 m/s after 2.0 s of falling", lobby.Log);
    }

    [Fact]
    public void ALootTableChangedWhilePlayingIsAnIntegrityAlert()
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "CheckIntegrity", true);
        // The first second in the room lets the check take its view of the loot tables before
        // anything is changed.
        lobby.Run("room lobby", "wait 1");
        Assert.DoesNotContain("loot tables changed", lobby.Log);

        // One weight in one pool is changed in place. Within 5 s the self-check must report it.
        LootData.AllSpawnWeightData[SpawnPool.LuggageBeach][7] = 50;
        lobby.Run("wait 5");
        Assert.Contains(SelfCheck + "loot tables changed while the game was running", lobby.Log);
    }

    [Fact]
    public void ChestsAndMapItemsAreRecordedWithTheirOdds()
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "TrackLuck", true);
        // StartRun begins a run. One opened luggage and one berry bush are then counted, the bush
        // under map items.
        lobby.Run("room lobby", "call RunManager StartRun", "call Luggage OpenLuggageRPC", "call BerryBush SpawnItems");

        lobby.OpenTab("Speedrun");
        string page = Lobby.Screen();
        Assert.Contains("1 chests, 3 items", page);
        // One chest gives three "Luggage: " lines, one per item it produced.
        Assert.Equal(3, page.Split('\n').Count(line => line.Trim().StartsWith("Luggage: ")));
        Assert.Contains("Map items this run (berries and spawned items): 1 in ", page);
        Assert.Contains(" over 2 items", page);
    }

    [Fact]
    public void TheTabSwitchesLuckOnChoosesTheCategoryAndResetsTheRun()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby");
        lobby.OpenTab("Speedrun");
        // No config is set beforehand, so the chest count can only appear because "Loot luck"
        // switched TrackLuck on.
        lobby.Run("click Loot luck", "click Glitched", "call Luggage OpenLuggageRPC", "wait 0.3");
        Assert.Contains("1 chests, 3 items", Lobby.Screen());

        // Reset run clears the counts and chests but must keep the luck and category choices made
        // on the tab.
        lobby.Run("click Reset run", "wait 0.3");
        string page = Lobby.Screen();
        Assert.Contains("0 chests, 0 items", page);
        Assert.Contains("No chests opened in this run yet.", page);
        Assert.Contains("Glitched: flight and speed checks on yourself are off", page);
        // Bind returns the entry already bound, so the default passed here is ignored and the
        // value is what the tab wrote.
        Assert.True(lobby.Config.Bind("Speedrun", "TrackLuck", false, string.Empty).Value);
        Assert.Equal(RunCategory.Glitched, lobby.Config.Bind("Speedrun", "Category", RunCategory.NoMajorGlitches, string.Empty).Value);
    }

    [Fact]
    public void TheJournalRecordsTheAttemptItsChestsAndItsAlerts()
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "RecordRun", true);
        lobby.Set("Speedrun", "TrackLuck", true);
        lobby.Run("room lobby", "wait 1.1", "call Luggage OpenLuggageRPC", "wait 1.1");
        lobby.Set("Speedrun", "Category", RunCategory.Any);
        lobby.Run("wait 0.1");

        string[] kinds = Journal(lobby).Select(line => line.Split('\t')[1]).ToArray();
        // One luggage journals three CHEST lines, one per item. The category change after it adds
        // one ALERT.
        Assert.Equal(new[] { "START", "CHEST", "CHEST", "CHEST", "ALERT" }, kinds);
        // The alert line without its tab and 16-digit hash.
        Assert.EndsWith("\tALERT\tcategory changed from NMG to Any% during the attempt", Journal(lobby)[4][..^17]);

        // A new run's chests opened before my character is there are journaled once, under its attempt.
        Character me = Character.localCharacter;
        // With no local character, the new run's START and its two chests cannot be journaled yet.
        // They must be written once the character returns.
        Character.localCharacter = null;
        lobby.Run("place RunManager 0 0 0", "call RunManager StartRun", "repeat 2 call Luggage OpenLuggageRPC", "wait 1.1");
        Character.localCharacter = me;
        lobby.Run("wait 1.1");
        // The second attempt ends with one START and six CHEST lines (two luggages, three items
        // each), with no line written twice.
        Assert.Equal(new[] { "START", "CHEST", "CHEST", "CHEST", "ALERT", "START", "CHEST", "CHEST", "CHEST", "CHEST", "CHEST", "CHEST" }, Journal(lobby).Select(line => line.Split('\t')[1]));
    }

    [Fact]
    public void TheJournalChainContinuesAcrossARestartAndShowsAnEditedOrRemovedLine()
    {
        string root;
        using (var lobby = new Lobby())
        {
            // The root folder is kept so the restarted Lobby reads the same config and the same
            // journal.
            root = lobby.Root;
            lobby.Set("Speedrun", "RecordRun", true);
            lobby.Set("Speedrun", "TrackLuck", true);
            lobby.Run("room lobby", "wait 1.1", "call Luggage OpenLuggageRPC", "wait 1.1");
        }
        string[] lines;
        using (var restarted = new Lobby(root))
        {
            // Entering the room again starts attempt 2 in the same journal.
            restarted.Run("room lobby", "wait 1.1");
            lines = Journal(restarted);
        }

        // Five lines: START, three CHEST lines, and the second START.
        Assert.Equal(5, lines.Length);
        Assert.Contains("\tSTART\tattempt 2: ", lines[4]);
        // The chain verifies across both sessions, so the restart continued from the last stored
        // hash.
        Assert.Equal(-1, FirstBrokenLine(lines));
        string[] edited = (string[])lines.Clone();
        edited[2] = edited[2].Replace("(", "(9");
        Assert.Equal(2, FirstBrokenLine(edited));
        Assert.Equal(1, FirstBrokenLine(lines.Where((line, index) => index != 1).ToArray()));
    }

    [Fact]
    public void TheRunReportNamesTheCategoryAttemptRunIdAlertsAndMyFindings()
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "RecordRun", true);
        lobby.Run("room lobby", "wait 1.1");
        lobby.Set("Speedrun", "Category", RunCategory.Glitched);
        lobby.Run("wait 1.1");
        lobby.OpenTab("Speedrun");
        lobby.Run("click Export run report", "wait 0.3");

        string runId = RunId(lobby);
        // The report file's name ends in the run ID. Single requires exactly one such file.
        string path = Directory.GetFiles(Path.Combine(lobby.Root, "BepInEx"), "PeakSentinel-run-*-" + runId + ".txt").Single();
        Assert.Contains("Saved " + path, Lobby.Screen());
        string report = File.ReadAllText(path);
        Assert.Contains("Category preset: Glitched. ", report);
        Assert.Contains($"Attempt 1 of the day, run ID {runId}, journal ", report);
        // Carriage returns are removed so the heading and the next line match whatever line ending
        // the report uses.
        Assert.Contains("== Alerts in this attempt ==\n  category changed from NMG to Glitched during the attempt", report.Replace("\r", ""));
        Assert.Contains("] self-check: speedrun check: category changed from NMG to Glitched during the attempt", report);
    }

    [Fact]
    public void AReportThatCannotBeWrittenIsSaidOnThePage()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby");
        lobby.OpenTab("Speedrun");
        // The BepInEx root is pointed at a folder that does not exist, so writing the report
        // fails. The page must say so.
        Paths.BepInExRootPath = Path.Combine(lobby.Root, "missing");
        lobby.Run("click Export run report", "wait 0.3");
        Assert.Contains("Could not save the report: ", Lobby.Screen());
    }

    [Fact]
    public void TheOverlayShowsLuckVersionCategoryAttemptAndRunId()
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "RecordRun", true);
        lobby.Set("Speedrun", "TrackLuck", true);
        lobby.Set("Speedrun", "ShowOverlay", true);
        lobby.Run("room lobby", "wait 1.1", "call Luggage OpenLuggageRPC", "wait 0.6");

        List<string> shown = EventSystem.VisibleTexts();
        // The luck line shows both the run's odds and the day's odds.
        Assert.Contains(shown, text => text.StartsWith("1 in ") && text.Contains("   today 1 in "));
        Assert.Contains(shown, text => text.EndsWith("Sentinel 1.1.6 · NMG · attempt 1 · run " + RunId(lobby)));

        lobby.Set("Speedrun", "ShowOverlay", false);
        // Turning ShowOverlay off must hide the overlay within 0.6 s.
        lobby.Run("wait 0.6");
        Assert.DoesNotContain(EventSystem.VisibleTexts(), text => text.Contains("Sentinel 1.1.6 · "));
    }

    // ---- Rules ---------------------------------------------------------------------------------------------------

    [Fact]
    public void LuckIsTheExactChanceOfAtLeastThatManyCorrectedForTheItemsLookedAt()
    {
        var half = new Dictionary<ushort, double> { [1] = 0.5, [2] = 0.5 };
        var rare = new Dictionary<ushort, double> { [1] = 0.9, [3] = 0.1 };
        var math = new LuckMath();

        // Item 1 drawn twice from a 50/50 pool: at least two hits is 0.5 × 0.5 = 0.25, and the
        // expected count is 2 × 0.5 = 1.
        LuckReport twice = math.Evaluate(new[] { new LootDraw("a", 1, half), new LootDraw("a", 1, half) });
        Assert.Equal(0.25, twice.Chance, 9);
        Assert.Equal(1.0, twice.Items.Single().Expected, 9);

        // Items 1 and 2 each come once in two draws, so each has 1 − 0.5² = 0.75. The overall
        // chance, corrected for the two items looked at, is 2 × 0.75 capped at 1.
        LuckReport both = math.Evaluate(new[] { new LootDraw("a", 1, half), new LootDraw("a", 2, half) });
        Assert.Equal(0.75, both.Items[0].Chance, 9);
        Assert.Equal(1.0, both.Chance, 9);

        // Item 3 twice from the rare pool is 0.1² = 0.01, with 0.2 expected. Item 1 once in three
        // draws is 1 − 0.1 × 0.1 × 0.5. Items are listed rarest first, and the overall chance is 2
        // × 0.01 = 0.02.
        LuckReport lucky = math.Evaluate(new[] { new LootDraw("a", 3, rare), new LootDraw("a", 3, rare), new LootDraw("a", 1, half) });
        Assert.Equal(new ushort[] { 3, 1 }, lucky.Items.Select(item => item.Item));
        Assert.Equal(0.01, lucky.Items[0].Chance, 9);
        Assert.Equal(0.2, lucky.Items[0].Expected, 9);
        Assert.Equal(1 - 0.1 * 0.1 * 0.5, lucky.Items[1].Chance, 9);
        Assert.Equal(0.02, lucky.Chance, 9);
    }

    // Unspawnable: the game never draws an item that may not spawn, so its weight is not in the odds. Single pool: with
    // run setting 20010 the game draws from one fixed pool, whatever pool was asked for. Two without repeats: a drawn
    // item's weight leaves the pool (the second roll is certain), and the emptied pool starts over for the third.
    [Theory]
    [InlineData("unspawnable", 1, @"^Luggage: Airplane Food \(100\.0 %\)$")]
    [InlineData("single pool", 1, @"^Luggage: RescueHook \(100\.0 %\)$")]
    [InlineData("two without repeats", 3, @"^Luggage: (Airplane Food \(25\.0 %\)|Energy Drink \(75\.0 %\));Luggage: (Airplane Food|Energy Drink) \(100\.0 %\);Luggage: (Airplane Food \(25\.0 %\)|Energy Drink \(75\.0 %\))$")]
    public void AChestRollIsRecordedWithTheOddsOfThePoolItWasDrawnFrom(string pool, int items, string rolls)
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "TrackLuck", true);
        lobby.Set("Speedrun", "RecordRun", true);
        lobby.Run("room lobby", "wait 0.1");
        // The first Luggage among the engine's objects is the one the call command opens. Its
        // spawnCount sets how many items it rolls.
        Luggage luggage = EngineLoop.GameObjects.Select(gameObject => gameObject.GetComponent<Luggage>()).First(found => found != null);
        luggage.spawnCount = items;
        // Items 1 and 3 are weighted 1 to 3, giving 25 % and 75 %. The unspawnable row uses item
        // 11 in place of 3, which leaves item 1 alone at 100 %.
        LootData.AllSpawnWeightData[SpawnPool.LuggageBeach] = pool == "unspawnable"
            ? new Dictionary<ushort, int> { [1] = 1, [11] = 3 }
            : new Dictionary<ushort, int> { [1] = 1, [3] = 3 };
        if (pool == "single pool") RunSettings.SetValue((RunSettings.SETTINGTYPE)20010, 1);
        lobby.Run("call Luggage OpenLuggageRPC", "wait 1");

        IEnumerable<string> chests = Journal(lobby).Where(line => line.Split('\t')[1] == "CHEST").Select(line => line.Split('\t')[2]);
        // The CHEST texts are joined with ';' so one regex checks the rolls in order.
        Assert.Matches(rolls, string.Join(";", chests));
    }

    [Fact]
    public void OnlyAnotherModsPatchOnARandomnessTypeIsAnIntegrityAlert()
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "CheckIntegrity", true);
        // The patches come from a different Harmony ID, so they count as another mod's. Each adds
        // a no-op postfix.
        var other = new Harmony("othermod");
        var postfix = new HarmonyMethod(typeof(SpeedrunTests), nameof(Untouched));
        try
        {
            other.Patch(AccessTools.Method(typeof(LootData), nameof(LootData.GetRandomItem)), postfix: postfix);
            other.Patch(AccessTools.Method(typeof(RunManager), nameof(RunManager.StartRun)), postfix: postfix);
            lobby.Run("room lobby", "wait 1");
        }
        finally
        {
            // The patches are removed in finally even if the run throws, so they cannot reach the
            // tests that follow.
            other.UnpatchSelf();
        }

        Assert.Contains(SelfCheck + "another mod patches randomness: LootData.GetRandomItem — othermod", lobby.Log);
        // RunManager.StartRun is patched too but must not be reported, and the plug-in's own
        // patches (ID peaksentinel) never are.
        Assert.DoesNotContain("another mod patches randomness: RunManager", lobby.Log);
        Assert.DoesNotContain("— peaksentinel", lobby.Log);
    }

    [Theory]
    [InlineData("scale", "time scale is 2.00 while the game sets 1.00 (slow motion or fast forward)")]
    [InlineData("step", "physics step changed from 0.0200 s to 0.0100 s")]
    [InlineData("jump", "movement constants changed while playing (gravity, run, jump or air control)")]
    [InlineData("pause", null)]
    public void TheGameSpeedAndMovementChecksNameWhatChanged(string change, string alert)
    {
        using var lobby = new Lobby();
        lobby.Set("Speedrun", "CheckIntegrity", true);
        // The first second gives the checks their baseline for time scale, physics step and
        // movement constants.
        lobby.Run("room lobby", "wait 1");
        if (change == "scale") Time.timeScale = 2f;
        if (change == "step") Time.fixedDeltaTime = 0.01f;
        if (change == "jump") GameLevel.Find("Me").refs.movement.jumpImpulse = 1600f;
        // A time scale of 0 is a pause and must raise nothing.
        if (change == "pause") Time.timeScale = 0f;
        lobby.Run("wait 1.1");

        // The test runner's own assemblies count as code from outside the game here, and the game clock check needs
        // 5 s of wall time, which only a very slow machine spends in this test: neither is what this test is about.
        string[] raised = lobby.Findings.Select(finding => finding.Text)
            .Where(text => !text.Contains("code loaded from outside") && !text.Contains("game clock runs at")).ToArray();
        // A null alert means no finding at all may remain after the two exclusions.
        if (alert == null) Assert.Empty(raised);
        else Assert.Contains(raised, text => text.Contains("speedrun check: " + alert));
    }

    // ---- Helpers -------------------------------------------------------------------------------------------------

    // Another mod's postfix that changes nothing.
    static void Untouched()
    {
    }

    // The day's run journal, one entry a line.
    static string[] Journal(Lobby lobby) =>
        File.ReadAllLines(Directory.GetFiles(Path.Combine(lobby.Root, "BepInEx"), "PeakSentinel-speedrun-*.log").Single())
            .Where(line => line.Length > 0).ToArray();

    // The run ID as the journal's rule has it: the first 8 digits of the last START line's hash, upper-cased.
    static string RunId(Lobby lobby) =>
        Journal(lobby).Last(line => line.Split('\t')[1] == "START").Split('\t').Last()[..8].ToUpperInvariant();

    // Checks the journal as the run report tells a moderator to: each hash is the first 16 hex digits of
    // SHA-256(previous hash + the line without its hash), starting at GENESIS; the first line that fails, or -1.
    static int FirstBrokenLine(string[] lines)
    {
        // The first line is chained from the fixed text GENESIS.
        string previous = "GENESIS";
        for (int index = 0; index < lines.Length; index++)
        {
            // The hash is everything after the last tab. The hashed text stops before that tab.
            int cut = lines[index].LastIndexOf('\t');
            // The recomputed hash is carried forward, not the stored one. The hex is lower-case,
            // and 16 digits are 8 of SHA-256's 32 bytes.
            previous = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(previous + lines[index][..cut])))[..16];
            // The first mismatch is returned. Lines after a break are not checked.
            if (previous != lines[index][(cut + 1)..]) return index;
        }
        return -1;
    }


}
