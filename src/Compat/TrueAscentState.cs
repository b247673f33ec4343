using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Compat;

/// <summary>
/// What the True Final Ascent mod explains, so the audits do not take its doings for cheats.
/// The mod is found among the loaded plug-ins, the way MapPassport finds the terrain randomiser.
/// Without it every member is null, so nothing is excused on its account.
/// </summary>
public sealed class TrueAscentState
{
    /// <summary>
    /// The name the window shows. A plug-in counts when its GUID or name contains it, compared
    /// on letters and digits only and ignoring case, so "TrueFinalAscent" matches too.
    /// </summary>
    private const string ModName = "True Final Ascent";

    /// <summary>
    /// The setting shown as the mode: the first whose key contains this, else the only one.
    /// </summary>
    private const string ModeKey = "Mode";

    /// <summary>
    /// The audits ask on every sample, so the plug-in list is walked at most once a second.
    /// </summary>
    private const float LookupSeconds = 1f;

    private const string LandingFormat = "{0} landing";
    private const string LateJoinFormat = "{0}, given on joining";

    private static readonly string Marker = Squeeze(ModName);

    private PluginInfo _plugin;
    private ConfigEntryBase _mode;
    private bool _lookedUp;
    private float _lookedUpAt;

    /// <summary>
    /// The mod's mode setting as it stands now, readable outside a room too; its version when it
    /// has no such setting, and null when the mod is not loaded.
    /// </summary>
    public string ModeName
    {
        get
        {
            if (!Present()) return null;
            return _mode != null
                ? Convert.ToString(_mode.BoxedValue, CultureInfo.InvariantCulture)
                : _plugin.Metadata.Version.ToString();
        }
    }

    /// <summary>An effect that had no other source. A late joiner is one spawned in the last minute.</summary>
    public string EffectCause(Character character, Affliction.AfflictionType effect, bool lateJoiner)
    {
        if (!Present()) return null;
        return lateJoiner ? string.Format(LateJoinFormat, ModName) : ModName;
    }

    public string MovementCause(Character character) => Present() ? ModName : null;

    /// <summary>A player moving or reviving themselves.</summary>
    public string LandingCause(Character character) => Present() ? string.Format(LandingFormat, ModName) : null;

    /// <summary>An item a player spawned out of nowhere.</summary>
    public string SpawnCause(PhotonView view) => Present() ? ModName : null;

    public string StaminaCause(Character character) => Present() ? ModName : null;

    /// <summary>A status that stayed where it was after eating.</summary>
    public string StatusCause(Character character, CharacterAfflictions.STATUSTYPE status) => Present() ? ModName : null;

    private bool Present()
    {
        var now = Time.unscaledTime;
        // A clock that went back (a new session) also looks again.
        if (!_lookedUp || now - _lookedUpAt >= LookupSeconds || now < _lookedUpAt)
        {
            _lookedUp = true;
            _lookedUpAt = now;
            LookUp();
        }
        return _plugin != null;
    }

    private void LookUp()
    {
        // The first match wins. A plug-in that is listed but has no instance is not loaded.
        var info = Chainloader.PluginInfos.Values.FirstOrDefault(found => Names(found.Metadata.GUID) || Names(found.Metadata.Name));
        _plugin = info == null || info.Instance == null ? null : info;
        _mode = _plugin == null ? null : ModeOf(_plugin.Instance.Config);
    }

    private static ConfigEntryBase ModeOf(ConfigFile config)
    {
        var settings = new List<ConfigEntryBase>();
        foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> setting in config)
        {
            if (setting.Key.Key.IndexOf(ModeKey, StringComparison.OrdinalIgnoreCase) >= 0) return setting.Value;
            settings.Add(setting.Value);
        }
        return settings.Count == 1 ? settings[0] : null;
    }

    private static bool Names(string text) => text != null && Squeeze(text).Contains(Marker);

    private static string Squeeze(string text)
    {
        var letters = new StringBuilder(text.Length);
        foreach (var letter in text)
            if (char.IsLetterOrDigit(letter)) letters.Append(char.ToLowerInvariant(letter));
        return letters.ToString();
    }
}
