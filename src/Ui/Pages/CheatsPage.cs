/*
 * Builds the page of general cheat-detection settings: a header, a scroll area holding one toggle
 * row per check, and below it the findings feed limited to the Cheats category. Each row is bound
 * through the shared binder, either as a single toggle or as a pair whose second toggle (Block,
 * Kick, Snap back or Mute them) is the action taken on detection. Each row is followed by a hint
 * whose scope callback receives whether this player is host. The toggles write to
 * DetectionSettings themselves, so Refresh only touches the feed.
 */
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui.Pages;

/// <summary>General cheat detection: its toggles and the findings it reported.</summary>
public sealed class CheatsPage : ITabPage
{
    /// <summary>
    /// The same width is given to the second toggle of every pair on this page.
    /// </summary>
    const float SecondToggleWidth = 210f;
    const string Header = "General cheat detection";
    const string BlockLabel = "Block";
    const string KickLabel = "Kick (host)";
    const string SnapBackLabel = "Snap back (host)";
    const string HarmLabel = "Kills, knock-outs, curses, teleports, flings and pushes of other players";
    const string WorldLabel = "Host-only events sent by a non-host (end game, revive, fog, bridges...)";
    const string DangerousLabel = "Bees, tornados, zombies, Scoutmaster and Bing Bong spawned by a non-host";
    const string FlightLabel = "Flying: staying in the air without gravity";
    const string HeuristicWarning = "(heuristic: may be wrong)";
    const string HarmHint = "the attacker is logged; Block: the command does nothing on your side, others are safe only with their own Sentinel";
    const string CheckMyselfLabel = "Check myself too, like any other player (only warnings, nothing of mine is blocked)";
    const string CheckMyselfHint = "every enabled check also runs on your own commands, spawns, flight, stamina, effects, markers and name";
    const string ReviveMeLabel = "Block revives of me with no source (a cheat revives you)";
    const string ReviveMeHint = "off: you are revived and the reviver is only logged";
    const string WorldHint = "the non-host is logged; Block: the event does not happen on your side, others need their own Sentinel";
    const string DangerousHint = "the spawner is logged; Block: not created on your side; as host they are removed for everyone";
    const string FlightHint = "flyers are logged; Snap back: the flyer is teleported back and knocked down for everyone";
    const string StaminaHint = "players whose stamina never goes down are logged";
    const string EffectsHint = "protection or stamina effects with no source are logged";
    const string CheatModsHint = "Cherry, Atlas and PEAK-MX users are logged; Kick: they are kicked from the room";
    const string FlightWarning = "(heuristic: detection and snap back may be wrong)";
    const string CheatModsLabel = "Cherry, Atlas and PEAK-MX markers";
    const string MuteLabel = "Mute them";
    const string FloodLabel = "Network flood: too many commands or spawns per second (lag and crash cheats)";
    const string TakeoverLabel = "Taking control of another player's character";
    const string FloodHint = "the flooder is logged; Mute them: everything they send is ignored on your side for this session, voice included";
    const string TakeoverHint = "the player is logged; Block: the takeover is ignored on your side";
    const string EffectsLabel = "Protection or stamina effect with no source (milk, golden Bing Bong...), cannot be blocked";
    /// <summary>
    /// Height passed to Fixed for the scroll area that holds all the toggle rows; the feed is added
    /// to the page after it.
    /// </summary>
    const float SettingsHeight = 430f;
    const string ForcedLabel = "Forcing another player to jump, crouch, let go, drop items, emote or change statuses";
    const string DestroyLabel = "Destroying objects that belong to another player";
    const string BuildLabel = "Building with someone else's item or build spam (flags...)";
    const string NameLabel = "Name or Steam ID spoofing, renaming mid-game";
    const string ForcedHint = "the player is logged; Block: the forced action does not happen on your side";
    const string DestroyHint = "the player is logged; Block: the object is not destroyed on your side";
    const string BuildHint = "the builder is logged; Block: the build does not appear on your side";
    const string NameHint = "players with a fake name or someone else's Steam ID are logged";
    const string StaminaLabel = "Infinite stamina: sprinting or climbing while stamina does not go down, cannot be blocked";

    /// <summary>
    /// Findings list with its own filter buttons, and the only part that Refresh updates.
    /// </summary>
    readonly FeedSection _feed;

