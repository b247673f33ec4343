using BepInEx.Configuration;

namespace PeakSentinel.Settings;

/// <summary>
/// Configuration for the stamina check: when a player whose stamina does not go down while sprinting
/// or climbing is reported, and whether the numbers behind it are written to the debug trace.
/// </summary>
public sealed class StaminaSettings
{
    private const string Section = "Stamina";

    public StaminaSettings(ConfigFile config)
    {
        // Read as a duration in seconds. With 4, a player must sprint or climb for 4 seconds in a
        // row without their stamina going down before they are reported.
        FlagSeconds = config.Bind(
            Section, "FlagSeconds", 4f,
            "How long a player must sprint or climb without their stamina going down before they are reported (seconds).");
        // A rise smaller than this does not count as eating and does not restart the check. With
        // 0.02, a rise from 0.30 to 0.31 is ignored and one to 0.33 counts.
        MinDrop = config.Bind(
            Section, "MinDrop", 0.02f,
            "Bonus stamina (0..1) must rise at least this much for the check to treat it as food and start over.");
        // Measured on the horizontal plane only, so vertical speed never makes a move count as
        // sprinting.
        MinSprintSpeed = config.Bind(
            Section, "MinSprintSpeed", 3f,
            "Sprinting counts only while the player actually moves faster than this (m/s, horizontal).");
        TraceSamples = config.Bind(
            Section, "TraceSamples", true,
            "Write STAMINA lines with the numbers of every sprinting or climbing player to the debug trace twice a second, for tuning.");
    }

    public ConfigEntry<float> FlagSeconds { get; }
    public ConfigEntry<float> MinDrop { get; }
    public ConfigEntry<float> MinSprintSpeed { get; }
    public ConfigEntry<bool> TraceSamples { get; }
}
