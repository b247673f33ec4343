/*
 * Shows every finding, across all categories, under a bar with the stored count against capacity,
 * a box to change the capacity and an Export button, plus a colour legend for the feed. Editing
 * the capacity resizes the log and then asks the whole window to refresh. Export shows the
 * location returned by the context's export callback.
 */
using System;
using PeakSentinel.Reporting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui.Pages;

/// <summary>All the findings, filterable, with its own capacity and export.</summary>
public sealed class LogPage : ITabPage
{
    const float TextSize = 20f;
    const float CapacityWidth = 120f;
    const string CapacityLabel = "Keep at most";
    const string StoredFormat = "Stored findings: {0} / {1}";
    const string ExportLabel = "Export";
    const float ExportWidth = 140f;
    const string SavedFormat = "Saved: {0}";
    const float LegendSize = 17f;
    const float DotSize = 14f;
    const string CheatMeaning = "cheat or blocked";
    const string SuspectMeaning = "suspicion, may be wrong";
    const string FixMeaning = "fix applied";
    const string NoticeMeaning = "info, nothing wrong";

    readonly PageContext _context;
    readonly TextMeshProUGUI _stored;
    readonly TMP_InputField _capacity;
    readonly TextMeshProUGUI _saved;
    readonly FeedSection _feed;

    /// <summary>The capacity box, the export button and the filtered list.</summary>
    public LogPage(PageContext context, Transform page)
    {
        _context = context;
        var bar = context.Ui.Row(page, 10f);
        _stored = context.Ui.Label(bar, string.Empty, TextSize, UiPalette.Text);
        context.Ui.Flexible(_stored);
        context.Ui.Label(bar, CapacityLabel, TextSize, UiPalette.Text);
        _capacity = context.Ui.Input(bar, string.Empty, TextSize, CapacityWidth);
        // Limits typing to integers; Resize still parses the text and ignores anything that does
        // not parse.
        _capacity.contentType = TMP_InputField.ContentType.IntegerNumber;
        // Fires when the edit ends, not on every keystroke.
        _capacity.onEndEdit.AddListener(Resize);
        context.Ui.Button(bar, ExportLabel, ExportWidth, TextSize, Export);
        AddLegend(context.Ui, page);
        _saved = context.Ui.Label(page, string.Empty, TextSize, UiPalette.Clean);
        _saved.gameObject.SetActive(false);
        // A null category makes the feed show every category.
        _feed = new FeedSection(context, page, null);
    }

    /// <summary>Refreshes how full the log is and the filtered list.</summary>
    public void Refresh()
    {
        var log = _context.Findings;
        _stored.text = string.Format(StoredFormat, log.Count, log.Capacity);
        // Left alone while focused, so a refresh does not overwrite what the user is typing.
        if (!_capacity.isFocused) _capacity.SetTextWithoutNotify(log.Capacity.ToString());
        _feed.Refresh();
    }

    /// <summary>What the four colours in the feed mean.</summary>
    void AddLegend(UiFactory ui, Transform page)
    {
        var legend = ui.Row(page, 18f);
        AddMeaning(ui, legend, UiPalette.Cheat, CheatMeaning);
        AddMeaning(ui, legend, UiPalette.Suspicious, SuspectMeaning);
        AddMeaning(ui, legend, UiPalette.Clean, FixMeaning);
        AddMeaning(ui, legend, UiPalette.Notice, NoticeMeaning);
    }

    /// <summary>One coloured dot with what it means.</summary>
    void AddMeaning(UiFactory ui, Transform legend, Color color, string meaning)
    {
        var entry = ui.Row(legend, 6f);
        ui.Icon(entry, ui.Dot, DotSize).color = color;
        ui.Label(entry, meaning, LegendSize, UiPalette.Text);
    }

    void Export()
    {
        _saved.text = string.Format(SavedFormat, _context.Export());
        _saved.gameObject.SetActive(true);
    }

    void Resize(string value)
    {
        // A value that fails to parse, such as an empty box, leaves the capacity as it was.
        if (int.TryParse(value, out var capacity)) _context.Findings.Resize(capacity);
        // The box is reset to the capacity the log reports afterwards, replacing whatever was
        // typed.
        _capacity.SetTextWithoutNotify(_context.Findings.Capacity.ToString());
        // Refreshes the window so the stored count and the feed follow the new capacity.
        _context.Refresh();
    }
}
