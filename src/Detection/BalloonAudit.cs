using System.Collections.Generic;
using Peak;
using PeakSentinel.Game;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Detection
{
    /// <summary>inflating balloons out of thin air, and tying them onto other people.
    ///
    /// Two very different things share the TiedBalloon.RPC_Init RPC, and only one of them
    /// is a cheat:
    ///
    ///   * tying a balloon onto yourself is how honest balloons work. Only a tie without
    ///     holding, having just used or having been fed a balloon, or more ties than one
    ///     balloon gives in a short window, is a finding. Only the host can remove it.
    ///   * tying one onto ANOTHER player's character is never intended by anyone.
    /// </summary>
    public sealed class BalloonAudit : IRpcAudit
    {
        private const string ForeignTag = "ties balloons onto other players";
        private const string SelfTag = "ties balloons without a balloon";
        /// <summary>ties right after joining a room are not judged</summary>
        private const float JoinSyncSeconds = 15f;
        /// <summary>a tie this soon after consuming an item counts as paid for</summary>
        private const float ConsumeSeconds = 3f;
        /// <summary>the window in which ties are counted together</summary>
        private const float TieWindowSeconds = 1.5f;
        /// <summary>more ties than this inside the window are more than one balloon gives</summary>
        private const int TiesPerUse = 3;

        /// <summary>how long a balloon fed to a character covers its ties</summary>
        private const float FeedSeconds = 5f;

        private readonly SuspicionReport _report;
        private readonly VictimGuard _guard;
        private readonly DetectionSettings _detection;
        private readonly ProtectionSettings _protection;
        private readonly SpawnClock _spawns;
        private readonly ForeignObjects _objects;

        private readonly Dictionary<int, (float at, int count)> _ties =
            new Dictionary<int, (float at, int count)>();

        /// <summary>view id → when a balloon was fed to it</summary>
        private readonly Dictionary<int, float> _fedAt = new Dictionary<int, float>();

        public BalloonAudit(SuspicionReport report, VictimGuard guard,
            DetectionSettings detection, ProtectionSettings protection, SpawnClock spawns,
            ForeignObjects objects)
        {
            _guard = guard;
            _objects = objects;
            _spawns = spawns;
            _protection = protection;
            _report = report;
            _detection = detection;
        }

        public bool Watches(string method) => method == "RPC_Init" || method == "SendFeedDataRPC";

        public bool Inspect(RpcCall call)
        {
            if (call.Method == "SendFeedDataRPC")
            {
                NoteFeed(call);
                return true;
            }

            var balloon = call.Component<TiedBalloon>();
            // Ties from the host, from this machine, or from an unknown sender are never judged.
            if (balloon == null || call.Sender == null || call.FromHost || call.FromLocal)
            {
                return true;
            }
            // The color is checked before anything else, for self and foreign ties alike, and an
            // invalid one is always blocked.
            if (!(call.Argument(2) is int color) || !IsColor(color))
            {
                return _report.Refuse(call.Sender, FindingCategory.Cheats, SelfTag,
                    "tied a balloon with an invalid color " + call.Argument(2) +
                        " (breaks it for everyone), always blocked", true);
            }

            PhotonView characterView = call.ViewAt(0);
            Character victim = characterView == null ? null : characterView.GetComponent<Character>();
            // Without a character's view in the first argument, the tie isn't judged.
            if (victim == null)
            {
                return true;
            }

            // A sender who doesn't own the victim's character is tying onto someone else.
            if (!call.SentBy(victim.photonView.Owner))
            {
                return CheckForeign(call, balloon, victim);
            }
            return CheckSelf(call, balloon, victim);
        }

        private bool CheckForeign(RpcCall call, TiedBalloon balloon, Character victim)
        {
            if (!_detection.HarmToOthers.Value)
            {
                return true;
            }
            // Recovery removes the balloon for everyone on the sender's account.
            var recovery = new Recovery("removed the balloon", _ =>
                _objects.RemoveForEveryone(balloon.gameObject, call.Sender));
            return _guard.Refuse(call.Sender, victim, FindingCategory.Cheats, ForeignTag,
                "tied a balloon onto " + PlayerNames.Name(victim.photonView.Owner),
                _detection.BlockHarmToOthers.Value, recovery);
        }

        private bool CheckSelf(RpcCall call, TiedBalloon balloon, Character self)
        {
            // Nothing is judged during the first 15 seconds after joining a room.
            if (_spawns.JoinedRoomWithin(JoinSyncSeconds))
            {
                return true;
            }

            bool honest = HoldsBalloon(self) || Time.time - self.data.lastConsumedItem < ConsumeSeconds
                || FedBalloon(self);
            // Overtied runs only when the tie looked honest, so ties without a balloon never add
            // to the count.
            if (honest && !Overtied(call.Sender))
            {
                return true;
            }

            string action = honest ? $"tied more than {TiesPerUse} balloons from one balloon"
                : "tied a balloon to themselves without holding one";

            // A non-host only flags and tags, and lets the RPC through.
            if (!PhotonNetwork.IsMasterClient)
            {
                _report.Flag(call.Sender, FindingCategory.Cheats, action + " (only the host can remove it)");
                _report.Tag(call.Sender, SelfTag);
                return true;
            }

            return Remove(call, balloon, SelfTag, action, _protection.BlockCheatSpawns.Value);
        }

        private bool Remove(RpcCall call, TiedBalloon balloon, string tag, string action, bool block)
        {
            // When not blocking, the finding is still reported but the call is let through.
            if (!block || _report.Spares(call.Sender))
            {
                // a sender already spared this session is never blocked — see the notes on
                // SuspicionReport.Spare
                return _report.Refuse(call.Sender, FindingCategory.Cheats, tag, action, false);
            }
            _objects.RemoveForEveryone(balloon.gameObject, call.Sender);
            return _report.Recover(call.Sender, FindingCategory.Cheats, tag, action + ", removed for everyone");
        }

        private bool Overtied(Photon.Realtime.Player sender)
        {
            int actor = sender.ActorNumber;
            (float at, int count) = _ties.TryGetValue(actor, out var tie) && Time.time - tie.at <= TieWindowSeconds
                ? tie
                : (Time.time, 0);
            _ties[actor] = (at, count + 1);
            return _ties[actor].count > TiesPerUse;
        }

        /// <summary>a balloon fed to a character, remembered for its view</summary>
        private void NoteFeed(RpcCall call)
        {
            var item = call.Component<Item>();
            PhotonView receiver = call.ViewAt(1);
            if (item != null && receiver != null && item.GetComponent<Action_Balloon>() != null)
            {
                // Keyed by the second argument's view. FedBalloon looks up a character's own view
                // id, so only feeds to characters take effect. Old entries are never removed, only
                // ignored once older than five seconds.
                _fedAt[receiver.ViewID] = Time.time;
            }
        }

        private bool FedBalloon(Character character) =>
            _fedAt.TryGetValue(character.photonView.ViewID, out float at) && Time.time - at < FeedSeconds;

        private bool HoldsBalloon(Character character)
        {
            Item item = character.data.currentItem;
            return item != null && item.GetComponent<Action_Balloon>() != null;
        }

        private bool IsColor(int color)
        {
            Character local = Character.localCharacter;
            // With no local character, only the lower bound can be checked.
            return color >= 0 && (local == null || color < local.refs.balloons.balloonColors.Length);
        }
    }
}
