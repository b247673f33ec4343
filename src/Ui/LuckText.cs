/*
 * Formats a probability as human-readable odds and picks a colour by threshold: a chance at or
 * below one in a million gets the cheat colour, at or below one in a thousand the suspicious
 * colour, and anything else the clean colour.
 */
using UnityEngine;

namespace PeakSentinel.Ui;

/// <summary>Renders a finding's rarest measured event as odds, green-to-red like the standing.</summary>
public sealed class LuckText
{
    private const string OddsFormat = "1 in {0:F0}";
    private const string ThousandFormat = "1 in {0:F1}k";
    private const string MillionFormat = "1 in {0:F1}M";
    private const string BillionFormat = "1 in {0:F1}B";
    private const string HugeOddsFormat = "1 in {0:E1}";
    private const double SuspiciousOdds = 1_000;
    private const double CheatOdds = 1_000_000;
    private const double Thousand = 1_000;
    private const double Million = 1_000_000;
    private const double Billion = 1_000_000_000;
    private const double Trillion = 1_000_000_000_000;
    private static readonly Color CleanBright = new(0.55f, 0.92f, 0.45f);

    public string OneIn(double chance)
    {
        // Zero or negative chance gives infinite odds, which fall into the exponent format. A
        // chance of 0.0004 gives odds of 2500, shown as "1 in 2.5k".
        var odds = chance <= 0d ? double.PositiveInfinity : 1d / chance;
        if (odds >= Trillion) return string.Format(HugeOddsFormat, odds);
        if (odds >= Billion) return string.Format(BillionFormat, odds / Billion);
        if (odds >= Million) return string.Format(MillionFormat, odds / Million);
        if (odds >= Thousand) return string.Format(ThousandFormat, odds / Thousand);
        return string.Format(OddsFormat, odds);
    }

    public Color ColorOf(double chance)
    {
        // Multiplying rather than dividing never divides by zero: 5e-7 × 1e6 = 0.5 ≤ 1, so that
        // chance is marked as cheat.
        if (chance * CheatOdds <= 1) return UiPalette.Cheat;
        return chance * SuspiciousOdds <= 1 ? UiPalette.Suspicious : UiPalette.Clean;
    }

    public Color BrightColorOf(double chance)
    {
        if (chance * CheatOdds <= 1) return UiPalette.CheatBright;
        // Uses the same thresholds as ColorOf but returns brighter shades.
        return chance * SuspiciousOdds <= 1 ? UiPalette.SuspiciousBright : CleanBright;
    }
}
