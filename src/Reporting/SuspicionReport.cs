using System.Collections.Generic;
using BepInEx.Logging;
using Photon.Pun;

namespace PeakSentinel.Reporting;
using Photon.Realtime;

/// <summary>
/// One place for everything the mod reports about a player: the log, the debug trace,
/// the finding list and the chat feed.
///
/// The levels differ in what they say: "suspicious" rests on a heuristic and may be wrong,
/// "cheat" is something no unmodified client could have produced, and blocked, recovered and kicked
/// say that the mod stepped in. Each gets its own colour in the feed.
/// </summary>
public sealed class SuspicionReport
{
    /// <summary>
    /// Same line, same culprit, closer together than this is shown only once.
    /// </summary>
    private const float RepeatSeconds = 2f;

    /// <summary>
    /// Placeholder 0 is the colour, 1 the name, 2 the action and 3 the formatted lead, which sits
    /// between the name and the coloured action.
    /// </summary>
    private const string FeedFormat = "<color=#5AA9FF>[Sentinel]</color> <color=#FFD060>{1}</color> {3}<color={0}>{2}</color>";
    private const string LeadFormat = "<sprite=\"PeakSentinelIcons\" name=\"shield\"> <color=#5AA9FF>{0}</color>";
    private const string CheatColor = "#FF6060";
    private const string SuspectColor = "#FFA040";

    /// <summary>
    /// For what is allowed and done on purpose, such as fixes and the local player's own actions.
    /// </summary>
    private const string GoodColor = "#70DC70";

    private const string CheatLevel = "CHEAT";
    private const string SuspectLevel = "SUSPICIOUS";

    private const string BlockedLevel = "BLOCKED";
    private const string NoticeLevel = "notice";

    private const string BlockedPrefix = "blocked: ";
    private const string LocalBlockPrefix = "blocked in your game only (you are not the host): ";
    private const string RecoveredLevel = "RECOVERED";
    private const string RecoveredPrefix = "recovered: ";
    private const string KickedLevel = "KICKED";
    private const string KickedPrefix = "kicked: ";
    private const string FixLevel = "FIX";
    private const string FixPrefix = "fix: ";
    private const string ActionLevel = "ACTION";
    private const string ActionPrefix = "by you: ";

    /// <summary>
    /// A check fired on the local player's own action. It is reported as a warning to the local
    /// player only, and nothing is blocked.
    /// </summary>
    private const string SelfCheckLevel = "SELF-CHECK";
    private const string SelfCheckPrefix = "self-check: ";
    private const string SelfCheckNote = " (your own action, only a warning: nothing was blocked)";
    private const string TrustedNote = " (trusted by you, allowed)";
    private const string UnsureNote = " (heuristic, may be wrong)";

    private readonly ManualLogSource _log;
    private readonly DebugTrace _trace;
    private readonly FindingLog _findings;
    private readonly TrustList _trust;
    private readonly Dictionary<string, float> _lastShown = new Dictionary<string, float>();

    public SuspicionReport(ManualLogSource log, DebugTrace trace, FindingLog findings, TrustList trust)
    {
        _log = log;
        _trace = trace;
        _findings = findings;
        _trust = trust;
    }

    public TrustList Trust => _trust;

    /// <summary>
    /// A cheat, or a blocked action when <paramref name="blocked"/> is set, optionally with a repair.
    /// </summary>
    public void Flag(Player culprit, FindingCategory category, string action, bool blocked = false, Repair repair = null) =>
        Report(culprit, category, action, blocked ? FindingKind.Blocked : FindingKind.Cheat, repair, blocked ? BlockPrefix() : string.Empty);

    /// <summary>
    /// A heuristic finding, marked as possibly wrong.
    /// </summary>
    public void Suspect(Player culprit, FindingCategory category, string action, bool blocked = false) =>
        Report(culprit, category, action + UnsureNote, blocked ? FindingKind.Blocked : FindingKind.Suspicious, null, blocked ? BlockPrefix() : string.Empty);

    /// <summary>
    /// Tags the player and reports a blocked action.
    ///
    /// Returns whether the player is spared, that is local or trusted.
    /// </summary>
    public bool Block(Player culprit, FindingCategory category, string tag, string action)
    {
        // Tag skips only the local player, so a trusted player still gets the tag and shows as a
        // suspect, even though the report below becomes a notice.
        Tag(culprit, tag);
        // Always the plain blocked prefix, unlike Flag, which chooses a host-only or local
        // wording.
        Report(culprit, category, action, FindingKind.Blocked, null, BlockedPrefix);
        // Report has already turned a local or trusted culprit into a self-check or a notice; the
        // result tells the caller it may let the action through.
        return Spares(culprit);
    }

