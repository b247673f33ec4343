using BepInEx.Configuration;
using PeakSentinel.Speedrun;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Switches for the speedrunner checker, grouped as one module apart from the Cheat
	/// detection section. Every switch defaults to off: it reads odds and the game's values,
	/// never changes what the player sends, and writes only to this mod's own files.
	/// </summary>
	public sealed class SpeedrunSettings
	{
		private const string Section = "Speedrun";

		/// <summary>Gets the speedrun switches.</summary>
		public SpeedrunSettings(ConfigFile config)
		{
			// The enum is saved by member name, so renaming a RunCategory member leaves a saved
			// value that no longer matches. Category is the only switch here not off by default,
			// and its default runs every check.
			Category = config.Bind(Section, "Category", RunCategory.NoMajorGlitches,
				"Speedrun category preset. NoMajorGlitches: every check. Glitched and Any: flight, speed and fall damage checks on yourself are off, because flight glitches and Glider Rest are allowed there.");
			TrackLuck = config.Bind(Section, "TrackLuck", false,
				"Log every chest and map item rolled while you are the host with the game's own odds, show the loot luck of this run and of today and the mushroom table of the map.");
			CheckIntegrity = config.Bind(Section, "CheckIntegrity", false,
				"Check the game while you play: other mods patching loot and randomness, code loaded from outside the game and BepInEx, fingerprints of the game DLL, loot tables and movement constants, game speed and time scale.");
			// This is distinct from CheckMyself in the Cheat detection section: same key,
			// different section, and this one defaults to off. It also drives the fall damage
			// check, which RunRules turns off outside NMG.
			CheckMyself = config.Bind(Section, "CheckMyself", false,
				"Run Sentinel's flight, speed and stamina checks on yourself too, and check that a hard landing really hurts you.");
			RecordRun = config.Bind(Section, "RecordRun", false,
				"Keep a speedrun journal file per day: every attempt with its number, time and run ID, chests and alerts, chained by hashes so lines cannot be edited or removed unnoticed.");
			ShowOverlay = config.Bind(Section, "ShowOverlay", false,
				"Show the speedrun overlay in the top right corner: loot luck with a clover, Sentinel version, attempt number, run ID and the integrity state.");
		}

		/// <summary>Gets the speedrun category preset.</summary>
		public ConfigEntry<RunCategory> Category { get; }

		/// <summary>Gets the loot luck logging off the game's own rolls.</summary>
		public ConfigEntry<bool> TrackLuck { get; }

		/// <summary>Gets the game integrity checks.</summary>
		public ConfigEntry<bool> CheckIntegrity { get; }

		/// <summary>Gets the opt-in checks on the player's own flight, stamina and fall damage.</summary>
		public ConfigEntry<bool> CheckMyself { get; }

		/// <summary>Gets the signed run journal per day.</summary>
		public ConfigEntry<bool> RecordRun { get; }

		/// <summary>Gets the on-screen overlay.</summary>
		public ConfigEntry<bool> ShowOverlay { get; }
	}
}
