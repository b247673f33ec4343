/*
 * Loads the mod once through BepInEx. Awake reads the settings, builds the shared services, stores
 * several of them in the static SentinelHooks fields, and hangs every MonoBehaviour on one hidden
 * host object that survives scene loads. GuardPackets sets up packet filtering, AuditRpcs chains
 * the RPC audits into a router, Watch adds the watchers and returns the bundle the window needs,
 * and OpenWindow builds the UI. Harmony patches are applied last, after every hook has been set,
 * and OnDestroy removes them and closes the trace.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using PeakSentinel.Compat;
using PeakSentinel.Detection;
using PeakSentinel.Detection.Flight;
using PeakSentinel.Detection.Stamina;
using PeakSentinel.Network;
using PeakSentinel.Patches;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using PeakSentinel.Speedrun;
using PeakSentinel.Ui;
using UnityEngine;

namespace PeakSentinel;

[BepInPlugin(Guid, Name, Version)]
public sealed class SentinelPlugin : BaseUnityPlugin
{
    public const string Guid = "peaksentinel";
    public const string Name = "Peak Sentinel";
    public const string Version = "1.1.6";

    /// <summary>
    /// The trace file name is passed to SentinelSettings and also joined to the BepInEx root folder
    /// to form the trace path.
    /// </summary>
    const string TraceFile = "PeakSentinel.log";
    /// <summary>
    /// Joined to the BepInEx config folder in Watch, so the ban list is stored beside the config
    /// files.
    /// </summary>
    const string BansFile = "PeakSentinel.bans.txt";

    /// <summary>
    /// Kept so that OnDestroy can undo exactly the patches this instance applied. It stays null if
    /// Awake fails before the patch step, which is why OnDestroy uses a null-conditional call.
    /// </summary>
    Harmony _harmony;

    DebugTrace _trace;

    /// <summary>
    /// The order matters. SentinelHooks.Traps is assigned before GuardPackets and AuditRpcs read
    /// it, and each service is built before the constructors that take it. PatchAll runs only once
    /// every hook and component is in place.
    /// </summary>
    void Awake()
    {
        var settings = new SentinelSettings(Config, TraceFile);
        _trace = new DebugTrace(System.IO.Path.Combine(Paths.BepInExRootPath, TraceFile), settings.Debug.TraceFile, settings.Debug.TraceAllRpcs);
        var findings = new FindingLog(settings.Manager.LogEntries);
        var trust = new TrustList();
        var report = new SuspicionReport(Logger, _trace, findings, trust);
        SentinelHooks.Findings = findings;
        SentinelHooks.Report = report;
        SentinelHooks.Environment = new EnvironmentMarks();
        // Environment and Traps are two separate EnvironmentMarks instances. Traps goes to
        // PacketGate and LegitForces, while Environment goes to KnockdownAudit and
        // FlightExemptions, so marks kept in one are not seen through the other.
        SentinelHooks.Traps = new EnvironmentMarks();
        SentinelHooks.Portals = new PeakPortals();
        // HideAndDontSave together with DontDestroyOnLoad keeps the host, and every component
        // added to it below, alive across scene loads and out of the saved scene.
        var host = new GameObject(Name) { hideFlags = HideFlags.HideAndDontSave };
        DontDestroyOnLoad(host);
        var foreign = new ForeignObjects();
        var ledger = new StateLedger(foreign);
        var mutes = new MuteList(report, ledger);
        var latency = new LatencyMeter();
        var spawns = host.AddComponent<SpawnClock>();
        var ascent = new TrueAscentState();
        // SelfResync gets its own DelayedCalls component. HarmAudit is given a separate one in
        // AuditRpcs.
        var selfResync = new SelfResync(host.AddComponent<DelayedCalls>());
        GuardPackets(settings, report, mutes, latency);
        AuditRpcs(host, settings, report, spawns, ledger, foreign, ascent, selfResync);
        var services = Watch(host, settings, report, findings, mutes, latency, ledger, spawns, ascent, selfResync);
        OpenWindow(host, settings, services);
        _harmony = new Harmony(Guid);
        _harmony.PatchAll(typeof(SentinelPlugin).Assembly);
        Logger.LogInfo($"{Name} {Version} loaded: block cheat spawns {settings.Protection.BlockCheatSpawns.Value}, trace in {_trace.Path}");
    }

    void OnDestroy()
    {
        // Both fields use null-conditional calls because either one can still be null if Awake
        // threw part way through.
        _harmony?.UnpatchSelf();
        _trace?.Dispose();
    }

    void GuardPackets(SentinelSettings settings, SuspicionReport report, MuteList mutes, LatencyMeter latency)
    {
        SentinelHooks.Mutes = mutes;
        // Reads SentinelHooks.Traps, so this must run after Awake has assigned that field.
        SentinelHooks.Gate = new PacketGate(report, settings.Detection, settings.Flood, mutes, latency, SentinelHooks.Traps);
    }

    void AuditRpcs(GameObject host, SentinelSettings settings, SuspicionReport report, SpawnClock spawns, StateLedger ledger, ForeignObjects objects, TrueAscentState ascent, SelfResync selfResync)
    {
        var detection = settings.Detection;
        var itemLocator = new ItemLocator();
        var echoes = new CookingEchoes();
        var cheatKills = new CheatKills();
        var blame = new SpawnBlame();
        var itemUse = new ItemUseLedger();
        var guard = new VictimGuard(report, selfResync);
        var forces = new LegitForces(itemLocator, echoes, SentinelHooks.Traps, blame);
        var areas = new AreaEffects(itemLocator);
        var itemAudit = new ItemRpcAudit(report, settings.Protection, spawns, new BackpackSwap());
        var handGuard = new HandGuard(report, settings.Protection);
        var effects = host.AddComponent<EffectAudit>();
        // EffectAudit and StatusAudit are components on the host, and they also appear at the end
        // of the router's audit list, so the same instance is both updated by Unity and called by
        // the router.
        effects.Initialize(report, _trace, detection, itemAudit, areas, itemLocator, ascent, spawns);
        var statuses = host.AddComponent<StatusAudit>();
        statuses.Initialize(report, detection, itemLocator, ascent);
        SentinelHooks.Hands = handGuard;
        SentinelHooks.Cooking = echoes;
        var feeds = new DaggerFeeds();
        // The same DaggerFeeds instance is passed here and placed in the router's list, which lets
        // instantiation checks and RPC checks share its state.
        SentinelHooks.Instantiate = new InstantiateAudit(report, _trace, detection, settings.Protection, itemAudit, objects, itemLocator, ascent, blame, itemUse, feeds);
        // One KickClock instance is shared by the router list, KickShield, PushAudit and
        // KnockdownAudit, so all of them see the same kick timing.
        var kickClock = new KickClock();
        // The audits are handed over in array order. The own-player check is passed as a lambda,
        // so CheckMyself is read each time the router calls it and a config change takes effect
        // without rebuilding the router.
        SentinelHooks.Router = new RpcRouter(_trace, ledger, report.Trust, () => detection.CheckMyself.Value, new IRpcAudit[] { new SyncDataGuard(report), kickClock, itemAudit, handGuard, new KickShield(report, settings.Other, ascent, kickClock), new CarryShield(report, settings.Other), new DaggerShield(report, settings.Other), feeds, new HarmAudit(report, guard, detection, itemLocator, forces, echoes, ascent, cheatKills, host.AddComponent<DelayedCalls>()), new WorldAudit(report, guard, detection, SentinelHooks.Portals), new ControlAudit(guard, detection), new CarryAudit(guard, detection), new BuildAudit(report, detection, settings.Flood), new ReviveAudit(guard, detection, spawns, ascent, cheatKills), new PushAudit(guard, detection, forces, kickClock), new ItemUseAudit(guard, detection, itemUse, host.AddComponent<StatusRestorer>()), new BalloonAudit(report, guard, detection, settings.Protection, spawns, objects), new KnockdownAudit(report, guard, detection, forces, SentinelHooks.Environment, kickClock, blame, spawns), areas, effects, statuses });
    }

    WindowServices Watch(GameObject host, SentinelSettings settings, SuspicionReport report, FindingLog findings, MuteList mutes, LatencyMeter latency, StateLedger ledger, SpawnClock spawns, TrueAscentState ascent, SelfResync selfResync)
    {
        var bans = new BanList(System.IO.Path.Combine(Paths.ConfigPath, BansFile));
        // The single PlayerKicker is shared by HostGuard, BanGuard, CheatModScan and the window
        // services.
        var kicker = host.AddComponent<PlayerKicker>();
        host.AddComponent<HostGuard>().Initialize(report, settings.Other, kicker);
        var presence = host.AddComponent<SentinelPresence>();
        presence.Initialize(report, Version);
        var resync = host.AddComponent<DesyncFixer>();
        resync.Initialize(report, settings.Other, ledger, new CarryReset(), selfResync);
        var guard = host.AddComponent<BanGuard>();
        guard.Initialize(report, bans, mutes, kicker);
        host.AddComponent<CheatModScan>().Initialize(report, settings.Detection, kicker);
        host.AddComponent<IdentityAudit>().Initialize(report, settings.Detection);
        SentinelHooks.Invisibility = new InvisibilityAudit(report, settings.Detection);
        SentinelHooks.BodySync = new BodySyncGuard(report);
        var flight = host.AddComponent<FlightAudit>();
        // The flight and stamina audits are built before the speedrun monitor because it receives
        // both of them.
        flight.Initialize(report, _trace, settings.Detection, settings.Flight, new FlightExemptions(new RopeLinks(), SentinelHooks.Environment, spawns, ascent));
        var stamina = host.AddComponent<StaminaAudit>();
        stamina.Initialize(report, _trace, settings.Detection, settings.Stamina, ascent);
        var loot = new LootLedger(settings.Speedrun.TrackLuck);
        SentinelHooks.Loot = loot;
        var speedrun = host.AddComponent<SpeedrunMonitor>();
        speedrun.Initialize(settings.Speedrun, report, loot, new RunJournal(Paths.BepInExRootPath, settings.Speedrun.RecordRun), flight, stamina);
        // Bundles the services that only the UI uses, and OpenWindow hands them to the window and
        // the overlay.
        return new WindowServices(findings, report, bans, guard, kicker, new PlayerTeleporter(report), mutes, new ReportExport(Paths.BepInExRootPath, findings), latency, resync, presence, loot, ascent, speedrun);
    }

    void OpenWindow(GameObject host, SentinelSettings settings, WindowServices services)
    {
        // The glyph is registered before the window and overlay are created.
        new ShieldGlyph().Register();
        var window = host.AddComponent<SentinelWindow>();
        window.Initialize($"Peak Sentinel {Version}", settings, services);
        SentinelHooks.Window = window;
        host.AddComponent<SpeedrunOverlay>().Initialize(services.Report, services.Loot, services.Speedrun, settings.Speedrun, Version);
    }
}
