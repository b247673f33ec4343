using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection;

/// <summary>
/// Drops, on this client only, a carry that no longer holds: the body was put back where its player
/// really is and its carrier is not there.
/// </summary>
public sealed class CarryReset
{
    /// <summary>CarryAudit's reach: farther apart than this, nobody carries anybody.</summary>
    private const float CarryReach = 6f;

    /// <summary>
    /// Returns true when the carry was dropped. The game's own drop runs here only: an RPC aimed at
    /// the local player is executed locally and sent to nobody.
    /// </summary>
    public bool Release(Character body, Vector3 bodyAt, Vector3 carrierAt)
    {
        Character carrier = body.data.carrier;
        if (carrier == null || (carrierAt - bodyAt).sqrMagnitude <= CarryReach * CarryReach)
        {
            return false;
        }

        carrier.photonView.RPC("RPCA_Drop", PhotonNetwork.LocalPlayer, body.photonView);
        return true;
    }
}
