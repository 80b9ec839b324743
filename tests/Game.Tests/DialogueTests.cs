/*
 * Runs a two-story narration and then a one-entry dialogue list through DialogueSystem in scene 3.
 * The text is typed in over frames and split into pages of 180 characters. The Next button appears
 * only once a page is fully typed, and each page switches the speaker's name and portrait. Counter
 * events written to EngineHost.log are collected from the point the narration starts and compared,
 * in order, to the expected loaded/ok pairs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DialogueTests : GameTest
{
    [Fact]
    public void LongStoryComesInTypedPagesWithEventsThenCloses()
    {
        DialogueSystem d = null;
        startScene(3, () =>
        {
            add("Camera", null, typeof(Camera), typeof(GameController)).tag = "MainCamera";
            GameObject l = add("Dialogue", null);
            add("Narrator1", l, typeof(RawImage), typeof(Animator));
            add("Narrator2", l, typeof(RawImage), typeof(Animator));
            add("Narration", l, typeof(Text));
            add("NarratorName", add("DialogueContentWrapper", l), typeof(Text));
            add("Next", l);
            d = l.AddComponent<DialogueSystem>();
        });
        GameController gc = find<GameController>("Camera");
        string story = GameSystemControl.allStories["d3"].dialogue;
        // Log entries from before this index belong to scene setup and are skipped when events are
        // collected.
        int from = EngineHost.log.Count;
        d.startNarration("d3|d2", gc, "c1area2");
        Text text = find<Text>("Dialogue/Narration");
        RawImage second = find<RawImage>("Dialogue/Narrator2");
        step(10);
        // Ten frames type 60 to 80 characters of the first page; the Next button stays hidden
        // until the page is complete.
        Assert.InRange(text.text.Length, 60, 80);
        Assert.StartsWith(text.text, story);
        Assert.Null(GameObject.Find("Dialogue/Next"));
        step(20);
        // The first page ends at character 180, and the rest of the story makes the second page.
        Assert.Equal(story.Substring(0, 180), text.text);
        Assert.NotNull(GameObject.Find("Dialogue/Next"));
        d.nextDialogue();
        step(30);
        Assert.Equal(story.Substring(180), text.text);
        // The second narrator portrait is still empty on the second page and is first filled on
        // the following page, by the Elder.
        Assert.Null(second.texture);
        d.nextDialogue();
        step(10);
        Assert.Equal("Elder", find<Text>("DialogueContentWrapper/NarratorName").text);
        Assert.Equal("character_elder", second.texture.name);
        Assert.Equal("character_guide", find<RawImage>("Dialogue/Narrator1").texture.name);
        d.nextDialogue();
        // The last nextDialogue sets endReached and takes the dialogue layer out of the scene.
        Assert.True(d.endReached && !GameObject.Find("Dialogue"));

        // The same component is reused with a dialogue list built in code, tagged "ftue" in place
        // of an area.
        d.startNarrationWithDictionary(new List<DialogueSystem.Dialogue> { new DialogueSystem.Dialogue { narratorName = "Arjun", narratorImage = "guide", narration = "Go." } }, gc, "ftue");
        step(5);
        Assert.Equal("Go.", text.text);
        d.nextDialogue();
        Assert.True(d.endReached);
        // Only "New counter" lines count; a fixed-length prefix is cut off and the area suffix is
        // removed, so the two runs can be compared.
        string[] events = EngineHost.log.Skip(from).Where(s => s.Contains("New counter")).Select(s => s.Substring(31).Replace("-c1area2", "")).ToArray();
        Assert.Equal(new[] { "Dialogue1-loaded", "Dialogue1-ok", "Dialogue2-loaded", "Dialogue2-ok", "Dialogue3-loaded", "Dialogue3-ok", "ftue-dialogue1-loaded", "ftue-okBtn-1" }, events);
        noExceptions();
    }
}
