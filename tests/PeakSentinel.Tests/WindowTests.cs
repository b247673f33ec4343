// J1-J4: the manager window, the Items, Cheats and Other pages, the Players page and profile, the pause-menu badge;
// and the rules of the header, the hotkey change kept in the config and the switches bound to the config.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PeakSentinel.Patches;
using PeakSentinel.Ui;
using Photon.Pun;
using Portningsbolaget;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PeakSentinel.Tests;

public class WindowTests
{
    /// <summary>
    /// This is Bob's join command with a fixed user ID. Some tests append further properties to it.
    /// </summary>
    const string Bob = "player Bob UserID=76561198000000002";

    /// <summary>
    /// Runs of spaces are collapsed, and texts are joined with newlines, so multi-line blocks of a
    /// page can be matched as one string.
    /// </summary>
    static string Screen() => string.Join("\n", EventSystem.VisibleTexts().Select(text => Regex.Replace(text, " +", " ")));


    /// <summary>
    /// Bind returns the existing entry, so this reads the stored bool; false is only the default.
    /// </summary>
    static bool Setting(Lobby lobby, string section, string key) => lobby.Config.Bind(section, key, false, string.Empty).Value;

    // The glyphs drawn over the row's portrait, in ordinal order.
    static string Badge(PlayerUI row) => string.Join(" ", EngineLoop.GameObjects
        .Where(gameObject => gameObject.activeInHierarchy && gameObject.transform.GetComponentInParent<PlayerUI>() == row)
        .Select(gameObject => gameObject.GetComponent<TextMeshProUGUI>()?.text).Where(text => !string.IsNullOrEmpty(text)).Order(StringComparer.Ordinal));

