using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoadingTests : GameTest
{
    int filler() { return (int)find<RectTransform>("LoadingLayer/BaseLoadingProgress/Filler").sizeDelta.x; }

    [Fact]
    public void ConnectedLoadingFillsTheBarThenMovesANewPlayerToTheIntro()
    {
        EngineHost.BuildScene(() => FirstScene.Build(server.url));
        stepUntil(() => find<Text>("LoadingLayer/Message").text == "Sharpening swords...");
        step();
        int first = filler();
        step(10);
        Assert.InRange(first, 195, 1052);
        Assert.True(filler() > first && filler() <= 1052);
        stepUntil(() => Application.loadedLevel != 0);
        Assert.Equal(4, Application.loadedLevel);
        noExceptions();
    }
}
