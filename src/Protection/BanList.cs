using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PeakSentinel.Protection;

/// <summary>
/// One ban. The account is what the check matches on; the name and the date are only written down so a
/// host can recognise the account in the manager and see how old the ban is.
/// </summary>
public readonly struct BanEntry
{
    public BanEntry(string userId, string name, DateTime? bannedAt)
    {
        UserId = userId;
        Name = name;
        BannedAt = bannedAt;
    }

    public string UserId { get; }
    public string Name { get; }

    /// <summary>
    /// Absent on a ban written without a date.
    /// </summary>
    public DateTime? BannedAt { get; }
}

/// <summary>
/// The sentinel's own standing list of people not to let back in, by account id, kept on this computer.
///
/// One line per ban, account, name and the date, tab separated, in a file of its own rather than inside
/// the configuration, so it can be sorted and edited a line at a time.
/// </summary>
public sealed class BanList
{
    private const char Separator = '\t';
    private const string DateFormat = "yyyy-MM-dd HH:mm";

    // What a pasted list is broken into lines on, for both Windows and Unix line endings.
    private static readonly char[] LineBreaks = { '\n', '\r' };

    private readonly string _file;
    private readonly Dictionary<string, BanEntry> _entries = new Dictionary<string, BanEntry>();

    public BanList(string file)
    {
        _file = file;
        Load();
    }

    /// <summary>
    /// Alphabetical by the name written with the ban (the account when there is none),
    /// so the manager has a stable order rather than one that follows the dictionary.
    /// </summary>
    public IEnumerable<BanEntry> Entries => _entries.Values.OrderBy(entry => entry.Name);
    public int Count => _entries.Count;

    /// <summary>
    /// An empty or missing id is never banned.
    /// </summary>
    public bool Contains(string userId) => !string.IsNullOrEmpty(userId) && _entries.ContainsKey(userId);

    public void Ban(string userId, string name)
    {
        // Banning again replaces the name and the date with the current ones.
        _entries[userId] = new BanEntry(userId, name, DateTime.Now);
        Save();
    }

    /// <summary>
    /// Joined with "\n" and no trailing line break.
    /// </summary>
    public string Export() => string.Join("\n", Lines());

    /// <summary>
    /// The lines already present by account are kept as they are,
    /// so a pasted list does not overwrite a name or a date recorded since.
    /// </summary>
    public int Import(string text)
    {
        var added = 0;
        // Empty entries are dropped, so "\r\n" does not produce a blank line between bans.
        foreach (var raw in (text ?? string.Empty).Split(LineBreaks, StringSplitOptions.RemoveEmptyEntries))
        {
            var entry = Parse(raw.Trim());
            // Within one paste, the first line for an account wins, and a later one is skipped.
            if (entry.UserId.Length == 0 || _entries.ContainsKey(entry.UserId)) continue;
            _entries[entry.UserId] = entry;
            added++;
        }
        // The file is rewritten only when something was added.
        if (added > 0) Save();
        return added;
    }

    public void Unban(string userId)
    {
        if (_entries.Remove(userId)) Save();
    }

    /// <summary>
    /// Invariant culture makes the saved date read back the same on any locale. It is null for a
    /// ban without a date.
    /// </summary>
    public string DateOf(BanEntry entry) =>
        entry.BannedAt?.ToString(DateFormat, CultureInfo.InvariantCulture);

    private void Load()
    {
        if (!File.Exists(_file)) return;

        foreach (var line in File.ReadAllLines(_file))
        {
            var entry = Parse(line);
            // Unlike Import, a later line in the file for the same account replaces an earlier
            // one.
            if (entry.UserId.Length > 0) _entries[entry.UserId] = entry;
        }
    }

    /// <summary>
    /// Account, name, and the date when there is one. The date is recognised by its shape and read from
    /// the end, so a name that contains a tab still keeps its date, and a line with only an account
    /// reads as that account with the account as its name and no date.
    /// </summary>
    private BanEntry Parse(string line)
    {
        var parts = line.Split(Separator);
        // Split always gives at least one part, so the account is always there, though it may be
        // empty.
        var userId = parts[0].Trim();
        var last = parts.Length - 1;

        DateTime? bannedAt = null;
        // A date needs at least three parts, so "account<tab>date" reads the date as the name.
        // Dates keep only minutes, so seconds are lost after one save and load.
        if (parts.Length > 2 && DateTime.TryParseExact(parts[parts.Length - 1].Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
        {
            bannedAt = parsed;
            last--;
        }

        // With four parts and a date, last is 2 and parts 1 and 2 are joined back with a tab to
        // form the name. With one part, the account is used as the name.
        var name = last > 0 ? string.Join(Separator.ToString(), parts, 1, last).Trim() : userId;
        return new BanEntry(userId, name, bannedAt);
    }

    private IEnumerable<string> Lines() => _entries.Values.Select(entry => entry.BannedAt == null
        ? entry.UserId + Separator + entry.Name
        : entry.UserId + Separator + entry.Name + Separator + DateOf(entry));

    private void Save()
    {
        // Rewrites the whole file in dictionary order, not sorted.
        File.WriteAllLines(_file, Lines());
    }
}
