// Stand-in of the game's Character: a player's (or bot's) body with its data, parts and the RPCs src sends or watches.
using System.Collections.Generic;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using Zorro.Core.Serizalization;

public class Character : MonoBehaviour
{
    /// <summary>Every character, bots included; a destroyed one stays listed until its OnDestroy at the end of the frame.</summary>
    public static List<Character> AllCharacters = new List<Character>();

    /// <summary>Ours, or null.</summary>
    public static Character localCharacter;

    public PhotonView photonView;

    public CharacterData data;

    public CharacterRefs refs = new CharacterRefs();

    /// <summary>The game's player (inventory) of this character.</summary>
    public Player player;

    public bool isBot;

    public bool isZombie;

    public bool statusesLocked;

    public bool inAirport;

    /// <summary>The body's centre; here the object's position.</summary>
    public Vector3 Center => transform.position;

    public bool IsLocal => photonView != null && photonView.Owner != null && photonView.Owner.IsLocal;

    private void Awake()
    {
        AllCharacters.Add(this);
    }

    private void Update()
    {
        // A knocked-down body gets up once its fall time has run out.
        if (data != null && data.fallSeconds > 0f)
        {
            data.fallSeconds = Mathf.Max(data.fallSeconds - Time.deltaTime, 0f);
        }
    }

    private void OnDestroy()
    {
        AllCharacters.Remove(this);
        if (localCharacter == this)
        {
            localCharacter = null;
        }
    }

    /// <summary>Knocks the character down for that long, on every client.</summary>
    public void Fall(float seconds)
    {
        photonView.RPC(nameof(RPCA_Fall), RpcTarget.All, seconds);
    }

    public void RPCA_Fall(float seconds)
    {
        data.fallSeconds = seconds;
    }

    public void RPCA_UnFall()
    {
        data.fallSeconds = 0f;
    }

    public void RPCA_Die()
    {
        data.dead = true;
    }

    public void RPCA_SetDead()
    {
        data.dead = true;
    }

    public void RPCA_PassOut()
    {
        data.passedOut = true;
    }

    public void RPCA_UnPassOut()
    {
        data.passedOut = false;
        data.fullyPassedOut = false;
    }

    public void RPCA_ReviveAtPosition(Vector3 position, bool applyStatus, int segmentIndex)
    {
        data.dead = false;
        data.passedOut = false;
        data.fullyPassedOut = false;
        transform.position = position;
    }

    public void RPCA_SetCrouch(bool isCrouching)
    {
        data.isCrouching = isCrouching;
    }

    public void RPC_SyncPetrify(int amount)
    {
        data.petrifyAmount = amount;
    }

    public void RPC_SyncSkeleton(bool isSkeleton)
    {
        data.isSkeleton = isSkeleton;
    }

    public void WarpPlayerRPC(Vector3 position, bool poof)
    {
        transform.position = position;
    }

    /// <summary>This character picks the target up.</summary>
    public void RPCA_StartCarry(PhotonView target)
    {
        if (target != null && target.TryGetComponent(out Character carried))
        {
            carried.data.carrier = this;
            carried.data.isCarried = true;
        }
    }

    /// <summary>This character puts the target down.</summary>
    public void RPCA_Drop(PhotonView target)
    {
        if (target != null && target.TryGetComponent(out Character carried) && carried.data.carrier == this)
        {
            carried.data.carrier = null;
            carried.data.isCarried = false;
        }
    }

    /// <summary>Adds each amount to its status (index = STATUSTYPE); a status never drops below 0.</summary>
    public void RPC_ApplyStatusesFromFloatArray(float[] deltas)
    {
        float[] statuses = refs.afflictions.currentStatuses;
        for (int status = 0; status < deltas.Length && status < statuses.Length; status++)
        {
            statuses[status] = Mathf.Max(statuses[status] + deltas[status], 0f);
        }
    }

    /// <summary>Takes the owner's statuses; a list of another length throws, as the game's copy does.</summary>
    public void SyncStatusesRPC(byte[] statusData)
    {
        StatusSyncData synced = IBinarySerializable.GetFromManagedArray<StatusSyncData>(statusData);
        float[] statuses = refs.afflictions.currentStatuses;
        for (int status = 0; status < statuses.Length; status++)
        {
            statuses[status] = synced.statusList[status];
        }
    }

    /// <summary>Takes the owner's afflictions; added is the type just added, or -1.</summary>
    public void SyncAfflictionsRPC(byte[] afflictionData, int addedAffliction)
    {
        AfflictionSyncData synced = IBinarySerializable.GetFromManagedArray<AfflictionSyncData>(afflictionData);
        refs.afflictions.afflictionList = synced.afflictions.ConvertAll(type => new Affliction(type));
    }

    public void SyncThornsRPC_Remote(byte[] thornData)
    {
        IBinarySerializable.GetFromManagedArray<ThornSyncData>(thornData);
    }

    /// <summary>Takes the owner's inventory: each slot gets the item of that id from the database, or is emptied.</summary>
    public void SyncInventoryRPC(byte[] inventoryData, bool push)
    {
        InventorySyncData synced = IBinarySerializable.GetFromManagedArray<InventorySyncData>(inventoryData);
        for (int slot = 0; slot < player.itemSlots.Length; slot++)
        {
            Fill(player.itemSlots[slot], synced.slots[slot].ItemID);
        }
        Fill(player.backpackSlot, synced.backpackSlot.ItemID);
        Fill(player.tempFullSlot, synced.tempSlot.ItemID);
    }

    public void RPC_SyncRunSettings(byte[] settingData)
    {
        IBinarySerializable.GetFromManagedArray<RunSettingSyncData>(settingData);
    }

    private static void Fill(ItemSlot slot, ushort itemId)
    {
        if (slot == null)
        {
            return;
        }
        slot.prefab = itemId != InventorySyncData.Empty && ItemDatabase.TryGetItem(itemId, out Item item) ? item : null;
    }

    /// <summary>The character's parts.</summary>
    public class CharacterRefs
    {
        public CharacterAfflictions afflictions;

        public CharacterMovement movement;

        public CharacterBalloons balloons = new CharacterBalloons();

        public Bodypart hip = new Bodypart();
    }

    /// <summary>The balloons tied to the character and the colours a balloon may have.</summary>
    public class CharacterBalloons
    {
        public Color[] balloonColors =
        {
            new Color(1f, 0.2f, 0.2f), new Color(0.2f, 0.6f, 1f), new Color(1f, 0.85f, 0.2f),
            new Color(0.3f, 0.9f, 0.3f), new Color(0.8f, 0.4f, 1f), new Color(1f, 0.5f, 0.8f),
        };

        public int heldBalloonCount;

        public int currentBalloonCount;
    }

    /// <summary>A body part and its physics body.</summary>
    public class Bodypart
    {
        public Rigidbody Rig;
    }
}
