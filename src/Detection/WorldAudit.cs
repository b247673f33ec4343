/*
 * Checks incoming world-event RPCs against a fixed table of rules keyed by method name, where each
 * rule is tied to a component that must be on the call's view. Inspect takes the first rule whose
 * component is present and asks IsAllowed whether the sender may send the call. If not, the call
 * is refused through the report with a repair from RepairFor, or, for banana slips, through the
 * shared VictimGuard with a recovery that stands the victim up. Checks run only while host-only
 * event detection is on. Calls with no sender or view, calls from the local player, and calls
 * whose view carries none of the rule components all pass.
 */
using System.Collections.Generic;
using Photon.Pun;
using PeakSentinel.Compat;
using PeakSentinel.Game;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;
using Zorro.Core;

namespace PeakSentinel.Detection
{
    using Photon.Realtime;
    /// A player doing something to the world that only the host is meant to do.
    ///
    /// Each rule names the event, the object it acts on, who is allowed to do it and
    /// what to call the doing. A refused event is reported, blocked where set to, and
    /// for some events the host's state is sent back out to put things right.
    public sealed class WorldAudit : IRpcAudit
    {
        private const string WorldTag = "breaks host-only game events";
        /// <summary>
        /// Distance ahead of an unheld lit flare, along world forward, at which the peak test is
        /// made.
        /// </summary>
        private const float PeakCheckOffset = 10f;
        /// <summary>
        /// Compared squared against the sender's squared distance, so a sender up to 15 units from
        /// the object counts as standing near it.
        /// </summary>
        private const float StandingReach = 15f;
        /// <summary>
        /// Radius handed to the portal lookup when an owner ends the game.
        /// </summary>
        private const float PortalReach = 10f;

        /// <summary>
        /// Built once, when the type is first used. One method can carry several rules, as
        /// ShakeRock does, and their order decides which one matches first.
        /// </summary>
        private static readonly Dictionary<string, Rule[]> Rules = BuildRules();

        private readonly SuspicionReport _report;
        private readonly VictimGuard _guard;
        private readonly DetectionSettings _detection;
        private readonly PeakPortals _portals;

        public WorldAudit(SuspicionReport report, VictimGuard guard, DetectionSettings detection,
            PeakPortals portals)
        {
            _portals = portals;
            _guard = guard;
            _report = report;
            _detection = detection;
        }

        /// <summary>
        /// Inspect indexes Rules directly, so it depends on being called only for methods this
        /// reports as watched.
        /// </summary>
        public bool Watches(string method) => Rules.ContainsKey(method);

        public bool Inspect(RpcCall call)
        {
            // With no view there is no component to match a rule against, so such calls are let
            // through.
            if (!_detection.HostOnlyEvents.Value || call.Sender == null || call.View == null
                || call.FromLocal) return true;

            foreach (var rule in Rules[call.Method])
            {
                // A rule whose component is absent is skipped. The first rule whose component is
                // present decides, and later rules for the same method are not tried.
                if (call.View.GetComponent(rule.Component) == null) continue;
                // A slip that is not allowed has a player as its victim, so it goes through
                // VictimGuard rather than a plain refusal.
                if (call.Method == "RPCA_TriggerBanana" && !IsAllowed(rule, call))
                    return RefuseBanana(rule, call);
                // Because of the short-circuit, RepairFor runs only for a call that is not
                // allowed. Whatever Refuse returns becomes the answer on whether the call goes on.
                return IsAllowed(rule, call)
                       || _report.Refuse(call.Sender, FindingCategory.Cheats, WorldTag,
                           Describe(rule, call), _detection.BlockHostOnlyEvents.Value, RepairFor(call));
            }
            return true;
        }

