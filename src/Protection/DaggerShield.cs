using Peak;
using Photon.Pun;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// With RefuseDaggerSacrifice, nobody sacrifices us with a ritual dagger. The stab reaches us as the
    /// dagger's feed data naming our body, and our client, which owns that body, carries out the kill, so
    /// refusing the feed here keeps us alive. The dagger's buff is a call of its own and still reaches the
    /// others.
    /// </summary>
    public sealed class DaggerShield : IRpcAudit
    {
        private readonly SuspicionReport _report;

        private readonly OtherSettings _other;

        public DaggerShield(SuspicionReport report, OtherSettings other)
        {
            _report = report;
            _other = other;
        }

        public bool Watches(string method) => method == "SendFeedDataRPC";

        public bool Inspect(RpcCall call)
        {
            // A trusted stabber is let through, as the router would do anyway.
            if (!_other.RefuseDaggerSacrifice.Value || call.SelfCheck || _report.Spares(call.Sender))
            {
                return true;
            }

            // As in DaggerFeeds: only feed data from a view with Action_SacrificeFriend is a stab, and
            // argument 1 is the victim.
            PhotonView victim = call.ViewAt(1);
            if (victim == null || call.View == null || !call.View.TryGetComponent(out Action_SacrificeFriend _)
                || !victim.TryGetComponent(out Character character) || !character.IsLocal)
            {
                return true;
            }

            _report.Announce(call.Sender, FindingCategory.Other,
                "tried to sacrifice you with a ritual dagger: refused, you stay alive", FeedTone.Good);
            return false;
        }
    }
}
