/*
 * Builds the first scene against the local test server and checks the loading flow. When
 * connected, the filler bar grows to its full width of 1052, and then a new player is sent to the
 * intro scene. When the ping fails, the no-internet message and the reconnect modal appear, the
 * progress stays at 0, and the dots and background animations keep running. A reconnect rebuilds
 * scene 0 and either shows the problem message again or sends a returning player to the lobby,
 * depending on the ping value the server returns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoadingTests : GameTest
{
    /// <summary>
    /// Progress is read as the filler's width.
    /// </summary>
    int filler() { return (int)find<RectTransform>("LoadingLayer/BaseLoadingProgress/Filler").sizeDelta.x; }
    static string text(string path) { return find<Text>(path).text; }

    [Fact]
    public void ConnectedLoadingFillsTheBarThenMovesANewPlayerToTheIntro()
    {
        EngineHost.BuildScene(() => FirstScene.Build(server.url));
        stepUntil(() => find<Text>("LoadingLayer/Message").text == "Sharpening swords...", 0f);
        step();
        int first = filler();
        step(10);
        // The bar starts within its range and keeps growing over the next ten frames without going
        // past full width.
        Assert.InRange(first, 195, 1052);
        Assert.True(filler() > first && filler() <= 1052);
        RectTransform bar = find<RectTransform>("LoadingLayer/BaseLoadingProgress/Filler");
        stepUntil(() => Application.loadedLevel != 0);
        // A new player lands in scene 4 (the intro) with the bar full.
        Assert.Equal((4, 1052f), (Application.loadedLevel, bar.sizeDelta.x));
        noExceptions();
    }

    /// No server, then another ping value: the message and the modal, no progress, the planes and dots run; reconnect reloads and moves a returning player to the lobby.
    [Fact]
    public void FailedPingsShowTheModalUntilAReconnectSucceeds()
    {
        string problem = "Problem connecting with internet. Reconnect.";
        // A free port with nothing listening, so every ping fails.
        EngineHost.BuildScene(() => FirstScene.Build("http://127.0.0.1:" + freePort()));
        InfoCanvasController info = find<InfoCanvasController>("InfoCanvas");
        Text dots = find<Text>("InfoCanvas/Dots");
        stepUntil(() => text("LoadingLayer/Message") == "No internet connection. Trying to connect.", 0f);
        Assert.Equal((problem, "Reconnect"), (text("Modal/ModalMessage"), text("ActionButton/Text")));
        Renderer background = find<Renderer>("SceneBackground"), reflection = find<Renderer>("SceneBackground/Reflection");
        info.show();
        List<string> shown = new List<string>();
        for (int i = 0; i < 26; i++)
        {
            step();
            // Each new dots text is recorded once, to check the cycle "", ".", "..", "...", which
            // then starts again.
            if (shown.LastOrDefault() != dots.text) shown.Add(dots.text);
            // The background and its reflection change materials at set times, and both end on
            // Background3.
            if (Time.time < 1.45f) Assert.NotEqual("Background2", background.material.name);
            if (Time.time > 1.65f && Time.time < 2.2f) Assert.Equal("Background2", reflection.material.name);
        }
        Assert.Equal(new[] { "", ".", "..", "...", "", "." }, shown.Take(6));
        Assert.Equal(("Background3", "Background3"), (background.material.name, reflection.material.name));
        step(10);
        // The scene is still 0 and the bar is still empty, so no loading progress was made.
        Assert.Equal((0, 0), (Application.loadedLevel, filler()));
        server.pingDocument = "{\"activeMetas\":[{\"pingtester\":2}]}";
        // reconnectInternet reloads scene 0, so the scene is registered again with the working
        // server's url.
        EngineHost.RegisterScene(0, () => FirstScene.Build(server.url));
        find<LoadingSceneController>("LoadingLayer").reconnectInternet();
        // A ping value of 2 brings back the problem message and modal without leaving the scene.
        stepUntil(() => text("LoadingLayer/Message") == "Problem ");
        Assert.Equal(problem, text("Modal/ModalMessage"));
        GameSystemControl.playerObject.changeStamina(4, false);
        GameSystemControl.updateProfileProgress();
        Assert.Equal("61/65", text("ProgressStamina/Value"));
        server.pingDocument = "{\"activeMetas\":[{\"pingtester\":1}]}";
        // A ping value of 1 together with a recorded visit sends the player to the lobby, level 1,
        // in place of the intro.
        PlayerPrefs.SetInt("PLAYER_VISIT", 1);
        find<LoadingSceneController>("LoadingLayer").reconnectInternet();
        stepUntil(() => Application.loadedLevel != 0);
        Assert.Equal(1, Application.loadedLevel);
        noExceptions();
    }
}
