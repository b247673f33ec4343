// Stand-in of BepInEx's BepInEx.Configuration.ConfigFile: a plug-in's settings, kept in a .cfg text file.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>
/// The file holds "[Section]" lines, "## description" comments and "Key = value" lines. Values
/// found there are taken by the entry bound under the same section and key; the file is
/// written again whenever an entry is bound or changed. Enumerating yields the bound entries
/// in the order they were bound.
/// </summary>
public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
{
    readonly List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> _entries = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();
    readonly Dictionary<ConfigDefinition, ConfigEntryBase> _bound = new Dictionary<ConfigDefinition, ConfigEntryBase>();
    // Values read from the file that no Bind has taken yet; they are written back unchanged.
    readonly Dictionary<ConfigDefinition, string> _saved = new Dictionary<ConfigDefinition, string>();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath)) Read();
        if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        => Bind(section, key, defaultValue, new ConfigDescription(description, null));

    /// <summary>Returns the entry already bound under section and key, else a new one holding the saved value or the default.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        var definition = new ConfigDefinition(section, key);
        if (_bound.TryGetValue(definition, out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;
        var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
        if (_saved.Remove(definition, out string saved)) entry.Load(saved);
        _entries.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(definition, entry));
        _bound.Add(definition, entry);
        Save();
        return entry;
    }

    public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal void Save()
    {
        var sections = new List<string>();
        foreach (var pair in _entries) if (!sections.Contains(pair.Key.Section)) sections.Add(pair.Key.Section);
        foreach (var pair in _saved) if (!sections.Contains(pair.Key.Section)) sections.Add(pair.Key.Section);
        var text = new StringBuilder();
        foreach (string section in sections)
        {
            text.Append('[').Append(section).AppendLine("]");
            foreach (var pair in _entries)
            {
                if (pair.Key.Section != section) continue;
                text.AppendLine();
                foreach (string line in (pair.Value.Description.Description ?? string.Empty).Split('\n'))
                    text.Append("## ").AppendLine(line.TrimEnd('\r'));
                text.Append(pair.Key.Key).Append(" = ").AppendLine(pair.Value.Serialize());
            }
            foreach (var pair in _saved)
            {
                if (pair.Key.Section != section) continue;
                text.AppendLine();
                text.Append(pair.Key.Key).Append(" = ").AppendLine(pair.Value);
            }
            text.AppendLine();
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    void Read()
    {
        string section = string.Empty;
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            int equals = line.IndexOf('=');
            if (equals < 0) continue;
            _saved[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
        }
    }
}
