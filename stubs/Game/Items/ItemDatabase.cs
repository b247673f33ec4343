// Stand-in of the game's ItemDatabase (a SingletonAsset): every item prefab by its id, and the making of a live
// item from a prefab (the host's spawns).
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public class ItemDatabase : SingletonAsset<ItemDatabase>
{
    /// <summary>The item prefabs by id (GameLevel.BuildWorld fills it).</summary>
    public Dictionary<ushort, Item> itemLookup = new Dictionary<ushort, Item>();

    public static bool TryGetItem(ushort itemID, out Item item) => Instance.itemLookup.TryGetValue(itemID, out item);

    /// <summary>
    /// A live copy of the prefab at the position, with a scene view: the same components and field values (a field
    /// that points into the prefab points into the copy), then its Awake, as Unity's instantiation gives.
    /// </summary>
    public static Item SpawnItem(Item prefab, Vector3 position)
    {
        GameObject copy = new GameObject(prefab.name);
        copy.SetActive(false);
        copy.transform.position = position;
        List<(Component from, Component to)> parts = new List<(Component, Component)>();
        foreach (Component part in prefab.GetComponents<Component>())
        {
            if (!(part is Transform) && !(part is PhotonView))
            {
                parts.Add((part, copy.AddComponent(part.GetType())));
            }
        }
        foreach ((Component from, Component to) in parts)
        {
            CopyFields(from, to, parts);
        }
        copy.AddComponent<PhotonView>().ViewID = PhotonNetwork.AllocateViewID(null);
        copy.SetActive(true);
        return copy.GetComponent<Item>();
    }

    private static void CopyFields(Component from, Component to, List<(Component from, Component to)> parts)
    {
        for (Type type = from.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsInitOnly)
                {
                    continue;
                }
                object value = field.GetValue(from);
                if (value is Component inPrefab && inPrefab.gameObject == from.gameObject)
                {
                    value = parts.Find(part => part.from == inPrefab).to;
                }
                field.SetValue(to, value);
            }
        }
    }
}
