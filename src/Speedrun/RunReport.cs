/*
 * Builds a text report of the current attempt in a reused StringBuilder, writes it to a new file
 * in the given folder and returns that file's path. Write sets the section order. Each Append
 * helper adds a header and its body, taken from the monitor's journal, passport, integrity data
 * and mushroom table, from the ledger's three tallies, and from the finding log. LuckMath scores
 * the loot tallies and LuckText phrases the resulting chances. Most headers begin with a newline,
 * so AppendLine leaves a blank line before each section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Photon.Pun;
using PeakSentinel.Reporting;
using PeakSentinel.Ui;

namespace PeakSentinel.Speedrun
{
    // A plain-text report of an attempt: category, map, integrity, alerts, findings, mushrooms
    // and loot luck, closed by instructions for checking the journal.
    public sealed class RunReport
    {
        public String Write(String folder, String version, SpeedrunMonitor monitor, LootLedger ledger, FindingLog findings, Boolean integrityOn, RunCategory category)
        {
            var journal = monitor.Journal;
            var at = DateTime.Now;
            // The builder is a field kept between calls, so it has to be cleared first, or the
            // previous report would be written again ahead of this one.
            _builder.Clear();
            _builder.AppendFormat(TitleFormat, version, at).AppendLine();
            _builder.AppendFormat(CategoryFormat, _rules.LabelOf(category), _rules.HintOf(category)).AppendLine();
            // An empty RunId means no START line was written, either because the journal is off or
            // because no attempt has started. In that case the attempt number and journal path
            // would mean nothing, so a notice is printed instead.
            _builder.AppendLine(journal.RunId.Length > 0 ? string.Format(AttemptFormat, journal.Attempt, journal.RunId, journal.Path) : NoJournal);
            AppendMap(monitor);
            AppendIntegrity(monitor, integrityOn);
            AppendList(AlertsHeader, monitor.Alerts, NoAlerts);
            AppendFindings(findings, journal.AttemptStart);
            AppendMushrooms(monitor.Mushrooms);
            AppendLuck(ledger);
            _builder.AppendLine(VerifyHeader).AppendLine(VerifyText);

            // When there is a run ID, the file name ends in a dash and that ID before .txt, so
            // reports from different attempts can be told apart. Without it, only the timestamp
            // names the file.
            var run = journal.RunId.Length > 0 ? string.Format(RunIdFormat, journal.RunId) : string.Empty;
            var path = Path.Combine(folder, string.Format(FileFormat, at, run));
            // WriteAllText replaces any file of the same name, so two reports for the same attempt
            // within one second end up as a single file.
            File.WriteAllText(path, _builder.ToString());
            return path;
        }

        // The game version, scene and biome order, and any terrain randomiser with its settings.
        private void AppendMap(SpeedrunMonitor monitor)
        {
            var passport = monitor.Passport;
            _builder.AppendLine(MapHeader).AppendFormat(MapFormat, monitor.Integrity.GameVersion, passport.Scene, passport.Biomes).AppendLine();
            _builder.AppendLine(passport.Randomiser == null ? NoRandomiser : string.Format(RandomiserFormat, passport.Randomiser, passport.RandomiserHash));
            // The passport has already formatted each setting as section.key = value, so here it
            // is only indented.
            foreach (String setting in passport.RandomiserSettings) _builder.AppendFormat(ListItemFormat, setting).AppendLine();
        }

        private void AppendIntegrity(SpeedrunMonitor monitor, Boolean integrityOn)
        {
            _builder.AppendLine(IntegrityHeader);
            // With the check off, the whole integrity section collapses to a single line that
            // names the config option.
            if (!integrityOn)
            {
                _builder.AppendLine(IntegrityOff);
                return;
            }
            var integrity = monitor.Integrity;
            // The tables suffix appears only when the integrity data marks the loot tables as
            // changed during play.
            _builder.AppendFormat(CodesFormat, integrity.GameHash, integrity.TablesCode, integrity.TablesChanged ? TablesChanged : string.Empty, monitor.Constants.Code).AppendLine();
            // A null empty text works here because the header chosen for an empty list already
            // says none.
            AppendList(integrity.Patches.Count == 0 ? NoPatches : PatchesHeader, integrity.Patches, null);
            AppendList(integrity.Assemblies.Count == 0 ? NoAssemblies : AssembliesHeader, integrity.Assemblies, null);
        }

        // The sentinel's own findings about the local player since the attempt began.
        private void AppendFindings(FindingLog findings, DateTime since)
        {
            var actor = PlayerNames.Actor(PhotonNetwork.LocalPlayer);
            // Only the local player's findings count, not their notices, and only from the attempt
            // start on.
            var lines = findings.Findings.Where(finding => finding.Actor == actor && finding.Kind != FindingKind.Notice && finding.Time >= since)
                                         .Select(finding => string.Format(FindingFormat, finding.Time, finding.Text))
                                         .ToList();
            // An empty selection prints the same none text that the alerts section uses.
            AppendList(FindingsHeader, lines, NoAlerts);
        }

        private void AppendMushrooms(MushroomTable mushrooms)
        {
            // The code is a fingerprint of what was handed out, so two reports with equal codes
            // had the same mushroom table.
            _builder.AppendFormat(MushroomsHeader, mushrooms.Code).AppendLine();
            foreach (MushroomEntry entry in mushrooms.Entries)
                _builder.AppendFormat(MushroomFormat, entry.Mushrooms, entry.Effect, entry.Good ? Good : Bad, entry.Stamina).AppendLine();
        }

        private void AppendLuck(LootLedger ledger)
        {
            _builder.AppendLine(LuckHeader);
            // Run and map tallies are cleared at each StartRun, while today's tally covers every
            // run since the date last changed. The three lines therefore differ in scope, not only
            // in size.
            AppendTally(RunLabel, ledger.Run.Draws, ledger);
            AppendTally(TodayLabel, ledger.Today.Draws, ledger);
            AppendTally(MapLabel, ledger.Map.Draws, ledger);
            _builder.AppendLine(DrawsHeader);
            // Only this run's chest draws are listed one by one. Each chance is the item's odds in
            // that single roll, printed as a percentage with one decimal, so 0.125 shows as 12.5%.
            foreach (LootDraw draw in ledger.Run.Draws)
                _builder.AppendFormat(DrawFormat, draw.Source, ledger.NameOf(draw.Item), draw.Chance).AppendLine();
        }

        private void AppendTally(String label, IReadOnlyList<LootDraw> draws, LootLedger ledger)
        {
            if (draws.Count == 0)
            {
                // An empty tally prints no rolls with a count of 0 and never calls Evaluate.
                _builder.AppendFormat(LuckFormat, label, NoRolls, 0).AppendLine();
                return;
            }
            var report = _math.Evaluate(draws);
            // The count is the number of individual draws, not chests. Items come back least
            // likely first, so the first item line is the one behind the overall figure.
            _builder.AppendFormat(LuckFormat, label, _text.OneIn(report.Chance), draws.Count).AppendLine();
            foreach (ItemLuck item in report.Items)
                _builder.AppendFormat(ItemFormat, ledger.NameOf(item.Item), item.Count, item.Expected, _text.OneIn(item.Chance)).AppendLine();
        }

        // `none` is null where the header already says there is nothing.
        private void AppendList(String header, IReadOnlyList<String> lines, String none)
        {
            _builder.AppendLine(header);
            // The none text is skipped when it is null, and nothing more is printed after the
            // header when the list is empty.
            if (lines.Count == 0 && none != null) _builder.AppendLine(none);
            foreach (String line in lines) _builder.AppendFormat(ListItemFormat, line).AppendLine();
        }

        private readonly LuckMath _math = new LuckMath();
        private readonly RunRules _rules = new RunRules();
        private readonly LuckText _text = new LuckText();
        private readonly StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// The first placeholder stamps the date and time to the second. The second placeholder is
        /// either empty or the run ID suffix.
        /// </summary>
        private const String FileFormat = "PeakSentinel-run-{0:yyyyMMdd-HHmmss}{1}.txt";
        private const String RunIdFormat = "-{0}";
        private const String TitleFormat = "Peak Sentinel {0} speedrun report, {1:yyyy-MM-dd HH:mm:ss}";
        private const String AttemptFormat = "Attempt {0} of the day, run ID {1}, journal {2}";
        private const String CategoryFormat = "Category preset: {0}. {1}";
        private const String NoJournal = "Journal is off (RecordRun): no attempt number and run ID";
        private const String MapHeader = "\n== Map ==";
        private const String MapFormat = "Game {0}, scene {1}\nBiomes: {2}";
        private const String RandomiserFormat = "TerrainRandomiser: {0}, file {1}";
        private const String NoRandomiser = "TerrainRandomiser: not loaded";
        private const String IntegrityHeader = "\n== Integrity ==";
        private const String CodesFormat = "Game code {0}, loot tables {1}{2}, movement constants {3}";
        private const String TablesChanged = " (CHANGED while playing)";
        private const String NoPatches = "Other mods patching randomness: none";
        private const String PatchesHeader = "Other mods patching randomness:";
        private const String NoAssemblies = "Code from outside the game and BepInEx: none";
        private const String AssembliesHeader = "Code from outside the game and BepInEx:";
        private const String IntegrityOff = "Integrity check is off (CheckIntegrity)";
        private const String AlertsHeader = "\n== Alerts in this attempt ==";
        private const String NoAlerts = "none";
        private const String FindingsHeader = "\n== Sentinel findings about you since the attempt started ==";
        private const String FindingFormat = "[{0:HH:mm:ss}] {1}";
        private const String MushroomsHeader = "\n== Mushrooms, code {0} ==";
        private const String MushroomFormat = "{0}: {1} ({2}), +{3}% bonus stamina";
        private const String Good = "good";
        private const String Bad = "bad";
        private const String LuckHeader = "\n== Loot luck ==";
        private const String LuckFormat = "{0}: {1} ({2} items)";
        private const String RunLabel = "Chests this run";
        private const String TodayLabel = "Chests today";
        private const String MapLabel = "Map items this run";
        private const String NoRolls = "no rolls";
        private const String ItemFormat = "  {0}: got {1}, expected {2:F1}, at least that many {3}";
        private const String DrawsHeader = "\n== Chest rolls this run (item, chance in that roll) ==";
        private const String DrawFormat = "{0}: {1} ({2:P1})";
        private const String VerifyHeader = "\n== How to check the journal ==";
        /// <summary>
        /// This text has to keep matching Chain and RunIdLength in RunJournal: 8 hash bytes give 16
        /// hex digits, and the run ID is the first 8 of them, upper-cased.
        /// </summary>
        private const String VerifyText = "Each journal line ends with a hash: the first 16 hex digits of SHA-256(previous line hash + this line without its hash); the first previous hash is GENESIS. An edited, removed or inserted line breaks every hash after it. The run ID is the first 8 digits of the START line hash and is shown on the overlay.";
        private const String ListItemFormat = "  {0}";
    }
}
