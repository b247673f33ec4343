using System;
using UnityEngine;

namespace PeakSentinel.Speedrun
{
	/// <summary>
	/// Speed hacks: a changed physics step, a time scale other than the one the game sets,
	/// and a game clock that drifts from real time. Pausing and speed boosters set the time
	/// scale through the game, so the check excuses the value the game itself currently wants.
	/// </summary>
	public sealed class TimeWatch
	{
		/// <summary>Game time over real time window, long enough to ride out frame spikes.</summary>
		private const double WindowSeconds = 5;

		/// <summary>Ten percent drift over the window is a speed hack, frame jitter is far below that.</summary>
		private const double MaxDrift = 0.1;

		/// <summary>Float rounding slack when comparing the time scale against the game's own value.</summary>
		private const float ScaleSlack = 0.001f;

		private const string ClockFormat = "game clock runs at {0:P0} of real time (speed hack)";
		private const string ScaleFormat = "time scale is {0:F2} while the game sets {1:F2} (slow motion or fast forward)";
		private const string StepFormat = "physics step changed from {0:F4} s to {1:F4} s";

		/// <summary>
		/// A negative value means not yet measured. The first step seen stays the baseline for the
		/// life of this watch.
		/// </summary>
		private float _physicsStep = -1f;
		private DateTime _windowStart;
		private float _windowGameStart = -1f;

		/// <summary>Alert text, or null while everything matches.</summary>
		public string Check()
		{
			if (_physicsStep < 0f)
			{
				_physicsStep = Time.fixedDeltaTime;
			}
			// Only one alert per call: a step change hides the scale and clock checks.
			if (!Mathf.Approximately(Time.fixedDeltaTime, _physicsStep))
			{
				return string.Format(StepFormat, _physicsStep, Time.fixedDeltaTime);
			}
			float expected = GameUtils.GetTimeScale();
			// A time scale of zero is skipped, so a pause is never flagged.
			if (Time.timeScale != 0f && Mathf.Abs(Time.timeScale - expected) > ScaleSlack)
			{
				return string.Format(ScaleFormat, Time.timeScale, expected);
			}
			return CheckClock();
		}

		private string CheckClock()
		{
			DateTime now = DateTime.UtcNow;
			// realtimeSinceStartup ignores the time scale, so this compares Unity's unscaled clock
			// against the system UTC clock.
			float gameNow = Time.realtimeSinceStartup;
			if (_windowGameStart < 0f)
			{
				_windowStart = now;
				_windowGameStart = gameNow;
				return null;
			}
			double realSeconds = (now - _windowStart).TotalSeconds;
			if (realSeconds < WindowSeconds)
			{
				return null;
			}
			// Example: 6 s of game clock over 5 s of real time gives 1.2, a drift of 0.2, and is
			// flagged as 120 %. 5.4 s gives 1.08 and passes.
			double ratio = (gameNow - _windowGameStart) / realSeconds;
			// The window restarts after every measurement, flagged or not.
			_windowStart = now;
			_windowGameStart = gameNow;
			if (Math.Abs(ratio - 1) <= MaxDrift)
			{
				return null;
			}
			return string.Format(ClockFormat, ratio);
		}
	}
}
