// The one shared fixture of the tests: a fresh game for each test, with the plug-in loaded the way the host program
// loads it (Awake, the Harmony patches), driven through the host program's scenario lines and the stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Host;
using PeakSentinel.Patches;
using PeakSentinel.Reporting;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeakSentinel.Tests;

public sealed class Lobby : IDisposable
{
    static readonly TextWriter Terminal = Console.Out;

    readonly StringWriter _console = new StringWriter();
    readonly GameObject _plugins;
    readonly Scenario _scenario;

    /// <summary>Loads the plug-in into a new root folder (kept when given, as for a restart).</summary>
    public Lobby(string root = null)
    {
        GameLevel.Reset();
        Chainloader.PluginInfos.Clear();
        Root = root ?? Directory.CreateTempSubdirectory("peaksentinel-test-").FullName;
        Loader.LayOut(Root);
        Console.SetOut(_console);
        _plugins = Loader.Load(typeof(SentinelPlugin).Assembly);
        _scenario = new Scenario();
    }

    public string Root { get; }

    /// <summary>Everything printed so far: the plug-in's log, the feed, the sends, the RPCs the game ran.</summary>
    public string Log => _console.ToString();

    public IReadOnlyList<FindingLog.Finding> Findings => SentinelHooks.Findings.Findings;

    public List<string> Sent => PhotonNetwork.Outbox;

    public ConfigFile Config => Chainloader.PluginInfos[SentinelPlugin.Guid].Instance.Config;

    /// <summary>Plays scenario lines; a wrong line fails the test.</summary>
    public void Run(params string[] lines) => Assert.Empty(_scenario.Run(lines));

    /// <summary>Opens the window on that tab, as the user does.</summary>
    public void OpenTab(string tab) => Run("key F6", "wait 0.3", "click " + tab, "wait 0.3");

    /// <summary>The visible texts of the open window and the overlay, one a line.</summary>
    public static string Screen() => string.Join("\n", EventSystem.VisibleTexts());

    /// <summary>The component of the first live, active object that has one.</summary>
    public static T Live<T>() where T : Component =>
        EngineLoop.GameObjects.Where(live => live.activeInHierarchy).Select(live => live.GetComponent<T>()).FirstOrDefault(found => found != null);

    /// <summary>Changes a setting as the window does (the entry is the one the plug-in bound).</summary>
    public void Set<T>(string section, string key, T value) => Config.Bind(section, key, value, string.Empty).Value = value;

    public void Dispose()
    {
        Loader.Unload(_plugins);
        GameLevel.Reset();
        Chainloader.PluginInfos.Clear();
        Console.SetOut(Terminal);
    }
}
