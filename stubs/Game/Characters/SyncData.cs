// Stand-in of the game's sync payloads (InventorySyncData, StatusSyncData, AfflictionSyncData, ThornSyncData, RunSettingSyncData).
using System.Collections.Generic;
using Peak.Afflictions;
using Zorro.Core.Serizalization;

/// <summary>The item ids of a player's slots.</summary>
public class InventorySyncData : IBinarySerializable
{
    /// <summary>The id of an empty slot.</summary>
    public const ushort Empty = ushort.MaxValue;

    public SlotData[] slots;

    public SlotData backpackSlot;

    public SlotData tempSlot;

    public InventorySyncData()
    {
    }

    public InventorySyncData(ItemSlot[] slots, BackpackSlot backpack, ItemSlot temp)
    {
        this.slots = new SlotData[slots.Length];
        for (int index = 0; index < slots.Length; index++)
        {
            this.slots[index] = new SlotData(slots[index]);
        }
        backpackSlot = new SlotData(backpack);
        tempSlot = new SlotData(temp);
    }

    public struct SlotData
    {
        public ushort ItemID;

        public SlotData(ItemSlot slot)
        {
            ItemID = slot == null || slot.IsEmpty() ? Empty : slot.prefab.itemID;
        }
    }
}

/// <summary>One value per status type.</summary>
public class StatusSyncData : IBinarySerializable
{
    public List<float> statusList;
}

public class AfflictionSyncData : IBinarySerializable
{
    public List<Affliction.AfflictionType> afflictions;
}

public class ThornSyncData : IBinarySerializable
{
    public List<ushort> stuckThornIndices;
}

public class RunSettingSyncData : IBinarySerializable
{
    public List<int> settingValues;
}
