// Stand-in of the game's executable with BepInEx's loader: lays out the BepInEx folders, loads the plug-in and plays a scenario file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Host;

public static class Program
{
    /// <summary>Host SCENARIO-FILE [ROOT-FOLDER]</summary>
    public static int Main(string[] args)
    {
        if (args.Length is < 1 or > 2)
        {
            Console.Error.WriteLine("usage: Host SCENARIO-FILE [ROOT-FOLDER]");
            return 2;
        }
        if (!File.Exists(args[0]))
        {
            Console.Error.WriteLine("no scenario file " + args[0]);
            return 2;
        }
        string[] lines = File.ReadAllLines(args[0]);
        string root = args.Length == 2 ? args[1] : Directory.CreateTempSubdirectory("peaksentinel-").FullName;
        if (args.Length == 1) Console.WriteLine("Root folder: " + root);
        Loader.LayOut(root);
        GameObject plugins = Loader.Load(typeof(PeakSentinel.SentinelPlugin).Assembly);
        new Scenario().Run(lines);
        Loader.Unload(plugins);
        return 0;
    }
}

/// <summary>What BepInEx does at the game's start and end.</summary>
public static class Loader
{
    /// <summary>Creates ROOT/BepInEx, ROOT/BepInEx/config and the game's managed folder, and points Paths at them.</summary>
    public static void LayOut(string root)
    {
        root = Path.GetFullPath(root);
        Paths.BepInExRootPath = Directory.CreateDirectory(Path.Combine(root, "BepInEx")).FullName;
        Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config")).FullName;
        Paths.ManagedPath = Directory.CreateDirectory(Path.Combine(root, "Game_Data", "Managed")).FullName;
    }

    /// <summary>
    /// Registers every [BepInPlugin] class of the assembly in Chainloader.PluginInfos and adds it to
    /// one new GameObject (its Awake runs there); returns that object.
    /// </summary>
    public static GameObject Load(Assembly assembly)
    {
        var manager = new GameObject("BepInEx");
        foreach (Type type in assembly.GetTypes())
        {
            var metadata = type.GetCustomAttribute<BepInPlugin>();
            if (metadata == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
            var info = new PluginInfo { Metadata = metadata, Location = assembly.Location };
            Chainloader.PluginInfos[metadata.GUID] = info;
            try
            {
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error loading [{metadata.Name} {metadata.Version}]: {e}");
            }
        }
        return manager;
    }

    /// <summary>Destroys the plug-ins' object and runs the frame that carries the destroy out (OnDestroy runs).</summary>
    public static void Unload(GameObject manager)
    {
        UnityEngine.Object.Destroy(manager);
        EngineLoop.RunFrame();
    }
}

/// <summary>
/// Plays scenario lines, one command a line; '#' at the start of a line or after a space starts a
/// comment. A wrong line is reported with its line number and the next line runs.
/// </summary>
public sealed class Scenario
{
    readonly Dictionary<string, Action<string[]>> _commands;

    public Scenario()
    {
        _commands = new Dictionary<string, Action<string[]>>(StringComparer.Ordinal)
        {
            ["wait"] = args => EngineLoop.Run(Seconds(args)),
        };
    }

    /// <summary>Runs the lines in order; returns the reports of the wrong ones ("line N: why"), also printed.</summary>
    public List<string> Run(IEnumerable<string> lines)
    {
        var wrong = new List<string>();
        int number = 0;
        foreach (string line in lines)
        {
            number++;
            string[] words = Uncomment(line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                if (!_commands.TryGetValue(words[0], out Action<string[]> command)) throw new ArgumentException($"unknown command '{words[0]}'");
                command(words[1..]);
            }
            catch (Exception e)
            {
                string report = $"line {number}: {(e is ArgumentException ? e.Message : e.ToString())}";
                wrong.Add(report);
                Console.WriteLine(report);
            }
        }
        return wrong;
    }

    static string Uncomment(string line)
    {
        for (int i = 0; i < line.Length; i++)
            if (line[i] == '#' && (i == 0 || char.IsWhiteSpace(line[i - 1]))) return line.Substring(0, i);
        return line;
    }

    static float Seconds(string[] args)
    {
        if (args.Length != 1 || !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || !(seconds >= 0) || float.IsInfinity(seconds))
            throw new ArgumentException("wait takes SECONDS, one number of 0 or more");
        return seconds;
    }
}
