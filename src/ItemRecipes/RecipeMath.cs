using System.Linq;

namespace ItemRecipes;

// Pure arithmetic shared by the browser and the HUD tracker. No game or Unity dependencies, so these
// rules are unit-testable.
internal static class RecipeMath
{
    // Complete packaged items contained in an inventory stack. Uses the item's package size and stack
    // size to distinguish packages from loose stacked items.
    internal static long CompleteItems(int amount, int packageSize, int stackSize, bool expired)
    {
        // Expired stacks and non-positive amounts or package sizes never count.
        if (expired || amount <= 0 || packageSize <= 0) return 0;
        // Stacked items count only when the package size is 1. An unstacked item counts once, and
        // only when it is exactly full.
        if (stackSize > 1) return packageSize == 1 ? amount : 0;
        return amount == packageSize ? 1 : 0;
    }

    internal static long Craftable(
        System.Collections.Generic.IEnumerable<(long itemId, int amount)> ingredients,
        System.Collections.Generic.IReadOnlyDictionary<long, long> owned, int outputAmount)
    {
        if (outputAmount <= 0) return 0;
        var parts = ingredients.ToList();
        if (parts.Count == 0 || parts.Any(i => i.amount <= 0)) return 0;
        long batches = long.MaxValue;
        foreach (var g in parts.GroupBy(i => i.itemId))
        {
            owned.TryGetValue(g.Key, out long count);
            // Repeated ingredients are summed: needing 2 and 1 of one item, with 7 owned, allows 7
            // / 3 = 2 batches.
            batches = System.Math.Min(batches, System.Math.Max(0, count) / g.Sum(i => i.amount));
        }
        // Saturates rather than overflows.
        return batches <= long.MaxValue / outputAmount ? batches * outputAmount : long.MaxValue;
    }
}
