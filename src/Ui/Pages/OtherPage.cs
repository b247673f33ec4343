/*
 * Builds the page of remaining protections: desync repair, reclaiming the host, kick shielding,
 * refusing pick-ups while awake and refusing dagger sacrifices, followed by the feed of Other
 * findings. The kick-shield toggles form a tree. The everyone-shield row sits at indent 1 under
 * Protect me, and its two options sit at indent 2, each gated through Depend on the rows above it
 * being on. Hint scopes for the shield rows come from ShieldScope, which depends on host state and
 * the as-client toggle.
 */
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine.UI;

namespace PeakSentinel.Ui.Pages;

/// <summary>The protections that do not fit anywhere else.</summary>
public sealed class OtherPage : ITabPage
{
    const string Header = "Other protection";
    /// <summary>
    /// Second-toggle width shared by both pairs on this page.
    /// </summary>
    const float SecondToggleWidth = 300f;
    const string DesyncLabel = "Fix players whose body goes crazy only on my side (desync after joining)";
    const string DesyncHint = "a player flying around and knocking you away is snapped back to where they really are, on your side; also the Resync button in Players (on your own row it resyncs you for everyone)";
    const string ReclaimHostLabel = "Take the host back if another player takes it (when I am host)";
    const string KickThiefLabel = "Kick the thief";
    const string IgnoreKicksLabel = "Protect me: ignore vanilla kicks from other players (no ragdoll, no push)";
    const string AllowHonestLabel = "Off when kicks are on in the run";
    const string ShieldEveryoneLabel = "Protect everyone when I am host: stand up anyone kicked while kicks are off in this run";
    const string ShieldInKickModeLabel = "Protect everyone even when kicks are on in this run (honest kicks too)";
    const string ShieldAsClientLabel = "Protect everyone also when I am a client";
    const string ShieldAsClientWarning = "(other anticheats may see this as suspicious)";
    const string ReclaimHint = "if someone takes the host from you, you take it back at once; Kick the thief: they are kicked";
    const string ProtectMeHint = "kicks from others do not knock or push you; with the right box honest kicks still work";
    const string ShieldEveryoneHint = "anyone kicked while kicks are off in the run is stood back up (the push still lands)";
    const string InKickModeHint = "also stands up players kicked honestly while kicks are on";
    const string AsClientHint = "the protection of everyone also works while you are not the host";
    const string RefuseCarryLabel = "Protect me: nobody can pick me up onto their back unless I am knocked out";
    const string RefuseDaggerLabel = "Protect me: no ritual dagger can kill me";
    const string RefuseDaggerHint = "a sacrifice with a ritual dagger is refused, you stay alive; the others still get the dagger's buff";
    const string RefuseCarryHint = "a pick-up while you are awake is refused and dropped for everyone; carrying you when you are passed out still works";

    readonly FeedSection _feed;

    /// <summary>The remaining toggles and the list inside one page.</summary>
    public OtherPage(PageContext context, UnityEngine.Transform page, OtherSettings other)
    {
        var bind = context.Binder;
        context.Ui.Header(page, Header);
        bind.Bind(page, DesyncLabel, other.FixDesyncedPlayers);
        bind.Hint(page, 0, DesyncHint, _ => HintScope.You);
        // Kick the thief is the pair's second toggle. The hint gives NeedsHost to a client and
        // Everyone to a host.
        bind.BindPair(page, ReclaimHostLabel, other.ReclaimHost, KickThiefLabel, other.KickHostThieves, SecondToggleWidth);
        bind.Hint(page, 0, ReclaimHint, host => host ? HintScope.Everyone : HintScope.NeedsHost);
        // The right-hand toggle, bound to AllowHonestKicks, is the box the hint refers to for
        // letting honest kicks through.
        bind.BindPair(page, IgnoreKicksLabel, other.IgnoreKicks, AllowHonestLabel, other.AllowHonestKicks, SecondToggleWidth);
        bind.Hint(page, 0, ProtectMeHint, _ => HintScope.You);
        var everyone = bind.BindIndented(page, 1, ShieldEveryoneLabel, other.ShieldEveryoneFromKicks);
        // Passed as a lambda, so the current value of IgnoreKicks is read each time the predicate
        // runs.
        bind.Depend(everyone, () => other.IgnoreKicks.Value);
        // ShieldScope gives NeedsHost only to a client whose as-client toggle is off. A host, or a
        // client with that toggle on, gets Everyone.
        bind.Hint(page, 1, ShieldEveryoneHint, host => ShieldScope(host, other));
        var inKickMode = bind.BindIndented(page, 2, ShieldInKickModeLabel, other.ShieldEveryoneInKickMode);
        // Both level-2 rows need Protect me and the everyone shield on; with either one off, they
        // are gated off.
        bind.Depend(inKickMode, () => other.IgnoreKicks.Value && other.ShieldEveryoneFromKicks.Value);
        bind.Hint(page, 2, InKickModeHint, host => ShieldScope(host, other));
        var asClient = bind.BindIndented(page, 2, ShieldAsClientLabel + " " + RichText.Warning(ShieldAsClientWarning), other.ShieldEveryoneFromKicksAsClient);
        bind.Depend(asClient, () => other.IgnoreKicks.Value && other.ShieldEveryoneFromKicks.Value);
        // For a host this option is NotNeeded; for a client it is Everyone.
        bind.Hint(page, 2, AsClientHint, host => host ? HintScope.NotNeeded : HintScope.Everyone);
        bind.Bind(page, RefuseCarryLabel, other.RefuseCarryWhileAwake);
        bind.Hint(page, 0, RefuseCarryHint, _ => HintScope.You);
        bind.Bind(page, RefuseDaggerLabel, other.RefuseDaggerSacrifice);
        bind.Hint(page, 0, RefuseDaggerHint, _ => HintScope.You);
        // The feed comes after all the toggles and shows the Other category only.
        _feed = new FeedSection(context, page, FindingCategory.Other);
    }

    /// <summary>Refreshes the feed; the toggles are live on their own.</summary>
    public void Refresh() => _feed.Refresh();

    /// <summary>Who the protection-of-everyone toggles reach.</summary>
    private HintScope ShieldScope(bool host, OtherSettings other) =>
        !host && !other.ShieldEveryoneFromKicksAsClient.Value ? HintScope.NeedsHost : HintScope.Everyone;
}
