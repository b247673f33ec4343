using System.Collections.Generic;
using Photon.Pun;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// The client side of the item spawn blocker: while this client is not the host, a pickup the host
    /// accepts for us that we never asked for is refused and the item is taken out of our inventory.
    /// </summary>
    public sealed class HandGuard : IRpcAudit
    {
        /// <summary>How long an ask of ours may wait for the host's answer.</summary>
        private const float AskSeconds = 5f;

        /// <summary>
        /// The calls by which a client asks for an item in its own hands: the ones the item audit lets an
        /// owner send for themselves.
        /// </summary>
        private static readonly HashSet<string> Asks = new HashSet<string>
        {
            "RequestPickup", "RPC_SpawnItemInHandMaster", "InstantiateAndGrabRPC"
        };

        private readonly SuspicionReport _report;

        private readonly ProtectionSettings _protection;

        /// <summary>When each ask still waiting for an answer was sent, oldest first.</summary>
        private readonly Queue<float> _askedAt = new Queue<float>();

        public HandGuard(SuspicionReport report, ProtectionSettings protection)
        {
            _report = report;
            _protection = protection;
        }

        /// <summary>Called for every RPC this client sends, so it only looks the name up.</summary>
        public void NoteOutgoing(string methodName)
        {
            if (methodName == null || !Asks.Contains(methodName))
            {
                return;
            }

            ForgetOldAsks();
            _askedAt.Enqueue(Time.time);
        }

        public bool Watches(string method) => method == "OnPickupAccepted";

        public bool Inspect(RpcCall call)
        {
            // Only the host's answers aimed at our own body are judged. Anyone else's is the item
            // audit's, and as host BlockCheatSpawns covers this. A trusted host is let through, as the
            // router would do anyway, so nothing is removed either.
            if (call.SelfCheck || !_protection.RefuseForcedPickups.Value || PhotonNetwork.IsMasterClient
                || !call.FromHost || _report.Spares(call.Sender) || call.Owner == null || !call.Owner.IsLocal)
            {
                return true;
            }

            // Each ask answers for one accepted pickup.
            ForgetOldAsks();
            if (_askedAt.Count > 0)
            {
                _askedAt.Dequeue();
                return true;
            }

            bool removed = call.Argument(0) is byte slot && Remove(slot);
            _report.Announce(call.Sender, FindingCategory.Items,
                "put an item into your hands that you never asked for (someone spawned it through the host): refused"
                + (removed ? " and removed from your inventory" : string.Empty), FeedTone.Suspect);
            return false;
        }

        /// <summary>
        /// Empties the slot the host filled, for everyone, the host's copy of the inventory included. Only
        /// the owner may do that, which we are.
        /// </summary>
        private bool Remove(byte slot)
        {
            Character mine = Character.localCharacter;
            PhotonView view = mine == null || mine.player == null ? null : mine.player.GetComponent<PhotonView>();
            if (view == null)
            {
                return false;
            }

            view.RPC("RPCRemoveItemFromSlot", RpcTarget.All, slot);
            return true;
        }

        private void ForgetOldAsks()
        {
            while (_askedAt.Count > 0 && Time.time - _askedAt.Peek() > AskSeconds)
            {
                _askedAt.Dequeue();
            }
        }
    }
}
