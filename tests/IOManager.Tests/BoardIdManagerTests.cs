using System.Collections.Generic;
using IOManager;
using Xunit;

public class BoardIdManagerTests
{
    [Fact]
    public void IndicesOfABoardAreShiftedUpAndTheSpecialInstrumentAlwaysHasSlotFive()
    {
        BoardIdManager.Instance.SetBoardIdsWithIndices(new Dictionary<int, ushort> { { 0, 4035 }, { 2, 4035 }, { 3, 7202 }, { 6, 4035 } });

        Assert.Equal(new List<int> { 1, 3, 6 }, BoardIdManager.Instance.GetIndicesByBoardId(4035));
        Assert.Equal(new List<int> { 4, 5 }, BoardIdManager.Instance.GetIndicesByBoardId(7202));
        Assert.Empty(BoardIdManager.Instance.GetIndicesByBoardId(4644));
    }

    [Fact]
    public void AnUnknownIndexHasNoIP()
    {
        BoardIdManager.Instance.SetIPAddressesWithIndices(new Dictionary<int, string> { { 1, "127.0.0.2" } });

        Assert.Equal("127.0.0.2", BoardIdManager.Instance.GetIPByIndex(1));
        Assert.Null(BoardIdManager.Instance.GetIPByIndex(2));
    }
}