    /// <summary>
    /// Tags the player and reports that what they did was undone.
    ///
    /// Returns whether the player is spared, with the same meaning as <see cref="Block"/>'s result.
    /// </summary>
    public bool Recover(Player culprit, FindingCategory category, string tag, string action)
    {
        Tag(culprit, tag);
        return Recover(culprit, category, action);
    }

    /// <summary>
    /// Reports that what the player did was undone, without a tag.
    /// </summary>
    public bool Recover(Player culprit, FindingCategory category, string action, bool unsure = false)
    {
        // Recovered findings always get the cheat colour in the feed, even when marked unsure.
        Report(culprit, category, unsure ? action + UnsureNote : action, FindingKind.Recovered, null, RecoveredPrefix);
        return Spares(culprit);
    }

    /// <summary>
    /// Tags the player and reports that they were kicked.
    /// </summary>
    public void Kick(Player culprit, FindingCategory category, string tag, string action)
    {
        Tag(culprit, tag);
        Report(culprit, category, action, FindingKind.Kicked, null, KickedPrefix);
    }

    /// <summary>
    /// Tags the player and flags what they did.
    ///
    /// Returns true when nothing was to be blocked or the player is spared.
    /// </summary>
    public bool Refuse(Player culprit, FindingCategory category, string tag, string action, bool block, Repair repair = null)
    {
        Tag(culprit, tag);
        Flag(culprit, category, action, block, repair);
        // With block off this always returns true, so the caller goes ahead after only flagging.
        return !block || Spares(culprit);
    }

    /// <summary>
    /// Applies a finding's repair once and records the fix as a finding of its own.
    ///
    /// The original finding and the player's record stay as they are; the finding is only marked fixed.
    /// </summary>
    public void Fix(FindingLog.Finding finding)
    {
        // Pressing the fix button twice applies the repair only once.
        if (finding.Repair == null || finding.Fixed) return;

        // Runs before MarkFixed. If Apply throws, the finding stays unfixed and no fix is
        // recorded.
        finding.Repair.Apply();
        _findings.MarkFixed(finding);
        var body = FixPrefix + finding.Repair.Action;
        _log.LogInfo($"FIX {body} (after: {finding.Name} {finding.Text})");
        _trace.Finding(FixLevel, PhotonNetwork.LocalPlayer, body);
        // Recorded against the local player as a Fix kind, so no player's counts change.
        _findings.Add(
            PlayerNames.Actor(PhotonNetwork.LocalPlayer),
            PlayerNames.Name(PhotonNetwork.LocalPlayer),
            body,
            FindingKind.Fix,
            finding.Category);
        Show(PlayerNames.Name(PhotonNetwork.LocalPlayer), body, ColorOf(FeedTone.Good));
    }

    /// <summary>
    /// Everything the local player does by hand, with the same log, trace, findings and feed
    /// as the findings, in the good colour.
    /// </summary>
    public void LogAction(Player target, string action) => LogAction(PlayerNames.Actor(target), PlayerNames.Name(target), action);

    /// <summary>
    /// Actor 0 is also what PlayerNames.Actor gives for a null player, so these actions share that
    /// record.
    /// </summary>
    public void LogAction(string name, string action) => LogAction(0, name, action);

    private void LogAction(int actor, string name, string action)
    {
        _log.LogInfo($"{ActionLevel} {name}: {action}");
        _trace.Finding(ActionLevel, PhotonNetwork.LocalPlayer, $"{name}: {action}");
        // The Fix kind keeps hand actions out of every player's counts.
        _findings.Add(actor, name, ActionPrefix + action, FindingKind.Fix, FindingCategory.Other);
        Show(name, action, ColorOf(FeedTone.Good), ActionPrefix);
    }

    /// <summary>
    /// Something about a player that is recorded in the log, the trace and the findings,
    /// but not shown in the feed.
    /// </summary>
    public void Notice(Player culprit, FindingCategory category, string action)
    {
        // Logged as info rather than a warning. The Notice kind adds to no count, but the entry
        // still shows in the list.
        _log.LogInfo($"{NoticeLevel} {PlayerNames.Name(culprit)} (actor {PlayerNames.Actor(culprit)}): {action}");
        _trace.Finding(NoticeLevel, culprit, action);
        _findings.Add(PlayerNames.Actor(culprit), PlayerNames.Name(culprit), action, FindingKind.Notice, category);
    }

    /// <summary>
    /// A notice that is also shown in the feed, in the given tone.
    /// </summary>
    public void Announce(Player subject, FindingCategory category, string action, FeedTone tone)
    {
        Notice(subject, category, action);
        Show(PlayerNames.Name(subject), action, ColorOf(tone));
    }

