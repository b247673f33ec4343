using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine.SceneManagement;
using Zorro.Core;

namespace PeakSentinel.Speedrun
{
    // Which map is being played: the scene, the biome order, and the terrain randomiser mod
    // with its file hash and settings, if one is loaded.
    public sealed class MapPassport
    {
        public String Scene { get; private set; } = String.Empty;
        public String Biomes { get; private set; } = String.Empty;
        public String Randomiser { get; private set; }
        public String RandomiserHash { get; private set; }
        public IReadOnlyList<String> RandomiserSettings => _randomiserSettings;
        public Int32 Version { get; private set; }

        // Cheap to call often: rebuilt only when the scene or the biome order changed.
        public void Refresh()
        {
            var scene = SceneManager.GetActiveScene().name;
            var biomes = BiomeNames();
            // The randomiser is reread only when the scene or biome order changes. A change to its
            // settings alone shows up at the next such change.
            if (scene == Scene && biomes == Biomes) return;
            Scene = scene;
            Biomes = biomes;
            ReadRandomiser();
            Version++;
        }

        // A scene with no map has no biome order to report.
        private String BiomeNames()
        {
            var map = MapHandler.Instance;
            return map == null || map.biomes == null ? String.Empty : string.Join(NameSeparator, map.biomes.Select(biome => biome.ToString()));
        }

        private void ReadRandomiser()
        {
            // Cleared first, so a randomiser that is no longer found leaves nothing behind.
            _randomiserSettings.Clear();
            Randomiser = null;
            RandomiserHash = null;

            // Any plugin whose GUID or name contains the marker counts. The first match wins.
            var info = Chainloader.PluginInfos.Values.FirstOrDefault(found => found.Metadata.GUID.Contains(RandomiserMarker) || found.Metadata.Name.Contains(RandomiserMarker));
            // A plugin that is listed but has no instance is reported as not loaded.
            if (info == null || info.Instance == null) return;

            Randomiser = string.Format(PluginFormat, info.Metadata.Name, info.Metadata.Version);
            RandomiserHash = _hash.Short(info.Location);
            // Each setting becomes one "Section.Key = value" line, in the order the config gives
            // them.
            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> setting in info.Instance.Config)
                _randomiserSettings.Add(string.Format(SettingFormat, setting.Key.Section, setting.Key.Key, setting.Value.BoxedValue));
        }

        private readonly List<String> _randomiserSettings = new List<String>();
        private readonly FileHash _hash = new FileHash();

        private const String RandomiserMarker = "TerrainRandom";
        private const String NameSeparator = ", ";
        private const String SettingFormat = "{0}.{1} = {2}";
        private const String PluginFormat = "{0} {1}";
    }
}
