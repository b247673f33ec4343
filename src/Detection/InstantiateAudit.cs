using System.Collections.Generic;
using HarmonyLib;
using Peak;
using Photon.Pun;
using PeakSentinel.Compat;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection;
using Photon.Realtime;

/// <summary>
/// Judges network spawns: a second copy of someone's own character, objects only the host may
/// spawn, shots past an item's uses, and items that appear out of nowhere.
/// </summary>
public sealed class InstantiateAudit {
    const float BackpackVisualHeight = -400f; // backpack visuals are spawned below this height, never in the world
    const char PathSeparator = '/'; // Photon instantiation paths
    const string DangerousTag = "spawns dangerous objects";
    const string UsesTag = "uses items without end";
    const string CloneTag = "spawns copies of their character";
    const string CloneAction = "spawned a second copy of their character (cheat bots)";
    const string RemovedNote = ", removed for everyone";
    const string BlockedNote = ", always blocked";
    const string CharacterPrefab = "Character";
    const string StatuePrefab = "PetrifiedScout";
    const string AdminMenuBot = "AdminBot";
    const string AdminMenuTag = "Admin_menukz user";
    /// <summary>
    /// Spawns sent more than 3000 ms ago skip the shooter and item checks. The int subtraction
    /// stays right across the timestamp's wraparound.
    /// </summary>
    const int SpawnWindowMs = 3000;

    const float GiveSeconds = 15f;

    const float BreakReach = 3f;

    static readonly HashSet<string> Dangerous = new HashSet<string> {
        "BeeSwarm", "Tornado", "Bingbong_Blow", "Bingbong_Grab", "Bingbong_Push", "Bingbong_Suck",
        "Bingbong_Push_Gentle", "MushroomZombie", "MushroomZombie_Player", "Character_Scoutmaster"
    };

    readonly HostOnlyPrefabs _hostOnly = new();
    readonly DaggerFeeds _daggerFeeds;
    readonly SuspicionReport _report;
    readonly DebugTrace _trace;
    readonly DetectionSettings _detection;
    readonly ProtectionSettings _protection;
    readonly ItemRpcAudit _items;
    readonly ForeignObjects _objects;
    readonly ItemLocator _locator;
    readonly TrueAscentState _ascent;
    readonly SpawnBlame _blame;
    readonly ItemUseLedger _uses;

    /// <summary>
    /// Set for a spawn that is let through only to be removed; the next Inspect consumes it.
    /// </summary>
    bool _removeNext;

    public InstantiateAudit(SuspicionReport report, DebugTrace trace, DetectionSettings detection,
        ProtectionSettings protection, ItemRpcAudit items, ForeignObjects objects, ItemLocator locator,
        TrueAscentState ascent, SpawnBlame blame, ItemUseLedger uses, DaggerFeeds daggerFeeds) {
        _daggerFeeds = daggerFeeds;
        _uses = uses;
        _blame = blame;
        _ascent = ascent;
        _locator = locator;
        _objects = objects;
        _protection = protection;
        _items = items;
        _report = report;
        _trace = trace;
        _detection = detection;
    }

