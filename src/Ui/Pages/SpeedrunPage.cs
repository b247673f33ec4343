/*
 * Builds the Speedrun tab once in the constructor, then on each Refresh rebuilds the scrolling
 * rows only when a snapshot of version counters, host status and three setting toggles differs
 * from the snapshot last drawn. The counters come from the loot ledger and from the monitor's
 * mushroom table, map passport, integrity scan and journal, so a change in any of them triggers a
 * full redraw. Luck for the run, today and map items is computed by LuckMath over recorded
 * LootDraw lists and turned into text and colour by LuckText. The category buttons and hint follow
 * the Category setting through ShowCategory, apart from the snapshot. Export writes a report under
 * the BepInEx root and shows either the saved path or the IO error.
 */
using BepInEx;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using PeakSentinel.Speedrun;
using Photon.Pun;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui.Pages
{
    // The Speedrun tab: chest luck and map items (the host only), the game integrity check and the attempt journal.
    public sealed class SpeedrunPage : ITabPage
    {
        const string Header = "Speedrun";
        const string Explanation = "Tools that help speedrun moderators check a run. Everything is off until you tick it. Chests and map items are rolled by the host, so luck works only while you are the host.";
        const string TrackLabel = "Loot luck: log chests and map items with the game's odds, show the mushroom table";
        const string OverlayLabel = "Overlay in the top right corner (clover luck, version, attempt, run ID, integrity)";
        const string IntegrityLabel = "Check game integrity: patches on randomness, foreign code, game, loot table and movement codes, game speed";
        const string MyselfLabel = "Check myself: flight, speed, stamina and fall damage checks on my own character";
        const string RecordLabel = "Speedrun journal: attempts, chests and alerts in a daily file chained by hashes";
        const string ExportLabel = "Export run report";
        const string ExportedFormat = "Saved {0}";
        const string ExportFailedFormat = "Could not save the report: {0}";
        const string NotHost = "You are not the host: the host rolls the chests, only the host's Sentinel can log them.";
        const string NoChests = "No chests opened in this run yet.";
        const string RunLuckFormat = "This run: {0}";
        const string TodayLuckFormat = "Today: {0}";
        const string NoLuck = "no chests yet";
        const string RunSummaryFormat = "{0} chests, {1} items";
        const string TodaySummaryFormat = "{0} runs, {1} chests, {2} items (all runs since midnight while the game is open)";
        const string ResetLabel = "Reset run";
        const string ResetTodayLabel = "Reset today";
        const string AttemptFormat = "Attempt {0} of the day, run ID {1}  ({2})";
        /// <summary>
        /// In these colour formats, {0} takes an RGB hex string from ColorUtility. AppendList
        /// passes Clean when its list is empty and Cheat otherwise.
        /// </summary>
        const string NoAlerts = "<color=#{0}>No alerts in this attempt</color>";
        const string AlertsHeader = "<color=#{0}>Alerts in this attempt:</color>";
        const string MapFormat = "Map: scene {0}, biomes {1}";
        const string RandomiserFormat = "TerrainRandomiser {0}, file {1}:";
        const string IntegrityHeader = "Game integrity:";
        const string GameFormat = "Game {0}, game code {1}, loot tables {2}, movement {3}";
        const string TablesChanged = "<color=#{0}>Loot tables changed while the game was running</color>";
        const string NoPatches = "<color=#{0}>No other mod patches loot, map items or mushrooms</color>";
        const string PatchesHeader = "<color=#{0}>Other mods patch loot or randomness:</color>";
        const string NoAssemblies = "<color=#{0}>No code loaded from outside the game and BepInEx</color>";
        const string AssembliesHeader = "<color=#{0}>Code loaded from outside the game and BepInEx:</color>";
        const string MushroomsHeader = "Mushrooms on this map, code {0} (the same map always gives the same code; a different code on the same seed means the game was changed):";
        const string MushroomFormat = "<color=#{0}>{1}: {2}</color>, +{3}% bonus stamina";
        const string NoMushrooms = "Mushrooms: no table on this map yet (airport or the map is still loading).";
        const string MapItemsFormat = "Map items this run (berries and spawned items): {0} over {1} items";
        const string ItemsHeader = "Luckiest chest items (got / expected, chance of at least that many):";
        const string ItemFormat = "{0}: {1} / {2:F1}, {3}";
        const string DrawsHeader = "Chest rolls, newest first (item, chance in that roll):";
        const string DrawFormat = "{0}: {1} ({2:P1})";
        const string ListItemFormat = "  {0}";
        const string CategoryLabel = "Category:";
        /// <summary>
        /// Passed to RunReport.Write with every export.
        /// </summary>
        const string ReportVersion = "1.1.6";
        const float LineSize = 19f; const float LuckSize = 28f;
        const float ResetWidth = 180f; const float ExportWidth = 260f; const float CategoryWidth = 150f;
        /// <summary>
        /// Caps on the luckiest items and on the newest rolls shown. For example, with 75 draws,
        /// DrawsList lists indexes 74 down to 15, which is 60 rolls.
        /// </summary>
        const int ShownItems = 8; const int ShownDraws = 60;
        readonly UiFactory _ui; readonly LootLedger _ledger; readonly SpeedrunMonitor _monitor; readonly FindingLog _findings; readonly SpeedrunSettings _settings;
        readonly TextMeshProUGUI _exported; readonly TextMeshProUGUI _runLuck; readonly TextMeshProUGUI _runSummary;
        readonly TextMeshProUGUI _todayLuck; readonly TextMeshProUGUI _todaySummary; readonly RectTransform _rows;
        readonly LuckMath _math = new LuckMath(); readonly LuckText _text = new LuckText();
        readonly TextMeshProUGUI _categoryHint;
        readonly List<(RunCategory Category, Image Image)> _categoryButtons = new List<(RunCategory, Image)>();
        readonly RunReport _report = new RunReport(); readonly StringBuilder _builder = new StringBuilder();
        /// <summary>
        /// _shownCategory starts null, so the first ShowCategory call always sets the hint and the
        /// button sprites.
        /// </summary>
        readonly RunRules _rules = new RunRules(); RunCategory? _shownCategory;
        (int Loot, int Monitor, int Mushrooms, int Passport, int Integrity, int Journal, bool Host, (bool Track, bool Integrity, bool Record) Shown) _shown = (-1, -1, -1, -1, -1, -1, false, (false, false, false));

        public SpeedrunPage(PageContext context, Transform page, WindowServices services, SpeedrunSettings settings)
        {
            UiFactory ui = context.Ui; SettingsBinder binder = context.Binder; _ui = ui; _ledger = services.Loot;
            _monitor = services.Speedrun; _findings = services.Findings; _settings = settings;
            ui.Header(page, Header);
            ui.Label(page, Explanation, LineSize, UiPalette.Notice);
            RectTransform categoryRow = ui.Row(page, 8f);
            ui.Label(categoryRow, CategoryLabel, LineSize, UiPalette.Text);
            foreach (RunCategory option in (RunCategory[])System.Enum.GetValues(typeof(RunCategory)))
            {
                // A fresh copy per iteration is captured by the click lambda, so each button
                // chooses its own category.
                RunCategory chosen = option;
                // Each button's Image is stored with its category so that ShowCategory can swap
                // sprites to mark the selected one.
                _categoryButtons.Add((option, ui.Button(categoryRow, _rules.LabelOf(option), CategoryWidth, LineSize, () => Choose(chosen)).button.image));
            }
            _categoryHint = ui.Label(page, string.Empty, LineSize, UiPalette.Notice);
            binder.Bind(page, TrackLabel, settings.TrackLuck);
            binder.Bind(page, OverlayLabel, settings.ShowOverlay);
            binder.Bind(page, IntegrityLabel, settings.CheckIntegrity);
            binder.Bind(page, MyselfLabel, settings.CheckMyself);
            binder.Bind(page, RecordLabel, settings.RecordRun);
            RectTransform exportRow = ui.Row(page, 10f);
            ui.Button(exportRow, ExportLabel, ExportWidth, LineSize, Export);
            _exported = ui.Label(exportRow, string.Empty, LineSize, UiPalette.Clean); ui.Flexible(_exported, 1f, 0f);
            (_runLuck, _runSummary) = LuckLine(page, ResetLabel, ResetRun);
            (_todayLuck, _todaySummary) = LuckLine(page, ResetTodayLabel, ResetToday);
            _rows = ui.Scroll(page, 6f).content;
            // The first Refresh redraws as long as the ledger's Version is not -1.
            _shown.Loot = -1;
        }

        public void Refresh()
        {
            // The category display is checked before the snapshot's early return, so a category
            // change shows even when nothing else changed.
            ShowCategory();
            (int, int, int, int, int, int, bool Host,
                (bool Track, bool Integrity, bool Record) sections) state = (_ledger.Version, _monitor.Version, _monitor.Mushrooms.Version, _monitor.Passport.Version,
                _monitor.Integrity.Version, _monitor.Journal.Version, PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom,
                (_settings.TrackLuck.Value, _settings.CheckIntegrity.Value, _settings.RecordRun.Value));
            // Tuple equality compares all six counters, the host flag and the three toggles. Any
            // single difference causes every row to be rebuilt. The host flag is also true outside
            // a room, so offline play counts as hosting.
            if (state.Equals(_shown)) { return; }
            _shown = state;
            LootTally run = _ledger.Run; LootTally today = _ledger.Today;
            // runLuck is null when the run has no draws. Today's result only sets its label, so it
            // is discarded.
            LuckReport runLuck = ShowLuck(_runLuck, RunLuckFormat, run.Draws); ShowLuck(_todayLuck, TodayLuckFormat, today.Draws);
            _runSummary.text = string.Format(RunSummaryFormat, run.Chests, run.Draws.Count);
            _todaySummary.text = string.Format(TodaySummaryFormat, today.Runs, today.Chests, today.Draws.Count);
            // Every previous row is destroyed, last child first, before the new labels are added
            // below.
            for (int child = _rows.childCount - 1; child >= 0; child--) { Object.Destroy(_rows.GetChild(child).gameObject); }
            // The attempt line needs the journal toggle and a non-empty RunId. An empty RunId
            // means no attempt has been numbered yet.
            if (state.sections.Record && _monitor.Journal.RunId.Length > 0)
            { _ui.Label(_rows, string.Format(AttemptFormat, _monitor.Journal.Attempt, _monitor.Journal.RunId, _monitor.Journal.Path), LineSize, UiPalette.Text); }
            _ui.Label(_rows, AlertList(), LineSize, UiPalette.Text, true);
            _ui.Label(_rows, MapList(), LineSize, UiPalette.Text);
            // The integrity block appears only while CheckIntegrity is ticked. It is independent
            // of TrackLuck.
            if (state.sections.Integrity) { _ui.Label(_rows, IntegrityList(), LineSize, UiPalette.Text, true); }
            // Everything from here down belongs to loot tracking, so the rows stop here when
            // TrackLuck is off.
            if (!state.sections.Track) { return; }
            _ui.Label(_rows, MushroomList(), LineSize, UiPalette.Text, true);
            _ui.Label(_rows, MapItemsLine(), LineSize, UiPalette.Text);
            // With no chest draws in this run, a single hint replaces the item and roll lists. The
            // hint is NoChests for the host and NotHost for anyone else.
            if (runLuck == null) { _ui.Label(_rows, state.Host ? NoChests : NotHost, LineSize, UiPalette.Notice); return; }
            _ui.Label(_rows, ItemsList(runLuck), LineSize, UiPalette.Text);
            _ui.Label(_rows, DrawsList(run.Draws), LineSize, UiPalette.Notice);
        }

        (TextMeshProUGUI Luck, TextMeshProUGUI Summary) LuckLine(Transform page, string resetLabel, UnityEngine.Events.UnityAction reset)
        {
            RectTransform row = _ui.Row(page, 10f);
            TextMeshProUGUI luck = _ui.Label(row, string.Empty, LuckSize, UiPalette.Text); _ui.Flexible(luck, 1f, 0f);
            _ui.Button(row, resetLabel, ResetWidth, LineSize, reset);
            TextMeshProUGUI summary = _ui.Label(page, string.Empty, LineSize, UiPalette.Notice);
            return (luck, summary);
        }

        LuckReport ShowLuck(TextMeshProUGUI label, string format, IReadOnlyList<LootDraw> draws)
        {
            // With an empty list, the label shows "no chests yet" in the Notice colour and the
            // method returns null. Refresh relies on that null to choose the hint over the lists.
            if (draws.Count == 0) { label.text = string.Format(format, NoLuck); label.color = UiPalette.Notice; return null; }
            LuckReport result = _math.Evaluate(draws);
            // The combined chance is shown as a one-in-N style text, and its colour comes from the
            // same chance.
            label.text = string.Format(format, _text.OneIn(result.Chance));
            label.color = _text.ColorOf(result.Chance);
            return result;
        }

        string AlertList()
        {
            _builder.Clear();
            AppendList(_monitor.Alerts, NoAlerts, AlertsHeader);
            // AppendList opens each block with a newline, so the leading one is trimmed to keep
            // the alerts label from starting blank.
            return _builder.ToString().TrimStart('\n');
        }

        string MapList()
        {
            MapPassport passport = _monitor.Passport;
            _builder.Clear(); _builder.AppendFormat(MapFormat, passport.Scene, passport.Biomes);
            // Without a TerrainRandomiser, the text is only the scene and biome line.
            if (passport.Randomiser == null) { return _builder.ToString(); }
            _builder.Append('\n').AppendFormat(RandomiserFormat, passport.Randomiser, passport.RandomiserHash);
            foreach (string setting in passport.RandomiserSettings) { _builder.Append('\n').AppendFormat(ListItemFormat, setting); }
            return _builder.ToString();
        }

        string IntegrityList()
        {
            IntegrityScan integrity = _monitor.Integrity;
            _builder.Clear(); _builder.Append(IntegrityHeader);
            // GameHash is null until the first integrity scan, so AppendFormat prints an empty
            // field there until then.
            _builder.Append('\n').AppendFormat(GameFormat, integrity.GameVersion, integrity.GameHash, integrity.TablesCode, _monitor.Constants.Code);
            // TablesChanged compares against the first scan of the session, so once set it stays
            // until the tables hash back to that first code.
            if (integrity.TablesChanged) { _builder.Append('\n').AppendFormat(TablesChanged, ColorUtility.ToHtmlStringRGB(UiPalette.Cheat)); }
            AppendList(integrity.Patches, NoPatches, PatchesHeader);
            AppendList(integrity.Assemblies, NoAssemblies, AssembliesHeader);
            return _builder.ToString();
        }

        void AppendList(IReadOnlyList<string> lines, string none, string header)
        {
            // One colour covers the whole block: Clean when the list is empty, Cheat when it has
            // entries.
            string colour = ColorUtility.ToHtmlStringRGB(lines.Count == 0 ? UiPalette.Clean : UiPalette.Cheat);
            // The empty-list text or the header is chosen by count, and either one takes the
            // colour as its only argument.
            _builder.Append('\n').AppendFormat(lines.Count == 0 ? none : header, colour);
            foreach (string line in lines) { _builder.Append('\n').AppendFormat(ListItemFormat, line); }
        }

        string MushroomList()
        {
            MushroomTable table = _monitor.Mushrooms;
            // Returns before clearing the builder, since the NoMushrooms text needs no formatting.
            if (table.Entries.Count == 0) { return NoMushrooms; }
            _builder.Clear(); _builder.AppendFormat(MushroomsHeader, table.Code);
            foreach (MushroomEntry entry in table.Entries)
            {
                string colour = ColorUtility.ToHtmlStringRGB(entry.Good ? UiPalette.Clean : UiPalette.Cheat);
                // Good entries are coloured Clean and the rest Cheat, with the stamina bonus
                // printed as a percentage figure.
                _builder.Append('\n').AppendFormat(MushroomFormat, colour, entry.Mushrooms, entry.Effect, entry.Stamina);
            }
            return _builder.ToString();
        }

        string MapItemsLine()
        {
            IReadOnlyList<LootDraw> draws = _ledger.Map.Draws;
            // Map luck is evaluated again on every redraw, and no evaluation runs when nothing has
            // been recorded.
            string luck = draws.Count == 0 ? NoLuck : _text.OneIn(_math.Evaluate(draws).Chance);
            return string.Format(MapItemsFormat, luck, draws.Count);
        }

        string ItemsList(LuckReport report)
        {
            _builder.Clear(); _builder.Append(ItemsHeader);
            // Lists at most ShownItems entries, in the order the LuckReport gives them.
            for (int rank = 0; rank < report.Items.Count && rank < ShownItems; rank++)
            {
                ItemLuck line = report.Items[rank];
                // Each line shows the item name, the count received, the expected count to one
                // decimal, and the chance of getting at least that many.
                _builder.Append('\n').AppendFormat(ItemFormat, _ledger.NameOf(line.Item), line.Count, line.Expected, _text.OneIn(line.Chance));
            }
            return _builder.ToString();
        }

        string DrawsList(IReadOnlyList<LootDraw> draws)
        {
            _builder.Clear(); _builder.Append(DrawsHeader);
            // Walks backwards from the newest draw and stops after ShownDraws entries or at index
            // 0, whichever comes first.
            for (int index = draws.Count - 1; index >= 0 && index >= draws.Count - ShownDraws; index--)
            {
                LootDraw draw = draws[index];
                // The chance is the item's probability in that one roll, printed as a percentage
                // with one decimal.
                _builder.Append('\n').AppendFormat(DrawFormat, draw.Source, _ledger.NameOf(draw.Item), draw.Chance);
            }
            return _builder.ToString();
        }

        void Export()
        {
            try
            {
                // Passes the CheckIntegrity toggle and the chosen category, so the report reflects
                // the current settings.
                string path = _report.Write(Paths.BepInExRootPath, ReportVersion, _monitor, _ledger, _findings,
                    _settings.CheckIntegrity.Value, _settings.Category.Value);
                _exported.text = string.Format(ExportedFormat, path); _exported.color = UiPalette.Clean;
            }
            catch (IOException error) { _exported.text = string.Format(ExportFailedFormat, error.Message); _exported.color = UiPalette.Cheat; }
        }

        void ShowCategory()
        {
            RunCategory value = _settings.Category.Value;
            // Comparing a nullable with a value is false while it is null, so the first call
            // always falls through.
            if (_shownCategory == value) { return; }
            _shownCategory = value;
            _categoryHint.text = _rules.HintOf(value);
            foreach ((RunCategory category, Image image) in _categoryButtons)
            { image.sprite = category == value ? _ui.Sprites.ButtonSelected : _ui.Sprites.ButtonIdle; }
        }

        /// <summary>
        /// Sets the setting, then repaints the buttons immediately instead of waiting for the next
        /// Refresh.
        /// </summary>
        void Choose(RunCategory category) { _settings.Category.Value = category; ShowCategory(); }
        /// <summary>
        /// Refresh redraws only if the reset moved the ledger's Version, because the snapshot check
        /// still applies.
        /// </summary>
        void ResetRun() { _ledger.ResetRun(); Refresh(); }
        /// <summary>
        /// Clears today's tally the same way; the luck lines redraw only when the ledger's Version
        /// changes.
        /// </summary>
        void ResetToday() { _ledger.ResetToday(); Refresh(); }
    }
}
