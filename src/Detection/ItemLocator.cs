/*
 * Answers where items are relative to players. It can check whether a player's inventory holds an
 * item with a given component or id, and whether any item in the global item list lies within a
 * radius of a point. The point search can be limited to items whose Photon view belongs to a given
 * owner. Every distance check compares squared distances and stops at the first match.
 */
using UnityEngine;
using PeakSentinel.Reporting;

namespace PeakSentinel.Detection;
public sealed class ItemLocator
{
    /// <summary>
    /// Looks through every regular slot, then the temporary full slot and the backpack slot; a null
    /// character or player gives false.
    /// </summary>
    public bool Holds<T>(Character character) where T : Component
    {
        Player player = character == null ? null : character.player;
        return player != null && AnySlot(player, item => item.TryGetComponent<T>(out _));
    }

    public bool Carries(Photon.Realtime.Player owner, ushort itemId)
    {
        // Finds the player by the owner's actor number; an unknown actor gives false.
        return PlayerHandler.TryGetPlayer(owner.ActorNumber, out Player player) &&
               AnySlot(player, item => item.itemID == itemId);
    }

    /// <summary>
    /// Only items lying on the ground count, and except lets the caller skip one object.
    /// </summary>
    public bool LooseItemNear(Photon.Realtime.Player owner, Vector3 point, float reach, GameObject except = null)
    {
        return AnyItemNear(owner, point, reach, item =>
            item.gameObject != except && item.itemState == ItemState.Ground);
    }

    public bool OwnedNear<T>(Photon.Realtime.Player owner, Vector3 point, float reach) where T : Component
    {
        return AnyItemNear(owner, point, reach, item => item.TryGetComponent<T>(out _));
    }

    public Item ItemNear(Vector3 point, float reach, System.Func<Item, bool> match)
    {
        foreach (Item candidate in Item.ALL_ITEMS)
        {
            if (candidate == null || !match(candidate)) continue;
            // Squared distances avoid a square root; reach 3 accepts points up to 9 squared units
            // away.
            if ((candidate.transform.position - point).sqrMagnitude <= reach * reach) return candidate;
        }
        return null;
    }

    private bool AnyItemNear(Photon.Realtime.Player owner, Vector3 point, float reach, System.Func<Item, bool> match)
    {
        foreach (var item in Item.ALL_ITEMS)
        {
            // Items without a Photon view are skipped, as are items owned by any other actor.
            if (item == null || item.photonView == null || item.photonView.OwnerActorNr != owner.ActorNumber) continue;
            if (!match(item)) continue;
            if ((item.transform.position - point).sqrMagnitude <= reach * reach) return true;
        }
        return false;
    }

    private bool AnySlot(Player player, System.Func<Item, bool> match)
    {
        foreach (var slot in player.itemSlots) if (Matches(slot, match)) return true;
        return Matches(player.tempFullSlot, match) || Matches(player.backpackSlot, match);
    }

    private bool Matches(ItemSlot slot, System.Func<Item, bool> match)
    {
        // The match runs on the slot's prefab, not on a live item in the world.
        return slot != null && !slot.IsEmpty() && match(slot.prefab);
    }
}
