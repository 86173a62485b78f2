using System.Linq;
using UnityEngine;
using Xunit;

// the stand-ins for Unity and Photon are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    [Fact]
    public void GetColorGivesTheEightColoursAndBlackForAnyOtherChoice()
    {
        Assert.Equal(
            new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.grey, Color.magenta, Color.white, Color.black, Color.black },
            new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, -1 }.Select(GameDatabase.GetColor));
    }
}