        private bool IsAllowed(Rule rule, RpcCall call)
        {
            // Host rules accept the host plus two exceptions: a helicopter trigger that passes
            // IsHelicopterLegit, and an end-game sent by the character's owner while standing by a
            // portal. Owner rules also accept the host, and Standing rules accept the host or a
            // sender within reach.
            switch (rule.Allowed)
            {
                case Sender.Host:
                    return call.FromHost || (call.Method == "TriggerHelicopter"
                                             && IsHelicopterLegit(call.View))
                           || (call.Method == "RPCEndGame" && call.FromOwner
                               && NearPortal(call.Sender));
                case Sender.Owner:
                    return call.FromOwner || call.FromHost;
                case Sender.Standing:
                    return call.FromHost || StandsNear(call);
                default:
                    // The Victim case is the default. It accepts only the owner of the view in
                    // argument 0, and lets the call through when no view is found there.
                    var target = call.ViewAt(0);
                    return target == null || call.SentBy(target.Owner);
            }
        }

        /// A refused banana slip comes with a recovery that stands the victim back up.
        private bool RefuseBanana(Rule rule, RpcCall call)
        {
            var view = call.ViewAt(0);
            var victim = view == null ? null : view.GetComponent<Character>();
            // A null victim leaves the recovery null, and VictimGuard then takes its branch for a
            // local victim, where no recovery is mirrored and no resync is scheduled.
            Recovery recovery = victim == null ? null : new Recovery("stood them back up",
                to => victim.photonView.RPC("RPCA_UnFall", to),
                true);
            return _guard.Refuse(call.Sender, victim, FindingCategory.Cheats, WorldTag,
                Describe(rule, call), _detection.BlockHostOnlyEvents.Value, recovery);
        }

        private string Describe(Rule rule, RpcCall call)
        {
            // A banana action ends in a colon and is followed by the name of the player from
            // argument 0, not the view owner, giving text such as "made slip on a banana: " and
            // that name.
            if (call.Method == "RPCA_TriggerBanana")
                return rule.Action + " " + PlayerNames.Name(call.ViewAt(0)?.Owner);
            // Other rules add the view owner's name only when NamesTarget is set.
            return rule.NamesTarget ? rule.Action + " " + PlayerNames.Name(call.Owner) : rule.Action;
        }

        /// The repair that sends the host's own state back out after a refused event,
        /// for the events that have one.
        private Repair RepairFor(RpcCall call)
        {
            // Only campfire, time of day, run timer, ascent and fog events get a repair. Every
            // other method is refused with null.
            switch (call.Method)
            {
                case "Extinguish_Rpc":
                    return Relight(call.View, call.Component<Campfire>());

                case "RPCA_SyncTime":
                    return RestoreDay(call.View, call.Component<DayNightManager>());

                case "RPC_SyncTime":
                    return RestoreRun(call.View, call.Component<RunManager>());

                case "RPC_SyncAscent":
                    return RestoreAscent(call.View);

                case "StartMovingRPC":
                case "RPCA_SyncFog":
                case "RPC_InitFog":
                    return RestoreFog(call.View, call.Component<OrbFogHandler>());

                default:
                    return null;
            }
        }

        /// Only a lit campfire that does not end the run is relit, with the time it
        /// had been burning for.
        private static Repair Relight(PhotonView view, Campfire campfire)
        {
            // An unlit fire or one that ends the run yields no repair, so nothing is relit.
            if (campfire == null || campfire.state != Campfire.FireState.Lit
                || campfire.IsMiniRunEndingCampfire()) return null;
            // The burn time is read at refusal and captured by the closure, so the relight
            // restores the host's value as of that moment.
            var burn = campfire.beenBurningFor;
            return new Repair("relit the campfire",
                () => view.RPC("Light_Rpc", RpcTarget.All, false, burn));
        }

        private static Repair RestoreFog(PhotonView view, OrbFogHandler fog)
        {
            if (fog == null) return null;
            // Size and movement are captured at refusal. All three fog methods are answered with
            // the same RPCA_SyncFog call.
            var size = fog.currentSize;
            var moving = fog.isMoving;
            return new Repair("put the fog back",
                () => view.RPC("RPCA_SyncFog", RpcTarget.All, size, moving));
        }

        private static Repair RestoreDay(PhotonView view, DayNightManager manager)
        {
            if (manager == null) return null;
            // Day and time are read at refusal, and the same values are used in the message and in
            // the RPC.
            var day = manager.dayCount;
            var time = manager.timeOfDay;
            return new Repair(
                $"put the time of day back to day {day}, {time:F1} h",
                () => view.RPC("RPCA_SyncTime", RpcTarget.All, day, time));
        }

