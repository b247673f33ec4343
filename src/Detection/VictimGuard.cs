using System;
using Photon.Pun;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using UnityEngine;

namespace PeakSentinel.Detection
{
    using Photon.Realtime;
    /// The single answer to a bad RPC aimed at a player, shared by the detectors
    /// that need one.
    ///
    /// A spared peer is only reported. When the victim is us, the call is blocked if
    /// set to, optionally mirrored to the others, and a resync is scheduled. For any
    /// other victim only the host can act: a guest reports it, the host applies the
    /// recovery for everyone when set to block.
    public sealed class VictimGuard
    {
        /// Added when only the host could have undone the call.
        private const string OnlyHostNote =
            " (their own game still applies it, only the host can undo it)";

        private readonly SuspicionReport _report;
        private readonly SelfResync _selfResync;

        public VictimGuard(SuspicionReport report, SelfResync selfResync)
        {
            _report = report;
            _selfResync = selfResync;
        }

        /// Reports the call and, where the settings say so, refuses or repairs it.
        /// Returns what the report decides about letting the call go on.
        public bool Refuse(Player culprit, Character victim, FindingCategory category,
            string tag, string action, bool block, Recovery recovery = null,
            Repair repair = null)
        {
            // An explicit repair wins over the one the recovery offers.
            var fix = repair ?? recovery?.AsRepair();
            // A spared culprit is only reported, never blocked.
            if (_report.Spares(culprit))
                return _report.Refuse(culprit, category, tag, action, false, fix);
            // A missing victim follows the same path as a local one, but nothing is mirrored and
            // no resync is scheduled.
            if (victim == null || victim.IsLocal)
            {
                if (!block) return _report.Refuse(culprit, category, tag, action, false, fix);
                // The recovery goes to the others only when it asks to. Our own state is put right
                // by the resync.
                if (victim != null && recovery != null && recovery.MirrorsOnMe)
                    recovery.Apply(RpcTarget.Others);
                if (victim != null) _selfResync.Schedule();
                return _report.Block(culprit, category, tag, action);
            }
            // A guest cannot stop someone else's game from applying the call, so the call always
            // goes on here.
            if (!PhotonNetwork.IsMasterClient)
            {
                _report.Tag(culprit, tag);
                _report.Flag(culprit, category, action + OnlyHostNote, false, fix);
                return true;
            }
            // With no recovery, the host's report decides using the block setting.
            if (recovery == null)
            {
                return _report.Refuse(culprit, category, tag, action, block, fix);
            }
            if (!block) return _report.Refuse(culprit, category, tag, action, false, fix);
            // The recovery reaches every client, the host included, before the finding is
            // recorded.
            recovery.Apply(RpcTarget.All);
            return _report.Recover(culprit, category, tag, $"{action}, {recovery.Action} for everyone");
        }
    }
}
