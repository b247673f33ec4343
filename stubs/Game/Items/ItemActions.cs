// Stand-in of the game's ItemAction and the Action_* item actions src looks for on items, with the fields it reads.
using System.Collections.Generic;
using Peak.Afflictions;
using UnityEngine;

/// <summary>What an item does when used or cooked.</summary>
public class ItemAction : MonoBehaviour
{
    /// <summary>Cooking runs it; the stand-in's actions have no effect of their own.</summary>
    public virtual void RunAction()
    {
    }
}

public class Action_ApplyAffliction : ItemAction
{
    public Affliction affliction;

    public Affliction[] extraAfflictions;
}

/// <summary>An affliction for everyone within radius of the item.</summary>
public class Action_ApplyMassAffliction : Action_ApplyAffliction
{
    public float radius = 10f;

    public void TryAddAfflictionToLocalCharacter()
    {
    }

    public void AddMassAffliction(Vector3 position, float radius)
    {
    }
}

public class Action_ApplyInfiniteStamina : ItemAction
{
}

public class Action_HealingGem : ItemAction
{
}

public class Action_InflictPoison : ItemAction
{
    public float delay;
}

public class Action_ModifyStatus : ItemAction
{
    public CharacterAfflictions.STATUSTYPE statusType;

    public float changeAmount;
}

public class Action_Die : ItemAction
{
}

public class Action_WarpToRandomPlayer : ItemAction
{
}

public class Action_RaycastSpawnSomething : ItemAction
{
    public GameObject prefabToSpawn;
}

public class Action_Balloon : ItemAction
{
}

public class Action_CloneSelectedItem : ItemAction
{
    public float range = 5f;
}

/// <summary>A mushroom: its type indexes MushroomManager's rolled effects.</summary>
public class Action_RandomMushroomEffect : ItemAction
{
    /// <summary>The effect numbers that help (see MushroomManager.mushroomEffects).</summary>
    public static List<int> GoodEffects = new List<int> { 0, 1, 2, 3, 4 };

    public int mushroomTypeIndex;
}
