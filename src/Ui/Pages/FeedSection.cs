using PeakSentinel.Reporting;
using UnityEngine;

namespace PeakSentinel.Ui.Pages;

/// <summary>A feed with its own filter buttons: used at the bottom of one page.</summary>
public sealed class FeedSection
{
    readonly PageContext _context;
    readonly FeedOptions _options;
    readonly FindingFeed _feed;

    /// <summary>A feed for one category, or for everything when null.</summary>
    public FeedSection(PageContext context, Transform page, FindingCategory? category)
    {
        _context = context;
        // Created before the feed, so the filter buttons sit above the list.
        _options = new FeedOptions(context.Ui, page, context.Filter, context.Findings, context.Refresh);
        _feed = new FindingFeed(context.Ui, page, category, true, context.Fix);
    }

    /// <summary>Refreshes the options and the list.</summary>
    public void Refresh()
    {
        _options.Refresh();
        // Options first, then the list, both reading the same shared filter.
        _feed.Show(_context.Findings, _context.Filter);
    }
}
