/*
 * Starts the default rig (null) and each named rig, runs ten seconds, and fails on any exception,
 * showing the host's logged lines.
 */
using UnityEngine;
using Xunit;

public class StartTests : Play
{
    [Theory]
    [InlineData(null)]
    [InlineData("LegManagerTest")]
    [InlineData("MovingTest")]
    [InlineData("NewLegManager")]
    [InlineData("NewestHoovesManager")]
    [InlineData("AngleTest")]
    public void RunsTenSecondsWithNoException(string rig)
    {
        Start(rig);
        Run("wait 10");
        Assert.True(Host.Exceptions == 0, string.Join("\n", Host.Lines));
    }
}
