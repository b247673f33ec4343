// Stand-in of the game's ItemSlot and BackpackSlot: an inventory slot holds the prefab of the item in it.
public class ItemSlot
{
    public byte itemSlotID;

    /// <summary>The item's prefab, or null when the slot is empty.</summary>
    public Item prefab;

    public ItemSlot(byte slotID = 0)
    {
        itemSlotID = slotID;
    }

    public bool IsEmpty() => prefab == null;
}

/// <summary>The slot of the backpack worn on the back.</summary>
public class BackpackSlot : ItemSlot
{
    public enum BackpackType
    {
        Normal,
        Rocket,
    }

    public BackpackType backpackType;

    public BackpackSlot(byte slotID = 3) : base(slotID)
    {
    }
}
