using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;
using PeakSentinel.Detection.Flight;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Watches the traffic other players send and drops what it must. Anyone the host mutes has their traffic
    /// dropped. Only players above the limit for the configured number of seconds in a row are reported, and
    /// only while flood detection is switched on.
    /// </summary>
    public sealed class PacketGate
    {
        private const float FloodWindow = 1f;

        private const float FloodReportSeconds = 10f;

        private const string FloodTag = "floods the network";

        private const string TakeoverTag = "takes over other characters";

        private const string DestroyTag = "destroys other players' objects";

        /// <summary>
        /// Seconds after (re)joining a room during which traffic is not counted: on join the game sends each
        /// player a burst of statuses, afflictions and the like.
        /// </summary>
        private const float JoinGraceSeconds = 15f;

        /// <summary>
        /// Seconds after moving to a new segment during which traffic is not counted: crossing one makes
        /// every player send a burst at once.
        /// </summary>
        private const float CheckpointGraceSeconds = 20f;
        
        /// <summary>How many kinds a flooder's traffic sums up with, enough for "spawn x900, SyncStatusesRPC x412, ...".</summary>
        private const int TopKinds = 3;

        /// <summary>What a spawn is called next to the other kinds.</summary>
        private const string SpawnKind = "spawn";

        /// <summary>What a change of a synced object is called next to the other kinds.</summary>
        private const string ObjectKind = "object change";

        /// <summary>What a piece of traffic is called when it carries no method name.</summary>
        private const string UnknownRpc = "unknown RPC";
        
        private readonly SuspicionReport _report;

        private readonly DetectionSettings _detection;

        private readonly FloodSettings _flood;

        private readonly MuteList _mutes;

        private readonly LatencyMeter _latency;

        private readonly EnvironmentMarks _traps;

        private string _room;

        private Segment _segment;

        private float _calmAt;

        private readonly Dictionary<int, (float Window, int Rpcs, int Spawns, int Objects, int Seconds, float ReportedAt)> _rates =
            new Dictionary<int, (float, int, int, int, int, float)>();

        private readonly Dictionary<int, Dictionary<string, int>> _kinds = new Dictionary<int, Dictionary<string, int>>();

        public PacketGate(
            SuspicionReport report,
            DetectionSettings detection,
            FloodSettings flood,
            MuteList mutes,
            LatencyMeter latency,
            EnvironmentMarks traps)
        {
            _traps = traps;
            _latency = latency;
            _report = report;
            _detection = detection;
            _flood = flood;
            _mutes = mutes;
        }

        public bool Allow(EventData data)
        {
            int actor = data.Sender;
            // Actor numbers of zero or below carry no player to judge. Codes from 220 up pass
            // unchecked, and so does anything received outside a room.
            if (actor <= 0 || data.Code >= 220 || PhotonNetwork.CurrentRoom == null)
            {
                return true;
            }

            Photon.Realtime.Player player = PhotonNetwork.CurrentRoom.GetPlayer(actor);
            if (player == null || player.IsLocal)
            {
                return true;
            }

            // Muting is checked before the spare check, so a muted player's traffic is dropped
            // even if the report would spare them.
            if (_mutes.IsMuted(player))
            {
                _mutes.Drop(player, data);
                return false;
            }

            // The ping rides along on the serialization events the game sends constantly.
            if ((data.Code == 201 || data.Code == 206)
                && data.CustomData is object[] timing && timing.Length > 0
                && timing[0] is int milliseconds)
            {
                // This is recorded before the spare check, so spared players still get a latency
                // reading.
                _latency.Note(actor, milliseconds);
            }

            // A spared player skips everything below: rate counting, the takeover check and the
            // destroy check.
            if (_report.Spares(player))
            {
                return true;
            }

            // The host's own traffic is not counted.
            if (!player.IsMasterClient && !InGracePeriod() && !IsCached(data) && !IsFrameSync(data, player))
            {
                CountRate(player, data);
            }

            // Takeover and destroy checks still run during grace periods and for catch-up
            // messages. Only counting is suspended there.
            if (data.Code == 209 || data.Code == 210)
            {
                return CheckTakeover(player, data.CustomData as int[]);
            }

            // Any code other than a destroy passes here. A destroy without a Hashtable payload
            // passes inside CheckDestroy.
            return data.Code != 204
                   || CheckDestroy(player, data.CustomData as Hashtable);
        }

        /// <summary>
        /// The calm that keeps joining and checkpoints out of the flood report. A new room starts a fresh one,
        /// and each segment the map moves to extends it.
        /// </summary>
        private bool InGracePeriod()
        {
            // This only runs when a non-host's event reaches counting, so room and segment are
            // tracked lazily. The join calm starts at the first such event in the new room, not at
            // the join itself.
            string room = PhotonNetwork.CurrentRoom.Name;
            if (room != _room)
            {
                _room = room;
                // A new room overwrites the calm, so a long calm left from the previous room is
                // not carried over.
                _calmAt = Time.unscaledTime + JoinGraceSeconds;
            }

            MapHandler maps = Singleton<MapHandler>.Instance;
            if (maps != null && maps.GetCurrentSegment() != _segment)
            {
                _segment = maps.GetCurrentSegment();
                // Max keeps a checkpoint from shortening a join calm. Joining at t=100 gives calm
                // to 115; a segment change at t=102 moves it to max(115, 122) = 122.
                _calmAt = Mathf.Max(_calmAt, Time.unscaledTime + CheckpointGraceSeconds);
            }

            return Time.unscaledTime < _calmAt;
        }

        /// <summary>
        /// The calls a character sends about its own view on a recurring cadence (syncs and forces), and forces
        /// on the body parts of a character held by a trap. The rest of such traffic still counts toward the
        /// flood thresholds.
        /// </summary>
        private bool IsFrameSync(EventData data, Photon.Realtime.Player sender)
        {
            if (data.Code != 200 || data.CustomData is not Hashtable rpc)
            {
                return false;
            }

            string method = RpcRouter.MethodOf(rpc) ?? string.Empty;
            // && binds tighter than ||. Either a sync or a force-at-position on the sender's own
            // view qualifies, or a body-part force on a trapped character does. A missing method
            // name becomes empty and matches nothing.
            return (FrameSyncMethods.Contains(method) || method == "RPCA_AddForceAtPosition") && IsOwnView(rpc, sender)
                || method == "RPCA_AddForceToBodyPart" && IsTrapped(rpc);
        }

        /// <summary>Whether the targeted character has a known environmental cause acting on it.</summary>
        private bool IsTrapped(Hashtable rpc)
        {
            // A missing or non-int view id is looked up as -1. Any lookup that yields no view
            // counts as not trapped.
            return PhotonView.Find(rpc[(byte)0] is int id ? id : -1) is PhotonView view
                   && view.TryGetComponent<Character>(out Character character)
                   && _traps.CauseOf(character) != null;
        }

        /// <summary>Whether the call targets the sender's own view, the view id being the first entry.</summary>
        private bool IsOwnView(Hashtable rpc, Photon.Realtime.Player sender)
        {
            return PhotonView.Find(rpc[(byte)0] is int id ? id : -1) is PhotonView view && view.OwnerActorNr == sender.ActorNumber;
        }

        /// <summary>A message sent with a send time more than three seconds behind the server is just the game catching up, not a flood.</summary>
        private bool IsCached(EventData data)
        {
            if (!(data.CustomData is Hashtable content))
            {
                return false;
            }

            // Spawns carry their send time under key 6, and every other event carries it under key
            // 2.
            object raw = data.Code == 202 ? content[(byte)6] : content[(byte)2];
            // Both values are milliseconds of the server clock. A message stamped 3500 ms ago is
            // skipped, one stamped 2000 ms ago is counted, and one without an int stamp is
            // counted.
            return raw is int sent && PhotonNetwork.ServerTimestamp - sent > 3000;
        }

        /// <summary>
        /// Counts a message towards the player's per-second rate and, once a flood has lasted the configured
        /// number of seconds in a row, reports it, at most once every ten seconds per player.
        /// </summary>
        private void CountRate(Photon.Realtime.Player sender, EventData data)
        {
            bool heavy = data.Code is 204 or 209 or 210 or 212;
            // Counting stops here when flood detection is off, or when the code is not 200, not
            // 202 and not one of the heavy codes.
            if (!_detection.Flood.Value || data.Code != 200 && data.Code != 202 && !heavy)
            {
                return;
            }

            float now = Time.unscaledTime;
            if (!_rates.TryGetValue(sender.ActorNumber, out (float Window, int Rpcs, int Spawns, int Objects, int Seconds, float ReportedAt) rate))
            {
                // ReportedAt starts ten seconds in the past, so a player's first flood can be
                // reported at once.
                rate = (now, 0, 0, 0, 0, -FloodReportSeconds);
            }

            // A window closes lazily, only when a message arrives after it ended. That message is
            // counted in the new window.
            if (now - rate.Window > FloodWindow)
            {
                // Limits are exceeded only strictly: a count equal to the limit is not a flood.
                bool over = rate.Rpcs > _flood.MaxRpcPerSecond.Value
                            || rate.Spawns > _flood.MaxSpawnsPerSecond.Value
                            || rate.Objects > _flood.MaxObjectEventsPerSecond.Value;
                // A second extends the streak only if it was over a limit and its window closed
                // within two seconds of opening; a quiet gap resets the streak to 0. With
                // FloodSeconds at 3, the third consecutive window over a limit triggers the
                // report.
                int seconds = over && now - rate.Window < FloodWindow * 2f ? rate.Seconds + 1 : 0;
                if (seconds >= _flood.FloodSeconds.Value && now - rate.ReportedAt >= FloodReportSeconds)
                {
                    rate.ReportedAt = now;
                    // MostSent must read the kinds before they are cleared below, so the summary
                    // describes the window that just closed.
                    ReportFlood(sender, rate.Rpcs, rate.Spawns, rate.Objects, seconds, MostSent(sender.ActorNumber));
                }

                // Counts reset but the streak carries into the new window. ReportedAt is kept so
                // the ten-second spacing holds across windows.
                rate = (now, 0, 0, 0, seconds, rate.ReportedAt);
                KindsOf(sender.ActorNumber).Clear();
            }

            if (data.Code == 202)
            {
                rate.Spawns++;
            }
            else if (heavy)
            {
                rate.Objects++;
            }
            else
            {
                rate.Rpcs++;
            }

            _rates[sender.ActorNumber] = rate;
            Dictionary<string, int> kinds = KindsOf(sender.ActorNumber);
            string kind = data.Code == 202 ? SpawnKind
                : heavy ? ObjectKind
                : data.CustomData is Hashtable content ? RpcRouter.MethodOf(content) ?? UnknownRpc : UnknownRpc;
            kinds[kind] = kinds.TryGetValue(kind, out int count) ? count + 1 : 1;
        }

        private Dictionary<string, int> KindsOf(int actor)
        {
            if (!_kinds.TryGetValue(actor, out Dictionary<string, int> kinds))
            {
                kinds = new Dictionary<string, int>();
                _kinds[actor] = kinds;
            }

            return kinds;
        }

        /// <summary>What a flooding player spent the second on, so the report says "spawn x900, SyncStatusesRPC x412".</summary>
        private string MostSent(int actor)
        {
            // OrderByDescending is stable, so kinds with equal counts keep the dictionary's
            // enumeration order.
            return string.Join(", ", KindsOf(actor).OrderByDescending(pair => pair.Value)
                .Take(TopKinds).Select(pair => $"{pair.Key} x{pair.Value}"));
        }

        private void ReportFlood(Photon.Realtime.Player sender, int rpcs, int spawns, int objects, int seconds, string mostSent)
        {
            // The setting is read once so the report and the mute agree, even if the setting
            // changes in between.
            bool mute = _detection.MuteFlooders.Value;
            _report.Tag(sender, FloodTag);
            _report.Suspect(sender, FindingCategory.Cheats,
                $"floods the network for {seconds} s in a row: {rpcs} commands, {spawns} spawns and {objects} object changes in the last second (most: {mostSent})", mute);
            if (mute)
            {
                _mutes.Mute(sender, "flood");
            }
        }

        /// <summary>
        /// Blocks the removal of another player's object, identified by the view id the payload carries. An
        /// object nobody owns is left alone.
        /// </summary>
        private bool CheckDestroy(Photon.Realtime.Player sender, Hashtable content)
        {
            // The host may destroy anything. A payload without an int view id under key 0 passes.
            if (!_detection.ObjectDestroy.Value || sender.IsMasterClient || content == null || !(content[(byte)0] is int id))
            {
                return true;
            }

            PhotonView owned = PhotonView.Find(id);
            // An unknown view, an ownerless object or the sender's own object passes.
            if (owned == null || owned.Owner == null || owned.Owner.ActorNumber == sender.ActorNumber)
            {
                return true;
            }

            string what = owned.TryGetComponent<Character>(out _) ? "destroyed the character"
                : owned.TryGetComponent<TiedBalloon>(out _) ? "popped a balloon"
                : "destroyed an object (" + owned.name + ")";
            // Whether the destroy is dropped follows Refuse's result under the block setting.
            return _report.Refuse(sender, FindingCategory.Cheats, DestroyTag,
                what + " of " + PlayerNames.Name(owned.Owner),
                _detection.BlockObjectDestroy.Value);
        }

        /// <summary>
        /// Blocks a character transfer aimed at somebody else's body: ownership of a character is the authority
        /// over that player's movement, falling, position and rigidbody.
        /// </summary>
        private bool CheckTakeover(Photon.Realtime.Player sender, int[] content)
        {
            // The first int is the view id. Unlike destroys, the host is not exempt here. Only
            // character views are guarded, so transfers of other objects pass.
            if (!_detection.CharacterTakeover.Value || content == null || content.Length == 0
                || PhotonView.Find(content[0]) is not PhotonView view || view.Owner == null
                || view.Owner.ActorNumber == sender.ActorNumber
                || !view.TryGetComponent<Character>(out _))
            {
                return true;
            }

            return _report.Refuse(sender, FindingCategory.Cheats, TakeoverTag,
                "tried to take control of the character of " + PlayerNames.Name(view.Owner),
                _detection.BlockCharacterTakeover.Value);
        }

        /// <summary>The methods a character re-sends with its current values on a recurring cadence.</summary>
        private static readonly HashSet<string> FrameSyncMethods = new HashSet<string>
        {
            nameof(Character.SyncAfflictionsRPC),
            nameof(Character.SyncStatusesRPC),
            nameof(Character.SyncThornsRPC_Remote)
        };
    }
}
