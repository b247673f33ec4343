using Photon.Pun;
using PeakSentinel.Compat;
using PeakSentinel.Detection;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// The kick switches of the Other section. A kick is the fall and the pushes that follow the sender's
    /// RPCA_Kick on the kick clock; while the run has kicks off, only cheats kick.
    ///
    /// The "Needs" chains live only in the descriptions and the binding leaves them alone, so they are
    /// enforced here: AllowHonestKicks and ShieldEveryoneFromKicks need IgnoreKicks, and
    /// ShieldEveryoneInKickMode and ShieldEveryoneFromKicksAsClient need ShieldEveryoneFromKicks.
    /// </summary>
    public sealed class KickShield : IRpcAudit
    {
        private const string Tag = "kicks while kicks are off";

        private const string Fall = "RPCA_Fall";

        private readonly SuspicionReport _report;

        private readonly OtherSettings _other;

        private readonly KickClock _kicks;

        /// <summary>
        /// The ascent state is taken as the plugin hands it over; none of the kick switches asks anything
        /// of it.
        /// </summary>
        public KickShield(SuspicionReport report, OtherSettings other, TrueAscentState ascent, KickClock kicks)
        {
            _report = report;
            _other = other;
            _kicks = kicks;
        }

        public bool Watches(string method) =>
            method == Fall || method == "RPCA_AddForceAtPosition" || method == "RPCA_AddForceToBodyPart";

        public bool Inspect(RpcCall call)
        {
            // Only another player's kick counts: a fall or push they send about a body they don't own
            // within the kick clock's window. A trusted kicker is let through, as the router would do
            // anyway, so nobody is stood up for them either.
            if (!_other.IgnoreKicks.Value || call.SelfCheck || call.Sender == null || call.FromOwner
                || _report.Spares(call.Sender) || !_kicks.JustKicked(call.Sender))
            {
                return true;
            }

            Character victim = call.Component<Character>();
            if (victim == null)
            {
                return true;
            }

            bool honest = KicksOn();
            string kick = "kicked " + (victim.IsLocal ? "you" : PlayerNames.Name(call.Owner))
                + (honest ? string.Empty : " while kicks are off in the run");
            // Protect me: the fall and the push are both refused on our client, which owns our body. Only
            // the fall is reported, once per kick.
            if (victim.IsLocal && !(honest && _other.AllowHonestKicks.Value))
            {
                if (call.Method == Fall && honest)
                {
                    _report.Announce(call.Sender, FindingCategory.Other, kick + ": ignored, no ragdoll and no push", FeedTone.Good);
                }
                else if (call.Method == Fall)
                {
                    _report.Block(call.Sender, FindingCategory.Other, Tag, kick + ": no ragdoll and no push");
                }

                return false;
            }

            // Protect everyone: only the ragdoll is cancelled, the push still lands.
            if (call.Method != Fall || !ShieldsEveryone(honest))
            {
                return true;
            }

            victim.photonView.RPC("RPCA_UnFall", RpcTarget.All);
            if (honest)
            {
                _report.Notice(call.Sender, FindingCategory.Other, kick + ", stood back up for everyone");
            }
            else
            {
                _report.Recover(call.Sender, FindingCategory.Other, Tag, kick + ", stood back up for everyone");
            }

            // The stand-up has already run here, so the fall is not let in after it.
            return false;
        }

        /// <summary>
        /// As host, or with the client switch also as a client; for honest kicks only in kick mode.
        /// IgnoreKicks is already known to be on.
        /// </summary>
        private bool ShieldsEveryone(bool honest)
        {
            return _other.ShieldEveryoneFromKicks.Value
                   && (PhotonNetwork.IsMasterClient || _other.ShieldEveryoneFromKicksAsClient.Value)
                   && (!honest || _other.ShieldEveryoneInKickMode.Value);
        }

        /// <summary>Whether the run has kicks on, so a kick can be an honest one.</summary>
        private static bool KicksOn()
        {
            return RunSettings.GetValue(RunSettings.SETTINGTYPE.Custom_Kicks) == 1;
        }
    }
}
