/*
 * Screens item and inventory RPCs and decides for each whether it may run. Inspect routes each
 * watched method to a check. A check accepts calls from the object's owner or the host, and known
 * game cases such as the grapple start item, the airport passport, a clone amulet within range, a
 * recent spawn or join, or a backpack swap. Anything else goes through Refuse, which files a
 * finding and returns false only when blocking is on and this client is master. A refused give
 * records its time for RefusedGiveWithin, and when it is not blocked the inventory this client
 * holds is sent to the others.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Peak;
using Zorro.Core.Serizalization;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection;

public sealed class ItemRpcAudit : IRpcAudit
{
    /// <summary>
    /// Only these names reach Inspect; the one name without its own case, RPC_Clone, falls to the
    /// default branch and CheckClone.
    /// </summary>
    private static readonly HashSet<string> Methods = new()
    {
        "RPC_SpawnItemInHandMaster", "RequestPickup", "OnPickupAccepted", "SyncInventoryRPC",
        "RPC_SetInventory", "RPCRemoveItemFromSlot", "RPC_InitHoldingItem", "EquipSlotRpc",
        "RPC_Clone", "RPC_RequestStickFakeItemToPlayer", "InstantiateAndGrabRPC", "RPCAddItemToBackpack"
    };
    private const string PassportItem = "Passport";
    private const float SceneLoadSeconds = 30f;
    private const string UnknownItem = "unknown item";
    private const string MissingViewNote = "Photon drops it, nothing changes";
    private const float JoinSyncSeconds = 15f;
    private const float SpawnSyncSeconds = 15f;
    private const float CloneReachMargin = 2f;

    private readonly SuspicionReport _report;
    private readonly ProtectionSettings _protection;
    private readonly SpawnClock _spawns;
    private readonly BackpackSwap _backpacks;
    private readonly Dictionary<int, float> _refusedGives = new();

    public ItemRpcAudit(SuspicionReport report, ProtectionSettings protection, SpawnClock spawns, BackpackSwap backpacks)
    {
        _backpacks = backpacks;
        _spawns = spawns;
        _report = report;
        _protection = protection;
    }

    public bool RefusedGiveWithin(Photon.Realtime.Player player, float seconds)
    {
        return player != null && _refusedGives.TryGetValue(player.ActorNumber, out float at) && Time.time - at < seconds;
    }

    public bool Watches(string method) => Methods.Contains(method);

    public bool Inspect(RpcCall call)
    {
        if (call.SelfCheck) return true;
        switch (call.Method)
        {
            case "RPC_SpawnItemInHandMaster": return CheckSpawnInHand(call);
            case "RequestPickup": return CheckPickupRequest(call);
            // Only the host may confirm a pickup; mine is false, so AllowMySpawns never applies
            // here.
            case "OnPickupAccepted": return call.FromHost || Refuse(call.Sender, "forced an item pickup on " + PlayerNames.Name(call.Owner), false);
            case "SyncInventoryRPC": return CheckInventorySync(call);
            case "RPC_SetInventory":
            case "RPCRemoveItemFromSlot": return CheckFromOwner(call, "rewrote the inventory (" + call.Method + ") of");
            case "RPC_InitHoldingItem":
            case "EquipSlotRpc": return CheckFromOwner(call, "forced an item into the hands (" + call.Method + ") of");
            // The target view id comes as an int first argument; any other value looks up view 0.
            case "RPC_RequestStickFakeItemToPlayer": return CheckActsAs(call, PhotonView.Find(call.Argument(0) is int id ? id : 0), "stuck a fake item onto");
            case "InstantiateAndGrabRPC": return CheckActsAs(call, call.ViewAt(1), "spawned '" + call.StringAt(0) + "' into the hands of");
            case "RPCAddItemToBackpack": return CheckActsAs(call, call.ViewAt(0), "moved items into a backpack in the name of");
            default: return CheckClone(call);
        }
    }

    private bool CheckSpawnInHand(RpcCall call)
    {
        string item = call.StringAt(0);
        bool mine = call.FromLocal;
        // mine marks the local player's own calls, which Refuse lets through when AllowMySpawns is
        // on.
        if (!call.FromOwner) return Refuse(call.Sender, "spawned '" + item + "' into the hands of " + PlayerNames.Name(call.Owner), mine);
        // The grapple start item and the passport are only noted, not flagged.
        if (IsGrappleStartItem(item))
        {
            _report.Notice(call.Sender, FindingCategory.Items, "got the grapple mode start item '" + item + "'");
            return true;
        }
        if (IsAirportPassport(call, item))
        {
            _report.Notice(call.Sender, FindingCategory.Items, "got the airport '" + item + "'");
            return true;
        }
        return Refuse(call.Sender, "spawned '" + item + "' into own hands", mine);
    }

    private bool CheckPickupRequest(RpcCall call)
    {
        PhotonView target = call.ViewAt(0);
        Photon.Realtime.Player owner = target == null ? null : target.Owner;
        // A pickup passes when sent by the owner of the target view or by the host; a null owner
        // goes to Refuse.
        if (call.SentBy(owner) || call.FromHost) return true;
        return Refuse(call.Sender, "made " + PlayerNames.Name(owner) + " pick up '" + ItemNameOf(call.View) + "'", false);
    }

    private bool CheckInventorySync(RpcCall call)
    {
        if (call.FromHost) return true;
        // The second argument says whether the sync is pushed to everyone; a missing or non-bool
        // value counts as false.
        bool pushToOthers = call.Argument(1) is bool forAll && forAll;
        if (pushToOthers)
        {
            // && binds tighter than ||, so the owner may push within 15 s of their spawn, and a
            // backpack swap passes from any sender.
            if (call.FromOwner && _spawns.SpawnedWithin(call.Sender, SpawnSyncSeconds) || _backpacks.IsSwap(call)) return true;
            return RefuseGive(call);
        }
        // A private sync is accepted for 15 s after this client joins the room.
        return _spawns.JoinedRoomWithin(JoinSyncSeconds) || Refuse(call.Sender, "sent a fake inventory of " + PlayerNames.Name(call.Owner) + " (only the host keeps inventories)", false);
    }

    private bool RefuseGive(RpcCall call)
    {
        // The time is stored even when the call is not blocked, so RefusedGiveWithin also sees
        // gives that were only flagged.
        _refusedGives[call.Sender.ActorNumber] = Time.time;
        bool sent = Refuse(call.Sender, "forced a new inventory onto " + PlayerNames.Name(call.Owner) + " (item give cheat)", call.FromLocal);
        if (!sent) PushRealInventory(call);
        return sent;
    }

    private void PushRealInventory(RpcCall call)
    {
        Player player = call.Component<Player>();
        if (player == null) return;
        // The trailing false fills the push-to-all argument, so CheckInventorySync treats this
        // resend as a private sync.
        call.View.RPC("SyncInventoryRPC", RpcTarget.Others,
            IBinarySerializable.ToManagedArray(new InventorySyncData(player.itemSlots, player.backpackSlot, player.tempFullSlot)), false);
    }

    private bool CheckClone(RpcCall call)
    {
        Item cloned = call.Component<Item>();
        string item = ItemNameOf(call.View);
        if (CloneAllowed(call.Sender, cloned))
        {
            _report.Notice(call.Sender, FindingCategory.Items, "cloned '" + item + "' with the clone amulet");
            return true;
        }
        return Refuse(call.Sender, "cloned '" + item + "' without the clone amulet", call.FromLocal);
    }

    private bool CloneAllowed(Photon.Realtime.Player sender, Item target)
    {
        // Cloning passes only when the sender's held item has the clone action, the target lacks
        // both excluded tags, and it lies within range plus 2 m of the sender's centre; range 4
        // gives 6 m, so 36 squared.
        Character producer = PlayerHandler.GetPlayerCharacter(sender);
        Item held = producer == null ? null : producer.data.currentItem;
        if (target == null || held == null || !held.TryGetComponent(out Action_CloneSelectedItem cloner)) return false;
        if (target.itemTags.HasFlag(Item.ItemTags.PreventDropOnDeath) || target.itemTags.HasFlag(Item.ItemTags.GasCanister)) return false;
        float reach = cloner.range + CloneReachMargin;
        return (target.transform.position - producer.Center).sqrMagnitude <= reach * reach;
    }

    private bool CheckActsAs(RpcCall call, PhotonView character, string action)
    {
        Photon.Realtime.Player owner = character == null ? null : character.Owner;
        // A target view with no owner lets the call pass, since there is no player to name.
        return owner == null || call.SentBy(owner) || call.FromHost || Refuse(call.Sender, action + " " + PlayerNames.Name(owner), false);
    }

    private bool CheckFromOwner(RpcCall call, string action)
    {
        if (call.FromOwner || call.FromHost || OwnsView(call)) return true;
        // When this host has no such view, the call is only noted and passed.
        if (call.View == null) { _report.Notice(call.Sender, FindingCategory.Items, action + " an object this host does not have (" + MissingViewNote + ")"); return true; }
        return Refuse(call.Sender, action + " " + PlayerNames.Name(call.Owner), false);
    }

    private bool OwnsView(RpcCall call)
    {
        // Also accepts a sender who owns the view, compared by actor number.
        return call.View != null && call.Sender != null && call.View.OwnerActorNr == call.Sender.ActorNumber;
    }

    private bool Refuse(Photon.Realtime.Player sender, string action, bool mine)
    {
        // Blocking needs the setting and master status, and the local player's own calls are
        // blocked only with AllowMySpawns off; the result is inverted, so true lets the RPC run.
        bool block = _protection.BlockCheatSpawns.Value && PhotonNetwork.IsMasterClient && (!mine || !_protection.AllowMySpawns.Value);
        _report.Flag(sender, FindingCategory.Items, action, block);
        return !block;
    }

    private string ItemNameOf(PhotonView view)
    {
        return view != null && view.TryGetComponent(out Item item) ? item.GetItemName(null) : UnknownItem;
    }

    private bool IsAirportPassport(RpcCall call, string item)
    {
        Character target = call.Component<Character>();
        // A passport counts in the airport or during the first 30 s after a level load.
        return item == PassportItem && target != null && (target.inAirport || Time.timeSinceLevelLoad < SceneLoadSeconds);
    }

    private bool IsGrappleStartItem(string item)
    {
        // Counts only while the run setting for spawning the grapple item equals 1.
        return item == RunSettings.GRAPPLE_MODE_ITEM
            && RunSettings.GetValue(RunSettings.SETTINGTYPE.Custom_SpawnGrappleItem) == 1;
    }
}
