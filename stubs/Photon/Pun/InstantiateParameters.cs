// Stand-in of Photon's Photon.Pun.InstantiateParameters: what one network instantiation creates, for whom and when.
using UnityEngine;

namespace Photon.Pun;

public struct InstantiateParameters
{
    public string prefabName;

    public Vector3 position;

    public object[] data;

    /// <summary>The view ids the new object's views get; the first goes to its PhotonView.</summary>
    public int[] viewIDs;

    public Photon.Realtime.Player creator;

    /// <summary>Server milliseconds at which the creator sent the instantiation.</summary>
    public int timestamp;
}
