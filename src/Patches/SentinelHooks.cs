/*
 * Holds one settable reference for each component the patches call into. The patch classes read
 * these properties and skip their work when one is still null, so patches that fire before setup
 * leave the game unchanged.
 */
using PeakSentinel.Detection;
using PeakSentinel.Detection.Flight;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Ui;

namespace PeakSentinel.Patches;

// Static hand-over point between the patch classes and the thing the patches belong to.
public static class SentinelHooks
{
    public static SuspicionReport Report { get; set; }
    public static FindingLog Findings { get; set; }
    public static MuteList Mutes { get; set; }
    public static RpcRouter Router { get; set; }
    public static PacketGate Gate { get; set; }
    public static InstantiateAudit Instantiate { get; set; }
    public static InvisibilityAudit Invisibility { get; set; }
    public static BodySyncGuard BodySync { get; set; }
    public static HandGuard Hands { get; set; }
    public static CookingEchoes Cooking { get; set; }
    public static PeakSentinel.Speedrun.LootLedger Loot { get; set; }
    public static EnvironmentMarks Environment { get; set; }
    public static PeakPortals Portals { get; set; }
    /// <summary>
    /// A second EnvironmentMarks, separate from Environment; the fly trap patch marks its victims
    /// here.
    /// </summary>
    public static EnvironmentMarks Traps { get; set; }
    public static SentinelWindow Window { get; set; }
}
