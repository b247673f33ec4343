using System;
using System.Collections.Generic;
using System.Linq;

namespace PeakSentinel.Speedrun
{
    // How lucky a run's rolls were, as the chance that fair rolls would do at least this well.
    // Computed exactly from the odds each draw had rather than simulated.
    public sealed class LuckMath
    {
        public LuckReport Evaluate(IReadOnlyList<LootDraw> draws)
        {
            // Each distinct item gets one result, least likely first, so the overall figure can
            // read items[0].
            var items = draws.GroupBy(draw => draw.Item)
                             .Select(group => Measure(group.Key, group.Count(), draws))
                             .OrderBy(item => item.Chance)
                             .ToList();

            // The least likely item, multiplied by how many items were looked at, so that
            // looking at many items does not by itself read as luck.
            var overall = items.Count == 0 ? 1.0 : Math.Min(1.0, items[0].Chance * items.Count);
            return new LuckReport(overall, items);
        }

        // The expected count is the sum of the chances the item had in every draw.
        private ItemLuck Measure(UInt16 item, Int32 count, IReadOnlyList<LootDraw> draws)
        {
            // Chances are taken from every draw, including draws that gave some other item.
            var chances = draws.Select(draw => draw.ChanceOf(item)).ToList();
            return new ItemLuck(item, count, chances.Sum(), AtLeast(chances, count));
        }

        // Exact chance of at least count hits among independent draws; the last slot
        // collects every outcome of count hits or more.
        private Double AtLeast(List<Double> chances, Int32 count)
        {
            // count is at least one, since each group holds at least one draw, so dist[count - 1]
            // always exists.
            var dist = new Double[count + 1];
            dist[0] = 1.0;
            foreach (Double p in chances)
            {
                // The top slot is updated first and the others from high to low, so each step
                // reads the previous draw's values. With chances 0.5 and 0.5 and a count of 1,
                // dist[1] goes from 0.5 to 0.75.
                dist[count] += dist[count - 1] * p;
                for (Int32 k = count - 1; k > 0; k--) dist[k] = dist[k] * (1.0 - p) + dist[k - 1] * p;
                dist[0] *= (1.0 - p);
            }
            return dist[count];
        }
    }

    public sealed class LuckReport
    {
        public LuckReport(Double chance, IReadOnlyList<ItemLuck> items)
        {
            Chance = chance;
            Items = items;
        }

        public Double Chance { get; }
        public IReadOnlyList<ItemLuck> Items { get; }
    }

    public sealed class ItemLuck
    {
        public ItemLuck(UInt16 item, Int32 count, Double expected, Double chance)
        {
            Item = item;
            Count = count;
            Expected = expected;
            Chance = chance;
        }

        public UInt16 Item { get; }
        public Int32 Count { get; }
        public Double Expected { get; }
        public Double Chance { get; }
    }
}