    [Fact]
    public void TheHotkeyOpensAndClosesTheWindowWhichTakesTheCursorSwitchesTabsAndDrags()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "key F6", "wait 0.3");
        // The first ten visible texts are the header, the window key button and the tabs, in that
        // order.
        Assert.Equal(new[] { "Peak Sentinel 1.1.6", "Lobby protected: you are the host", "Window key: F6", "Log", "Items", "Cheats", "Other", "Players", "Bans", "Speedrun" },
            EventSystem.VisibleTexts().Take(10));
        GUIManager game = Lobby.Live<GUIManager>();
        // While open, the window shows the cursor and blocks the game's input.
        Assert.True(game.windowShowingCursor && game.windowBlockingInput);

        lobby.Run("click Players", "wait 0.3");
        Assert.Contains("Resync all", Screen());
        // The Players page must replace the Log page's content, not add to it.
        Assert.DoesNotContain("Stored findings", Screen());

        // The panel is found by its 1100 × 900 size; Single requires exactly one such rect.
        RectTransform panel = EngineLoop.GameObjects.Select(gameObject => gameObject.transform as RectTransform)
            .Single(rect => rect != null && rect.sizeDelta.Equals(new Vector2(1100f, 900f)));
        Vector2 before = panel.anchoredPosition;
        Lobby.Live<DragHandle>().OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(30f, -20f) });
        // A drag moves the panel by exactly the pointer delta.
        Assert.Equal(before + new Vector2(30f, -20f), panel.anchoredPosition);

        lobby.Run("key F6", "wait 0.1");
        Assert.Empty(EventSystem.VisibleTexts());
        // Closing hides every text and gives the cursor and input back to the game.
        Assert.False(game.windowShowingCursor || game.windowBlockingInput);
    }

    [Theory]
    [InlineData("", "Not in a lobby")]
    [InlineData("join lobby Host", "Lobby not protected: host Host has no Peak Sentinel")]
    [InlineData("join lobby Host peaksentinel.version=1.1.6", "Lobby protected: host Host runs Peak Sentinel")]
    public void TheHeaderSaysWhetherTheHostProtectsTheLobby(string join, string header)
    {
        // The header is the second visible text. A host with the peaksentinel.version property
        // counts as running the plug-in.
        using var lobby = new Lobby();
        lobby.Run(join, "key F6", "wait 0.3");
        Assert.Equal(header, EventSystem.VisibleTexts()[1]);
    }

    [Fact]
    public void TheWindowKeyButtonTakesTheNextKeyKeepsItInTheConfigAndEscapeCancels()
    {
        using var lobby = new Lobby();
        lobby.Run("room lobby", "key F6", "wait 0.3", "click Window key: F6", "wait 0.1");
        Assert.Contains("Press a key... (Esc cancels)", EventSystem.VisibleTexts());
        lobby.Run("key Escape", "wait 0.1");
        // Escape keeps the old key.
        Assert.Contains("Window key: F6", EventSystem.VisibleTexts());

        lobby.Run("click Window key: F6", "wait 0.1", "key F7", "wait 0.3");
        Assert.Contains("Window key: F7", EventSystem.VisibleTexts());
        // The new key is written to the config file at once as ToggleKey.
        Assert.Contains("ToggleKey = F7", File.ReadAllText(Path.Combine(lobby.Root, "BepInEx", "config", "peaksentinel.cfg")));
        // After the change F6 no longer closes the window; only F7 does.
        lobby.Run("key F6", "wait 0.1");
        Assert.NotEmpty(EventSystem.VisibleTexts());
        lobby.Run("key F7", "wait 0.1");
        Assert.Empty(EventSystem.VisibleTexts());
    }

    [Fact]
    public void TheItemsCheatsAndOtherSwitchesWriteTheConfigThatTheChecksReadAtOnce()
    {
        using var lobby = new Lobby();
        // The dagger setting is read first because the test does not fix its default; the click
        // must flip it.
        bool dagger = Setting(lobby, "Other", "RefuseDaggerSacrifice");
        lobby.Run("room lobby", Bob, "key F6", "wait 0.3", "click Items", "wait 0.3");
        Assert.Contains("If on: cheat item spawns and forged pickups are refused, the item is never created → protects everyone", Screen());
        // Each click turns a switch off or on. The fog RPC from Bob is then sent as a non-host
        // event.
        lobby.Run("click Block cheat item spawns", "click Cheats", "wait 0.3", "click Host-only events sent by a non-host > Block",
            "click Other", "wait 0.3", "click Protect me: no ritual dagger can kill me", "rpc Bob OrbFogHandler RPCA_SyncFog 5.0 true");
        Assert.False(Setting(lobby, "Protection", "BlockCheatSpawns"));
        Assert.False(Setting(lobby, "Cheat detection", "BlockHostOnlyEvents"));
        Assert.Equal(!dagger, Setting(lobby, "Other", "RefuseDaggerSacrifice"));
        // With the host-only block turned off, the RPC runs. This shows the check reads the switch
        // at once.
        Assert.Contains("[ran] RPCA_SyncFog on view 4 from #02 'Bob'", lobby.Log);
    }

    [Fact]
    public void ASwitchFollowsAChangedConfigItsSubSwitchLocksWhileItIsOffAndItsHintFollowsTheHost()
    {
        using var lobby = new Lobby();
        lobby.Run("join lobby Host", "key F6", "wait 0.3", "click Items", "wait 0.3");
        // As a client, the hint says the switch does nothing now and what it does as host.
        Assert.Contains("the item is never created → does nothing now: you are not the host (as host: protects everyone)", Screen());
        // Changing the config outside the window must be reflected in the switch within 0.3 s, so
        // the next click turns it back on.
        lobby.Set("Protection", "BlockCheatSpawns", false);
        lobby.Run("wait 0.3", "click Block cheat item spawns");
        Assert.True(Setting(lobby, "Protection", "BlockCheatSpawns"));

        lobby.Run("click Cheats", "wait 0.3", "click Kills, knock-outs", "wait 0.3");
        Assert.False(Setting(lobby, "Cheat detection", "HarmToOthers"));
        // While "Kills, knock-outs" is off, its "Block" sub-switch refuses clicks with an
        // ArgumentException saying it is locked.
        Assert.Contains("is locked", Assert.Throws<ArgumentException>(() => EventSystem.Click("Block", "Kills, knock-outs")).Message);
    }

    [Fact]
    public void ThePlayersPageListsEveryoneWithWhatWasFoundAndTheProfileTrustsAPlayer()
    {
        using var lobby = new Lobby();
        // Bob's RPCEndGame is blocked, which gives him one blocked finding for the list and the
        // profile.
        lobby.Run("room lobby", Bob + " PlatformFamily=PlayStation peaksentinel.version=1.1.6", "rpc Bob Me RPCEndGame",
            "key F6", "wait 0.3", "click Players", "wait 0.3");
        string page = Screen();
        Assert.Contains("Me (you) [host] #1\nno issues\nping 0 ms\nResync\nalive\n", page);
        // Each row lists the name and number, a summary of findings, the platform, the ping, and
        // the actions for that player.
        Assert.Contains("Bob #2\nbreaks host-only game events, 1 blocked\nPlayStation\nping —\nResync\nMute\nBring to me\nKick\nBan\nalive", page);

        lobby.Run("click Bob #2", "wait 0.3", "slide Voice volume 0.25", "click Trust this player", "wait 0.3");
        page = Screen();
        foreach (string text in new[] { "< Back", "Bob #2", "Voice volume", "50%", "blocked: forced the game to end" })
            Assert.Contains(text, page);
        // Once trusted, the blocked line for Bob is gone from the page, while the profile still
        // lists what was blocked.
        Assert.DoesNotContain("Bob: blocked", page);
        lobby.Run("click < Back", "wait 0.3");
        Assert.Contains("1 blocked · trusted", Screen());
    }

    [Fact]
    public void ThePauseMenuPortraitShowsABangForACheaterAndACrossWhenMuted()
    {
        using var lobby = new Lobby();
        // The PlayerUI row is placed and initialized for Bob, so its badge follows his state.
        lobby.Run("room lobby", Bob, "place PlayerUI 0 0 0", "call PlayerUI Initialize Bob", "wait 0.1");
        PlayerUI row = Lobby.Live<PlayerUI>();
        Assert.Equal(string.Empty, Badge(row));
        lobby.Run("rpc Bob Me RPCEndGame", "wait 0.1");
        Assert.Equal("!", Badge(row));
        SentinelHooks.Mutes.Mute(PhotonNetwork.PlayerList.Single(player => player.NickName == "Bob"), "test");
        lobby.Run("wait 0.1");
        // Muting adds "X" beside the "!" and greys the portrait to 0.4.
        Assert.Equal("! X", Badge(row));
        Assert.Equal(new Color(0.4f, 0.4f, 0.4f, 1f), row.playerAvatar.color);
    }
}
