using Photon.Pun;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// With RefuseCarryWhileAwake, nobody picks us up onto their back while we are not knocked out: the carry
    /// is refused here, where our body is owned, and dropped for the others. Carrying us while we are passed
    /// out still works.
    /// </summary>
    public sealed class CarryShield : IRpcAudit
    {
        private readonly SuspicionReport _report;

        private readonly OtherSettings _other;

        public CarryShield(SuspicionReport report, OtherSettings other)
        {
            _report = report;
            _other = other;
        }

        public bool Watches(string method) => method == "RPCA_StartCarry";

        public bool Inspect(RpcCall call)
        {
            // A trusted carrier is let through, as the router would do anyway, so nothing is dropped
            // for them either.
            if (!_other.RefuseCarryWhileAwake.Value || call.SelfCheck || _report.Spares(call.Sender))
            {
                return true;
            }

            // The carried body travels as argument 0, the carrier is the call's own view.
            PhotonView targetView = call.ViewAt(0);
            if (targetView == null || !targetView.TryGetComponent(out Character target) || !target.IsLocal
                || target.data.fullyPassedOut)
            {
                return true;
            }

            Character carrier = call.Component<Character>();
            // The others have started the carry too, so it is dropped for them from the carrier's view.
            if (carrier != null)
            {
                carrier.photonView.RPC("RPCA_Drop", RpcTarget.Others, targetView);
            }

            _report.Announce(call.Sender, FindingCategory.Other,
                "picked you up while you were awake: refused and dropped for everyone", FeedTone.Good);
            return false;
        }
    }
}
