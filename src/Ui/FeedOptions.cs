/*
 * Builds one row of feed controls bound to a shared FeedFilter: a notice toggle, a follow toggle,
 * a search box and a clear button. The notice toggle, the search box and the clear button each
 * make their change and then call the supplied changed callback; the follow toggle only stores its
 * value. Refresh copies the filter's state back into the widgets without raising their events.
 */
using PeakSentinel.Reporting;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeakSentinel.Ui;

/// <summary>The shared notice toggle, name search, and clear button for every report feed.</summary>
public sealed class FeedOptions
{
    private const float TextSize = 20f;
    private const float ToggleWidth = 200f;
    private const float ClearWidth = 140f;
    private const string NoticesLabel = "Show notices";
    private const string FollowLabel = "Follow newest";
    private const string ClearLabel = "Clear";
    private const string SearchHint = "Search nick or text...";

    private readonly FeedFilter _filter;
    private readonly Toggle _notices;
    private readonly Toggle _follow;
    private readonly TMP_InputField _search;

    public FeedOptions(UiFactory ui, UnityEngine.Transform parent, FeedFilter filter, FindingLog findings,
        UnityAction changed)
    {
        _filter = filter;
        var row = ui.Row(parent, 10f);
        _notices = ui.Toggle(row, NoticesLabel, TextSize, filter.ShowNotices,
            value => Apply(() => filter.ShowNotices = value, changed));
        _follow = ui.Toggle(row, FollowLabel, TextSize, filter.FollowNewest,
            value => filter.FollowNewest = value);
        ui.Fixed(_notices, ToggleWidth);
        ui.Fixed(_follow, ToggleWidth);
        _search = ui.Input(row, SearchHint, TextSize);
        _search.onValueChanged.AddListener(value => Apply(() => filter.Search = value, changed));
        ui.Button(row, ClearLabel, ClearWidth, TextSize, () => Apply(findings.Clear, changed));
    }

    public void Refresh()
    {
        _notices.SetIsOnWithoutNotify(_filter.ShowNotices);
        _follow.SetIsOnWithoutNotify(_filter.FollowNewest);
        // Leaves the box alone while it has focus, so typing is never overwritten mid-edit; the
        // text comparison avoids resetting an unchanged value.
        if (!_search.isFocused && _search.text != _filter.Search)
            _search.SetTextWithoutNotify(_filter.Search);
    }

    /// <summary>
    /// The change runs first, so the changed callback already sees the new filter value.
    /// </summary>
    private void Apply(UnityAction change, UnityAction changed)
    {
        change();
        changed();
    }
}
