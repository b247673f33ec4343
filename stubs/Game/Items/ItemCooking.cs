// Stand-in of the game's ItemCooking, AdditionalCookingBehavior and CookingBehavior_RunActions: cooking an item
// counts it and triggers its extra behaviours (TriggerBehaviour is patched).
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemCooking : MonoBehaviour
{
    public Item item;

    public int timesCookedLocal;

    /// <summary>What else happens when the item is cooked.</summary>
    public AdditionalCookingBehavior[] additionalCookingBehaviors = new AdditionalCookingBehavior[0];

    private void Awake()
    {
        item = GetComponent<Item>();
    }

    /// <summary>The item is cooked once more: counted, then each behaviour is triggered.</summary>
    public void FinishCooking()
    {
        timesCookedLocal++;
        foreach (AdditionalCookingBehavior behaviour in additionalCookingBehaviors)
        {
            behaviour.Cook(this, timesCookedLocal);
        }
    }
}

public abstract class AdditionalCookingBehavior
{
    private ItemCooking itemCooking;

    internal void Cook(ItemCooking cooking, int cookedAmount)
    {
        itemCooking = cooking;
        TriggerBehaviour(cookedAmount);
    }

    protected abstract void TriggerBehaviour(int cookedAmount);
}

/// <summary>Runs item actions when the item is cooked.</summary>
public class CookingBehavior_RunActions : AdditionalCookingBehavior
{
    public ItemAction[] actionsToRun = new ItemAction[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void TriggerBehaviour(int cookedAmount)
    {
        foreach (ItemAction action in actionsToRun)
        {
            if (action != null)
            {
                action.RunAction();
            }
        }
    }
}
