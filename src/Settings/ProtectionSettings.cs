using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Switches for the communication anticheat (no visual effect).
	/// </summary>
	public sealed class ProtectionSettings
	{
		private const string Section = "Protection";

		/// <summary>Gets the protection switches.</summary>
		public ProtectionSettings(ConfigFile config)
		{
			// BlockCheatSpawns acts only while this client is host, and RefuseForcedPickups only
			// while it is not, so the two cover both roles. AllowMySpawns narrows BlockCheatSpawns
			// to spare the host's own requests.
			BlockCheatSpawns = config.Bind(Section, "BlockCheatSpawns", true,
				"As host, refuse item spawns and forged pickups/inventory changes that the vanilla game never sends (cheats and spawner mods). Only works while you are the host.");
			RefuseForcedPickups = config.Bind(Section, "RefuseForcedPickups", true,
				"When you are not the host: if the host tells you to take an item you never asked for (someone spawned it into your hands through the host), do not take it and remove it from your inventory.");
			AllowMySpawns = config.Bind(Section, "AllowMySpawns", true,
				"Do not block item spawns that you (the host) request yourself, e.g. with your own spawner mod.");
		}

		/// <summary>Gets the switch that refuses cheat spawns on the host.</summary>
		public ConfigEntry<bool> BlockCheatSpawns { get; }

		/// <summary>Gets the switch that refuses forced pickups on a client.</summary>
		public ConfigEntry<bool> RefuseForcedPickups { get; }

		/// <summary>Gets the switch that keeps the host's own spawns allowed.</summary>
		public ConfigEntry<bool> AllowMySpawns { get; }
	}
}
