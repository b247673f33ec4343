using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace PeakSentinel.Speedrun
{
    // Every chest this attempt, with the odds each item was allowed. Turning that into
    // "how lucky was this?" is LuckMath; this class only records.
    public sealed class LootLedger
    {
        public LootLedger(ConfigEntry<bool> track) { _track = track; }

        public LootTally Run { get; } = new LootTally();
        public LootTally Today { get; } = new LootTally();
        public LootTally Map { get; } = new LootTally();
        public int Version { get; private set; }

        public void StartRun()
        {
            Run.Clear();
            Map.Clear();
            Roll();
            Today.CountRun();
            Version++;
        }

        public void ResetRun()
        {
            Run.Clear();
            Map.Clear();
            Version++;
        }

        public void ResetToday()
        {
            Today.Clear();
            Version++;
        }

        // A chest that gave out nothing teaches the luck check nothing, so it is not recorded.
        public void RecordChest(String source, SpawnPool requested, Boolean canRepeat, List<GameObject> rolled)
        {
            // A chest whose results match no tracked item still gives a list, maybe empty. Only
            // null stops here.
            var draws = Draws(source, requested, canRepeat, rolled);
            if (draws == null) return;

            // Roll runs before the daily tally is touched, so the first chest after midnight lands
            // in a fresh tally.
            Roll();
            // Chests count toward both the run and the day. Map items below count toward the run's
            // map tally only.
            Run.Add(draws);
            Today.Add(draws);
            Version++;
        }

        public void RecordMapItems(String source, SpawnPool requested, Boolean canRepeat, List<GameObject> rolled)
        {
            // Map items never roll the day and never touch Today.
            var draws = Draws(source, requested, canRepeat, rolled);
            if (draws == null) return;

            Map.Add(draws);
            Version++;
        }

        // A single map item rolled from a pool, recorded with the odds of that whole pool.
        public void RecordMapItem(String source, SpawnPool pool, GameObject rolled)
        {
            // The item must carry a weight in this pool, or there would be no odds to record for
            // it.
            if (!_track.Value || rolled == null || !rolled.TryGetComponent(out Item item)) return;
            if (LootData.AllSpawnWeightData == null
                || !LootData.AllSpawnWeightData.TryGetValue(pool, out var weights)
                || !weights.ContainsKey(item.itemID)) return;

            // These odds come from the raw pool weights and are not passed through Spawnable.
            Map.Add(new LootDraw[] { new LootDraw(source, item.itemID, OddsOf(weights)) });
            Version++;
        }

        public String NameOf(UInt16 item)
        {
            // An id the database does not know is shown as its number, so the report still lists
            // it.
            return ItemDatabase.TryGetItem(item, out var it) ? it.GetName() : item.ToString();
        }

        // With that run setting on, every roll comes from one fixed pool. null means not our business.
        private List<LootDraw> Draws(String source, SpawnPool requested, Boolean canRepeat, List<GameObject> rolled)
        {
            // The pool actually drawn from, not the one asked for, decides the odds.
            var pool = (RunSettings.GetValue((RunSettings.SETTINGTYPE)20010, false) == 1)
                ? (SpawnPool)134217728
                : requested;
            if (!_track.Value || rolled == null || rolled.Count == 0
                || LootData.AllSpawnWeightData == null
                || !LootData.AllSpawnWeightData.TryGetValue(pool, out var weights)) return null;

            // A result that matches no item we track is none of our business, and is not evidence.
            var spawnable = Spawnable(weights);
            // This is a copy, so removing given-out items never touches spawnable, which is used
            // for every refill.
            var pending = new Dictionary<UInt16, Int32>(spawnable);
            var result = new List<LootDraw>();

            foreach (GameObject go in rolled)
            {
                if (go == null || !go.TryGetComponent(out Item item) || !pending.ContainsKey(item.itemID)) continue;

                // The odds the item had at the moment it was given out.
                result.Add(new LootDraw(source, item.itemID, OddsOf(pending)));
                // Without repeats an item's weight leaves the pool, raising the rest. With weights
                // A 1 and B 3, A is recorded at 25%, then B at 100%.
                if (!canRepeat) pending.Remove(item.itemID);

                // An emptied pool starts over with the full set of odds.
                if (pending.Count == 0) pending = new Dictionary<UInt16, Int32>(spawnable);
            }
            return result;
        }

        // Today's tally starts over once the date has changed.
        private void Roll()
        {
            // _day starts as the construction date, so calls on that same day leave Today alone.
            if (DateTime.Now.Date == _day) return;
            _day = DateTime.Now.Date;
            Today.Clear();
        }

        private Dictionary<UInt16, Int32> Spawnable(Dictionary<UInt16, Int32> weights)
        {
            // Items the database does not know are kept. Only known items that are not valid to
            // spawn are dropped.
            return weights.Where(entry => !ItemDatabase.TryGetItem(entry.Key, out var it) || it.IsValidToSpawn())
                          .ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        private Dictionary<UInt16, Double> OddsOf(Dictionary<UInt16, Int32> weights)
        {
            // Each odd is its weight over the pool's total: weights 1 and 3 give 0.25 and 0.75.
            var total = (Double)weights.Values.Sum();
            return weights.ToDictionary(entry => entry.Key, entry => entry.Value / total);
        }

        private readonly ConfigEntry<Boolean> _track;
        private DateTime _day = DateTime.Now.Date;
    }

    public sealed class LootTally
    {
        public IReadOnlyList<LootDraw> Draws => _draws;
        /// <summary>
        /// This counts Add calls, one per chest or map batch, not items.
        /// </summary>
        public Int32 Chests { get; private set; }
        public Int32 Runs { get; private set; }

        public void Add(IEnumerable<LootDraw> draws)
        {
            _draws.AddRange(draws);
            Chests++;
        }

        /// <summary>
        /// Only the daily tally is counted, once per StartRun. Clear resets it along with the
        /// draws.
        /// </summary>
        public void CountRun() { Runs++; }

        public void Clear()
        {
            _draws.Clear();
            Chests = 0;
            Runs = 0;
        }

        private readonly List<LootDraw> _draws = new List<LootDraw>();
    }
}