    /// <summary>The toggles and the list inside one page.</summary>
    public CheatsPage(PageContext context, Transform page, DetectionSettings detection)
    {
        context.Ui.Header(page, Header);
        // The scroll view goes on the page and the toggles go into its content, settings, rather
        // than onto the page itself as on the items page.
        var (scroll, settings) = context.Ui.Scroll(page, 4f);
        context.Ui.Fixed(scroll, 0f, SettingsHeight);
        context.Ui.Flexible(scroll);

        var bind = context.Binder;
        // Rows appear in call order. Each Bind or BindPair is followed by the Hint carrying its
        // explanation, at indent 0.
        bind.Bind(settings, CheckMyselfLabel, detection.CheckMyself);
        // Scope callbacks that ignore their argument give the same scope whether or not this
        // player hosts; here that scope is You.
        bind.Hint(settings, 0, CheckMyselfHint, _ => HintScope.You);
        bind.BindPair(settings, HarmLabel, detection.HarmToOthers, BlockLabel, detection.BlockHarmToOthers, SecondToggleWidth);
        bind.Hint(settings, 0, HarmHint, _ => HintScope.You);
        bind.BindPair(settings, ForcedLabel, detection.ForcedActions, BlockLabel, detection.BlockForcedActions, SecondToggleWidth);
        bind.Hint(settings, 0, ForcedHint, _ => HintScope.You);
        bind.BindPair(settings, WorldLabel, detection.HostOnlyEvents, BlockLabel, detection.BlockHostOnlyEvents, SecondToggleWidth);
        bind.Hint(settings, 0, WorldHint, _ => HintScope.You);
        bind.Bind(settings, ReviveMeLabel, detection.BlockRevivesOfMe);
        bind.Hint(settings, 0, ReviveMeHint, _ => HintScope.You);
        bind.BindPair(settings, DangerousLabel, detection.DangerousSpawns, BlockLabel, detection.BlockDangerousSpawns, SecondToggleWidth);
        bind.Hint(settings, 0, DangerousHint, _ => HintScope.You);
        bind.BindPair(settings, DestroyLabel, detection.ObjectDestroy, BlockLabel, detection.BlockObjectDestroy, SecondToggleWidth);
        bind.Hint(settings, 0, DestroyHint, _ => HintScope.You);
        bind.BindPair(settings, TakeoverLabel, detection.CharacterTakeover, BlockLabel, detection.BlockCharacterTakeover, SecondToggleWidth);
        bind.Hint(settings, 0, TakeoverHint, _ => HintScope.You);
        bind.BindPair(settings, BuildLabel, detection.BuildSpam, BlockLabel, detection.BlockBuildSpam, SecondToggleWidth);
        bind.Hint(settings, 0, BuildHint, _ => HintScope.You);
        // Flood pairs with Mute them instead of Block, and its hint is You whatever the host
        // state.
        bind.BindPair(settings, FloodLabel, detection.Flood, MuteLabel, detection.MuteFlooders, SecondToggleWidth);
        bind.Hint(settings, 0, FloodHint, _ => HintScope.You);
        // The flight, stamina, effects and name rows append a rich-text warning to their label,
        // marking the check as heuristic.
        bind.BindPair(settings, FlightLabel + " " + RichText.Warning(FlightWarning),
            detection.Flight, SnapBackLabel, detection.BlockFlight, SecondToggleWidth);
        // The scope is Everyone when this player hosts and LogOnly otherwise, so a client sees
        // LogOnly for the flight row.
        bind.Hint(settings, 0, FlightHint, host => host ? HintScope.Everyone : HintScope.LogOnly);
        // The stamina, effects and name checks are single toggles with no action toggle, and their
        // hints always report LogOnly.
        bind.Bind(settings, StaminaLabel + " " + RichText.Warning(HeuristicWarning), detection.Stamina);
        bind.Hint(settings, 0, StaminaHint, _ => HintScope.LogOnly);
        bind.Bind(settings, EffectsLabel + " " + RichText.Warning(HeuristicWarning), detection.SourcelessEffects);
        bind.Hint(settings, 0, EffectsHint, _ => HintScope.LogOnly);
        bind.Bind(settings, NameLabel + " " + RichText.Warning(HeuristicWarning), detection.NameSpoofing);
        bind.Hint(settings, 0, NameHint, _ => HintScope.LogOnly);
        // The cheat-mod pair uses Kick as its second toggle, and like flight its hint is Everyone
        // only when hosting.
        bind.BindPair(settings, CheatModsLabel, detection.CheatModMarkers, KickLabel, detection.KickCheatModUsers, SecondToggleWidth);
        bind.Hint(settings, 0, CheatModsHint, host => host ? HintScope.Everyone : HintScope.LogOnly);
        // The feed is created last, after the scroll area, and shows only findings in the Cheats
        // category.
        _feed = new FeedSection(context, page, FindingCategory.Cheats);
    }

    /// <summary>Refreshes the feed; the toggles are live on their own.</summary>
    public void Refresh() => _feed.Refresh();
}
