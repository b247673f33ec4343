/*
 * Shows the host's ban list as one row per banned player, each with its ban date and an Unban
 * button, plus buttons that copy the list to the system clipboard or merge a list from it. Refresh
 * rebuilds the rows only when the sequence of banned user IDs differs from the one last drawn,
 * which is kept in _shown. The clipboard import and each unban call Refresh themselves, and the
 * import first clears _shown so the rows are redrawn even when nothing was added. Unbans are also
 * written to the suspicion report.
 */
using System.Linq;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui.Pages;

/// <summary>Who is banned on this host, with an unban button per line.</summary>
public sealed class BansPage : ITabPage
{
    const float HeaderSize = 24f;
    const float LineSize = 19f;
    const float UnbanWidth = 160f;
    const string BannedHeader = "Banned players (kicked on join while you host)";
    const string NoBans = "nobody is banned";
    const string UnbanLabel = "Unban";
    const float ShareWidth = 260f;
    const string CopyLabel = "Copy list";
    const string PasteLabel = "Add from clipboard";
    const string CopiedFormat = "Copied {0} bans to the clipboard: send them to a friend, they press 'Add from clipboard'";
    const string AddedFormat = "Added {0} new bans from the clipboard";
    const string BannedFormat = "banned {0}";
    const string UnknownDate = "ban date unknown";

    readonly UiFactory _ui;
    readonly BanList _bans;
    readonly SuspicionReport _report;
    readonly TextMeshProUGUI _header;
    readonly TextMeshProUGUI _shareResult;
    readonly RectTransform _rows;
    /// <summary>
    /// Joined user IDs of the rows last built. It starts null, so even an empty list (which joins
    /// to "") differs, and the first Refresh draws the 'nobody is banned' line.
    /// </summary>
    string _shown;

    /// <summary>The header bar with the share buttons, the share result and the scrolling list.</summary>
    public BansPage(UiFactory ui, Transform parent, BanList bans, SuspicionReport report)
    {
        _report = report;
        _ui = ui;
        _bans = bans;
        var bar = ui.Row(parent, 10f);
        _header = ui.Label(bar, string.Empty, HeaderSize, UiPalette.Text);
        ui.Flexible(_header, 1f);
        ui.Button(bar, CopyLabel, ShareWidth, LineSize, CopyList);
        ui.Button(bar, PasteLabel, ShareWidth, LineSize, AddFromClipboard);

        _shareResult = ui.Label(parent, string.Empty, LineSize, UiPalette.Clean);
        _shareResult.gameObject.SetActive(false);

        var (_, rows) = ui.Scroll(parent, 6f);
        _rows = rows;
    }

    /// <summary>One row per ban and a matching button.</summary>
    public void Refresh()
    {
        // Bans with IDs a and b give "a|b". A change of name or date alone keeps the same
        // signature and does not redraw.
        var signature = string.Join("|", _bans.Entries.Select(entry => entry.UserId));
        if (signature == _shown) return;
        _shown = signature;

        _header.text = $"{BannedHeader}: {_bans.Count}";
        for (var child = _rows.childCount - 1; child >= 0; child--)
            Object.Destroy(_rows.GetChild(child).gameObject);
        if (_bans.Count == 0) _ui.Label(_rows, NoBans, LineSize, UiPalette.Notice);
        // Builds the rows from a copy of the entries, not the live collection.
        foreach (var entry in _bans.Entries.ToList()) AddRow(entry);
    }

    void AddRow(BanEntry entry)
    {
        var date = _bans.DateOf(entry);
        var bar = _ui.Row(_rows, 10f);
        var who = _ui.Label(bar, entry.Name + "   (" + entry.UserId + ")", LineSize, UiPalette.Cheat);
        _ui.Flexible(who);
        _ui.Label(bar, date == null ? UnknownDate : string.Format(BannedFormat, date), LineSize, UiPalette.Notice);
        _ui.Button(bar, UnbanLabel, UnbanWidth, LineSize, () => Unban(entry.UserId));
    }

    void CopyList()
    {
        GUIUtility.systemCopyBuffer = _bans.Export();
        ShowResult(string.Format(CopiedFormat, _bans.Count));
    }

    void AddFromClipboard()
    {
        ShowResult(string.Format(AddedFormat, _bans.Import(GUIUtility.systemCopyBuffer)));
        // Forces the redraw even when the import added no ban.
        _shown = null;
        Refresh();
    }

    void ShowResult(string text)
    {
        _shareResult.text = text;
        _shareResult.gameObject.SetActive(true);
    }

    void Unban(string userId)
    {
        // Looked up before Unban removes the entry, so its name can still go into the log. An
        // empty name falls back to the user ID.
        var entry = _bans.Entries.FirstOrDefault(ban => ban.UserId == userId);
        _bans.Unban(userId);
        _report.LogAction(string.IsNullOrEmpty(entry.Name) ? userId : entry.Name, "unbanned (" + userId + ")");
        Refresh();
    }
}
