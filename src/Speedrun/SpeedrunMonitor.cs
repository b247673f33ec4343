using System.Collections.Generic;
using PeakSentinel.Detection.Flight;
using PeakSentinel.Detection.Stamina;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Speedrun
{
	/// <summary>
	/// The speedrunner checker, bolted onto Sentinel: loot luck after the game
	/// itself (chests and map necessities rolled on the host), loot table and game constants
	/// fingerprints, other mods patching them (Harmony), code loaded from outside the game and
	/// BepInEx, game time, a signed journal per day, and an overlay with the numbers. Runs
	/// only for the speedrunner who installed it, never reports on other players and writes
	/// only to this mod's own files; all of it off by default.
	/// </summary>
	public sealed class SpeedrunMonitor : MonoBehaviour
	{
		/// <summary>Integrity is looked at once a second, nothing runs per frame.</summary>
		private const float SlowSeconds = 1f;

		private const string AlertPrefix = "speedrun check: ";
		private const string PatchFormat = "another mod patches randomness: {0}";
		private const string AssemblyFormat = "code loaded from outside the game and BepInEx: {0}";
		private const string TablesChanged = "loot tables changed while the game was running";
		private const string ChestFormat = "{0}: {1} ({2:P1})";
		private const string PassportFormat = "category {0}, game {1}, scene {2}, biomes {3}, mushrooms {4}, loot tables {5}, randomiser {6}";
		private const string NoRandomiser = "none";
		private const string CategoryChangedFormat = "category changed from {0} to {1} during the attempt";

		/// <summary>
		/// These are set only by Initialize, which must run before the first Update, because Update
		/// reads them without a null check.
		/// </summary>
		private SpeedrunSettings _settings;
		private SuspicionReport _report;
		private LootLedger _ledger;
		private FlightAudit _flight;
		private StaminaAudit _stamina;

		private readonly List<string> _alerts = new List<string>();
		/// <summary>
		/// Holds every alert text already raised this attempt, so a condition that stays true
		/// second after second is journaled and reported once. It is cleared when a new attempt
		/// starts.
		/// </summary>
		private readonly HashSet<string> _raised = new HashSet<string>();
		private readonly TimeWatch _time = new TimeWatch();
		private readonly FallWatch _fall = new FallWatch();
		private readonly RunRules _rules = new RunRules();
		private RunManager _run;
		/// <summary>
		/// Index into the ledger's draw list; draws before it are already journaled.
		/// </summary>
		private int _journaledDraws;
		private bool _attemptPending;
		private RunCategory? _attemptCategory;
		private float _nextSlow;

		public IntegrityScan Integrity { get; private set; }
		public RunJournal Journal { get; private set; }
		public MushroomTable Mushrooms { get; } = new MushroomTable();
		public MapPassport Passport { get; } = new MapPassport();
		public ConstantsWatch Constants { get; } = new ConstantsWatch();
		public IReadOnlyList<string> Alerts { get { return _alerts; } }
		public int Version { get; private set; }

		/// <summary>Gets the passive speedrun checks and their journal once.</summary>
		public void Initialize(SpeedrunSettings settings, SuspicionReport report, LootLedger ledger, RunJournal journal, FlightAudit flight, StaminaAudit stamina)
		{
			_settings = settings;
			_report = report;
			_ledger = ledger;
			Journal = journal;
			_flight = flight;
			_stamina = stamina;
			Integrity = new IntegrityScan(SentinelPlugin.Guid);
		}

		private void Update()
		{
			var category = _settings.Category.Value;
			// A category switch mid-attempt is raised once and the new category becomes the
			// reference, so switching back raises a second alert.
			if (_attemptCategory.HasValue && _attemptCategory.Value != category)
			{
				Raise(string.Format(CategoryChangedFormat, _rules.LabelOf(_attemptCategory.Value), _rules.LabelOf(category)));
				_attemptCategory = category;
			}
			_flight.CheckLocal = _settings.CheckMyself.Value && _rules.ChecksFlight(category);
			_stamina.CheckLocal = _settings.CheckMyself.Value;
			// A new RunManager instance marks a new attempt. The attempt itself only starts on a
			// slow tick once the local character exists.
			if (RunManager.Instance != _run)
			{
				_run = RunManager.Instance;
				_attemptPending = _run != null;
			}
			// Fall damage is checked every frame, outside the one-second gate below.
			if (_settings.CheckMyself.Value && _rules.ChecksFallDamage(category))
			{
				Raise(_fall.Check(Character.localCharacter));
			}
			// unscaledTime keeps the one-second gate running while the time scale is changed or
			// zero.
			if (Time.unscaledTime < _nextSlow)
			{
				return;
			}
			_nextSlow = Time.unscaledTime + SlowSeconds;
			Mushrooms.Refresh();
			Passport.Refresh();
			if (_settings.CheckIntegrity.Value)
			{
				CheckIntegrity();
			}
			// StartAttempt runs before JournalChests, so chests rolled at the start land under the
			// new attempt.
			if (_attemptPending && Character.localCharacter != null)
			{
				StartAttempt();
			}
			JournalChests();
		}

		private void StartAttempt()
		{
			_attemptPending = false;
			_alerts.Clear();
			_raised.Clear();
			_journaledDraws = 0;
			_attemptCategory = _settings.Category.Value;
			Journal.StartAttempt(PassportLine());
			// Version counts changes to the alerts and attempts.
			Version++;
		}

		private string PassportLine()
		{
			return string.Format(PassportFormat, _rules.LabelOf(_settings.Category.Value), Integrity.GameVersion, Passport.Scene, Passport.Biomes, Mushrooms.Code, Integrity.TablesCode, Passport.Randomiser ?? NoRandomiser);
		}

		private void CheckIntegrity()
		{
			Integrity.Refresh();
			Raise(_time.Check());
			Raise(Constants.Check());
			foreach (var patch in Integrity.Patches)
			{
				Raise(string.Format(PatchFormat, patch));
			}
			foreach (var assembly in Integrity.Assemblies)
			{
				Raise(string.Format(AssemblyFormat, assembly));
			}
			if (Integrity.TablesChanged)
			{
				Raise(TablesChanged);
			}
		}

		/// <summary>Records every chest rolled this attempt exactly once.</summary>
		private void JournalChests()
		{
			// Draws rolled while the attempt waits for the local character are journaled once it
			// starts, under it.
			if (_attemptPending)
			{
				return;
			}
			var draws = _ledger.Run.Draws;
			// A shorter draw list means the ledger started over, so journaling restarts at its
			// first draw.
			if (draws.Count < _journaledDraws)
			{
				_journaledDraws = 0;
			}
			for (; _journaledDraws < draws.Count; _journaledDraws++)
			{
				var draw = draws[_journaledDraws];
				Journal.Chest(string.Format(ChestFormat, draw.Source, _ledger.NameOf(draw.Item), draw.Chance));
			}
		}

		private void Raise(string alert)
		{
			// Checks return null when nothing is wrong. Repeats of an alert already raised this
			// attempt are dropped.
			if (alert == null || !_raised.Add(alert))
			{
				return;
			}
			_alerts.Add(alert);
			Journal.Alert(alert);
			// The finding is filed against the local player, since this module only watches its
			// own client.
			_report.Flag(PhotonNetwork.LocalPlayer, FindingCategory.Cheats, AlertPrefix + alert);
			Version++;
		}
	}
}
