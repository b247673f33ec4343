// Stand-in of the game's LootData and SpawnPool: the spawn pools' item weights, and the weighted draws of
// loot from them (GetRandomItems and GetRandomItem are patched).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Where loot spawns; one bit per pool.</summary>
[Flags]
public enum SpawnPool
{
    None = 0,
    LuggageBeach = 1 << 0,
    LuggageTropics = 1 << 1,
    LuggageAlpine = 1 << 2,
    LuggageCaldera = 1 << 3,
    BerryBushBeach = 1 << 4,
    BerryBushTropics = 1 << 5,
    GroundBeach = 1 << 6,
}

public static class LootData
{
    /// <summary>With this run setting at 1, every draw comes from one fixed pool.</summary>
    private const RunSettings.SETTINGTYPE SinglePoolSetting = (RunSettings.SETTINGTYPE)20010;

    private const SpawnPool SinglePool = (SpawnPool)134217728;

    /// <summary>Each pool's item ids and their weights (GameLevel.BuildWorld fills it from the item database).</summary>
    public static Dictionary<SpawnPool, Dictionary<ushort, int>> AllSpawnWeightData;

    private static readonly System.Random Dice = new System.Random();

    /// <summary>
    /// Count items drawn by weight from the pool's spawnable items. Without repeats a drawn item leaves the
    /// pool until it is empty, and then the pool starts over.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<GameObject> GetRandomItems(SpawnPool spawnPool, int count, bool canRepeat = false)
    {
        List<GameObject> items = new List<GameObject>();
        Dictionary<ushort, int> full = Spawnable(spawnPool);
        Dictionary<ushort, int> left = new Dictionary<ushort, int>(full);
        for (int drawn = 0; drawn < count && full.Count > 0; drawn++)
        {
            ushort id = Draw(left);
            items.Add(ItemDatabase.Instance.itemLookup[id].gameObject);
            if (canRepeat)
            {
                continue;
            }
            left.Remove(id);
            if (left.Count == 0)
            {
                left = new Dictionary<ushort, int>(full);
            }
        }
        return items;
    }

    /// <summary>One item drawn by weight from the pool, or null when it has nothing to spawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameObject GetRandomItem(SpawnPool spawnPool)
    {
        Dictionary<ushort, int> weights = Spawnable(spawnPool);
        return weights.Count == 0 ? null : ItemDatabase.Instance.itemLookup[Draw(weights)].gameObject;
    }

    // The pool actually drawn from, without the items the database does not have or that may not spawn.
    private static Dictionary<ushort, int> Spawnable(SpawnPool spawnPool)
    {
        SpawnPool pool = RunSettings.GetValue(SinglePoolSetting, false) == 1 ? SinglePool : spawnPool;
        Dictionary<ushort, int> spawnable = new Dictionary<ushort, int>();
        if (AllSpawnWeightData == null || ItemDatabase.Instance == null
            || !AllSpawnWeightData.TryGetValue(pool, out Dictionary<ushort, int> weights))
        {
            return spawnable;
        }
        foreach (KeyValuePair<ushort, int> entry in weights)
        {
            if (entry.Value > 0 && ItemDatabase.TryGetItem(entry.Key, out Item item) && item.IsValidToSpawn())
            {
                spawnable[entry.Key] = entry.Value;
            }
        }
        return spawnable;
    }

    // An id with the chance of its weight over the total.
    private static ushort Draw(Dictionary<ushort, int> weights)
    {
        int total = 0;
        foreach (int weight in weights.Values)
        {
            total += weight;
        }
        int roll = Dice.Next(total);
        foreach (KeyValuePair<ushort, int> entry in weights)
        {
            roll -= entry.Value;
            if (roll < 0)
            {
                return entry.Key;
            }
        }
        throw new InvalidOperationException("The weights changed during the draw.");
    }
}
