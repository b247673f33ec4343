using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Switches that write a debug trace to disk, for tuning the checks.
	/// </summary>
	public sealed class DebugSettings
	{
		private const string Section = "Debug";

		/// <summary>Gets a write-to-file debug trace.</summary>
		public DebugSettings(ConfigFile config, string traceFile)
		{
			// traceFile only appears in the description text. The key names are what the config
			// file stores, so renaming one drops the user's saved value.
			TraceFile = config.Bind(Section, "TraceFile", false,
				"Write a debug trace to BepInEx/" + traceFile + ": every item RPC (sender, view owner, arguments), every item created over the network and every finding.");
			TraceAllRpcs = config.Bind(Section, "TraceAllRpcs", false,
				"Also write every other RPC to the trace (very noisy, for finding new cheat paths).");
		}

		/// <summary>Gets the trace file switch.</summary>
		public ConfigEntry<bool> TraceFile { get; }

		/// <summary>Gets the trace-all-RPCs switch.</summary>
		public ConfigEntry<bool> TraceAllRpcs { get; }
	}
}
