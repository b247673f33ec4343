using BepInEx.Configuration;
using UnityEngine.InputSystem;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Settings of the manager window itself, kept apart from the check switches so a host can
	/// rebind it like any other mod.
	/// </summary>
	public sealed class ManagerSettings
	{
		private const string Section = "Manager";
		/// <summary>
		/// Must stay within MinLogEntries and MaxLogEntries.
		/// </summary>
		private const int DefaultLogEntries = 500;

		/// <summary>Smallest log kept; a smaller value is quiet anyway and the slider needs a range.</summary>
		public const int MinLogEntries = 50;

		/// <summary>Largest log kept; findings are tiny, this bounds the window's memory instead of trimming silently.</summary>
		public const int MaxLogEntries = 5_000;

		/// <summary>Gets the manager window hotkey.</summary>
		public ManagerSettings(ConfigFile config)
		{
			ToggleKey = config.Bind(Section, "ToggleKey", Key.F6,
				"Key that opens or closes the Sentinel manager window (None = no key). Can also be picked inside the window.");
			// The key "MaxLogEntries" differs from the property name, and the key is what the
			// config file keeps. The range makes BepInEx clamp an out-of-range saved value.
			LogEntries = config.Bind(Section, "MaxLogEntries", DefaultLogEntries,
				new ConfigDescription("How many findings the manager window keeps (oldest are dropped first). Also editable in the Log tab.",
					new AcceptableValueRange<int>(MinLogEntries, MaxLogEntries)));
		}

		/// <summary>Gets the key that toggles the manager window.</summary>
		public ConfigEntry<Key> ToggleKey { get; }

		/// <summary>Gets how many findings the window keeps.</summary>
		public ConfigEntry<int> LogEntries { get; }
	}
}
