/*
 * Audits each start-carry RPC that a remote client other than the host sends while forced-action
 * detection is on. The carrier comes from the call's own component and the target from the view in
 * its first argument. ReasonAgainst returns the first objection that applies, or null. Inspect
 * hands any objection to the victim guard together with a recovery that sends a drop RPC for that
 * target. Calls that are skipped or raise no objection return true.
 */
using Photon.Realtime;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection;

/// <summary>
/// Checks carries started by other clients: in someone else's name, of a dead
/// player, of a conscious player out of reach, out of someone else's arms or
/// from far away.
/// </summary>
public sealed class CarryAudit : IRpcAudit
{
    /// <summary>
    /// Compared in squared form: 6 × 6 = 36, so a squared distance of 40 (about 6.3 units) counts
    /// as "from far away".
    /// </summary>
    internal const float CarryReach = 6f;
    /// <summary>
    /// A target who is not fully passed out must be within 3 units, which is 9 in squared form.
    /// </summary>
    private const float PiggybackReach = 3f;

    private readonly VictimGuard _guard;
    private readonly DetectionSettings _detection;

    public CarryAudit(VictimGuard guard, DetectionSettings detection)
    {
        _guard = guard;
        _detection = detection;
    }

    public bool Watches(string method) => method == "RPCA_StartCarry";

    public bool Inspect(RpcCall call)
    {
        // Host, local and senderless calls, and any call when the setting is off, return true
        // without being checked.
        if (!_detection.ForcedActions.Value || call.Sender == null || call.FromHost || call.FromLocal) return true;

        var carrier = call.Component<Character>();
        var targetView = call.ViewAt(0);
        if (carrier == null || targetView == null || !targetView.TryGetComponent(out Character target)) return true;

        var reason = ReasonAgainst(call, carrier, target);
        // The recovery is built on every call but is only used when Refuse receives it. It sends
        // RPCA_Drop from the carrier's view with the target's view.
        var recovery = new Recovery("dropped them", to => carrier.photonView.RPC("RPCA_Drop", to, targetView), mirrorsOnMe: true);

        return reason == null
            || _guard.Refuse(call.Sender, target, FindingCategory.Cheats, Tag, $"picked up {PlayerNames.Name(targetView.Owner)} {reason}", _detection.BlockForcedActions.Value, recovery);
    }

    private string ReasonAgainst(RpcCall call, Character carrier, Character target)
    {
        // This check comes first, so a carry sent in another player's name is reported as that
        // even when the distance or state checks would also fail.
        if (!call.FromOwner) return $"in the name of {PlayerNames.Name(call.Owner)}";

        if (target.data.dead) return "while they were dead";

        var distanceSqr = (carrier.Center - target.Center).sqrMagnitude;
        // A conscious target 4 units away (16 > 9) fails here. The same target passed out gets
        // past this line, and 16 ≤ 36 clears the far-away check unless another character is
        // carrying them.
        if (!target.data.fullyPassedOut && distanceSqr > PiggybackReach * PiggybackReach) return "while they were conscious and not next to them";

        if (target.data.carrier != null && target.data.carrier != carrier) return "out of someone else's arms";
        if (distanceSqr > CarryReach * CarryReach) return "from far away";

        return null;
    }

    private const string Tag = "carries players illegally";
}
