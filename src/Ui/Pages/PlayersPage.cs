using System;
using PeakSentinel.Reporting;
using UnityEngine;

namespace PeakSentinel.Ui.Pages;

/// <summary>Everything the page needs in one value.</summary>
public sealed class PageContext
{
    /// <summary>Bundles the services the pages share.</summary>
    public PageContext(UiFactory ui, SettingsBinder binder, FeedFilter filter, FindingLog findings,
        UnityEngine.Events.UnityAction refresh, Action<FindingLog.Finding> fix, Func<string> export)
    {
        // One value handed to every page, so a shared service is added here rather than in each
        // constructor.
        Export = export;
        Fix = fix;
        Ui = ui;
        Binder = binder;
        Filter = filter;
        Findings = findings;
        Refresh = refresh;
    }

    /// <summary>The factory that builds the page parts.</summary>
    public UiFactory Ui { get; }

    /// <summary>Writes toggles back into the settings.</summary>
    public SettingsBinder Binder { get; }

    /// <summary>The user-chosen category filter.</summary>
    public FeedFilter Filter { get; }

    /// <summary>Every finding reported this session.</summary>
    public FindingLog Findings { get; }

    /// <summary>Called after a filter or the capacity changes.</summary>
    public UnityEngine.Events.UnityAction Refresh { get; }

    /// <summary>Asks the repairer to revert one finding.</summary>
    public Action<FindingLog.Finding> Fix { get; }

    /// <summary>Writes the log to a file and returns where.</summary>
    public Func<string> Export { get; }
}

/// <summary>Who is in the room, with the buttons that act on a player.</summary>
public sealed class PlayersPage : ITabPage
{
    readonly PlayerListView _players;

    /// <summary>The player rows, built once into the page.</summary>
    public PlayersPage(PageContext context, Transform page, WindowServices services, AvatarCache avatars)
    {
        // The host note is added first, so it sits above the player rows.
        context.Binder.HostNote(page);
        // The player rows share the feed's filter and Fix action, so actions on a player go
        // through the same repairer as the feeds.
        _players = new PlayerListView(context.Ui, page, context.Filter, services, avatars, context.Fix);
    }

    /// <summary>Refreshes the player rows.</summary>
    public void Refresh() => _players.Refresh();
}
