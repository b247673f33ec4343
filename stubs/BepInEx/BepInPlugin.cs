// Stand-in of BepInEx's BepInEx.BepInPlugin attribute: a plug-in's GUID, name and version.
using System;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version)
    {
        GUID = guid;
        Name = name;
        Version = System.Version.Parse(version);
    }

    public string GUID { get; }

    public string Name { get; }

    public Version Version { get; }
}
