/*
 * Shows a top-right speedrun panel with a clover icon and one rich-text label. It polls on a
 * half-second unscaled timer and rebuilds the text only when a key of ledger, monitor and journal
 * versions plus the relevant settings changes. Initialize must run before the first Update,
 * because Update reads the settings, ledger and monitor it stores. The canvas is built lazily once
 * the game font is available and rebuilt if that font changes. The label takes the connection
 * feed's font and material once the feed exists.
 */
using System.Collections.Generic;
using PeakSentinel.Speedrun;
using PeakSentinel.Settings;
using PeakSentinel.Reporting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui
{
    /// <summary>
    /// The speedrun panel in the top-right corner, with its clover to the left of its
    /// text. The first line shows the measured luck of this run, followed by the day's
    /// luck in smaller type; the small second line is the mod version plus the
    /// category, run and integrity.
    /// </summary>
    public sealed class SpeedrunOverlay : MonoBehaviour
    {
        private const string CanvasName = "PeakSentinelSpeedrun";
        private const int SortingOrder = 250;
        /// <summary>
        /// Unscaled time keeps the refresh running while the game's time scale is zero.
        /// </summary>
        private const float RefreshSeconds = 0.5f;
        private const float IconSize = 30f;
        private const float TextSize = 20f;
        private const float Margin = 18f;
        private const float FallbackOutline = 0.12f;
        /// <summary>
        /// In these formats, {0} receives an RGB hex colour without '#' and {1} the text. The size
        /// and colour tags are TextMeshPro rich text.
        /// </summary>
        private const string RunFormat = "<size=115%><color=#{0}>{1}</color></size>";
        private const string TodayFormat = "   <size=75%><color=#{0}>today {1}</color></size>";
        private const string NoChests = "no chests yet";
        private const string InfoFormat = "<size=70%><color=#{0}>{1}</color></size>";
        private const string LineBreak = "\n";
        private const string VersionFormat = "Sentinel {0}";
        private const string AttemptFormat = "attempt {0}";
        private const string RunIdFormat = "run {0}";
        private const string IntegrityClean = "integrity OK";
        private const string IntegrityAlertsFormat = "{0} alerts";
        private const string InfoSeparator = " · ";

        private readonly LuckMath _math = new LuckMath();
        private readonly LuckText _text = new LuckText();
        private readonly List<string> _info = new List<string>();
        private readonly RunRules _rules = new RunRules();

        private SuspicionReport _report;
        private LootLedger _ledger;
        private SpeedrunMonitor _monitor;
        private SpeedrunSettings _settings;
        private string _version;

        private GameObject _canvas;
        private TMP_FontAsset _font;
        private Image _clover;
        private TextMeshProUGUI _label;

        private float _nextRefresh;
        /// <summary>
        /// This key was last rendered, and Build resets it to these placeholders. The -1 versions
        /// make the next comparison differ unless a source itself reports -1, so a new label is
        /// filled.
        /// </summary>
        private (int Loot, int Monitor, int Journal, RunCategory Category, bool Luck, bool Integrity, bool Record) _shown = (-1, -1, -1, RunCategory.NoMajorGlitches, false, false, false);
        /// <summary>
        /// Build clears this flag so each newly built label copies the feed style again.
        /// </summary>
        private bool _styled;

        private static readonly Color Quiet = new Color(0.85f, 0.85f, 0.85f, 1f);
        private static readonly Color AlertColor = new Color(1f, 0.45f, 0.4f, 1f);

        public void Initialize(
            SuspicionReport report,
            LootLedger ledger,
            SpeedrunMonitor monitor,
            SpeedrunSettings settings,
            string version)
        {
            _report = report;
            _ledger = ledger;
            _monitor = monitor;
            _settings = settings;
            _version = version;
        }

        private void Update()
        {
            if (Time.unscaledTime < _nextRefresh) return;
            _nextRefresh = Time.unscaledTime + RefreshSeconds;

            // Hiding only deactivates the canvas. The label keeps its text and _shown stays as it
            // was, so showing it again redraws only if the key has changed meanwhile.
            if (!_settings.ShowOverlay.Value)
            {
                Hide();
                return;
            }

            TMP_FontAsset font = GameFonts.Main();
            // When no font is available yet, nothing is built; the next tick tries again.
            if (font == null) return;

            if (_canvas == null || _font != font) Build(font);
            // This is retried every tick until the feed exists, then becomes a no-op until the
            // next Build.
            StyleLikeFeed();
            _canvas.SetActive(true);

            (int Loot, int Monitor, int Journal, RunCategory Category, bool Luck, bool Integrity, bool Record) key =
                (_ledger.Version, _monitor.Version, _monitor.Journal.Version, _settings.Category.Value,
                 _settings.TrackLuck.Value, _settings.CheckIntegrity.Value, _settings.RecordRun.Value);
            if (key.Loot != _shown.Loot || key.Monitor != _shown.Monitor || key.Journal != _shown.Journal || key.Category != _shown.Category
                || key.Luck != _shown.Luck || key.Integrity != _shown.Integrity || key.Record != _shown.Record)
            {
                Show(key.Luck, key.Integrity, key.Record);
            }
            // _shown is stored every tick, whether or not Show ran.
            _shown = key;
        }

        private void OnDestroy()
        {
            if (_canvas != null) Destroy(_canvas);
        }

        /// <summary>Called again when the game's font changes.</summary>
        private void Build(TMP_FontAsset font)
        {
            // This destroys the previous canvas and its children, so _clover and _label are
            // replaced below.
            if (_canvas != null) Destroy(_canvas);
            _font = font;

            UiFactory factory = new UiFactory(font);
            _canvas = factory.Canvas(CanvasName, SortingOrder);
            // With its raycaster disabled, the overlay receives no pointer events, so clicks reach
            // whatever lies beneath it.
            _canvas.GetComponent<GraphicRaycaster>().enabled = false;
            // The canvas outlives scene loads; OnDestroy is what removes it.
            DontDestroyOnLoad(_canvas);

            // A row anchored to the top-right corner, the clover to the left of the text.
            RectTransform panel = factory.Row(_canvas.transform, 6f);
            panel.anchorMin = Vector2.one;
            panel.anchorMax = Vector2.one;
            panel.pivot = Vector2.one;
            // Anchor and pivot both sit at the top-right corner, so this offset places the row 18
            // units left of and below that corner.
            panel.anchoredPosition = new Vector2(-Margin, -Margin);
            // The fitter makes the row grow to its preferred size as the label text changes.
            // Because the pivot is top-right, it grows leftward and downward.
            ContentSizeFitter fit = panel.gameObject.AddComponent<ContentSizeFitter>();
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _clover = factory.Icon(panel, factory.Clover, IconSize);
            _label = factory.Label(panel, string.Empty, TextSize, Color.white, rich: true);
            _label.textWrappingMode = TextWrappingModes.NoWrap;
            _label.alignment = TextAlignmentOptions.TopRight;
            // This black outline applies to the default material. StyleLikeFeed later replaces the
            // shared material with the feed's.
            _label.outlineWidth = FallbackOutline;
            _label.outlineColor = new Color32(0, 0, 0, 255);

            _styled = false;
            _shown = (-1, -1, -1, RunCategory.NoMajorGlitches, false, false, false);
        }

        /// <summary>
        /// Copies the font and material of the connection feed once it exists.
        /// </summary>
        private void StyleLikeFeed()
        {
            PlayerConnectionLog feed = _report.Feed;
            if (_styled || feed == null) return;
            _styled = true;
            _label.font = feed.text.font;
            _label.fontSharedMaterial = feed.text.fontSharedMaterial;
            Relayout();
        }

        private void Show(bool luck, bool integrity, bool record)
        {
            string headline = luck ? Part(RunFormat, _ledger.Run) + Part(TodayFormat, _ledger.Today) : string.Empty;
            // The clover appears only when there is a luck headline.
            _clover.gameObject.SetActive(luck);

            _info.Clear();
            _info.Add(string.Format(VersionFormat, _version));
            _info.Add(_rules.LabelOf(_settings.Category.Value));
            // Without a run id, the attempt and run items are left out even when recording is on.
            if (record && _monitor.Journal.RunId.Length > 0)
            {
                _info.Add(string.Format(AttemptFormat, _monitor.Journal.Attempt));
                _info.Add(string.Format(RunIdFormat, _monitor.Journal.RunId));
            }
            bool alerted = _monitor.Alerts.Count > 0;
            // Alerts are shown even when the integrity setting is off. With the setting on and no
            // alerts, the line reads "integrity OK" instead.
            if (integrity || alerted)
            {
                _info.Add(alerted
                    ? string.Format(IntegrityAlertsFormat, _monitor.Alerts.Count)
                    : IntegrityClean);
            }

            // The whole info line turns red when any alert exists, not only the alert count. For
            // example, with record on, a run id set and integrity on with no alerts, five grey
            // items are joined by " · ".
            string hex = ColorUtility.ToHtmlStringRGB(alerted ? AlertColor : Quiet);
            string detail = string.Format(InfoFormat, hex, string.Join(InfoSeparator, _info));
            // With luck tracking off, the headline is empty and the label holds only the small
            // info line, with no leading break.
            _label.text = headline.Length == 0 ? detail : headline + LineBreak + detail;
            Relayout();
        }

        /// <summary>
        /// Rebuilds the layout now, not at the next frame's layout pass.
        /// </summary>
        private void Relayout()
        {
            _label.ForceMeshUpdate();
            // The label's parent is the row from Build, so this resizes the panel in the same
            // frame as the text change.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_label.transform.parent);
        }

        /// <summary>
        /// The better the roll, the brighter the color.
        /// </summary>
        private string Part(string format, LootTally tally)
        {
            // A tally with no draws skips evaluation and shows "no chests yet" in grey.
            if (tally.Draws.Count == 0)
            {
                return string.Format(format, ColorUtility.ToHtmlStringRGB(Quiet), NoChests);
            }
            double chance = _math.Evaluate(tally.Draws).Chance;
            // The same Chance value picks both the colour and the displayed text.
            return string.Format(format, ColorUtility.ToHtmlStringRGB(_text.BrightColorOf(chance)), _text.OneIn(chance));
        }

        private void Hide()
        {
            if (_canvas != null) _canvas.SetActive(false);
        }
    }
}