    /// <summary>Called before the game builds a network spawn; a false return stops it being built at all.</summary>
    /// <param name="creator">Who sent the spawn.</param>
    /// <param name="prefabPath">The prefab path of what to build.</param>
    /// <param name="sentAt">The server timestamp the spawn was sent at.</param>
    /// <param name="viewId">The view id the spawn would carry.</param>
    /// <param name="data">The spawn's own data array.</param>
    public bool AllowCreate(Player creator, string prefabPath, int sentAt, int viewId, object[] data) {
        string prefab = PrefabOf(prefabPath);
        // This runs before the spare check, so the menu's mark is reported even for a spared
        // player.
        if (creator != null && !creator.IsLocal && data != null && data.Length != 0 && data[0] as string == AdminMenuBot) {
            _report.Tag(creator, AdminMenuTag);
            _report.Flag(creator, FindingCategory.Cheats,
                "spawned a bot ('" + prefab + "') with the Admin_menukz cheat menu (the menu marks its bots 'AdminBot')");
        }
        if (_report.Spares(creator)) return true;
        // The check fires when a remote player who already has a character spawns another one.
        if (_detection.DangerousSpawns.Value && prefab == CharacterPrefab
            && creator != null && !creator.IsLocal && PlayerHandler.GetPlayerCharacter(creator) != null)
            return RefuseClone(creator, viewId);
        // Only fresh spawns by a remote player are matched to a held item.
        Item shooter = creator == null || creator.IsLocal || PhotonNetwork.ServerTimestamp - sentAt
            > SpawnWindowMs
            ? null : ShooterOf(creator, prefab);
        if (_detection.HarmToOthers.Value && _uses.Overspent(shooter)) {
            bool block = _detection.BlockHarmToOthers.Value;
            // Without blocking, the spawn is built and reported. When blocking as host, it is
            // built and then removed in Inspect. When blocking anywhere else, it is never built.
            bool remove = block && PhotonNetwork.IsMasterClient;
            string action = $"fired '{shooter.GetItemName()}' more than its {shooter.totalUses} uses (endless uses cheat)";
            if (remove) _report.Recover(creator, FindingCategory.Cheats, UsesTag, action + RemovedNote);
            else _report.Refuse(creator, FindingCategory.Cheats, UsesTag, action, block);
            _removeNext = remove;
            return !block || remove;
        }
        // Spawns by the host always pass.
        if (!_detection.DangerousSpawns.Value || creator == null || creator.IsMasterClient
            || !IsDangerous(prefab, prefabPath) && !IsFakeStatue(prefab, creator)) return true;
        bool refuse = _detection.BlockDangerousSpawns.Value;
        bool erase = refuse && PhotonNetwork.IsMasterClient;
        string message = "spawned '" + prefab + "' (only the host may spawn it)";
        if (erase) _report.Recover(creator, FindingCategory.Cheats, DangerousTag, message + RemovedNote);
        else _report.Refuse(creator, FindingCategory.Cheats, DangerousTag, message, refuse);
        _removeNext = erase;
        return !refuse || erase;
    }

    /// <summary>Called once the game has built a network spawn.</summary>
    /// <param name="creator">Who sent the spawn.</param>
    /// <param name="created">The object itself.</param>
    /// <param name="fromNetwork">Whether the spawn came over the network.</param>
    /// <param name="sentAt">The server timestamp the spawn was sent at.</param>
    public void Inspect(Player creator, GameObject created, bool fromNetwork, int sentAt) {
        // The flag is cleared first, even when nothing was built.
        if (_removeNext) {
            _removeNext = false;
            if (created != null) _objects.RemoveForEveryone(created, creator);
            return;
        }
        if (created == null) return;
        _trace.Instantiate(creator, created.name, created.transform.position);
        // Only fresh network items from a non-host player are checked past here.
        if (!created.TryGetComponent(out Item item) || !fromNetwork || creator == null || creator.IsMasterClient
            || PhotonNetwork.ServerTimestamp - sentAt > SpawnWindowMs) return;
        if (created.transform.position.y < BackpackVisualHeight) return;
        if (_locator.Carries(creator, item.itemID)) {
            _report.Notice(creator, FindingCategory.Items, "took '" + item.GetItemName() + "' out of the inventory");
            return;
        }
        if (_items.RefusedGiveWithin(creator, GiveSeconds)) { RemoveGiven(creator, created, item); return; }
        // A player already blamed for a spawn loses the broken-item excuse.
        if (!_blame.Blames(creator) && _locator.LooseItemNear(creator, created.transform.position, BreakReach, created)) {
            _report.Notice(creator, FindingCategory.Items, "got '" + item.GetItemName() + "' out of an item they broke");
            return;
        }
        string cause = created.TryGetComponent(out PhotonView view) ? _ascent.SpawnCause(view) : null;
        if (cause != null) {
            _report.Notice(creator, FindingCategory.Items, "spawned '" + item.GetItemName() + "' (" + cause + ")");
            return;
        }
        bool block = _protection.BlockCheatSpawns.Value && PhotonNetwork.IsMasterClient;
        // Noted before the report, so this player's later spawns lose the broken-item excuse.
        _blame.Note(creator);
        ReportSpawn(creator, created, block,
            "spawned '" + item.GetItemName() + "' out of nowhere (not in their inventory, nothing broken there)");
    }

