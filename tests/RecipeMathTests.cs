using System.Collections.Generic;
using System.Linq;
using ItemRecipes;
using Xunit;

public class RecipeMathTests
{
    [Theory]
    [InlineData(4, 4, 1, false, 1)]  // a full package
    [InlineData(2, 4, 1, false, 0)]  // a partial package
    [InlineData(5, 1, 20, false, 5)] // loose stackable items count one each
    [InlineData(8, 4, 20, false, 0)] // a packaged stack
    [InlineData(4, 4, 1, true, 0)]   // expired
    [InlineData(0, 4, 1, false, 0)]  // no amount
    [InlineData(4, 0, 1, false, 0)]  // no package size
    public void CompleteItems(int amount, int packageSize, int stackSize, bool expired, long expected) =>
        Assert.Equal(expected, RecipeMath.CompleteItems(amount, packageSize, stackSize, expired));

    // Ingredients as (item id, amount) pairs; the player owns `owned` of item 1 and none of item 2.
    [Theory]
    [InlineData(new long[] { 1, 2 }, 5L, 3, 6L)]                        // batches times output
    [InlineData(new long[] { 1, 1, 1, 1 }, 3L, 1, 1L)]                  // listed twice: amounts count together
    [InlineData(new long[] { 1, 1, 2, 1 }, 5L, 1, 0L)]                  // a missing ingredient
    [InlineData(new long[0], 5L, 1, 0L)]                                // no ingredients
    [InlineData(new long[] { 1, 0 }, 5L, 1, 0L)]                        // a non-positive amount
    [InlineData(new long[] { 1, 1 }, 5L, 0, 0L)]                        // no output
    [InlineData(new long[] { 1, 1 }, long.MaxValue, 2, long.MaxValue)] // the overflow guard
    public void Craftable(long[] pairs, long owned, int output, long expected)
    {
        var ingredients = pairs.Chunk(2).Select(p => (p[0], (int)p[1]));
        Assert.Equal(expected, RecipeMath.Craftable(ingredients, new Dictionary<long, long> { [1] = owned }, output));
    }
}
