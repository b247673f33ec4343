// Stand-in of BepInEx's BepInEx.Configuration.ConfigDescription: a setting's description and its acceptable values.
namespace BepInEx.Configuration;

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }

    public AcceptableValueBase AcceptableValues { get; }
}
