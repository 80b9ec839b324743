/*
 * Steps the scene 4 story intro through IntroController.moveNext. Each narration types out, and
 * the arrow appears only once typing is done. Taps made while text is typing are ignored, and the
 * background texture changes per narration. After the last narration one tap shows the card
 * explanation layer and the next loads the lobby, level 1, which the logged FTUE events confirm.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class IntroTests : GameTest
{
    /// <summary>Builds the story intro (scene 4).</summary>
    static void build()
    {
        GameController gc = add("Camera", null, typeof(Camera), typeof(GameController)).GetComponent<GameController>();
        add("CardExplainLayer", null);
        GameObject intro = add("IntroLayer", null);
        add("StoryBackground", intro, typeof(RawImage));
        GameObject d = add("Dialogue", intro);
        add("Arrow", d);
        add("DialogueContent", d, typeof(Text), typeof(TextTypeController));
        intro.AddComponent<IntroController>().gameController = gc;
    }

    static string text() { return find<Text>("Dialogue/DialogueContent").text; }
    static bool arrow() { return GameObject.Find("Dialogue/Arrow") != null; }

    [Fact]
    public void NarrationsTypeOutIgnoringTapsThenCardExplanationThenLobby()
    {
        startScene(4, build);
        IntroController intro = find<IntroController>("IntroLayer");
        // A tap made while the first narration is still typing is ignored: no arrow, and the text
        // keeps typing.
        intro.moveNext();
        Assert.False(arrow());
        stepUntil(arrow);
        Assert.Equal("The land is in a state of turmoil. ", text());
        intro.moveNext();
        step();
        // This second tap lands while narration two is typing, so the text stays short and there
        // is still no arrow.
        intro.moveNext();
        Assert.True(text().Length < 10 && !arrow());
        stepUntil(arrow);
        Assert.Equal("Brother is fighting brother over land and power. ", text());
        // The background is switched for the second narration.
        Assert.Equal("Narration2", find<RawImage>("IntroLayer/StoryBackground").texture.name);
        intro.moveNext();
        stepUntil(arrow);
        Assert.EndsWith("Meet your first warrior: Mahanayak. ", text());
        // The card explanation layer stays out of the scene until the tap that follows the last
        // narration.
        Assert.Null(GameObject.Find("CardExplainLayer"));
        intro.moveNext();
        Assert.NotNull(GameObject.Find("CardExplainLayer"));
        intro.moveNext();
        step();
        Assert.Equal(1, Application.loadedLevel);
        // Only log lines carrying an FTUE name are kept, trimmed to the part after "FTUE-", and
        // they must appear in this order.
        Assert.Equal(new[] { "intro-dialogue1-loaded", "intro-okBtn-1", "intro-dialogue2-loaded", "intro-okBtn-2", "intro-dialogue3-loaded", "cardDetailsLoaded", "cardExplained" },
            EngineHost.log.Where(l => l.Contains("name : FTUE-")).Select(l => l.Split("FTUE-")[1]));
        noExceptions();
    }
}
