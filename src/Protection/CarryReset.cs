using PeakSentinel.Detection;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection;

/// <summary>
/// Drops, on this client only, a carry that no longer holds: the body was put back where its player
/// really is and its carrier is not there.
/// </summary>
public sealed class CarryReset
{
    /// <summary>
    /// Returns true when the carry was dropped. The game's own drop runs here only: an RPC aimed at
    /// the local player is executed locally and sent to nobody.
    /// </summary>
    public bool Release(Character body, Vector3 bodyAt, Vector3 carrierAt)
    {
        Character carrier = body.data.carrier;
        // CarryAudit's reach: farther apart than this, nobody carries anybody.
        if (carrier == null || (carrierAt - bodyAt).sqrMagnitude <= CarryAudit.CarryReach * CarryAudit.CarryReach)
        {
            return false;
        }

        carrier.photonView.RPC("RPCA_Drop", PhotonNetwork.LocalPlayer, body.photonView);
        return true;
    }
}
