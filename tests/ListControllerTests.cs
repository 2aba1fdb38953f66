/*
 * Checks that CalculateFlips counts the item pairs whose relative order differs between two
 * rankings.
 */
using System.Collections.Generic;
using Xunit;

public class ListControllerTests
{
    [Fact]
    public void FlipsAreTheItemPairsWhoseOrderDiffers()
    {
        List<string> order = new List<string> { "A", "B", "C", "D" };

        Assert.Equal(0, ListController.CalculateFlips(order, order));
        // D now comes before A, B and C, so three pairs flip.
        Assert.Equal(3, ListController.CalculateFlips(order, new List<string> { "D", "A", "B", "C" }));
        Assert.Equal(6, ListController.CalculateFlips(order, new List<string> { "D", "C", "B", "A" }));
    }
}
