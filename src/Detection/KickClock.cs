/*
 * Records when each actor last sent a kick RPC, so the push and knockdown audits can excuse force
 * that follows within 2 s. Inspect always lets the kick run.
 */
using System.Collections.Generic;
using UnityEngine;
using PeakSentinel.Network;

namespace PeakSentinel.Detection;
public sealed class KickClock : IRpcAudit
{
    private const float KickSeconds = 2f;

    private readonly Dictionary<int, float> _kickedAt = new();

    public bool Watches(string method) => method == "RPCA_Kick";

    public bool Inspect(RpcCall call)
    {
        // Keyed by actor number; a later kick overwrites the earlier time.
        if (call.Sender != null) _kickedAt[call.Sender.ActorNumber] = Time.time;
        return true;
    }

    public bool JustKicked(Photon.Realtime.Player sender)
    {
        return sender != null && _kickedAt.TryGetValue(sender.ActorNumber, out float at) && Time.time - at < KickSeconds;
    }
}
