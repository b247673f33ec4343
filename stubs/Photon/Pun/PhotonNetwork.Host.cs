// Stand-in of Photon's Photon.Pun.PhotonNetwork, host/test part: the room in this process is opened, joined and fed from here (our own spawns too), players come and go, and our sends are read here.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun;

public static partial class PhotonNetwork
{
    // Per actor (0 = scene), the last view number handed out.
    private static readonly Dictionary<int, int> LastViewNumbers = new Dictionary<int, int>();

    private static bool s_delivered;
    private static bool s_rpcLetThrough;
    private static Hashtable s_receivedRpc;

    static PhotonNetwork() => NetworkingClient.LocalPlayer = Placeholder();

    /// <summary>What GetPing() answers (milliseconds).</summary>
    public static int Ping { get; set; }

    /// <summary>Every send of this client, one line each (what, to whom, the arguments).</summary>
    public static List<string> Outbox => NetworkingClient.Outbox;

    /// <summary>Raised with each send line as it is sent.</summary>
    public static event Action<string> Sent
    {
        add => NetworkingClient.Sent += value;
        remove => NetworkingClient.Sent -= value;
    }

    /// <summary>Raised for each RPC the plug-in let through to a live view (the line says when no component has the method).</summary>
    public static event Action<string> Executed;

    /// <summary>Raised when a remote player has joined (AddPlayer).</summary>
    public static event Action<Photon.Realtime.Player> Entered;

    /// <summary>Raised when a player has left (RemovePlayer, a kick included).</summary>
    public static event Action<Photon.Realtime.Player> Left;

    /// <summary>We open the room: the local player is actor 1 and the master client.</summary>
    public static void OpenRoom(string roomName, string localNick)
    {
        Enter(new Room(roomName, NetworkingClient), new Photon.Realtime.Player(localNick, 1, true, null));
    }

    /// <summary>We join a room held by a remote host (actor 1, master, with these properties); we are actor 2.</summary>
    public static void JoinRoom(string roomName, string localNick, string hostNick, Hashtable hostProps = null)
    {
        Room room = new Room(roomName, NetworkingClient);
        room.AddPlayer(new Photon.Realtime.Player(hostNick, 1, false, hostProps));
        room.MasterClientId = 1;
        Enter(room, new Photon.Realtime.Player(localNick, 2, true, null));
    }

    /// <summary>A remote player joins with these properties (copied) and the next actor number.</summary>
    public static Photon.Realtime.Player AddPlayer(string nick, Hashtable props)
    {
        if (CurrentRoom == null) throw new InvalidOperationException("AddPlayer needs a room (OpenRoom or JoinRoom first).");
        Photon.Realtime.Player player = new Photon.Realtime.Player(nick, CurrentRoom.LastActorNumber + 1, false, props);
        CurrentRoom.AddPlayer(player);
        Entered?.Invoke(player);
        return player;
    }

    /// <summary>The player leaves: gone from the room, the views they own are destroyed, a leaving master is replaced by the lowest actor.</summary>
    public static void RemovePlayer(Photon.Realtime.Player player)
    {
        Room room = CurrentRoom;
        if (room == null || player == null || !room.Players.Remove(player.ActorNumber)) return;
        player.RoomReference = null;
        foreach (PhotonView view in Views.Values.ToArray())
            if (view != null && view.OwnerActorNr == player.ActorNumber && view.ViewID >= MAX_VIEW_IDS)
                RemoveInstantiatedGO(view.gameObject, true);
        if (room.MasterClientId == player.ActorNumber)
            room.MasterClientId = room.Players.Count == 0 ? 0 : room.Players.Keys.Min();
        Left?.Invoke(player);
    }

    /// <summary>Another player becomes the master client (someone takes the host); not a send of ours.</summary>
    public static void ChangeMaster(Photon.Realtime.Player player)
    {
        if (CurrentRoom != null && player != null && CurrentRoom.GetPlayer(player.ActorNumber) != null)
            CurrentRoom.MasterClientId = player.ActorNumber;
    }

