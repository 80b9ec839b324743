/*
 * FPSDisplay smooths frame time: one 0.02 s frame reads 2.0 ms, and after 100 more frames it
 * settles at 20 ms (50 fps).
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FpsTests : GameTest
{
    [Fact]
    public void LabelShowsTheSmoothedFrameTimeAndRate()
    {
        EngineHost.BuildScene(() => add("FPS", null, typeof(FPSDisplay)));
        step(1, 0.02f);
        Assert.Equal("2.0 ms (500 fps)", EngineHost.labels.Single());
        step(100, 0.02f);
        Assert.Equal("20.0 ms (50 fps)", EngineHost.labels.Single());
        noExceptions();
    }
}
