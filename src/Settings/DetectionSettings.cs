using BepInEx.Configuration;

namespace PeakSentinel.Settings
{
	/// <summary>
	/// Switches for the cheat checks and the report buttons they fire.
	/// </summary>
	public sealed class DetectionSettings
	{
		/// <summary>
		/// Section and key names are what the config file stores; renaming one loses the saved
		/// value and binds the default again. BepInEx keeps a value already in the file, so
		/// changing a default here only affects new files.
		/// </summary>
		private const string Section = "Cheat detection";

		/// <summary>Gets the detection switches.</summary>
		public DetectionSettings(ConfigFile config)
		{
			// Most checks come as a pair: the first switch reports and the Block switch acts on
			// this client. They are bound separately, so either can be on alone.
			HarmToOthers = config.Bind(Section, "HarmToOthers", true,
				"Report a player who kills, knocks out, zombifies, petrifies, teleports, hard-flings, keeps pushing or blasts another player with a command.");
			BlockHarmToOthers = config.Bind(Section, "BlockHarmToOthers", true,
				"Refuse such commands on this client (the victim stays unharmed here; it protects you fully when you are the victim).");
			HostOnlyEvents = config.Bind(Section, "HostOnlyEvents", true,
				"Report a non-host who triggers events only the host may send: end of game, revive, helicopter, fog, campfire, bridges, eruption, beans, ropes, pitons, bees, foreign banana or ghost.");
			BlockHostOnlyEvents = config.Bind(Section, "BlockHostOnlyEvents", true,
				"Refuse such events on this client.");
			// This CheckMyself belongs to the Cheat detection section. It is separate from the
			// CheckMyself key in the Speedrun section, which defaults to off.
			CheckMyself = config.Bind(Section, "CheckMyself", true,
				"Check yourself too: your own commands, spawns, flight, stamina, effects, statuses, cheat-mod markers and name go through the same enabled checks as other players. Only an orange self-check warning, nothing of yours is ever blocked.");
			// BlockRevivesOfMe has no report partner and concerns only the local player.
			BlockRevivesOfMe = config.Bind(Section, "BlockRevivesOfMe", true,
				"Refuse a revive of you with no source (a cheat revive), on its own switch. Off: you are revived and it is only logged.");
			DangerousSpawns = config.Bind(Section, "DangerousSpawns", true,
				"Report a non-host who spawns bee swarms, tornados, mushroom zombies, the Scoutmaster or Bing Bong effects.");
			BlockDangerousSpawns = config.Bind(Section, "BlockDangerousSpawns", true,
				"Do not create such objects on this client.");
			// This key only switches the check on or off. Its thresholds are bound in the separate
			// Flight section.
			Flight = config.Bind(Section, "Flight", true,
				"Report a player who stays in the air without gravity acting on them (fly cheats). Thresholds are in the [Flight] section.");
			// BlockFlight and MuteFlooders are the only switches in this section that default to
			// off.
			BlockFlight = config.Bind(Section, "BlockFlight", false,
				"As host, teleport a detected flyer back to where they last stood and knock them down for a moment. Off by default until the thresholds are tuned: a false detection would snap an honest player back too.");
			// Stamina and SourcelessEffects have no Block switch. Their values come only from the
			// client that owns them.
			Stamina = config.Bind(Section, "Stamina", true,
				"Report a player whose stamina, as their client sends it, does not go down while they sprint or climb (infinite stamina cheats). Thresholds are in the [Stamina] section. Cannot be blocked: stamina lives on their client.");
			SourcelessEffects = config.Bind(Section, "SourcelessEffects", true,
				"Report a player who gets protection or infinite stamina (Invincibility, golden Bing Bong shield, InfiniteStamina) without a source: nothing eaten just before and no golden Bing Bong in hand. Cannot be blocked: effects live on their client.");
			ForcedActions = config.Bind(Section, "ForcedActions", true,
				"Report a player who makes another player jump, crouch, let go of a wall or rope, drop items, emote, look dead or change statuses.");
			BlockForcedActions = config.Bind(Section, "BlockForcedActions", true,
				"Ignore such commands on your side.");
			ObjectDestroy = config.Bind(Section, "ObjectDestroy", true,
				"Report a player who destroys an object that belongs to another player.");
			BlockObjectDestroy = config.Bind(Section, "BlockObjectDestroy", true,
				"Ignore such destroys on your side.");
			NameSpoofing = config.Bind(Section, "NameSpoofing", true,
				"Report a player whose in-game name differs from their Steam name, who renames mid-game, or who uses another player's Steam ID.");
			BuildSpam = config.Bind(Section, "BuildSpam", true,
				"Report a player who builds with someone else's item or builds more than the [Flood] limit (flag spam).");
			BlockBuildSpam = config.Bind(Section, "BlockBuildSpam", true,
				"Ignore such builds on your side.");
			Flood = config.Bind(Section, "Flood", true,
				"Report a player who sends more commands or spawns per second than the [Flood] limits (lag and crash cheats).");
			MuteFlooders = config.Bind(Section, "MuteFlooders", false,
				"Mute a flooder for this session on your side: everything they send is ignored except voice.");
			CharacterTakeover = config.Bind(Section, "CharacterTakeover", true,
				"Report a player who tries to take control of another player's character (ownership request or transfer).");
			BlockCharacterTakeover = config.Bind(Section, "BlockCharacterTakeover", true,
				"Ignore such takeovers on your side.");
			CheatModMarkers = config.Bind(Section, "CheatModMarkers", true,
				"Report players marked by the Cherry, Atlas or PEAK-MX cheat mods.");
			// This kick uses the same markers as CheatModMarkers but is bound on its own switch,
			// so kicking can run with reporting off.
			KickCheatModUsers = config.Bind(Section, "KickCheatModUsers", true,
				"As host, kick players marked by the Cherry, Atlas or PEAK-MX cheat mods.");
		}

