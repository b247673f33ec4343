// Stand-in of Photon's Photon.Realtime.Room: the room in this process (name, players by actor number, master, properties).
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime;

public class Room
{
    internal Room(string name, LoadBalancingClient client)
    {
        Name = name;
        LoadBalancingClient = client;
    }

    public string Name { get; }

    /// <summary>The room's properties, as other clients (or mods) wrote them.</summary>
    public Hashtable CustomProperties { get; } = new Hashtable();

    internal LoadBalancingClient LoadBalancingClient { get; }

    internal Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

    internal int MasterClientId { get; set; }

    /// <summary>The highest actor number given so far; actor numbers are never reused.</summary>
    internal int LastActorNumber { get; set; }

    /// <summary>Null for an actor who is not (or no longer) in the room.</summary>
    public Player GetPlayer(int id) => Players.TryGetValue(id, out Player player) ? player : null;

    internal void AddPlayer(Player player)
    {
        Players[player.ActorNumber] = player;
        player.RoomReference = this;
        if (player.ActorNumber > LastActorNumber) LastActorNumber = player.ActorNumber;
    }
}
