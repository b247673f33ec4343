using System.Collections.Generic;

namespace PeakSentinel.Speedrun
{
    // One recorded roll: the item that came out, its chance in that roll, and the whole weight table for the check.
    public sealed class LootDraw
    {
        public LootDraw(string source, ushort item, IReadOnlyDictionary<ushort, double> odds)
        { Source = source; Item = item; Odds = odds; }

        public string Source { get; }
        public ushort Item { get; }
        public IReadOnlyDictionary<ushort, double> Odds { get; }
        /// <summary>
        /// Looked up from Odds on each read.
        /// </summary>
        public double Chance { get { return ChanceOf(Item); } }
        /// <summary>
        /// An item missing from the table counts as chance 0.
        /// </summary>
        public double ChanceOf(ushort item) { double chance; return Odds.TryGetValue(item, out chance) ? chance : 0.0; }
    }
}