    bool RefuseClone(Player creator, int viewId) {
        // only the host can remove a spawn that already carries a view id
        if (!PhotonNetwork.IsMasterClient || viewId == 0)
            return _report.Refuse(creator, FindingCategory.Cheats, CloneTag, CloneAction + BlockedNote, block: true);
        _objects.RemoveForEveryone(viewId, creator);
        return _report.Recover(creator, FindingCategory.Cheats, CloneTag, CloneAction + RemovedNote);
    }

    void RemoveGiven(Player creator, GameObject created, Item item) {
        bool block = _protection.BlockCheatSpawns.Value && PhotonNetwork.IsMasterClient;
        _blame.Note(creator);
        ReportSpawn(creator, created, block,
            "took out '" + item.GetItemName() + "' they gave themselves (the host refused it)");
    }

    void ReportSpawn(Player creator, GameObject created, bool remove, string action) {
        // A spared player is only flagged; nothing is removed.
        if (!remove || _report.Spares(creator)) {
            _report.Flag(creator, FindingCategory.Items, action);
        } else {
            _objects.RemoveForEveryone(created, creator);
            _report.Recover(creator, FindingCategory.Items, action + RemovedNote);
        }
    }

    // The item the creator holds, when one of its spawn actions fires this prefab.
    Item ShooterOf(Player creator, string prefab) {
        Character character = PlayerHandler.GetPlayerCharacter(creator);
        Item holding = character == null ? null : character.data.currentItem;
        if (holding == null) return null;
        // Each action's prefab name is matched against the last path segment. The first match
        // returns the held item.
        foreach (Action_RaycastSpawnSomething aim in holding.GetComponents<Action_RaycastSpawnSomething>())
            if (aim.prefabToSpawn != null && aim.prefabToSpawn.name == prefab) return holding;
        return null;
    }

    /// <summary>Checks the local player's own spawns; the host cannot hear its own packets.</summary>
    /// <param name="creator">The local player.</param>
    /// <param name="prefabPath">What is being instantiated.</param>
    public void CheckOwnSpawn(Player creator, string prefabPath) {
        // This covers only the local player, and only when checking oneself is on. The host's own
        // spawns are never flagged here.
        if (!_detection.CheckMyself.Value || creator == null || !creator.IsLocal) return;
        string prefab = PrefabOf(prefabPath);
        if (_detection.DangerousSpawns.Value && !creator.IsMasterClient && IsDangerous(prefab, prefabPath))
            _report.Refuse(creator, FindingCategory.Cheats, DangerousTag,
                "spawned '" + prefab + "' (only the host may spawn it)", block: false);
    }

    // A statue spawned while no recent stab accounts for it.
    bool IsFakeStatue(string prefab, Player creator) => prefab == StatuePrefab
        && !_daggerFeeds.StabbedRecently(PlayerHandler.GetPlayerCharacter(creator));

    bool IsDangerous(string prefab, string prefabPath) => Dangerous.Contains(prefab) || _hostOnly.IsHostOnly(prefabPath);

    /// <summary>
    /// "a/b/Tornado" gives "Tornado". A path with no slash comes back whole, and null gives an
    /// empty string.
    /// </summary>
    string PrefabOf(string path) {
        if (path == null) return string.Empty;
        int slash = path.LastIndexOf(PathSeparator);
        return slash >= 0 ? path[(slash + 1)..] : path;
    }
}
