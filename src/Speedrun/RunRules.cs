using PeakSentinel.Settings;

namespace PeakSentinel.Speedrun
{
	/// <summary>
	/// Which checks run at all and which on the local player, derived from the chosen category.
	/// </summary>
	public sealed class RunRules
	{
		/// <summary>
		/// These tags go into the journal's passport line and into category-change alerts, so
		/// renaming one changes the text of every journal entry written after it.
		/// </summary>
		private const string NoMajorGlitchesLabel = "NMG";
		private const string GlitchedLabel = "Glitched";
		private const string AnyLabel = "Any%";

		private const string NoMajorGlitchesHint = "NMG: every check on. Cactus Grapple and the Shroomalloon combo with a balloon bunch are allowed here, report a false flight alarm if one shows.";
		private const string GlitchedHint = "Glitched: flight and speed checks on yourself are off (Normal and Fast Flight, Cactus Yeet), the fall damage check is off (Glider Rest cancels fall damage). Luck, integrity, stamina, journal and report stay on.";
		private const string AnyHint = "Any%: like Glitched (Cannon Glitch, out of bounds), flight, speed and fall damage checks on yourself are off. Luck, integrity, stamina, journal and report stay on.";

		/// <summary>Flight checks (others and, below, the local player).</summary>
		public bool ChecksFlight(RunCategory category)
		{
			// Glitched and Any share the same answer; only NoMajorGlitches turns the check on.
			return category == RunCategory.NoMajorGlitches;
		}

		/// <summary>Fall damage check on the local player.</summary>
		public bool ChecksFallDamage(RunCategory category)
		{
			return category == RunCategory.NoMajorGlitches;
		}

		/// <summary>Short tag for log lines and the status tab.</summary>
		public string LabelOf(RunCategory category)
		{
			// Any value other than Glitched and Any, including one read from a hand-edited config,
			// falls back to the NMG tag and hint.
			switch (category)
			{
				case RunCategory.Glitched: return GlitchedLabel;
				case RunCategory.Any: return AnyLabel;
				default: return NoMajorGlitchesLabel;
			}
		}

		/// <summary>One line for the settings and the status tab.</summary>
		public string HintOf(RunCategory category)
		{
			switch (category)
			{
				case RunCategory.Glitched: return GlitchedHint;
				case RunCategory.Any: return AnyHint;
				default: return NoMajorGlitchesHint;
			}
		}
	}
}
