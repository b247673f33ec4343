// Stand-in of the game's own Player (global namespace, not Photon's): a player's inventory slots and character.
using UnityEngine;

public class Player : MonoBehaviour
{
    public Character character;

    public ItemSlot[] itemSlots;

    public BackpackSlot backpackSlot;

    /// <summary>The slot an item briefly sits in while the hands are full.</summary>
    public ItemSlot tempFullSlot;

    private void Awake()
    {
        character = GetComponent<Character>();
    }

    public BackpackSlot GetBackpackSlot() => backpackSlot;
}