    /// <summary>
    /// Whether the player is spared for being the local one or on the trust list.
    /// </summary>
    public bool Spares(Player player) => player != null && (player.IsLocal || _trust.Trusts(player));

    /// <summary>
    /// Adds a tag to the player's record without reporting anything.
    /// The local player is never tagged.
    /// </summary>
    public void Tag(Player culprit, string tag)
    {
        // A null culprit is still tagged, under actor 0.
        if (culprit != null && culprit.IsLocal) return;
        _findings.Tag(PlayerNames.Actor(culprit), tag);
    }

    private void Report(Player culprit, FindingCategory category, string action, FindingKind kind, Repair repair, string lead)
    {
        // This must come before Spares, which is also true for the local player. Otherwise your
        // own actions would read as a trusted notice instead of a self-check.
        if (culprit != null && culprit.IsLocal)
        {
            WarnSelf(category, action);
            return;
        }

        // A trusted culprit gets only a notice: no feed line, no count, and no repair.
        if (Spares(culprit))
        {
            Notice(culprit, category, action + TrustedNote);
            return;
        }

        var name = PlayerNames.Name(culprit);
        var level = LevelOf(kind);

        _log.LogWarning($"{level} {name} (actor {PlayerNames.Actor(culprit)}): {action}");
        _trace.Finding(level, culprit, action);
        // The lead is stored in the finding text. The feed shows it as a separate marked block
        // instead.
        _findings.Add(PlayerNames.Actor(culprit), name, lead + action, kind, category, repair);
        // Every kind other than Suspicious, including Blocked reached through Suspect, gets the
        // cheat colour.
        Show(name, action, ColorOf(kind == FindingKind.Suspicious ? FeedTone.Suspect : FeedTone.Cheat), lead);
    }

    private void WarnSelf(FindingCategory category, string action)
    {
        var name = PlayerNames.Name(PhotonNetwork.LocalPlayer);
        var body = action + SelfCheckNote;
        _log.LogWarning($"{SelfCheckLevel} {name}: {body}");
        _trace.Finding(SelfCheckLevel, PhotonNetwork.LocalPlayer, body);
        // Stored as Suspicious under the local actor, so the local player's own record can show as
        // a suspect.
        _findings.Add(
            PlayerNames.Actor(PhotonNetwork.LocalPlayer),
            name,
            SelfCheckPrefix + body,
            FindingKind.Suspicious,
            category);
        Show(name, body, ColorOf(FeedTone.Suspect), SelfCheckPrefix);
    }

    private string BlockPrefix()
    {
        // As a client, a block only stops the action in our own game; others still receive it.
        return PhotonNetwork.IsMasterClient ? BlockedPrefix : LocalBlockPrefix;
    }

    private string LevelOf(FindingKind kind)
    {
        switch (kind)
        {
            case FindingKind.Blocked: return BlockedLevel;
            case FindingKind.Recovered: return RecoveredLevel;
            case FindingKind.Kicked: return KickedLevel;
            case FindingKind.Cheat: return CheatLevel;
            // Report is only reached with Blocked, Recovered, Kicked, Cheat or Suspicious in the
            // shown calls, so this covers Suspicious.
            default: return SuspectLevel;
        }
    }

    // The colour tells the level, so a suspicion is not shown as something worse than it is.
    private string ColorOf(FeedTone tone)
    {
        switch (tone)
        {
            case FeedTone.Suspect: return SuspectColor;
            case FeedTone.Good: return GoodColor;
            default: return CheatColor;
        }
    }

    /// <summary>
    /// The feed line, deduplicated by line and culprit because the same check runs every tick
    /// while someone cheats.
    /// </summary>
    private void Show(string name, string action, string color, string lead = "")
    {
        var line = name + lead + action;
        var now = UnityEngine.Time.unscaledTime;
        // The window counts from the last line actually shown, since suppressed lines do not reset
        // it. A check firing every frame shows at 0 s, then again at the first frame 2 s or more
        // later. Unscaled time keeps the window running while the game is paused.
        if (_lastShown.TryGetValue(line, out var last) && now - last < RepeatSeconds) return;
        _lastShown[line] = now;

        // The timestamp is already set, so a line dropped while there is no feed is also held back
        // for 2 seconds.
        if (Feed != null) Feed.AddMessage(string.Format(FeedFormat, color, name, action, lead.Length > 0 ? string.Format(LeadFormat, lead) : string.Empty));
    }

    public PlayerConnectionLog Feed { get; set; }
}
