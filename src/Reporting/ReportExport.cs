using System;
using System.IO;
using System.Text;

namespace PeakSentinel.Reporting;

/// <summary>
/// Writes the findings of this session to a text file in the plugin folder.
/// One line per finding with its kind, who did it and what it did, so a report can be
/// filed without copying from the screen by hand.
/// </summary>
public sealed class ReportExport
{
    /// <summary>
    /// The name is precise to the second, so a second save within the same second replaces the
    /// first file.
    /// </summary>
    private const string FileFormat = "PeakSentinel-report-{0:yyyyMMdd-HHmmss}.txt";
    /// <summary>
    /// Kind is padded to 10 characters and category to 8, which keeps the columns lined up for kind
    /// names up to "Suspicious".
    /// </summary>
    private const string LineFormat = "[{0:HH:mm:ss}] {1,-10} {2,-8} {3} (actor {4}): {5}";
    private const string RepeatsFormat = " x{0} (last {1:HH:mm:ss})";
    private const string HeaderFormat = "Peak Sentinel report, {0:yyyy-MM-dd HH:mm:ss}, room {1}, {2} findings";

    private readonly string _folder;
    private readonly FindingLog _findings;

    public ReportExport(string folder, FindingLog findings)
    {
        _folder = folder;
        _findings = findings;
    }

    public string Save(string room)
    {
        var now = DateTime.Now;
        var text = new StringBuilder();
        // The count is of entries, not of occurrences; repeats are shown per line.
        text.AppendLine(string.Format(HeaderFormat, now, room, _findings.Count));
        foreach (var finding in _findings.Findings)
        {
            text.Append(string.Format(LineFormat,
                finding.Time, finding.Kind, finding.Category, finding.Name, finding.Actor, finding.Text));
            if (finding.Repeats > 1) text.Append(string.Format(RepeatsFormat, finding.Repeats, finding.LastSeen));
            text.AppendLine();
        }

        var path = Path.Combine(_folder, string.Format(FileFormat, now));
        // Written as UTF-8 without a byte-order mark.
        File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        return path;
    }
}
