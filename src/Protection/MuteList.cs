using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using PeakSentinel.Network;
using PeakSentinel.Reporting;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// The players whose traffic is dropped on this side, kept in memory for as long as the game runs.
    /// What a muted player does meanwhile is kept in the state ledger, so unmuting them applies it here.
    /// </summary>
    public sealed class MuteList
    {
        /// <summary>Event codes of an RPC, an instantiation and a destroy.</summary>
        private const byte RpcCode = 200;

        private const byte SpawnCode = 202;

        private const byte RemovalCode = 204;

        private readonly SuspicionReport _report;

        private readonly StateLedger _ledger;

        /// <summary>Muted players by key, each with the number of packets dropped since the mute.</summary>
        private readonly Dictionary<string, int> _dropped = new Dictionary<string, int>();

        public MuteList(SuspicionReport report, StateLedger ledger)
        {
            _report = report;
            _ledger = ledger;
        }

        /// <summary>
        /// Goes up on every mute and unmute, so a view that shows the Mute labels can tell without comparing.
        /// A dropped packet does not change it.
        /// </summary>
        public int Version { get; private set; }

        /// <summary>False for a missing player, such as one who has left the room.</summary>
        public bool IsMuted(Photon.Realtime.Player player)
        {
            return player != null && _dropped.ContainsKey(KeyOf(player));
        }

        /// <summary>The reason is written to the log: "flood", "banned" or "by you".</summary>
        public void Mute(Photon.Realtime.Player player, string reason)
        {
            // Muting someone already muted changes nothing, so the count of dropped packets goes on.
            if (player == null || IsMuted(player))
            {
                return;
            }

            _dropped[KeyOf(player)] = 0;
            Version++;
            _report.Notice(player, FindingCategory.Other, "muted (" + reason + "): what they send is ignored on your side");
        }

        /// <summary>Lifts the mute and applies here what the player did while muted.</summary>
        public void Unmute(Photon.Realtime.Player player)
        {
            if (player == null || !_dropped.Remove(KeyOf(player)))
            {
                return;
            }

            Version++;
            // The mute is lifted first, so what the catch-up replays is not dropped again.
            int replayed = _ledger.CatchUp(player);
            _report.Notice(player, FindingCategory.Other, "unmuted: what they did while muted was applied here (" + replayed + " replayed)");
        }

        /// <summary>
        /// Counts an event refused from a muted player and keeps what the ledger can replay later: their RPCs,
        /// their spawns and their destroys.
        /// </summary>
        public void Drop(Photon.Realtime.Player player, EventData data)
        {
            string key = KeyOf(player);
            if (!_dropped.TryGetValue(key, out int dropped))
            {
                return;
            }

            _dropped[key] = dropped + 1;
            Hashtable content = data.CustomData as Hashtable;
            switch (data.Code)
            {
                case RpcCode:
                    _ledger.NoteMissed(player, content);
                    break;
                case SpawnCode:
                    _ledger.NoteSpawn(player, content);
                    break;
                case RemovalCode:
                    _ledger.NoteRemoval(player, content);
                    break;
            }
        }

        /// <summary>How many packets were ignored since the player was muted; 0 when they are not muted.</summary>
        public int DroppedFrom(Photon.Realtime.Player player)
        {
            return player != null && _dropped.TryGetValue(KeyOf(player), out int dropped) ? dropped : 0;
        }

        /// <summary>
        /// The account keeps a mute across rejoins and rooms. A player without one is held by actor number,
        /// which only means them in this room.
        /// </summary>
        private static string KeyOf(Photon.Realtime.Player player)
        {
            return string.IsNullOrEmpty(player.UserId)
                ? (PhotonNetwork.CurrentRoom == null ? null : PhotonNetwork.CurrentRoom.Name) + "#" + player.ActorNumber
                : player.UserId;
        }
    }
}
