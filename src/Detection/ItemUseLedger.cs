/*
 * Counts uses for each item instance, keyed by its data guid, and reports overspending once the
 * count passes total uses plus one.
 */
using System;
using System.Collections.Generic;

namespace PeakSentinel.Detection;
public sealed class ItemUseLedger
{
    private readonly Dictionary<Guid, int> _uses = new();
    private const int Slack = 1;

    public bool Overspent(Item item)
    {
        if (item == null || item.totalUses <= 0 || item.data == null) return false;
        Guid id = item.data.guid;
        int uses = (_uses.TryGetValue(id, out int known) ? known : 0) + 1;
        _uses[id] = uses;
        // With totalUses 3, the fifth call gives 5 > 4 and returns true; items with no limit are
        // never counted.
        return uses > item.totalUses + Slack;
    }
}
