// Stand-in of the game's Item, ItemInstanceData and ItemState: an item in the world (or a prefab of one) with
// its id, name, uses, tags and holder; live items list themselves in Item.ALL_ITEMS.
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Item : MonoBehaviour
{
    [Flags]
    public enum ItemTags
    {
        None = 0,
        Consumable = 1,
        PreventDropOnDeath = 2,
        GasCanister = 4,
    }

    /// <summary>Every live item (prefabs are inactive and never listed); a destroyed one leaves at its OnDestroy.</summary>
    public static List<Item> ALL_ITEMS = new List<Item>();

    public ushort itemID;

    /// <summary>The name the game shows.</summary>
    public string itemName;

    /// <summary>How often the item can be used; 0 for no limit.</summary>
    public int totalUses;

    public ItemTags itemTags;

    public ItemState itemState;

    /// <summary>Whether loot may roll it (IsValidToSpawn).</summary>
    public bool validToSpawn = true;

    public bool gliderHold;

    /// <summary>This one item's own data; a new guid for every live item.</summary>
    public ItemInstanceData data;

    /// <summary>Who holds it, or null.</summary>
    public Character holderCharacter;

    public PhotonView photonView => GetComponent<PhotonView>();

    private void Awake()
    {
        if (data == null)
        {
            data = new ItemInstanceData(Guid.NewGuid());
        }
        ALL_ITEMS.Add(this);
    }

    private void OnDestroy()
    {
        ALL_ITEMS.Remove(this);
    }

    public string GetItemName(ItemInstanceData instanceData = null) => GetName();

    /// <summary>"new": the Unity stand-in's Object keeps an internal GetName of its own.</summary>
    public new string GetName() => string.IsNullOrEmpty(itemName) ? name : itemName;

    public bool IsValidToSpawn() => validToSpawn;

    /// <summary>The eater's view id; eating is seen by the audits, nothing changes here.</summary>
    public void Consume(int consumerViewID)
    {
    }

    public void SendFeedDataRPC(int giverID, int receiverID, int itemID, float totalItemTime)
    {
    }

    public void RPC_DartImpact(int targetViewID)
    {
    }

    public void RequestPickup(PhotonView characterView)
    {
    }

    public void RPC_Clone()
    {
    }
}

/// <summary>One live item's own data.</summary>
public class ItemInstanceData
{
    public Guid guid;

    public ItemInstanceData(Guid guid)
    {
        this.guid = guid;
    }
}

public enum ItemState
{
    Ground,
    Held,
    InBackpack,
}
