// Stand-in of BepInEx's BepInEx.BaseUnityPlugin: a plug-in's Config and Logger exist before its Awake runs.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

public abstract class BaseUnityPlugin : MonoBehaviour
{
    /// <summary>Reads the class's [BepInPlugin]: Config is &lt;Paths.ConfigPath&gt;/&lt;GUID&gt;.cfg, Logger is named after the plug-in.</summary>
    protected BaseUnityPlugin()
    {
        var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
            ?? throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin]");
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        Logger = new ManualLogSource(metadata.Name);
    }

    public ConfigFile Config { get; }

    protected ManualLogSource Logger { get; }
}