        /// Sends the current ascent back out.
        private static Repair RestoreAscent(PhotonView view)
        {
            // Read from the static current ascent rather than from a component on the view, so
            // there is no null case to return.
            var ascent = Ascents.currentAscent;
            return new Repair($"put the ascent back to {ascent}",
                () => view.RPC("RPC_SyncAscent", RpcTarget.All, ascent));
        }

        /// Sends the run timer back out, together with whether it is running.
        private static Repair RestoreRun(PhotonView view, RunManager manager)
        {
            if (manager == null) return null;
            var runTime = manager.TimeSinceRunStarted;
            // Whether the timer runs is sent along with the time, so a stopped timer is sent back
            // as stopped.
            var running = GameInternals.IsTimerActive(manager);
            return new Repair($"put the run timer back to {runTime:F0} s",
                () => view.RPC("RPC_SyncTime", RpcTarget.All, runTime, running));
        }

        private bool StandsNear(RpcCall call)
        {
            var sender = PlayerHandler.GetPlayerCharacter(call.Sender);
            // A sender without a character fails. For example, 14 units away gives 196, which is
            // within 225 and passes, while 16 units gives 256 and fails.
            return sender != null
                   && (sender.Center - call.View.transform.position).sqrMagnitude
                   <= StandingReach * StandingReach;
        }

        /// Ending the game at a portal is how the portal is used, so it counts only
        /// when the ender actually stands by one.
        private bool NearPortal(Player sender)
        {
            var character = PlayerHandler.GetPlayerCharacter(sender);
            // A sender without a character never counts as near a portal.
            return character != null
                   && _portals.Near(character.Center, PortalReach);
        }

        /// The helicopter is legitimate once it has been summoned, or when a flare
        /// that is lit or held is at the peak.
        private bool IsHelicopterLegit(PhotonView view)
        {
            // Once the helicopter has been summoned, any trigger passes without looking at the
            // flare.
            if (Singleton<PeakHandler>.Instance.summonedHelicopter) return true;
            var flare = view.GetComponent<Flare>();
            if (flare == null) return false;

            var holder = flare.item.holderCharacter;
            // A flare that is neither lit nor held fails.
            if (flare.GetData<BoolItemData>(DataEntryKey.Fire).Value || holder != null)
            {
                // A held flare is tested at its holder's center. An unheld lit flare is tested ten
                // units along world forward from its position.
                return Singleton<MountainProgressHandler>.Instance.IsAtPeak(
                    holder != null ? holder.Center
                                   : flare.transform.position + Vector3.forward * PeakCheckOffset);
            }
            return false;
        }

