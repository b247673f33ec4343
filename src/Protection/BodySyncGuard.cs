using System.Collections.Generic;
using PeakSentinel.Reporting;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Repairs a forged hold count in another player's body sync before the game reads it: a body holds
    /// with at most its two hands, and a count outside that would throw errors or crash the game.
    /// </summary>
    public sealed class BodySyncGuard
    {
        private const int MaxHoldCount = 2;

        /// <summary>The same tag as the other broken payloads, so all crash attempts read alike.</summary>
        private const string Tag = "sends broken data (crash attempt)";

        private readonly SuspicionReport _report;

        private readonly HashSet<int> _forged = new HashSet<int>();

        public BodySyncGuard(SuspicionReport report)
        {
            _report = report;
        }

        /// <summary>
        /// Returns true when the sync data was rewritten in place; false leaves it as sent. Only the first
        /// forged sync in a stretch is reported, but every one is repaired.
        /// </summary>
        public bool Repair(Character character, ref CharacterSyncData data)
        {
            if (character == null || character.IsLocal || character.isBot)
            {
                return false;
            }

            int actor = character.photonView.Owner.ActorNumber;
            int sent = data.holdCount;
            // A count in range clears the mark, so the next forged one is reported again.
            if (sent >= 0 && sent <= MaxHoldCount)
            {
                _forged.Remove(actor);
                return false;
            }

            data.holdCount = sent < 0 ? 0 : MaxHoldCount;
            if (_forged.Add(actor))
            {
                _report.Block(character.photonView.Owner, FindingCategory.Cheats, Tag,
                    $"sent a hold count of {sent} in their body sync (it would throw errors or crash the game), set to {data.holdCount}");
            }

            return true;
        }
    }
}
