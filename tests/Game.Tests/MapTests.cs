/*
 * Builds a map scene object by object, loads it as level 2 and drives it like a player. Clicks are
 * turned from world positions into simulated mouse presses, frames are stepped, and the resulting
 * objects, texts and camera are checked. The build callback must wire every field the scene
 * controller reads before the scene starts. The first test covers open and locked cities, the
 * moving chevrons, a city board with its tickets, going back and starting a quest. The second
 * covers the tutorial path and returning with a new ticket.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>
    /// Owned by the test so that Assert.Same can prove a clicked ticket's Play image was switched
    /// to exactly the texture handed to the controller.
    /// </summary>
    static readonly Texture played = new Texture();

    /// <summary>Map scene: camera with the controller, cities and their names, side panel, chevrons, tutorial overlay, ticket prefabs.</summary>
    static void build()
    {
        GameObject cam = add("Camera", null, typeof(Camera), typeof(GameController), typeof(AudioSource)), cities = add("Cities", null), names = add("CityNames", null), board = add("BoardLayer", null), ins = add("Instruction", null);
        // Camera.main finds the camera by this tag, and clickAt depends on it.
        cam.tag = "MainCamera";
        // Two cities ten units apart. Each gets a 2 by 2 collider, so a click at its centre lands
        // on it.
        foreach (var (n, x) in new[] { ("Anga", -5f), ("Kethra", 5f) })
        {
            GameObject c = add(n, cities, typeof(BoxCollider2D));
            c.transform.position = new Vector3(x, 0, 0);
            c.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
            add("Open", c); add("Locked", c);
            // The lock message Text sits at CityNames/<city>/Locked, which the first test watches
            // switch on and off after a locked city is clicked.
            add("Locked", add(n, names), typeof(Text)).tag = "LockMessage";
        }
        add("CityName", board, typeof(Text)); add("ScrollContent", board); add("Highlight", null);
        foreach (string n in new[] { "EmptySlot", "Darken", "Arjun", "Chevron", "DoubleChevron" }) add(n, ins);
        add("Content", add("SpeechBox", ins), typeof(Text), typeof(TextTypeController));
        MapSceneController map = cam.AddComponent<MapSceneController>();
        map.activeChevrons = add("Chevrons", null, typeof(ChevronController));
        map.instructControl = ins.AddComponent<IntructionController>();
        map.gameController = cam.GetComponent<GameController>();
        map.sceneSource = cam.GetComponent<AudioSource>();
        map.playClicked = played;
        // Finished quests get the plain ticket and the active quest gets the one with Progress and
        // Percentage, which is why c1area1 later has no Percentage child.
        map.TicketDone = EngineHost.BuildAsset(() => ticket("TicketDone"));
        map.TicketActive = EngineHost.BuildAsset(() => { GameObject t = ticket("TicketActive"); add("Progress", t); add("Percentage", t, typeof(Text)); return t; });
    }

    static GameObject ticket(string name)
    {
        GameObject t = add(name, null, typeof(Button));
        add("Name", t, typeof(Text)); add("Use", t, typeof(Text)); add("Play", t, typeof(RawImage));
        return t;
    }

    internal static void clickAt(Vector3 world)
    {
        Camera c = Camera.main;
        // Converts a world offset from the camera into pixels, with orthographicSize world units
        // mapped to 540 pixels and added to the screen centre of 960 by 540; z is dropped. For
        // example, with size 10 and the camera at x 0, a city at x -5 gives d.x = -270, so the
        // press lands at pixel 690.
        Vector3 d = (world - c.transform.position) * (540 / c.orthographicSize);
        EngineHost.SetMouse(new Vector3(960 + d.x, 540 + d.y, 0), true);
        step();
    }

    static void click(string path) { clickAt(GameObject.Find(path).transform.position); }

    [Fact]
    public void CitiesOpenUpToTheActiveOneAndATicketLoadsItsQuest()
    {
        // An empty value means no return action, so the map opens on the cities rather than on a
        // board.
        GameSystemControl.comingBackShow = "";
        // Current quest c1area2 with 2 taps done: Anga (city c1) is open and Kethra (c2) is
        // locked.
        PlayerPrefs.SetString("PLAYER_CURRENT_QUEST", "c1area2");
        PlayerPrefs.SetInt("PLAYER_PROGRESS", 2);
        startScene(2, build);
        Assert.True(GameObject.Find("Cities/Anga/Open") && !GameObject.Find("Cities/Anga/Locked") && !GameObject.Find("Cities/Kethra/Open") && GameObject.Find("Cities/Kethra/Locked"));
        // The chevrons move by themselves every frame; twelve samples must span between 1.5 and
        // 2.2 units.
        float y = GameObject.Find("Chevrons").transform.position.y;
        step();
        Assert.NotEqual(y, GameObject.Find("Chevrons").transform.position.y);
        float low = y, high = y;
        for (int i = 0; i < 11; i++, step()) { y = GameObject.Find("Chevrons").transform.position.y; low = System.Math.Min(low, y); high = System.Math.Max(high, y); }
        Assert.InRange(high - low, 1.5f, 2.2f);

        // Clicking a locked city switches its lock message on; it is still on 5 frames later and
        // off 6 frames after that.
        click("Cities/Kethra");
        Text locked = find<Text>("CityNames/Kethra/Locked");
        step(5);
        Assert.True(locked.enabled);
        step(6);
        Assert.False(locked.enabled);

        // Opening Anga's board hides the chevrons and the other city names, moves the camera to x
        // -0.5 and zooms in.
        click("Cities/Anga");
        step(2);
        Assert.Equal("Anga", find<Text>("BoardLayer/CityName").text);
        Assert.True(!GameObject.Find("Chevrons") && !GameObject.Find("CityNames/Kethra"));
        Assert.Equal(-0.5f, Camera.main.transform.position.x, 3);
        Assert.True(Camera.main.orthographicSize < 7);
        // Anga holds two quests, so two tickets show; c1area2 at 2 of its 5 taps reads 40%.
        Assert.Equal(2, GameObject.Find("ScrollContent").transform.childCount);
        Assert.Equal("40%", find<Text>("ticket-c1area2/Percentage").text);
        Assert.Equal(100, find<RectTransform>("ticket-c1area2/Progress").sizeDelta.x);
        Assert.Null(GameObject.Find("ticket-c1area1/Percentage"));
        click("Cities/Kethra");
        Assert.False(locked.enabled);

        MapSceneController map = find<MapSceneController>("Camera");
        // back() first closes an open board; with no board open, the next back() returns to level
        // 1 after a frame.
        map.back();
        Assert.True(!GameObject.Find("BoardLayer") && GameObject.Find("Chevrons") && GameObject.Find("CityNames/Kethra"));
        click("Cities/Anga");
        Assert.Null(GameObject.Find("CityNames/Kethra"));
        map.onCloseModal();
        Assert.NotNull(GameObject.Find("CityNames/Kethra"));
        map.back();
        step();
        Assert.Equal(1, Application.loadedLevel);

        Application.LoadLevel(2);
        step(2);
        click("Cities/Anga");
        // The ticket's Play image switches at once; the quest scene, level 3, loads a frame later
        // with the ticket's quest selected.
        find<Button>("ticket-c1area2").onClick.Invoke();
        Assert.Same(played, find<RawImage>("ticket-c1area2/Play").texture);
        step();
        Assert.Equal(3, Application.loadedLevel);
        Assert.Equal("c1area2", GameSystemControl.selectedQuest);
        noExceptions();
    }

    [Fact]
    public void TutorialLeadsToTheFirstQuestAndANewTicketOpensTheCity()
    {
        GameSystemControl.comingBackShow = "";
        GameSystemControl.selectedQuest = "";
        // FTUE step 1 puts the map in tutorial mode; the two prefabs it loads by resource path are
        // registered first.
        PlayerPrefs.SetInt("PLAYER_FTUE", 1);
        EngineHost.RegisterResource("Prefabs/Ujjain", EngineHost.BuildAsset(() => add("Ujjain", null)));
        EngineHost.RegisterResource("Prefabs/TicketPlay", EngineHost.BuildAsset(() => ticket("TicketPlay")));
        startScene(2, build);
        // The tutorial overlay replaces the chevrons and reports step 2; clicking Anga moves it to
        // step 3 and removes the overlay.
        Assert.True(GameObject.Find("Instruction/Ujjain(Clone)") && !GameObject.Find("Chevrons"));
        Assert.Equal(2, GameSystemControl.checkFTUEProceedings());
        click("Cities/Anga");
        Assert.Equal(3, GameSystemControl.checkFTUEProceedings());
        Assert.Null(GameObject.Find("Ujjain(Clone)"));
        find<Button>("Instruction/TicketPlay(Clone)").onClick.Invoke();
        step();
        Assert.Equal(3, Application.loadedLevel);
        Assert.Equal("c1area1", GameSystemControl.selectedQuest);

        // newTicket makes the reloaded map open the active city's board at once, with the fresh
        // ticket at 0%.
        GameSystemControl.comingBackShow = "newTicket";
        Application.LoadLevel(2);
        step(2);
        Assert.Equal("Anga", find<Text>("BoardLayer/CityName").text);
        Assert.Equal("0%", find<Text>("ticket-c1area1/Percentage").text);
        noExceptions();
    }
}
