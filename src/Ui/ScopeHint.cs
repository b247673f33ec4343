using System;
using Photon.Pun;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PeakSentinel.Ui;
using PeakSentinel.Settings;

namespace PeakSentinel.Ui
{
    /// <summary>
    /// The line under a host-only setting — spelled out because it is the part people miss: whether
    /// the setting works only in a lobby they host, or protects them even elsewhere.
    /// </summary>
    public static class ScopeHint
    {
        private const string Format = "If on: {0}   {1}{2}";
        private const string EveryoneChip = "→ protects everyone";
        private const string YouChip = "→ protects only you";
        private const string LogOnlyChip = "→ only writes to the log";
        private const string NeedsHostChip = "→ does nothing now: you are not the host";
        private const string NotNeededChip = "→ not needed while you are the host";
        private const string AsHostEveryone = "   (as host: protects everyone)";

        /// <summary>The hint for a setting whose scope may depend on whether you are the host.</summary>
        public static string Text(string effect, Func<bool, HintScope> scope)
        {
            bool host = PhotonNetwork.IsMasterClient;
            HintScope now = scope(host);
            // The "as host" note appears only when you are not the host, the setting is not purely
            // local now, and hosting would make it protect everyone. For example: "→ does nothing
            // now: you are not the host   (as host: protects everyone)".
            bool extra = !host && now != HintScope.Local && scope(true) == HintScope.Everyone;
            return string.Format(Format, effect, Chip(now), extra ? RichText.Paint(AsHostEveryone, UiPalette.Clean) : string.Empty);
        }

        private static string Chip(HintScope scope)
        {
            switch (scope)
            {
                case HintScope.Everyone: return RichText.Paint(EveryoneChip, UiPalette.Clean);
                case HintScope.You: return RichText.Paint(YouChip, UiPalette.Text);
                case HintScope.NeedsHost: return RichText.Warning(NeedsHostChip);
                // Left unpainted, so it takes the label's own colour.
                case HintScope.NotNeeded: return NotNeededChip;
                // Any other scope reads as log-only.
                default: return LogOnlyChip;
            }
        }
    }
}
