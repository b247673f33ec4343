// Stand-in of BepInEx's BepInEx.Configuration.ConfigEntryBase and ConfigEntry<T>: one setting whose value is saved by its ConfigFile.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BepInEx.Configuration;

public abstract class ConfigEntryBase
{
    internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, ConfigDescription description)
    {
        ConfigFile = configFile;
        Definition = definition;
        Description = description;
    }

    internal ConfigFile ConfigFile { get; }

    internal ConfigDefinition Definition { get; }

    internal ConfigDescription Description { get; }

    public abstract object BoxedValue { get; }

    /// <summary>Takes a value written in the file; one that does not parse leaves the value as it is.</summary>
    internal abstract void Load(string text);

    /// <summary>The value as the file keeps it: bool as true/false, numbers invariant, enums by name.</summary>
    internal string Serialize() => BoxedValue switch
    {
        bool flag => flag ? "true" : "false",
        Enum name => name.ToString(),
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        object other => other.ToString(),
        null => string.Empty,
    };
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(configFile, definition, description)
    {
        _value = Clamp(defaultValue);
    }

    /// <summary>Setting a new value clamps it to the acceptable values and saves the file.</summary>
    public T Value
    {
        get => _value;
        set
        {
            value = Clamp(value);
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            ConfigFile.Save();
        }
    }

    public override object BoxedValue => _value;

    internal override void Load(string text)
    {
        object parsed;
        try
        {
            parsed = typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
        {
            return;
        }
        _value = Clamp((T)parsed);
    }

    T Clamp(T value) => Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
}
