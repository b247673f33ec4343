// Stand-in of the game's level as the host program and tests drive it (world part): one of each world object src
// addresses, each with a scene view, the ground, the spawners, and the item database with its prefabs registered
// for spawns and Resources.Load; the host places more objects. The characters part is GameLevel.cs.
using System;
using System.Collections.Generic;
using Peak;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public static partial class GameLevel
{
    /// <summary>The folder of the item prefabs in Resources: "0_Items/Balloon".</summary>
    public const string ItemFolder = "0_Items/";

    /// <summary>The pool the game draws every item from while run setting 20010 is 1.</summary>
    private const SpawnPool SinglePool = (SpawnPool)134217728;

    /// <summary>
    /// The world of a level: the items and their loot tables, the run's managers, the map's objects. Objects that
    /// move or mark characters stand far (200 m) from the spawn, so they touch no one until the host moves them.
    /// </summary>
    public static void BuildWorld()
    {
        BuildItems();
        BuildHostEventPrefabs();

        GameObject ground = new GameObject("Terrain") { layer = HelperFunctions.TerrainLayer };
        ground.AddComponent<Collider>().bounds = new Bounds(new Vector3(0f, -0.5f, 0f), new Vector3(2000f, 1f, 2000f));

        Place<RunManager>("RunManager", Vector3.zero);
        Place<GameUtils>("GameUtils", Vector3.zero);
        Place<DayNightManager>("DayNightManager", Vector3.zero);
        Place<OrbFogHandler>("OrbFogHandler", Vector3.zero);
        Place<PeakHandler>("PeakHandler", Vector3.zero);
        Place<MountainProgressHandler>("MountainProgressHandler", Vector3.zero);
        Place<FakeItemManager>("FakeItemManager", Vector3.zero);
        Place<GameOverHandler>("GameOverHandler", Vector3.zero);
        Place<AirportCheckInKiosk>("AirportCheckInKiosk", Vector3.zero);
        Place<SpawnableVillageSettings>("SpawnableVillageSettings", Vector3.zero);
        Place<LavaRising>("LavaRising", Vector3.zero);
        Place<EruptionSpawner>("EruptionSpawner", Vector3.zero);

        MapHandler map = Place<MapHandler>("MapHandler", Vector3.zero);
        map.biomes = new List<Biome.BiomeType> { Biome.BiomeType.Shore, Biome.BiomeType.Tropics, Biome.BiomeType.Alpine, Biome.BiomeType.Volcano };
        MushroomManager mushrooms = Place<MushroomManager>("MushroomManager", Vector3.zero);
        mushrooms.mushroomEffects = new[] { 3, 6 };
        mushrooms.mushroomStamAmt = new[] { 2, 0 };

        Place<Campfire>("Campfire", new Vector3(0f, 0f, 5f));
        Place<BananaPeel>("BananaPeel", new Vector3(2f, 0f, 2f));
        Place<Rope>("Rope", new Vector3(5f, 0f, 10f));
        Place<MagicBeanVine>("MagicBeanVine", new Vector3(10f, 0f, 10f));
        Place<ShittyPiton>("ShittyPiton", new Vector3(0f, 10f, 15f));
        Place<ShakyRock>("ShakyRock", new Vector3(20f, 0f, 0f));
        Place<ShakyIcicleIce>("ShakyIcicleIce", new Vector3(-20f, 0f, 0f));
        Place<BeeSwarm>("BeeSwarm", new Vector3(30f, 5f, 0f));
        Place<BreakableBridge>("BreakableBridge", new Vector3(0f, 0f, 40f));
        Place<PlayerGhost>("PlayerGhost", new Vector3(0f, 1f, 50f));
        Place<ScoutCannon>("ScoutCannon", new Vector3(50f, 0f, 0f));
        Place<PeakGatePortal>("PeakGatePortal", new Vector3(0f, 1000f, 0f));

        Place<AntiSphere>("AntiSphere", new Vector3(200f, 0f, 0f));
        Place<VenusFlyTrap>("VenusFlyTrap", new Vector3(200f, 0f, 200f));
        Place<WindChillZone>("WindChillZone", new Vector3(-200f, 0f, 0f)).windZoneBounds =
            new Bounds(new Vector3(-200f, 5f, 0f), new Vector3(20f, 10f, 20f));
        Place<PlayerMoveZone>("PlayerMoveZone", new Vector3(0f, 0f, -200f)).zoneBounds =
            new Bounds(new Vector3(0f, 5f, -200f), new Vector3(20f, 10f, 20f));
        WaterfallTrigger waterfall = Place<WaterfallTrigger>("WaterfallTrigger", new Vector3(-200f, 0f, -200f));
        waterfall.ragdoll = true;
        waterfall.gameObject.AddComponent<Collider>().bounds = new Bounds(new Vector3(-200f, 5f, -200f), new Vector3(6f, 10f, 6f));

        Luggage luggage = Place<Luggage>("Luggage", new Vector3(3f, 0f, 3f));
        luggage.spawnPool = SpawnPool.LuggageBeach;
        luggage.spawnCount = 3;
        BerryBush bush = Place<BerryBush>("BerryBush", new Vector3(-3f, 0f, 3f));
        bush.spawnPool = SpawnPool.BerryBushBeach;
        bush.spawnCount = 2;
        bush.canRepeatSpawns = true;
        Place<Spawner>("GroundSpawner", new Vector3(0f, 0f, -3f)).spawnPool = SpawnPool.GroundBeach;
    }

    /// <summary>Clears the world's statics and singletons (the objects themselves go with EngineLoop.Reset).</summary>
    public static void ResetWorld()
    {
        Item.ALL_ITEMS.Clear();
        Campfire.ClearAll();
        RunManager.Instance = null;
        MushroomManager.instance = null;
        Singleton<MapHandler>.Instance = null;
        Singleton<PeakHandler>.Instance = null;
        Singleton<MountainProgressHandler>.Instance = null;
        SingletonAsset<ItemDatabase>.Instance = null;
        LootData.AllSpawnWeightData = null;
        Ascents.Reset();
        RunSettings.Reset();
    }

    /// <summary>
    /// One more world object with that component and a scene view, named after the type (host program: `place`); a wind
    /// or push zone covers 20 × 10 × 20 m above the spot (the wind blowing), a waterfall's ragdolling trigger 6 × 10 × 6 m.
    /// </summary>
    public static Component Place(Type type, Vector3 position)
    {
        GameObject placed = new GameObject(type.Name);
        placed.transform.position = position;
        placed.AddComponent<PhotonView>().ViewID = PhotonNetwork.AllocateViewID(null);
        Component component = placed.AddComponent(type);
        Bounds zone = new Bounds(position + new Vector3(0f, 5f, 0f), new Vector3(20f, 10f, 20f));
        switch (component)
        {
            case WindChillZone wind:
                wind.windZoneBounds = zone;
                wind.windActive = true;
                break;
            case PlayerMoveZone push:
                push.zoneBounds = zone;
                break;
            case WaterfallTrigger waterfall:
                waterfall.ragdoll = true;
                placed.AddComponent<Collider>().bounds = new Bounds(zone.center, new Vector3(6f, 10f, 6f));
                break;
        }
        return component;
    }

    // A world object with its scene view.
    private static T Place<T>(string name, Vector3 position) where T : Component
    {
        GameObject placed = new GameObject(name);
        placed.transform.position = position;
        placed.AddComponent<PhotonView>().ViewID = PhotonNetwork.AllocateViewID(null);
        return placed.AddComponent<T>();
    }

    // A few items, each a prefab registered at ItemFolder + its name, and the loot tables that draw them.
    private static void BuildItems()
    {
        ItemDatabase database = new ItemDatabase();
        SingletonAsset<ItemDatabase>.Instance = database;

        Item food = Prefab(database, 1, "Airplane Food", Item.ItemTags.Consumable);
        Action_ModifyStatus feeds = food.gameObject.AddComponent<Action_ModifyStatus>();
        feeds.statusType = CharacterAfflictions.STATUSTYPE.Hunger;
        feeds.changeAmount = -0.3f;

        Item berry = Prefab(database, 2, "Red Clusterberry", Item.ItemTags.Consumable);
        berry.gameObject.AddComponent<Action_InflictPoison>().delay = 3f;

        Item drink = Prefab(database, 3, "Energy Drink", Item.ItemTags.Consumable);
        drink.gameObject.AddComponent<Action_ApplyAffliction>().affliction = new Affliction(Affliction.AfflictionType.FasterBoi);

        Item lollipop = Prefab(database, 4, "Lollipop", Item.ItemTags.Consumable);
        lollipop.gameObject.AddComponent<Action_ApplyInfiniteStamina>();
        lollipop.gameObject.AddComponent<Action_ApplyAffliction>().affliction = new Affliction(Affliction.AfflictionType.InfiniteStamina);

        Prefab(database, 5, "Balloon", Item.ItemTags.None).gameObject.AddComponent<Action_Balloon>();
        Prefab(database, 6, "Flare", Item.ItemTags.None).gameObject.AddComponent<Flare>();
        Prefab(database, 7, "Blowgun", Item.ItemTags.None).totalUses = 3;
        Prefab(database, 8, "Button Shroom", Item.ItemTags.Consumable).gameObject.AddComponent<Action_RandomMushroomEffect>().mushroomTypeIndex = 0;
        Prefab(database, 9, "Bugle Shroom", Item.ItemTags.Consumable).gameObject.AddComponent<Action_RandomMushroomEffect>().mushroomTypeIndex = 1;
        Prefab(database, 10, RunSettings.GRAPPLE_MODE_ITEM, Item.ItemTags.None).gameObject.AddComponent<RescueHook>();
        Prefab(database, 11, "Passport", Item.ItemTags.PreventDropOnDeath).validToSpawn = false;
        Prefab(database, 12, "Backpack", Item.ItemTags.None);

        // The one item whose cooking runs an item action (a warp to a random player).
        Item stew = Prefab(database, 13, "Warp Stew", Item.ItemTags.Consumable);
        stew.gameObject.AddComponent<ItemCooking>().additionalCookingBehaviors = new AdditionalCookingBehavior[]
        {
            new CookingBehavior_RunActions { actionsToRun = new ItemAction[] { stew.gameObject.AddComponent<Action_WarpToRandomPlayer>() } },
        };

        LootData.AllSpawnWeightData = new Dictionary<SpawnPool, Dictionary<ushort, int>>
        {
            [SpawnPool.LuggageBeach] = new Dictionary<ushort, int> { [1] = 10, [2] = 6, [3] = 4, [4] = 4, [5] = 3, [6] = 2, [7] = 1, [10] = 1, [11] = 1, [12] = 2 },
            [SpawnPool.BerryBushBeach] = new Dictionary<ushort, int> { [2] = 3, [8] = 1, [9] = 1 },
            [SpawnPool.GroundBeach] = new Dictionary<ushort, int> { [1] = 5, [5] = 1, [8] = 2, [9] = 2 },
            [SinglePool] = new Dictionary<ushort, int> { [10] = 1 },
        };
    }

    private static Item Prefab(ItemDatabase database, ushort id, string itemName, Item.ItemTags tags)
    {
        GameObject prefab = new GameObject(itemName);
        prefab.SetActive(false);
        Item item = prefab.AddComponent<Item>();
        item.itemID = id;
        item.itemName = itemName;
        item.itemTags = tags;
        database.itemLookup[id] = item;
        Resources.Register(ItemFolder + itemName, prefab);
        return item;
    }

    // The host's events a player may not spawn: a free mob, tumbleweed, tornado, bee swarm and ghost ball.
    private static void BuildHostEventPrefabs()
    {
        HostEventPrefab<Mob>("Scorpion");
        HostEventPrefab<TumbleWeed>("TumbleWeed");
        HostEventPrefab<Tornado>("Tornado");
        HostEventPrefab<BeeSwarm>("BeeSwarm");
        HostEventPrefab<GhostBall>("GhostBall");
    }

    private static void HostEventPrefab<T>(string name) where T : Component
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        prefab.AddComponent<T>();
        Resources.Register(name, prefab);
    }
}
