/*
 * Keeps, per owning actor and per room, the newest copy of each state RPC per view and method,
 * events that NoteMissed hands in, the instantiates a player sent and the room-wide removals they
 * made, and re-executes them locally when CatchUp or Reapply is called. CatchUp runs removals,
 * then spawns, then held-back events, then the snapshots through Reapply. While a replay runs,
 * _replaying makes Record ignore calls, so replayed RPCs are not kept twice. ListOf, CatchUp and
 * Reapply first compare the current room name and clear all four stores when it changed.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace PeakSentinel.Network
{
    /// <summary>last gameplay-defining RPC from each player, about the object they own.
    ///
    /// Per player and per room, this keeps the newest of each state RPC, the events that
    /// were held back, the objects the player spawned and the objects removed for them,
    /// so all of it can be applied here again.</summary>
    public sealed class StateLedger
    {
        /// <summary>events that are only kept when they were held back from the sender</summary>
        private static readonly HashSet<string> EventMethods = new HashSet<string>
        {
            "RPCA_Die", "RPCA_SetDead", "RPCA_ReviveAtPosition", "RPCA_PassOut",
            "RPCA_UnPassOut", "RPCA_UnFall", "RPCA_Zombify", "CharacterDied",
            "CharacterPassedOut", "RPCA_InitGhost", "RPCA_SetTarget",
        };

        /// <summary>
        /// Used to destroy objects locally when removals are replayed.
        /// </summary>
        private readonly ForeignObjects _objects;
        /// <summary>
        /// Owner actor to at most one snapshot entry per view and method; these stay after replay
        /// and can be reapplied again.
        /// </summary>
        private readonly Dictionary<int, List<Entry>> _entries = new Dictionary<int, List<Entry>>();
        /// <summary>
        /// Owner actor to held-back events; CatchUp removes a player's list before replaying it, so
        /// each is replayed once.
        /// </summary>
        private readonly Dictionary<int, List<Entry>> _missed = new Dictionary<int, List<Entry>>();
        /// <summary>
        /// Creator actor to instantiate events in the order they were noted, each with its view id.
        /// </summary>
        private readonly Dictionary<int, List<(int viewId, Hashtable spawn)>> _spawns = new Dictionary<int, List<(int viewId, Hashtable spawn)>>();
        /// <summary>
        /// Sender actor to view ids removed for the room.
        /// </summary>
        private readonly Dictionary<int, HashSet<int>> _removals = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Room the stores belong to; null outside a room.
        /// </summary>
        private string _room;
        private bool _replaying;

        public StateLedger(ForeignObjects objects)
        {
            _objects = objects;
        }

        /// <summary>an instantiate this player sent, so it can be rebuilt later</summary>
        public void NoteSpawn(Photon.Realtime.Player creator, Hashtable spawn)
        {
            // Key 7 of the instantiate event must hold an int view id; otherwise nothing is kept.
            if (creator == null || spawn == null || !(spawn[(byte)7] is int viewId))
            {
                return;
            }
            ListOf(_spawns, creator.ActorNumber).Add((viewId, Copy(spawn)));
        }

        /// <summary>what was destroyed for the whole room. A removal cancels a spawn we were
        /// still waiting to replay.</summary>
        public void NoteRemoval(Photon.Realtime.Player sender, Hashtable removal)
        {
            // Key 0 of the removal must hold an int view id.
            if (sender == null || removal == null || !(removal[(byte)0] is int viewId))
            {
                return;
            }

            // A spawn still waiting and its removal cancel out: after a spawn and then a removal
            // of the same view, neither is replayed.
            if (ListOf(_spawns, sender.ActorNumber).RemoveAll(spawn => spawn.viewId == viewId) > 0)
            {
                return;
            }

            if (!_removals.TryGetValue(sender.ActorNumber, out HashSet<int> ids))
            {
                ids = new HashSet<int>();
                _removals[sender.ActorNumber] = ids;
            }
            // The set ignores a repeated removal of the same view.
            ids.Add(viewId);
        }

        /// <summary>what this RPC is about to change, from the sender's own words.</summary>
        public void Note(Photon.Realtime.Player sender, Hashtable rpc)
        {
            Record(sender, rpc, false);
        }

        /// <summary>an event the sender hadn't been allowed to send yet.</summary>
        public void NoteMissed(Photon.Realtime.Player sender, Hashtable rpc)
        {
            Record(sender, rpc, true);
        }

        /// <summary>everything kept for this player: removals, spawns, held-back events,
        /// then their last state. Returns how many things were replayed.</summary>
        public int CatchUp(Photon.Realtime.Player player)
        {
            ForgetOldRoom();
            if (player == null || PhotonNetwork.CurrentRoom == null)
            {
                return 0;
            }

            int replayed = 0;
            // Set around the whole sequence; Reapply saves and restores the flag, so it stays on
            // until this finally block.
            _replaying = true;
            try
            {
                replayed += ReplayRemovals(player);
                replayed += ReplaySpawns(player);
                if (_missed.TryGetValue(player.ActorNumber, out List<Entry> missed))
                {
                    _missed.Remove(player.ActorNumber);
                    replayed += Apply(missed);
                }
                replayed += Reapply(player);
            }
            finally
            {
                // Cleared even if a replay throws, so later RPCs are recorded again.
                _replaying = false;
            }
            return replayed;
        }

        /// <summary>put this player's last gameplay state back. Returns how many RPCs were
        /// replayed, so the log can tell.</summary>
        public int Reapply(Photon.Realtime.Player player)
        {
            ForgetOldRoom();
            if (player == null || PhotonNetwork.CurrentRoom == null ||
                !_entries.TryGetValue(player.ActorNumber, out List<Entry> entries))
            {
                return 0;
            }

            // Restoring the saved value keeps the flag on when CatchUp is the caller.
            bool replaying = _replaying;
            _replaying = true;
            try
            {
                return Apply(entries);
            }
            finally
            {
                _replaying = replaying;
            }
        }

        /// <summary>state RPCs: the newest of each per object is always kept</summary>
        private static readonly HashSet<string> SnapshotMethods = new HashSet<string>
        {
            "SyncStatusesRPC", "SyncAfflictionsRPC", "RPC_SyncPetrify",
            "SyncInventoryRPC", "EquipSlotRpc", "RPCA_SetCrouch",
            "SyncThornsRPC_Remote", "RPC_SetBlockedState",
        };

        private void Record(Photon.Realtime.Player sender, Hashtable rpc, bool missed)
        {
            if (_replaying || sender == null || rpc == null || !(rpc[(byte)0] is int viewId))
            {
                return;
            }

            string method = RpcRouter.MethodOf(rpc);
            bool snapshot = method != null && SnapshotMethods.Contains(method);
            // Snapshot methods are always kept; event methods only when they come through
            // NoteMissed; anything else is dropped.
            if (!snapshot && !(missed && method != null && EventMethods.Contains(method)))
            {
                return;
            }

            int owner = OwnerOf(viewId);
            // Only the view's owner or the master client can set a player's state; owner 0 means
            // an unowned view.
            if (owner <= 0 || (sender.ActorNumber != owner && !sender.IsMasterClient))
            {
                return;
            }

            // Stored under the owner, not the sender, so state the host sends for a player's
            // object is replayed with that player's.
            List<Entry> entries = ListOf(snapshot ? _entries : _missed, owner);
            // Drops the older entry for the same view and method, so the newest one is added at
            // the end.
            entries.RemoveAll(entry => entry.ViewId == viewId && entry.Method == method);
            entries.Add(new Entry(viewId, method, sender.ActorNumber, Copy(rpc)));
        }

        private int ReplaySpawns(Photon.Realtime.Player player)
        {
            if (!_spawns.TryGetValue(player.ActorNumber, out List<(int viewId, Hashtable spawn)> spawns))
            {
                return 0;
            }
            _spawns.Remove(player.ActorNumber);

            int replayed = 0;
            foreach ((int viewId, Hashtable spawn) in spawns)
            {
                // A view that already exists is not instantiated again.
                if (PhotonView.Find(viewId) != null)
                {
                    // already there
                    continue;
                }

                PhotonNetwork.NetworkInstantiate(spawn, player);
                replayed++;
            }
            return replayed;
        }

        private int ReplayRemovals(Photon.Realtime.Player player)
        {
            if (!_removals.TryGetValue(player.ActorNumber, out HashSet<int> ids))
            {
                return 0;
            }
            _removals.Remove(player.ActorNumber);

            int replayed = 0;
            foreach (int viewId in ids)
            {
                PhotonView view = PhotonView.Find(viewId);
                // Skipped when the view is gone or now has another owner.
                if (view == null || view.Owner == null || view.Owner.ActorNumber != player.ActorNumber)
                {
                    continue;
                }

                _objects.RemoveLocal(view.gameObject);
                replayed++;
            }
            return replayed;
        }

        private int Apply(List<Entry> entries)
        {
            int replayed = 0;
            // Iterates a copy of the list, so changes to the list during execution can't break the
            // loop.
            foreach (Entry entry in entries.ToArray())
            {
                Photon.Realtime.Player sender = PhotonNetwork.CurrentRoom.GetPlayer(entry.SenderActor);
                // Entries whose sender left or whose view is gone are skipped but stay stored.
                if (sender == null || PhotonView.Find(entry.ViewId) == null)
                {
                    continue;
                }

                // Executes a fresh copy, so the stored table stays unchanged for later replays.
                PhotonNetwork.ExecuteRpc(Copy(entry.Rpc), sender);
                replayed++;
            }
            return replayed;
        }

        private int OwnerOf(int viewId)
        {
            PhotonView view = PhotonView.Find(viewId);
            // For a view not found, the owner is derived from the id; if MAX_VIEW_IDS is 1000,
            // view 3005 gives actor 3.
            return view != null
                ? (view.Owner != null ? view.Owner.ActorNumber : 0)
                : viewId / PhotonNetwork.MAX_VIEW_IDS;
        }

        private List<T> ListOf<T>(Dictionary<int, List<T>> lists, int actor)
        {
            ForgetOldRoom();
            if (!lists.TryGetValue(actor, out List<T> list))
            {
                list = new List<T>();
                lists[actor] = list;
            }
            return list;
        }

        private void ForgetOldRoom()
        {
            // Outside a room the name is null, which equals a null _room and clears nothing.
            string room = PhotonNetwork.CurrentRoom == null ? null : PhotonNetwork.CurrentRoom.Name;
            if (room == _room)
            {
                return;
            }
            _room = room;
            _entries.Clear();
            _missed.Clear();
            _spawns.Clear();
            _removals.Clear();
        }

        private Hashtable Copy(Hashtable source)
        {
            // Shallow copy: keys and values are shared with the source table.
            var copy = new Hashtable();
            foreach (object key in source.Keys)
            {
                copy[key] = source[key];
            }
            return copy;
        }

        private sealed class Entry
        {
            public Entry(int viewId, string method, int senderActor, Hashtable rpc)
            {
                ViewId = viewId;
                Method = method;
                SenderActor = senderActor;
                Rpc = rpc;
            }

            public int ViewId { get; }
            public string Method { get; }
            public int SenderActor { get; }
            public Hashtable Rpc { get; }
        }
    }
}
