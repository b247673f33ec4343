using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Rate limits of the flood checks; kept separate from the other switches so a server
	/// can loosen the limits without touching the rest.
	/// </summary>
	public sealed class FloodSettings
	{
		private const string Section = "Flood";

		/// <summary>Gets the flood limits.</summary>
		public FloodSettings(ConfigFile config)
		{
			// Example: with 60 and FloodSeconds 3, a player sending 61 commands in each of three
			// seconds in a row is flagged. One burst of 200 in a single second is not.
			MaxRpcPerSecond = config.Bind(Section, "MaxRpcPerSecond", 60,
				"More commands (RPC) than this from one player in one second count as a flood (lag or crash cheats).");
			MaxSpawnsPerSecond = config.Bind(Section, "MaxSpawnsPerSecond", 20,
				"More network object spawns than this from one player in one second count as a flood.");
			MaxObjectEventsPerSecond = config.Bind(Section, "MaxObjectEventsPerSecond", 15,
				"More object destroys and ownership changes than this from one player in one second count as a flood.");
			FloodSeconds = config.Bind(Section, "FloodSeconds", 3,
				"A flood counts only when a player stays over a limit this many seconds in a row (the game itself sends short legit bursts, for example when someone joins).");
			// This limit is counted per minute, unlike the per-second limits above.
			MaxBuildsPerMinute = config.Bind(Section, "MaxBuildsPerMinute", 6,
				"More placed buildables (flags and similar) than this from one player in one minute count as build spam.");
		}

		/// <summary>Gets the command limit.</summary>
		public ConfigEntry<int> MaxRpcPerSecond { get; }

		/// <summary>Gets the spawn limit.</summary>
		public ConfigEntry<int> MaxSpawnsPerSecond { get; }

		/// <summary>Gets the object event limit.</summary>
		public ConfigEntry<int> MaxObjectEventsPerSecond { get; }

		/// <summary>Gets how long a limit must be exceeded in a row.</summary>
		public ConfigEntry<int> FloodSeconds { get; }

		/// <summary>Gets the build limit per minute.</summary>
		public ConfigEntry<int> MaxBuildsPerMinute { get; }
	}
}
