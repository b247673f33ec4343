/*
 * Holds fourteen service objects in one place, so the window receives them through a single
 * constructor argument. Each property is getter-only and is set once in the constructor, so the
 * set stays fixed for the holder's life.
 */
using PeakSentinel.Compat;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Speedrun;

namespace PeakSentinel.Ui
{
    // The services the window works with, handed to it together.
    public sealed class WindowServices
    {
        /// <summary>
        /// Arguments are stored as given with no null checks; the assignment order has no effect
        /// because each value goes to its own property.
        /// </summary>
        public WindowServices(FindingLog findings, SuspicionReport report, BanList bans, BanGuard banGuard, PlayerKicker kicker, PlayerTeleporter teleporter, MuteList mutes, ReportExport export, LatencyMeter latency, DesyncFixer desync, SentinelPresence presence, LootLedger loot, TrueAscentState ascent, SpeedrunMonitor speedrun)
        {
            Speedrun = speedrun;
            Ascent = ascent;
            Loot = loot;
            Findings = findings;
            Report = report;
            Bans = bans;
            BanGuard = banGuard;
            Kicker = kicker;
            Teleporter = teleporter;
            Mutes = mutes;
            Export = export;
            Latency = latency;
            Desync = desync;
            Presence = presence;
        }

        public FindingLog Findings { get; }
        public SuspicionReport Report { get; }
        public BanList Bans { get; }
        public BanGuard BanGuard { get; }
        public PlayerKicker Kicker { get; }
        public PlayerTeleporter Teleporter { get; }
        public MuteList Mutes { get; }
        public ReportExport Export { get; }
        public LatencyMeter Latency { get; }
        public DesyncFixer Desync { get; }
        public SentinelPresence Presence { get; }
        public LootLedger Loot { get; }
        public TrueAscentState Ascent { get; }
        public SpeedrunMonitor Speedrun { get; }
    }
}
