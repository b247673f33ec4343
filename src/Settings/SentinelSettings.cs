using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Every switch, bound to the plugin's BepInEx config file and grouped by what it controls.
	/// </summary>
	public sealed class SentinelSettings
	{
		/// <summary>Binds all switches.</summary>
		public SentinelSettings(ConfigFile config, string traceFile)
		{
			// All groups bind into the same ConfigFile, each under its own section. That is why
			// keys such as CheckMyself and Flight can repeat across groups without clashing.
			Debug = new DebugSettings(config, traceFile);
			Manager = new ManagerSettings(config);
			Protection = new ProtectionSettings(config);
			Detection = new DetectionSettings(config);
			Other = new OtherSettings(config);
			Flood = new FloodSettings(config);
			Flight = new FlightSettings(config);
			Stamina = new StaminaSettings(config);
			Speedrun = new SpeedrunSettings(config);
		}

		/// <summary>Gets the trace switches.</summary>
		public DebugSettings Debug { get; }

		/// <summary>Gets the manager window settings.</summary>
		public ManagerSettings Manager { get; }

		/// <summary>Gets the communication anticheat switches.</summary>
		public ProtectionSettings Protection { get; }

		/// <summary>Gets the cheat detection switches.</summary>
		public DetectionSettings Detection { get; }

		/// <summary>Gets the game fix switches.</summary>
		public OtherSettings Other { get; }

		/// <summary>Gets the flood limits.</summary>
		public FloodSettings Flood { get; }

		/// <summary>Gets the fly cheat thresholds.</summary>
		public FlightSettings Flight { get; }

		/// <summary>Gets the infinite stamina thresholds.</summary>
		public StaminaSettings Stamina { get; }

		/// <summary>Gets the speedrun checks, off by default.</summary>
		public SpeedrunSettings Speedrun { get; }
	}
}
