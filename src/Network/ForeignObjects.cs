/*
 * Removes a networked object from this client and from the room. The GameObject overload reads the
 * view ID, removes the object locally, then passes the ID on. The ID overload raises two reliable
 * events: one destroys the view on the other clients, and one, aimed at the creator, drops its
 * instantiation from the room cache.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using PeakSentinel.Game;
using UnityEngine;

namespace PeakSentinel.Network;
using Photon.Realtime;

// Removes synced objects that somebody else created.
public sealed class ForeignObjects
{
    private const byte DestroyEvent = 204;
    private const byte InstantiateEvent = 202;

    public void RemoveLocal(GameObject target) => GameInternals.RemoveLocal(target);

    public void RemoveForEveryone(GameObject target, Player creator)
    {
        var viewId = target.GetComponent<PhotonView>().ViewID;
        RemoveLocal(target);
        RemoveForEveryone(viewId, creator);
    }

    // Destroys the object on the other clients and removes its instantiation from the room cache.
    public void RemoveForEveryone(int viewId, Player creator)
    {
        PhotonNetwork.NetworkingClient.OpRaiseEvent(DestroyEvent,
            new Hashtable { [(byte)0] = viewId },
            new RaiseEventOptions { Receivers = ReceiverGroup.Others },
            SendOptions.SendReliable);
        // Dropping the cached instantiation keeps players who join later from receiving the object
        // again.
        PhotonNetwork.NetworkingClient.OpRaiseEvent(InstantiateEvent,
            new Hashtable { [(byte)7] = viewId },
            new RaiseEventOptions { CachingOption = EventCaching.RemoveFromRoomCache, TargetActors = new[] { creator.ActorNumber } },
            SendOptions.SendReliable);
    }
}
