/*
 * Appends one tab-separated line per event to a per-day log file, and each line ends with a hash
 * chained from the previous line's hash. StartAttempt, Chest and Alert all go through Write, which
 * calls OpenDay first so that the file path, the attempt counter and the last hash follow the
 * calendar date. On a new day, or on the first write of a session, OpenDay picks up any existing
 * file by counting its START lines and taking the last line's hash. Nothing is written while the
 * config switch is off.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BepInEx.Configuration;

namespace PeakSentinel.Speedrun
{
    // A day's log of attempts, chests and alerts. Each line is chained to the one before it
    // by a hash, so an edited, removed or inserted line shows.
    public sealed class RunJournal
    {
        public RunJournal(String folder, ConfigEntry<Boolean> enabled)
        {
            _folder = folder;
            _enabled = enabled;
        }

        public String Path => _path ?? String.Empty;

        // Shown on the overlay and in the report, because the journal file alone proves
        // nothing about which attempt a finish belonged to.
        public String RunId { get; private set; } = String.Empty;
        public DateTime AttemptStart { get; private set; } = DateTime.Now;
        public Int32 Attempt { get; private set; }
        public Int32 Version { get; private set; }

        public void StartAttempt(String details)
        {
            AttemptStart = DateTime.Now;
            // AttemptStart moves even with the journal off, so the report can still filter
            // findings by when the attempt began.
            if (!_enabled.Value) return;
            // OpenDay must run before the increment, so the first attempt after midnight is
            // numbered 1 in the new file instead of carrying on from yesterday's count.
            OpenDay();
            Attempt++;
            // The run ID is the first 8 of the 16 hex digits of this START line's hash,
            // upper-cased.
            RunId = Write(StartKind, string.Format(AttemptFormat, Attempt, details)).Substring(0, RunIdLength).ToUpperInvariant();
            Version++;
        }

        public void Chest(String text) { Write(ChestKind, text); }
        public void Alert(String text) { Write(AlertKind, text); }

        private String Write(String kind, String text)
        {
            if (!_enabled.Value) return String.Empty;

            OpenDay();
            // Clean removes tabs and line breaks from the text, so each line keeps its fixed tab
            // fields, and OpenDay depends on that when it splits lines.
            var body = string.Format(LineFormat, DateTime.Now, kind, Clean(text));
            var hash = Chain(_last, body);
            // _last only takes the new hash after the append, so a write that throws leaves the
            // chain where it was.
            File.AppendAllText(_path, body + Separator + hash + Environment.NewLine);
            _last = hash;
            return hash;
        }

        // A second session opens the same day's file and carries on the chain the first one left.
        private void OpenDay()
        {
            if (_path != null && DateTime.Now.Date == _day) return;

            _day = DateTime.Now.Date;
            _path = System.IO.Path.Combine(_folder, string.Format(FileFormat, _day));
            Attempt = 0;
            _last = Genesis;

            if (!File.Exists(_path)) return;

            var lines = File.ReadAllLines(_path).Where(line => line.Length > 0).ToArray();
            // The kind is the second tab field, so this counts the attempts already logged today.
            Attempt = lines.Count(line => line.Split(Separator).ElementAtOrDefault(1) == StartKind);
            if (lines.Length > 0) _last = lines[lines.Length - 1].Split(Separator).Last();
        }

        private String Chain(String previous, String body)
        {
            using (var sha = SHA256.Create())
            {
                // Eight bytes, two lowercase hex digits each, give the 16-character hash.
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(previous + body)).Take(HashBytes).Select(part => part.ToString(HashFormat)));
            }
        }

        private String Clean(String text)
        {
            return text.Replace(Separator, ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private readonly String _folder;
        private readonly ConfigEntry<Boolean> _enabled;
        private DateTime _day;
        private String _path;
        private String _last = Genesis;

        private const String FileFormat = "PeakSentinel-speedrun-{0:yyyyMMdd}.log";
        private const String LineFormat = "{0:HH:mm:ss}\t{1}\t{2}";
        private const String AttemptFormat = "attempt {0}: {1}";
        private const String StartKind = "START";
        private const String ChestKind = "CHEST";
        private const String AlertKind = "ALERT";
        private const String Genesis = "GENESIS";
        private const String HashFormat = "x2";
        private const Int32 HashBytes = 8;
        private const Int32 RunIdLength = 8;
        private const Char Separator = '\t';
    }
}
