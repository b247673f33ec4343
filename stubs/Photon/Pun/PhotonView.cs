// Stand-in of Photon's Photon.Pun.PhotonView: a networked object's id and owner, and the RPCs sent through it.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Photon.Pun;

public class PhotonView : MonoBehaviour
{
    private int _viewId;

    /// <summary>Setting the id registers the view as live (and makes its owner the id's actor, ViewID / MAX_VIEW_IDS).</summary>
    public int ViewID
    {
        get => _viewId;
        set
        {
            if (_viewId != 0) PhotonNetwork.LocalCleanPhotonView(this);
            _viewId = value;
            OwnerActorNr = value / PhotonNetwork.MAX_VIEW_IDS;
            if (value != 0) PhotonNetwork.RegisterPhotonView(this);
        }
    }

    /// <summary>0 for a scene view nobody owns.</summary>
    public int OwnerActorNr { get; set; }

    /// <summary>Null for a scene view, outside a room, or once the owner has left.</summary>
    public Photon.Realtime.Player Owner
    {
        get => PhotonNetwork.CurrentRoom?.GetPlayer(OwnerActorNr);
        set => OwnerActorNr = value == null ? 0 : value.ActorNumber;
    }

    /// <summary>The live view with this id, or null.</summary>
    public static PhotonView Find(int viewID) => PhotonNetwork.GetPhotonView(viewID);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
        PhotonNetwork.RPC(this, methodName, target, null, parameters);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC(string methodName, Photon.Realtime.Player targetPlayer, params object[] parameters) =>
        PhotonNetwork.RPC(this, methodName, RpcTarget.Others, targetPlayer, parameters);

    private void OnDestroy() => PhotonNetwork.LocalCleanPhotonView(this);
}
