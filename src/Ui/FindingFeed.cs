/*
 * Renders findings from a FindingLog into a scroll view, optionally restricted to one category and
 * one actor, and filtered by the shared FeedFilter. Show builds a signature from the log version,
 * the notice setting, the actor, the search text and host status, and rebuilds only when it
 * differs from the last one painted. When following, it keeps the view pinned to the bottom.
 * Rebuild groups plain findings into multi-line labels and gives each repairable finding its own
 * row with a fix button. When this client isn't the master client, Press arms that button for a
 * second click; otherwise it passes the finding straight to the fix callback.
 */
using Photon.Pun;
using PeakSentinel.Reporting;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui;

/// <summary>One scrolling feed of findings, repainted only when a filter or the log changes.</summary>
public sealed class FindingFeed
{
    /// <summary>
    /// A plain line flushes the label when the running count of shown findings reaches a multiple
    /// of 40, so no label holds more than 40 lines.
    /// </summary>
    private const int LinesPerChunk = 40;
    private const float FontSize = 19f;
    private const float FixWidth = 190f;
    /// <summary>
    /// Being within 24 units of the bottom still counts as being at the bottom.
    /// </summary>
    private const float BottomSlack = 24f;
    private const string TimeFormat = "HH:mm:ss";
    private const string Empty = "no findings yet";
    private const string NothingFound = "nothing matches the search";
    // Player names or finding text could carry one of these tags and break out of the noparse wrap.
    private static readonly Regex NoParse = new(NoParseTag, RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Matches both opening and closing tags, in any letter case.
    /// </summary>
    private const string NoParseTag = "</?noparse>";
    private const string FixLabel = "Fix";
    private const string ConfirmFixLabel = "Not host! Fix?";
    private const string FixedLabel = "Fixed";
    private const string RepeatsFormat = "  ×{0} (last {1})";

    private readonly UiFactory _ui;
    private readonly ScrollRect _scroll;
    private readonly RectTransform _content;
    private readonly FindingCategory? _category;
    private readonly bool _searchable;
    private readonly Action<FindingLog.Finding> _fix;
    private FindingLog.Finding _armed;
    /// <summary>
    /// A real signature's search is at least empty and never null, so this value always forces the
    /// next Show to rebuild.
    /// </summary>
    private (int Version, bool Notices, int Actor, string Search, bool Host) _shown = (-1, false, -1, null, false);

    // The rebuild scratch lives on the instance so repainting the feed stays allocation-free.
    private readonly List<(string Text, FindingLog.Finding Repair)> _blocks = new();
    private readonly StringBuilder _builder = new();

    public FindingFeed(UiFactory ui, UnityEngine.Transform parent, FindingCategory? category, bool searchable,
        Action<FindingLog.Finding> fix)
    {
        _ui = ui;
        _category = category;
        _searchable = searchable;
        _fix = fix;
        (_scroll, _content) = ui.Scroll(parent);
    }

    /// <summary>0 means every player; any other value restricts every row to that actor.</summary>
    public int Actor { get; set; }

    public void Show(FindingLog log, FeedFilter filter)
    {
        // Feeds that aren't searchable ignore the search box.
        var search = _searchable ? filter.Search.Trim() : string.Empty;
        // Host status is part of the signature so the fix labels re-render when it changes.
        var signature = (log.Version, filter.ShowNotices, Actor, search, PhotonNetwork.IsMasterClient);
        if (signature == _shown) return;
        // Measured before the rebuild, because the rebuild changes the content height.
        var pinned = filter.FollowNewest && AtBottom();
        _shown = signature;
        Rebuild(log, filter.ShowNotices, search);
        // In a ScrollRect, a normalized vertical position of 0 is the bottom.
        if (pinned) _scroll.verticalNormalizedPosition = 0f;
    }

    private bool AtBottom()
    {
        var travel = _content.rect.height - _scroll.viewport.rect.height;
        // The view counts as at the bottom when the content barely overflows, or when the distance
        // from the bottom, position × travel, is within the slack. With 1000 of content, a 400
        // viewport and position 0.03: travel is 600, 600 × 0.03 = 18 ≤ 24, so the view is pinned.
        return travel <= BottomSlack || _scroll.verticalNormalizedPosition * travel <= BottomSlack;
    }

    private void Rebuild(FindingLog log, bool notices, string search)
    {
        _blocks.Clear();
        _builder.Clear();
        var shown = 0;
        foreach (var finding in log.Findings)
        {
            // && binds tighter than ||, so the notice clause skips only notices, and only when
            // notices are hidden.
            if ((Actor != 0 && finding.Actor != Actor) ||
                (_category.HasValue && finding.Category != _category.Value) ||
                finding.Kind == FindingKind.Notice && !notices || !Matches(finding, search))
                continue;
            shown++;
            if (finding.Repair != null)
            {
                // The pending plain lines are flushed first so the rows keep the log's order.
                Flush();
                _blocks.Add((LineOf(finding), finding));
            }
            else
            {
                if (_builder.Length > 0) _builder.Append('\n');
                _builder.Append(LineOf(finding));
                if (shown % LinesPerChunk == 0) Flush();
            }
        }

        Flush();
        // Shown only when nothing passed the filters; the wording depends on whether a search is
        // active.
        if (shown == 0)
            _blocks.Add((RichText.Paint(search.Length > 0 ? NothingFound : Empty, UiPalette.Notice), null));

        // Each child is deactivated before Destroy because Destroy only takes effect later in the
        // frame, and an inactive child is left out of the forced layout pass below.
        for (var child = _content.childCount - 1; child >= 0; child--)
        {
            var old = _content.GetChild(child).gameObject;
            old.SetActive(false);
            UnityEngine.Object.Destroy(old);
        }

        foreach (var (text, finding) in _blocks)
        {
            if (finding == null) _ui.Label(_content, text, FontSize, UiPalette.Text);
            else AddFixRow(text, finding);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
    }

    private void AddFixRow(string text, FindingLog.Finding finding)
    {
        var row = _ui.Row(_content, 10f);
        _ui.Flexible(_ui.Label(row, text, FontSize, UiPalette.Text), 1f);
        // Fixed takes priority over armed; an armed finding shows the confirmation label.
        var label = finding.Fixed ? FixedLabel : finding == _armed ? ConfirmFixLabel : FixLabel;
        // The button is disabled once the finding is fixed.
        _ui.Button(row, label, FixWidth, FontSize, () => Press(finding)).button.interactable = !finding.Fixed;
    }

    // Off the host, a fix asks twice: the first click re-labels the row, the second applies it.
    private void Press(FindingLog.Finding finding)
    {
        // A first click, or a click on a different finding, arms that finding; only a second click
        // on the armed finding falls through to apply the fix. The master client skips arming
        // altogether.
        if (!PhotonNetwork.IsMasterClient && _armed != finding)
        {
            _armed = finding;
            _shown = (-1, false, -1, null, false); // force a rebuild so the row re-labels itself
            return;
        }

        // Disarms before calling the fix callback.
        _armed = null;
        _fix(finding);
    }

    private string LineOf(FindingLog.Finding finding)
    {
        // The name prefix appears only on the all-players feed, where rows belong to many actors.
        var name = Actor == 0 ? finding.Name + ": " : string.Empty;
        var repeats = finding.Repeats > 1
            ? string.Format(RepeatsFormat, finding.Repeats, finding.LastSeen.ToString(TimeFormat))
            : string.Empty;
        // The shield sprite tag sits outside both noparse spans so that it renders.
        var mark = FindingKinds.IsProtection(finding.Kind) ? "<sprite=\"PeakSentinelIcons\" name=\"shield\"> " : string.Empty;
        // The name and the finding text are wrapped in noparse so any tags inside them show as
        // literal text; the time, the mark and the repeat count stay outside.
        return RichText.Paint(
            $"[{finding.Time.ToString(TimeFormat)}] <noparse>{WithoutNoParse(name)}</noparse>{mark}<noparse>{WithoutNoParse(finding.Text)}</noparse>{repeats}",
            ColorOf(finding.Kind));
    }

    // Stripped again until none is left, since removing one tag can join the text around it into
    // another.
    private static string WithoutNoParse(string text)
    {
        // For example, "<nopa<noparse>rse>" leaves "<noparse>" after one pass, and the second pass
        // removes it.
        string stripped;
        while ((stripped = NoParse.Replace(text, string.Empty)) != text) text = stripped;
        return text;
    }

    private bool Matches(FindingLog.Finding finding, string search)
    {
        // An empty search matches everything; otherwise an ordinal, case-insensitive substring of
        // either the name or the text matches.
        return search.Length == 0 || finding.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
               finding.Text.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private void Flush()
    {
        // An empty builder adds no block, so calling this again never produces blank labels.
        if (_builder.Length == 0) return;
        _blocks.Add((_builder.ToString(), null));
        _builder.Clear();
    }

    private Color ColorOf(FindingKind kind)
    {
        // Cheat, Blocked, Recovered and Kicked share the cheat colour; any kind not listed gets
        // the notice colour.
        return kind switch
        {
            FindingKind.Cheat or FindingKind.Blocked or FindingKind.Recovered or FindingKind.Kicked => UiPalette.Cheat,
            FindingKind.Suspicious => UiPalette.Suspicious,
            FindingKind.Fix => UiPalette.Clean,
            _ => UiPalette.Notice
        };
    }
}
