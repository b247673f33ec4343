using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Game fixes and their own switches.
	/// </summary>
	public sealed class OtherSettings
	{
		private const string Section = "Other";

		/// <summary>Gets the other switches.</summary>
		public OtherSettings(ConfigFile config)
		{
			// Each switch is bound independently. The "Needs" dependencies live only in the
			// descriptions and are not enforced by this binding, so every dependent switch keeps
			// its own saved value.
			FixDesyncedPlayers = config.Bind(Section, "FixDesyncedPlayers", true,
				"When another player's body goes crazy on your side only (flies around at huge speed and knocks you away, a known PEAK desync after joining), snap it back to where they really are, like the game's own RagdollExorcism command, locally.");
			// ReclaimHost heads a chain: KickHostThieves acts only after the host is taken back.
			ReclaimHost = config.Bind(Section, "ReclaimHost", true,
				"When you are the host and another player makes themselves host (only cheats do that, Photon cannot forbid it), take the host back at once. Taking it is logged on every Sentinel client either way.");
			KickHostThieves = config.Bind(Section, "KickHostThieves", true,
				"Needs ReclaimHost. After taking the host back, kick the player who took it.");
			// IgnoreKicks heads a chain. AllowHonestKicks and ShieldEveryoneFromKicks depend on
			// it, and ShieldEveryoneInKickMode and ShieldEveryoneFromKicksAsClient depend on
			// ShieldEveryoneFromKicks.
			IgnoreKicks = config.Bind(Section, "IgnoreKicks", true,
				"Vanilla kicks of other players do nothing to you: no ragdoll and no push (refused on your client, which owns your character).");
			AllowHonestKicks = config.Bind(Section, "AllowHonestKicks", true,
				"Needs IgnoreKicks. Turn your own kick protection off by itself while the run has kicks on, so only cheat kicks are ignored.");
			ShieldEveryoneFromKicks = config.Bind(Section, "ShieldEveryoneFromKicks", true,
				"Needs IgnoreKicks. As host, while the run has kicks off (kicks then come only from cheats): a kicked player is stood back up at once (RPCA_UnFall to everyone). The push itself still lands, only the ragdoll is cancelled.");
			ShieldEveryoneInKickMode = config.Bind(Section, "ShieldEveryoneInKickMode", false,
				"Needs ShieldEveryoneFromKicks. Also stand kicked players back up when the run has kicks on and the kick is honest.");
			// RefuseDaggerSacrifice, RefuseCarryWhileAwake, ShieldEveryoneInKickMode and
			// ShieldEveryoneFromKicksAsClient are the switches in this section that default to
			// off.
			RefuseDaggerSacrifice = config.Bind(Section, "RefuseDaggerSacrifice", false,
				"Nobody can sacrifice you with a ritual dagger: the dagger's kill is refused on your client, which owns your character. The others still get the dagger's buff.");
			RefuseCarryWhileAwake = config.Bind(Section, "RefuseCarryWhileAwake", false,
				"Nobody can pick you up onto their back while you are not knocked out (refused on your client and dropped for everyone else). Carrying you while you are passed out still works.");
			ShieldEveryoneFromKicksAsClient = config.Bind(Section, "ShieldEveryoneFromKicksAsClient", false,
				"Needs ShieldEveryoneFromKicks. Also apply it while you are not the host. Other anticheats may see your RPCs on other players as suspicious.");
		}

		/// <summary>Gets the local fix for other players' desynced bodies.</summary>
		public ConfigEntry<bool> FixDesyncedPlayers { get; }

		/// <summary>Gets reclaiming the host from a player who made themselves host.</summary>
		public ConfigEntry<bool> ReclaimHost { get; }

		/// <summary>Gets kicking the player who made themselves host.</summary>
		public ConfigEntry<bool> KickHostThieves { get; }

		/// <summary>Gets the switch that refuses vanilla kicks aimed at you.</summary>
		public ConfigEntry<bool> IgnoreKicks { get; }

		/// <summary>Gets the switch that sits your own protection out while the run has honest kicks on.</summary>
		public ConfigEntry<bool> AllowHonestKicks { get; }

		/// <summary>Gets the host fix that stands every kicked player back up (only while the run has kicks off).</summary>
		public ConfigEntry<bool> ShieldEveryoneFromKicks { get; }

		/// <summary>Gets the client fallback for the host fix.</summary>
		public ConfigEntry<bool> ShieldEveryoneFromKicksAsClient { get; }

		/// <summary>Gets the switch that also applies the host fix while the honest kick setting is on.</summary>
		public ConfigEntry<bool> ShieldEveryoneInKickMode { get; }

		/// <summary>Gets the switch that refuses carrying a player who is not knocked out.</summary>
		public ConfigEntry<bool> RefuseCarryWhileAwake { get; }

		/// <summary>Gets the switch that refuses being sacrificed with a ritual dagger.</summary>
		public ConfigEntry<bool> RefuseDaggerSacrifice { get; }
	}
}
