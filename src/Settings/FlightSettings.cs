using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Thresholds of the fly cheat check. Honest falls always accelerate, so a player airborne
	/// while their vertical speed does not drop means gravity is not acting on them.
	/// </summary>
	public sealed class FlightSettings
	{
		private const string Section = "Flight";

		/// <summary>Gets the thresholds.</summary>
		public FlightSettings(ConfigFile config)
		{
			// Lengths are meters, speeds m/s and times seconds. MaxGravityDrop and FastFallSpeed
			// are negative because downward speed is negative.
			MinGroundDistance = config.Bind(Section, "MinGroundDistance", 1.8f,
				"A player counts as airborne only higher than this above the terrain under them (meters, own raycast; the player's grounded flag counts only when the ground point it reports is real terrain right next to them, so a foot on a ledge edge is not flying).");
			GroundProbeRadius = config.Bind(Section, "GroundProbeRadius", 0.5f,
				"Width of the probe that looks for ground under the player (meters, sphere radius). A thin ray missed ledges when a player stood with one foot on an edge.");
			WindowSeconds = config.Bind(Section, "WindowSeconds", 1.5f,
				"Length of the window over which the vertical speed change is measured (seconds).");
			// Example: at Unity's default gravity of 9.81 m/s², a free fall over the 1.5 s window
			// loses about 14.7 m/s, far past -2. A downward change smaller than 2 m/s counts as
			// gravity missing.
			MaxGravityDrop = config.Bind(Section, "MaxGravityDrop", -2f,
				"If over the window the vertical speed dropped less than this (m/s, gravity pulls it down a lot more), gravity is not acting: possible flight.");
			// This sits below MaxGravityDrop. A player already falling at -10 m/s is excused even
			// when the speed stops changing.
			FastFallSpeed = config.Bind(Section, "FastFallSpeed", -8f,
				"Falling faster than this (m/s) is never flight: terminal speed keeps the vertical speed constant.");
			FlagSeconds = config.Bind(Section, "FlagSeconds", 1.5f,
				"How long gravity must stay missing before the player is reported (seconds).");
			// Example: with 12 m/s and a 1 s window, a player must average over 12 m per second,
			// and stay above that for SpeedFlagSeconds, before a report.
			MaxRunSpeed = config.Bind(Section, "MaxRunSpeed", 12f,
				"Horizontal speed above which a player without a reason (rope, carry, wind, ragdoll and so on) counts as speeding (m/s, a sprint is well below this). Checked at any height, so it catches fast flight close to the ground.");
			SpeedWindowSeconds = config.Bind(Section, "SpeedWindowSeconds", 1f,
				"Window over which the horizontal speed is averaged (seconds). Jumps over 20 m in one sample are treated as teleports and restart the window.");
			SpeedFlagSeconds = config.Bind(Section, "SpeedFlagSeconds", 1f,
				"How long the player must stay above MaxRunSpeed before being reported (seconds).");
			TraceSamples = config.Bind(Section, "TraceSamples", true,
				"Write the measured numbers of every airborne player to the debug trace twice a second, for tuning these thresholds.");
		}

		/// <summary>Gets the ground distance above which a player counts as airborne.</summary>
		public ConfigEntry<float> MinGroundDistance { get; }

		/// <summary>Gets the probe width that looks for ground under the player.</summary>
		public ConfigEntry<float> GroundProbeRadius { get; }

		/// <summary>Gets the measurement window in seconds.</summary>
		public ConfigEntry<float> WindowSeconds { get; }

		/// <summary>Gets the minimal (negative) drop that gravity must cause.</summary>
		public ConfigEntry<float> MaxGravityDrop { get; }

		/// <summary>Gets the downward speed that terminal velocity cannot exceed.</summary>
		public ConfigEntry<float> FastFallSpeed { get; }

		/// <summary>Gets how long gravity must stay missing before reporting.</summary>
		public ConfigEntry<float> FlagSeconds { get; }

		/// <summary>Gets the horizontal speed above which an unexplained player is too fast.</summary>
		public ConfigEntry<float> MaxRunSpeed { get; }

		/// <summary>Gets the averaging window of the horizontal speed.</summary>
		public ConfigEntry<float> SpeedWindowSeconds { get; }

		/// <summary>Gets how long the speed must stay over the limit before reporting.</summary>
		public ConfigEntry<float> SpeedFlagSeconds { get; }

		/// <summary>Gets the per-player trace of airborne players for tuning.</summary>
		public ConfigEntry<bool> TraceSamples { get; }
	}
}
