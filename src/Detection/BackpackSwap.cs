using System.Collections.Generic;
using PeakSentinel.Game;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Detection
{
    /// <summary>a nearby player rewriting someone's backpack slot while every other slot of
    /// their inventory stays as it is.</summary>
    public sealed class BackpackSwap
    {
        private const float SwapReach = 4f;
        private const ushort EmptySlot = ushort.MaxValue; // ItemSlot.ItemID for "no item"
        private const float ReleaseSeconds = 3f;

        private readonly List<(ushort backpack, float at)> _released = new List<(ushort backpack, float at)>();

        /// <summary>true when a sync from a nearby player keeps every other slot as it is and
        /// leaves the backpack unchanged, empties it, or fills an empty one with a backpack
        /// released moments ago.</summary>
        public bool IsSwap(RpcCall call)
        {
            Player owner = call.Component<Player>();
            Character victim = owner == null ? null : owner.character;
            Character swapper = PlayerHandler.GetPlayerCharacter(call.Sender);
            // Only a sender within 4 units (16 squared) is considered.
            if (victim == null || swapper == null || !Near(victim, swapper)
                || !(call.Argument(0) is byte[] serialized))
            {
                return false;
            }

            // The first argument is read as the serialized inventory.
            var inventory = Zorro.Core.Serizalization.IBinarySerializable.GetFromManagedArray<InventorySyncData>(serialized);
            // Any change outside the backpack slot means this isn't a swap.
            if (!SameSlots(owner, inventory))
            {
                return false;
            }

            ushort backpack = inventory.backpackSlot.ItemID;
            ushort had = BackpackOf(owner);

            if (backpack == had)
            {
                return true;
            }
            if (backpack == EmptySlot)
            {
                // remembered for a moment, so it can be paired with the pack that turns up next
                _released.Add((had, Time.time));
                return true;
            }
            // an empty slot filled with a pack that was just released elsewhere
            return had == EmptySlot && TakeReleased(backpack);
        }

        private bool SameSlots(Player owner, InventorySyncData inventory)
        {
            if (inventory.slots == null || inventory.slots.Length != owner.itemSlots.Length
                || inventory.tempSlot.ItemID != IdOf(owner.tempFullSlot))
            {
                return false;
            }
            for (int i = 0; i < inventory.slots.Length; i++)
            {
                if (inventory.slots[i].ItemID != IdOf(owner.itemSlots[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private bool TakeReleased(ushort backpack)
        {
            // A pack released at t = 10 s can be matched until t = 13 s. Each release matches at
            // most once.
            _released.RemoveAll(r => Time.time - r.at > ReleaseSeconds);
            int index = _released.FindIndex(r => r.backpack == backpack);
            if (index < 0)
            {
                return false;
            }
            _released.RemoveAt(index);
            return true;
        }

        private bool Near(Character first, Character second) =>
            (first.Center - second.Center).sqrMagnitude <= SwapReach * SwapReach;

        private ushort BackpackOf(Player player) => IdOf(player.backpackSlot);

        private ushort IdOf(ItemSlot slot) =>
            slot == null || slot.IsEmpty() ? EmptySlot : slot.prefab.itemID;
    }
}
