// Stand-in of the game's Spawner, Luggage, BerryBush, BerryVine and GroundPlaceSpawner: the host spawns the
// loot its pool rolls, as live items beside the spawner (SpawnItems is patched on Spawner and BerryBush).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public SpawnPool spawnPool;

    /// <summary>How many items one spawning gives.</summary>
    public int spawnCount = 1;

    public bool canRepeatSpawns;

    /// <summary>Rolls the loot and spawns it; the spawned items.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual List<Item> SpawnItems()
    {
        return Spawn(GetObjectsToSpawn());
    }

    /// <summary>A map spawner rolls each item on its own.</summary>
    protected virtual List<GameObject> GetObjectsToSpawn()
    {
        List<GameObject> rolled = new List<GameObject>();
        for (int spot = 0; spot < spawnCount; spot++)
        {
            GameObject item = LootData.GetRandomItem(spawnPool);
            if (item != null)
            {
                rolled.Add(item);
            }
        }
        return rolled;
    }

    /// <summary>Live copies of the prefabs, side by side above the spawner, each with a scene view.</summary>
    protected List<Item> Spawn(List<GameObject> prefabs)
    {
        List<Item> spawned = new List<Item>();
        for (int index = 0; index < prefabs.Count; index++)
        {
            spawned.Add(ItemDatabase.SpawnItem(prefabs[index].GetComponent<Item>(),
                transform.position + new Vector3(index * 0.5f, 0.5f, 0f)));
        }
        return spawned;
    }
}

/// <summary>A suitcase: opening it rolls its items together.</summary>
public class Luggage : Spawner
{
    public string displayName = "Luggage";

    protected override List<GameObject> GetObjectsToSpawn() =>
        LootData.GetRandomItems(spawnPool, spawnCount, canRepeatSpawns);

    /// <summary>Somebody opens it: the host spawns its loot.</summary>
    public void OpenLuggageRPC()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            SpawnItems();
        }
    }
}

/// <summary>A bush that grows its berries all at once.</summary>
public class BerryBush : Spawner
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override List<Item> SpawnItems()
    {
        return Spawn(LootData.GetRandomItems(spawnPool, spawnCount, canRepeatSpawns));
    }
}

public class BerryVine : Spawner
{
}

public class GroundPlaceSpawner : MonoBehaviour
{
}
