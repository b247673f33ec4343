using System;
using System.Collections.Generic;
using Photon.Pun;
using BepInEx.Logging;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PeakSentinel.Ui;

namespace PeakSentinel.Ui
{
    /// <summary>
    /// Keeps a settings toggle and its config entry in sync: binding two-way, and dimming a toggle
    /// whose effect depends on another being on — "Delete only your own packages" does nothing while
    /// "Delete packages" is off, so it is shown dimmed rather than silently ignored.
    /// </summary>
    public sealed class SettingsBinder
    {
        private const float TextSize = 20f;
        private const float DisabledAlpha = 0.45f;
        private const float IndentStep = 38f;
        private const string HostOnly = "Blocking and kick work only while you are the host";
        private const float HintSize = 16f;

        private readonly UiFactory _ui;
        private readonly List<(Toggle Toggle, ConfigEntry<bool> Entry)> _bindings = new List<(Toggle, ConfigEntry<bool>)>();
        private readonly List<(Toggle Toggle, CanvasGroup Group, Func<bool> Enabled)> _dependents = new List<(Toggle, CanvasGroup, Func<bool>)>();
        private readonly List<GameObject> _hostNotes = new List<GameObject>();
        private readonly List<(TextMeshProUGUI Text, string Effect, Func<bool, HintScope> Scope)> _hints =
            new List<(TextMeshProUGUI, string, Func<bool, HintScope>)>();

        public SettingsBinder(UiFactory ui)
        {
            _ui = ui;
        }

        /// <summary>Adds a toggle bound two-way to <paramref name="entry"/>.</summary>
        public Toggle Bind(Transform parent, string label, ConfigEntry<bool> entry)
        {
            // A click writes straight into the config entry; Refresh copies the entry back so
            // changes made elsewhere show up too.
            Toggle toggle = _ui.Toggle(parent, label, TextSize, entry.Value, value => entry.Value = value);
            _bindings.Add((toggle, entry));
            return toggle;
        }

        /// <summary>The same toggle, shifted right by <paramref name="level"/> steps — how the page
        /// shows which toggles sit under another one.</summary>
        public Toggle BindIndented(Transform parent, int level, string label, ConfigEntry<bool> entry)
        {
            var box = _ui.Row(parent, 0f);
            // An empty spacer does the indenting: IndentStep × level, so level 2 is 76 wide.
            _ui.Fixed(_ui.Row(box, 0f), IndentStep * level, 0f);

            Toggle toggle = Bind(box, label, entry);
            _ui.Flexible(toggle, 1f, 0f);
            return toggle;
        }

        /// <summary>A toggle and the one that only matters while it is on, laid out in a pair:
        /// the suboption gets the fixed width given up front, and <see cref="Depend"/> dims it while
        /// the main toggle is off.</summary>
        public Toggle BindPair(Transform parent, string label, ConfigEntry<bool> main,
                               string secondLabel, ConfigEntry<bool> second, float secondWidth)
        {
            RectTransform row = _ui.Row(parent, 10f);
            _ui.Flexible(Bind(row, label, main), 1f, 0f);

            Toggle suboption = Bind(row, secondLabel, second);
            _ui.Fixed(suboption, secondWidth, 0f);
            // The condition reads main.Value at every Refresh, so the dimming follows the main
            // toggle however it was changed.
            Depend(suboption, () => main.Value);
            return suboption;
        }

        /// <summary>Dims <paramref name="toggle"/> while <paramref name="enabled"/> says its main
        /// setting is off, and uses it again once that changes.</summary>
        public void Depend(Toggle toggle, Func<bool> enabled)
        {
            // The toggle must carry a CanvasGroup, because Refresh dims it through that group's
            // alpha.
            _dependents.Add((toggle, toggle.GetComponent<CanvasGroup>(), enabled));
        }

        /// <summary>An indented line spelling out what a setting does and whom it protects, kept
        /// current by <see cref="Refresh"/> as you become or stop being the host.</summary>
        public void Hint(Transform parent, int level, string effect, Func<bool, HintScope> scope)
        {
            var row = _ui.Row(parent, 0f);
            // A hint sits one step deeper than toggles of the same level: level 1 gives a spacer
            // of 76.
            _ui.Fixed(_ui.Row(row, 0f), IndentStep * (level + 1), 0f);
            TextMeshProUGUI text = _ui.Label(row, string.Empty, HintSize, UiPalette.Notice, true);
            _ui.Flexible(text, 1f, 0f);
            _hints.Add((text, effect, scope));
        }

        /// <summary>A line shown only while you are not the host.</summary>
        public void HostNote(Transform parent)
        {
            _hostNotes.Add(_ui.Label(parent, HostOnly, TextSize, UiPalette.Suspicious, false).gameObject);
        }

        /// <summary>Reads the config entries into their toggles and updates every dependent. Called
        /// whenever the panel is shown and after any change made through it.</summary>
        public void Refresh()
        {
            foreach ((Toggle toggle, ConfigEntry<bool> entry) in _bindings)
                toggle.SetIsOnWithoutNotify(entry.Value);
            foreach ((Toggle toggle, CanvasGroup group, Func<bool> enabled) in _dependents)
            {
                bool on = enabled();
                // A dimmed toggle also stops taking clicks, at 45% opacity, so it cannot be
                // changed while its main setting is off.
                toggle.interactable = on;
                group.alpha = on ? 1f : DisabledAlpha;
            }
            foreach ((TextMeshProUGUI text, string effect, Func<bool, HintScope> scope) in _hints)
                text.text = ScopeHint.Text(effect, scope);
            foreach (GameObject note in _hostNotes)
                note.SetActive(!PhotonNetwork.IsMasterClient);
        }
    }
}
