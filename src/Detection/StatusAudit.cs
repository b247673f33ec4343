using System.Collections.Generic;
using Peak.Afflictions;
using PeakSentinel.Compat;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection
{
    /// Someone eating something whose effect never shows up on them: a status lock.
    ///
    /// When a player consumes an item that poisons them or raises a status, the
    /// status is read at that moment and again a little later:
    ///
    ///   POISON    -> Action_InflictPoison, read again after its delay
    ///   STATUS    -> Action_ModifyStatus with a positive change
    ///
    /// Cooked food and random mushroom effects are left alone. If the reading has
    /// not moved and nothing explains it, the eater is suspected.
    public sealed class StatusAudit : MonoBehaviour, IRpcAudit
    {
        private const float SyncSeconds = 2f;
        /// <summary>
        /// A reading that moves by less than this, in either direction, counts as frozen. It is
        /// also the margin below a full bar.
        /// </summary>
        private const float FrozenChange = 0.005f;
        /// <summary>
        /// With a margin of 0.005, a status sum of 1.995 or more counts as full.
        /// </summary>
        private const float FullBar = 2f;
        private const string Tag = "ignores poison and other statuses";

        /// <summary>
        /// Readings waiting for their due time. Update settles them.
        /// </summary>
        private readonly List<Expectation> _pending = new List<Expectation>();
        private SuspicionReport _report;
        private DetectionSettings _detection;
        private ItemLocator _locator;
        private TrueAscentState _ascent;

        public void Initialize(SuspicionReport report, DetectionSettings detection,
            ItemLocator locator, TrueAscentState ascent)
        {
            _ascent = ascent;
            _locator = locator;
            _report = report;
            _detection = detection;
        }

        private void Update()
        {
            // Walks backwards so RemoveAt does not skip the entry that slides into the freed slot.
            // Each entry is removed before it is settled, so it is settled only once.
            for (var i = _pending.Count - 1; i >= 0; i--)
            {
                var expectation = _pending[i];
                if (Time.time < expectation.Due) continue;
                _pending.RemoveAt(i);
                Settle(expectation);
            }
        }

        public bool Watches(string method) => method == "Consume";

        public bool Inspect(RpcCall call)
        {
            // Our own calls are never checked.
            if (!_detection.SourcelessEffects.Value || call.FromLocal) return true;

            var view = call.ViewAt(0);
            var item = call.Component<Item>();
            if (view == null || item == null || !view.TryGetComponent<Character>(out var consumer)) return true;
            // The local player's own eating is checked only when SelfCheck is set.
            if (consumer.IsLocal && !call.SelfCheck) return true;
            // Cooked food changes what an item does, and a random mushroom effect has
            // no fixed outcome, so neither gives a change that can be checked.
            if (IsCooked(item) || item.TryGetComponent<Action_RandomMushroomEffect>(out _)) return true;

            // Each enabled poison action gets its own reading. Its due time is the poison's delay
            // plus 2 s, so a 3 s delay is read again after 5 s.
            foreach (var poison in item.GetComponents<Action_InflictPoison>())
            {
                if (!poison.isActiveAndEnabled) continue;
                Expect(consumer, item, CharacterAfflictions.STATUSTYPE.Poison, poison.delay + SyncSeconds);
            }
            foreach (var change in item.GetComponents<Action_ModifyStatus>())
            {
                // Only raises are expected to show. Lowering or zero changes are skipped.
                if (!change.isActiveAndEnabled || change.changeAmount <= 0f) continue;
                Expect(consumer, item, change.statusType, SyncSeconds);
            }
            return true;
        }

        private void Expect(Character consumer, Item item, CharacterAfflictions.STATUSTYPE status,
            float seconds)
        {
            // Heat and cold are not checked.
            if (status == CharacterAfflictions.STATUSTYPE.Hot
                || status == CharacterAfflictions.STATUSTYPE.Cold) return;

            // The first reading is taken when the item is consumed.
            var before = consumer.refs.afflictions.GetCurrentStatus(status);
            _pending.Add(new Expectation(consumer, item.GetItemName(), status, before,
                Time.time + seconds));
        }

        private void Settle(Expectation expectation)
        {
            var consumer = expectation.Consumer;
            // The consumer may be gone by now. Protection is judged when the reading is settled,
            // not when the item was eaten.
            if (consumer == null || IsProtected(consumer, expectation.Status)) return;
            var after = consumer.refs.afflictions.GetCurrentStatus(expectation.Status);
            if (Mathf.Abs(after - expectation.Before) >= FrozenChange) return;

            // The consumer's owner is blamed, and the finding is only reported, since the item has
            // already been eaten.
            var culprit = consumer.photonView.Owner;
            _report.Tag(culprit, Tag);
            _report.Suspect(culprit, FindingCategory.Cheats,
                $"ate '{expectation.Item}' but their {expectation.Status} stayed frozen at "
                + $"{after * 100f:F0}%, status lock", false);
        }

        private bool IsCooked(Item item)
            => item.TryGetComponent<ItemCooking>(out var cooking) && cooking.timesCookedLocal > 0;

        /// Situations in which an unchanged reading is expected: the player cannot
        /// take on statuses, the bar is already full, the ascent explains it, or a
        /// ward is in effect.
        private bool IsProtected(Character consumer, CharacterAfflictions.STATUSTYPE status)
        {
            if (consumer.data.dead || consumer.data.isInvincible || consumer.data.isSkeleton
                || consumer.isZombie || consumer.statusesLocked || consumer.inAirport) return true;
            if (status == CharacterAfflictions.STATUSTYPE.Hunger
                && !consumer.refs.afflictions.canGetHungry) return true;
            // Once the bar is nearly full, there may be no room for the status to rise.
            if (consumer.refs.afflictions.statusSum >= FullBar - FrozenChange) return true;

            if (_ascent.StatusCause(consumer, status) != null) return true;
            return _locator.Holds<Peak.HealingAmulet>(consumer)
                || consumer.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.Antidote,
                    out _);
        }

        private sealed class Expectation
        {
            public Expectation(Character consumer, string item, CharacterAfflictions.STATUSTYPE status,
                float before, float due)
            {
                Consumer = consumer;
                Item = item;
                Status = status;
                Before = before;
                Due = due;
            }

            public Character Consumer { get; }
            public string Item { get; }
            public CharacterAfflictions.STATUSTYPE Status { get; }
            public float Before { get; }
            public float Due { get; }
        }
    }
}
