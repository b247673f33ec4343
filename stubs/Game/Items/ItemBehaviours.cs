// Stand-in of the game's item components src looks for: RescueHook, FrogTongue, TiedBalloon, Flare (with
// BoolItemData and DataEntryKey), Parasol, InfiniteStamAmulet, BingBongShieldWhileHolding,
// RitualDaggerFeedBehavior and ScoutEffigy.
using System.Collections.Generic;
using UnityEngine;
using Zorro.Core;

/// <summary>The grappling hook that pulls a character in.</summary>
public class RescueHook : MonoBehaviour
{
    private bool isPulling;

    private Character targetPlayer;

    /// <summary>The hook pulls this character in; null lets go.</summary>
    public void Pull(Character target)
    {
        targetPlayer = target;
        isPulling = target != null;
    }
}

/// <summary>The frog's tongue, shot at a character.</summary>
public class FrogTongue : MonoBehaviour
{
    private Character _targetCharacter;

    /// <summary>The tongue flies at this character; null when it is back.</summary>
    public void ShootAt(Character target)
    {
        _targetCharacter = target;
    }
}

/// <summary>A balloon tied to a character.</summary>
public class TiedBalloon : MonoBehaviour
{
    /// <summary>Ties it to the character of that view, in the colour of that index.</summary>
    public void RPC_Init(int characterViewID, int bodyPartIndex, int colorIndex)
    {
    }
}

/// <summary>Which entry of an item's data.</summary>
public enum DataEntryKey
{
    ItemUses,
    Fire,
}

/// <summary>A yes/no entry of an item's data.</summary>
public class BoolItemData
{
    public bool Value;
}

/// <summary>The flare: lit, it can call the rescue helicopter at the peak.</summary>
public class Flare : MonoBehaviour
{
    public Item item;

    private readonly Dictionary<DataEntryKey, object> _data = new Dictionary<DataEntryKey, object>();

    private void Awake()
    {
        item = GetComponent<Item>();
    }

    /// <summary>The entry under that key, made blank the first time it is asked for.</summary>
    public T GetData<T>(DataEntryKey key) where T : class, new()
    {
        if (!(_data.TryGetValue(key, out object entry) && entry is T found))
        {
            found = new T();
            _data[key] = found;
        }
        return found;
    }

    public void SetFlareLitRPC()
    {
        GetData<BoolItemData>(DataEntryKey.Fire).Value = true;
    }

    public void TriggerHelicopter()
    {
        PeakHandler peak = Singleton<PeakHandler>.Instance;
        if (peak != null)
        {
            peak.summonedHelicopter = true;
        }
    }
}

public class Parasol : MonoBehaviour
{
    public bool isOpen;
}

/// <summary>The amulet of infinite stamina.</summary>
public class InfiniteStamAmulet : MonoBehaviour
{
}

/// <summary>The golden Bing Bong: holding it shields.</summary>
public class BingBongShieldWhileHolding : MonoBehaviour
{
}

/// <summary>The ritual dagger's feed, which buffs everyone.</summary>
public class RitualDaggerFeedBehavior : MonoBehaviour
{
    public void RPC_RitualDaggerBuff()
    {
    }
}

/// <summary>The scout effigy, which revives.</summary>
public class ScoutEffigy : MonoBehaviour
{
}