    /// <summary>A free view id of this owner (null: a scene view, below MAX_VIEW_IDS); the caller sets it on a PhotonView.</summary>
    public static int AllocateViewID(Photon.Realtime.Player owner)
    {
        int actor = owner == null ? 0 : owner.ActorNumber;
        LastViewNumbers.TryGetValue(actor, out int number);
        do
        {
            if (++number >= MAX_VIEW_IDS) throw new InvalidOperationException("No free view id left for actor " + actor + ".");
        } while (Views.ContainsKey(actor * MAX_VIEW_IDS + number));
        LastViewNumbers[actor] = number;
        return actor * MAX_VIEW_IDS + number;
    }

    /// <summary>A remote player's event arrives through OnEvent; true when it got past the patches on OnEvent.</summary>
    public static bool ReceiveEvent(Photon.Realtime.Player sender, byte code, object content)
    {
        s_delivered = false;
        OnEvent(new EventData { Code = code, Sender = sender == null ? 0 : sender.ActorNumber, CustomData = content });
        return s_delivered;
    }

    /// <summary>A remote player's RPC (event 200, sent now); true when it got past the patches on OnEvent and ExecuteRpc.</summary>
    public static bool ReceiveRpc(Photon.Realtime.Player sender, int viewId, string method, object[] args)
    {
        s_rpcLetThrough = false;
        s_receivedRpc = RpcEvent(viewId, method, args);
        return ReceiveEvent(sender, 200, s_receivedRpc) && s_rpcLetThrough;
    }

    /// <summary>A remote player instantiates a prefab (event 202, sent now, with a new view id of theirs); the created object, or null when it was refused or at once removed.</summary>
    public static GameObject ReceiveInstantiate(Photon.Realtime.Player sender, string prefab, Vector3 position, object[] data)
    {
        int viewId = AllocateViewID(sender);
        Hashtable spawn = new Hashtable { [(byte)0] = prefab, [(byte)1] = position, [(byte)6] = ServerTimestamp, [(byte)7] = viewId };
        if (data != null) spawn[(byte)5] = data;
        ReceiveEvent(sender, 202, spawn);
        PhotonView view = GetPhotonView(viewId);
        return view == null ? null : view.gameObject;
    }

    /// <summary>Our game instantiates a prefab (PUN's Instantiate): built here with a new view id of ours and sent to the others; null for an unknown prefab.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, object[] data)
    {
        if (!InRoom) return null;
        InstantiateParameters parameters = new InstantiateParameters
        {
            prefabName = prefabName, position = position, data = data, creator = LocalPlayer, timestamp = ServerTimestamp,
        };
        return NetworkInstantiate(parameters, false, false);
    }

    /// <summary>Leaves the room and clears everything: views, view ids, the outbox, the listeners of Sent, Executed, Entered and Left, Ping and RpcList.</summary>
    public static void Reset()
    {
        Leave();
        Views.Clear();
        LastViewNumbers.Clear();
        NetworkingClient.Outbox.Clear();
        NetworkingClient.Sent = null;
        Executed = null;
        Entered = null;
        Left = null;
        Ping = 0;
        PhotonServerSettings.RpcList.Clear();
    }

    private static void Enter(Room room, Photon.Realtime.Player local)
    {
        Leave();
        room.AddPlayer(local);
        if (room.MasterClientId == 0) room.MasterClientId = local.ActorNumber;
        NetworkingClient.CurrentRoom = room;
        NetworkingClient.LocalPlayer = local;
    }

    private static void Leave()
    {
        if (CurrentRoom != null)
            foreach (Photon.Realtime.Player player in CurrentRoom.Players.Values)
                player.RoomReference = null;
        NetworkingClient.CurrentRoom = null;
        NetworkingClient.LocalPlayer = Placeholder();
    }

    private static Photon.Realtime.Player Placeholder() => new Photon.Realtime.Player(string.Empty, -1, true, null);
}