        private static Dictionary<string, Rule[]> BuildRules()
        {
            var rules = new Dictionary<string, Rule[]>();

            // Victim rule: only the player who slips may send this call.
            Add(rules, "RPCA_TriggerBanana", typeof(BananaPeel), Sender.Victim, "made slip on a banana:");
            Add(rules, "DisperseRPC", typeof(BeeSwarm), Sender.Host, "dispersed a bee swarm");
            Add(rules, "SetBeesAngryRPC", typeof(BeeSwarm), Sender.Host, "changed a bee swarm's anger");
            Add(rules, "TriggerHelicopter", typeof(Flare), Sender.Host, "triggered the rescue helicopter");
            // namesTarget appends the view owner's name to the action text.
            Add(rules, "SetFlareLitRPC", typeof(Flare), Sender.Owner, "lit the flare of", namesTarget: true);
            Add(rules, "Extinguish_Rpc", typeof(Campfire), Sender.Owner, "tried to extinguish a campfire");
            Add(rules, "RPCEndGame", typeof(Character), Sender.Host, "forced the game to end");
            Add(rules, "RPCEndGame_ForceWin", typeof(Character), Sender.Host, "forced a win");
            Add(rules, "RPCA_InitGhost", typeof(PlayerGhost), Sender.Owner, "took over the ghost of",
                namesTarget: true);
            Add(rules, "RPCA_SetTarget", typeof(PlayerGhost), Sender.Owner, "controlled the ghost of",
                namesTarget: true);
            Add(rules, "RPCA_SpawnEruption", typeof(EruptionSpawner), Sender.Host, "spawned a volcano eruption");
            Add(rules, "RPC_GrowVine", typeof(MagicBeanVine), Sender.Host, "grew a magic bean vine");
            Add(rules, "StartMovingRPC", typeof(OrbFogHandler), Sender.Host, "started the fog");
            Add(rules, "RPCA_SyncFog", typeof(OrbFogHandler), Sender.Host, "moved the fog");
            Add(rules, "BeginIslandLoadRPC", typeof(AirportCheckInKiosk), Sender.Host, "started the run from the airport");
            Add(rules, "BeginAirportLoadRPC", typeof(GameOverHandler), Sender.Host, "sent everyone back to the airport");
            Add(rules, "ShakeBridge_Rpc", typeof(BreakableBridge), Sender.Host, "shook a bridge");
            Add(rules, "Fall_Rpc", typeof(BreakableBridge), Sender.Host, "broke a bridge");
            Add(rules, "Detach_Rpc", typeof(Rope), Sender.Owner, "detached a rope");
            // Same method twice. The icicle rule is added first, so a view carrying both
            // components is judged as an icicle.
            Add(rules, "ShakeRock", typeof(ShakyIcicleIce), Sender.Standing, "shook an icicle from afar");
            Add(rules, "ShakeRock", typeof(ShakyRock), Sender.Standing, "shook a rock from afar");
            Add(rules, "RPCA_StartBreaking", typeof(ShittyPiton), Sender.Owner, "started breaking a piton of",
                namesTarget: true);
            Add(rules, "RPCA_Break", typeof(ShittyPiton), Sender.Owner, "broke a piton of", namesTarget: true);
            Add(rules, "RPCA_SyncTime", typeof(DayNightManager), Sender.Host, "changed the time of day");
            // Several methods share GameUtils, so any view with that component matches them.
            Add(rules, "RPC_SyncAscent", typeof(GameUtils), Sender.Host, "changed the ascent (difficulty)");
            Add(rules, "RPC_SyncRunSettings", typeof(GameUtils), Sender.Host, "changed the run settings");
            Add(rules, "RPC_SyncFakeItems", typeof(FakeItemManager), Sender.Host, "hid the map's loose items for you");
            Add(rules, "RPC_SpawnResourceAtPosition", typeof(GameUtils), Sender.Host, "spawned a resource");
            Add(rules, "RPC_SyncLava", typeof(LavaRising), Sender.Host, "moved the lava");
            Add(rules, "RPC_InitFog", typeof(OrbFogHandler), Sender.Host, "reset the fog");
            Add(rules, "RPC_SyncTime", typeof(RunManager), Sender.Host, "changed the run timer");
            return rules;
        }

        private static void Add(Dictionary<string, Rule[]> rules, string method, System.Type component,
            Sender allowed, string action, bool namesTarget = false)
        {
            var rule = new Rule(component, allowed, action, namesTarget);
            // A repeated method appends in insertion order, which is the order Inspect tries the
            // rules in.
            rules[method] = rules.TryGetValue(method, out var existing)
                ? Append(existing, rule) : new[] { rule };
        }

        private static Rule[] Append(Rule[] rules, Rule rule)
        {
            // Copies into a new array one longer and puts the rule last.
            var extended = new Rule[rules.Length + 1];
            rules.CopyTo(extended, 0);
            extended[rules.Length] = rule;
            return extended;
        }

        /// <summary>
        /// Immutable entry pairing a component type with who may send the call, the action text,
        /// and whether the target is named.
        /// </summary>
        private readonly struct Rule
        {
            public Rule(System.Type component, Sender allowed, string action, bool namesTarget)
            {
                Component = component;
                Allowed = allowed;
                Action = action;
                NamesTarget = namesTarget;
            }

            public System.Type Component { get; }
            public Sender Allowed { get; }
            public string Action { get; }
            public bool NamesTarget { get; }
        }

        /// <summary>
        /// Any value other than Host, Owner or Standing falls to IsAllowed's default check on the
        /// owner of the view in argument 0.
        /// </summary>
        private enum Sender { Host, Owner, Standing, Victim }
    }
}
