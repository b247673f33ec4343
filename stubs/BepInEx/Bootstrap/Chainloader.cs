// Stand-in of BepInEx's BepInEx.Bootstrap.Chainloader: the loaded plug-ins by GUID, filled by the host program.
using System.Collections.Generic;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
}