		/// <summary>Gets a report for killing, knocking out, zombifying or petrifying another player, and for teleporting, hard-flinging or otherwise harming another player's body.</summary>
		public ConfigEntry<bool> HarmToOthers { get; }

		/// <summary>Gets the switch that drops such commands on your side.</summary>
		public ConfigEntry<bool> BlockHarmToOthers { get; }

		/// <summary>Gets a report for events only the host may send.</summary>
		public ConfigEntry<bool> HostOnlyEvents { get; }

		/// <summary>Gets the switch that drops such events.</summary>
		public ConfigEntry<bool> BlockHostOnlyEvents { get; }

		/// <summary>Gets the switch that refuses a revive with no source, on its own.</summary>
		public ConfigEntry<bool> BlockRevivesOfMe { get; }

		/// <summary>Gets the switch for checking your own client too: your commands sent to others, objects you create and your own flight and stamina go through the same enabled checks as other players (an orange self-check warning). Nothing of yours is ever blocked.</summary>
		public ConfigEntry<bool> CheckMyself { get; }

		/// <summary>Gets a report for dangerous spawns.</summary>
		public ConfigEntry<bool> DangerousSpawns { get; }

		/// <summary>Gets the switch that drops such spawns.</summary>
		public ConfigEntry<bool> BlockDangerousSpawns { get; }

		/// <summary>Gets the report for a player who stays airborne without gravity (fly cheats), measured on the host.</summary>
		public ConfigEntry<bool> Flight { get; }

		/// <summary>Gets the switch that puts a detected flyer back where they were and knocks them down (host only).</summary>
		public ConfigEntry<bool> BlockFlight { get; }

		/// <summary>Gets the report for a player whose sent stamina does not go down while they sprint or climb (infinite stamina cheats). Stamina lives on the client.</summary>
		public ConfigEntry<bool> Stamina { get; }

		/// <summary>Gets the report for protection or infinite stamina with no source behind it (eaten item that grants it or golden Bing Bong in hand). Effects live on the client.</summary>
		public ConfigEntry<bool> SourcelessEffects { get; }

		/// <summary>Gets reports for commands that act on other players' bodies.</summary>
		public ConfigEntry<bool> ForcedActions { get; }

		/// <summary>Gets the switch that ignores forced actions on your side.</summary>
		public ConfigEntry<bool> BlockForcedActions { get; }

		/// <summary>Gets a report for destroying someone else's objects.</summary>
		public ConfigEntry<bool> ObjectDestroy { get; }

		/// <summary>Gets the switch that ignores foreign destroys on your side.</summary>
		public ConfigEntry<bool> BlockObjectDestroy { get; }

		/// <summary>Gets reports for name spoofing.</summary>
		public ConfigEntry<bool> NameSpoofing { get; }

		/// <summary>Gets a report for building with foreign items or too much.</summary>
		public ConfigEntry<bool> BuildSpam { get; }

		/// <summary>Gets the switch that ignores such builds.</summary>
		public ConfigEntry<bool> BlockBuildSpam { get; }

		/// <summary>Gets a report for commands or spawns per second over the limit.</summary>
		public ConfigEntry<bool> Flood { get; }

		/// <summary>Gets the switch that mutes a flooder for this session on your side.</summary>
		public ConfigEntry<bool> MuteFlooders { get; }

		/// <summary>Gets a report for an ownership request or transfer of another player's character.</summary>
		public ConfigEntry<bool> CharacterTakeover { get; }

		/// <summary>Gets the switch that ignores such takeovers on your side.</summary>
		public ConfigEntry<bool> BlockCharacterTakeover { get; }

		/// <summary>Gets reports for players marked by cheat mods.</summary>
		public ConfigEntry<bool> CheatModMarkers { get; }

		/// <summary>Gets the host switch that kicks players marked by cheat mods.</summary>
		public ConfigEntry<bool> KickCheatModUsers { get; }
	}
}
