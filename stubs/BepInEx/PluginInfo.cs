// Stand-in of BepInEx's BepInEx.PluginInfo: one loaded plug-in, filled by the host program as it loads plug-ins.
namespace BepInEx;

public class PluginInfo
{
    public BepInPlugin Metadata { get; set; }

    public BaseUnityPlugin Instance { get; set; }

    /// <summary>The plug-in's assembly file.</summary>
    public string Location { get; set; }
}
