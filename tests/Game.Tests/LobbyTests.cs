/*
 * Builds the lobby with its lobby buttons, menu button, deck, modal, overlay, instruction layer
 * and summon layer. The tests check that the tutorial step shown follows the saved FTUE value and
 * that locked buttons stay locked and report their clicks. They also check that the deck opens
 * only after cards are found, that the menu button's textures swap on press and release, and that
 * Quest loads the map, level 2. Analytics records are read from the test server under a lock.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : GameTest
{
    /// <summary>Builds the lobby (scene 1) with its summon layer and the tutorial's prefabs.</summary>
    internal static void Build()
    {
        // The tutorial loads these prompts as prefabs by path; each clone appears under
        // InstructionLayer.
        foreach (string p in new[] { "QuestIcon", "ButtonSummon", "SummonButton", "DeckButton" })
            EngineHost.RegisterResource("Prefabs/" + p, EngineHost.BuildAsset(() => add(p, null, typeof(Button))));
        GameController gc = add("Camera", null, typeof(Camera), typeof(GameController)).GetComponent<GameController>();
        GameObject buttons = add("ButtonLayer", null);
        foreach (string tag in new[] { "Deck", "Quest", "Arena" })
        {
            GameObject b = add("Button" + tag, buttons, typeof(AudioSource));
            add("Highlight", b); add("Locked", b); add("ButtonTexture", b, typeof(RawImage));
            LobbyButtonController l = b.AddComponent<LobbyButtonController>();
            l.ButtonTag = tag;
            // Only Quest starts active; Deck and Arena start inactive until the game sets their
            // state.
            l.state = tag == "Quest" ? LobbyButtonController.ACTIVE : LobbyButtonController.INACTIVE;
        }
        add("ButtonSummon", buttons);
        GameObject menu = add("MenuQuest", null, typeof(AudioSource), typeof(RawImage), typeof(ButtonController));
        add("Icon", menu, typeof(RawImage)); add("Button", menu, typeof(RawImage));
        MenuButtonController mb = menu.AddComponent<MenuButtonController>();
        mb.buttonName = "Quest"; mb.gameController = gc;
        // The textures are named so the test can check which one is showing by its name.
        mb.IconNormal = mb.ButtonNormal = menu.GetComponent<ButtonController>().normal = new Texture { name = "normal" };
        mb.IconPressed = mb.ButtonPressed = menu.GetComponent<ButtonController>().pressed = new Texture { name = "pressed" };

        DeckTests.buildDeck(gc);

        OverlayController overlay = add("Overlay", null, typeof(OverlayController)).GetComponent<OverlayController>();
        // The overlay starts hidden.
        overlay.gameObject.SetActive(false);
        GameObject m = add("Modal", null);
        add("ActionButton", m, typeof(Button)); add("ModalMessage", m, typeof(Text));
        ModalController modal = m.AddComponent<ModalController>();

        GameObject ic = add("InstructionLayer", null);
        foreach (string n in new[] { "EmptySlot", "Darken", "Arjun", "Chevron", "DoubleChevron" }) add(n, ic);
        add("Content", add("SpeechBox", ic), typeof(Text), typeof(TextTypeController));

        GameObject summon = add("SummonLayer", null, typeof(AudioSource));
        GameObject drop = add("CardDrop", summon, typeof(Animator), typeof(AudioSource));
        GameObject card = add("Cardv2", add("CardSpace", drop));
        add("CharacterTexture", card, typeof(RawImage)); add("Name", card, typeof(Text)); add("Stars", card);
        GameObject values = add("Values", card);
        add("HpValue", values, typeof(Text)); add("AttackValue", values, typeof(Text));
        add("Value", add("Mana", card), typeof(Text));
        CardDroppingController cd = drop.AddComponent<CardDroppingController>();
        cd.starPrefab = EngineHost.BuildAsset(() => add("Star", null));
        SummonController s = summon.AddComponent<SummonController>();
        s.modal = modal; s.overlay = overlay; s.cardDropping = cd;

        HomeScreenController h = add("MainBackground", null).AddComponent<HomeScreenController>();
        h.modal = modal; h.overlay = overlay; h.gameController = gc; h.instructControl = ic.AddComponent<IntructionController>();
    }

    /// <summary>
    /// Records are read under a lock on the server's list, which the server fills as requests
    /// arrive.
    /// </summary>
    bool sent(string record) { lock (server.records) return server.records.Any(r => r.Contains(record)); }
    static LobbyButtonController button(string tag) { return find<LobbyButtonController>("ButtonLayer/Button" + tag); }
    /// <summary>
    /// Loading level 1 rebuilds the lobby from Build; two steps let it settle.
    /// </summary>
    static void reload() { Application.LoadLevel(1); step(2); }

    [Fact]
    public void NewPlayerSeesQuestTutorialLockedArenaAndQuestLoadsTheMap()
    {
        startScene(1, Build);
        // A new player is at tutorial step 1, which points at the Quest button.
        Assert.Equal(1, GameSystemControl.checkFTUEProceedings());
        Assert.NotNull(GameObject.Find("InstructionLayer/QuestIcon(Clone)"));
        // Summon and Deck are hidden, and the deck is never opened.
        Assert.Null(GameObject.Find("ButtonSummon") ?? GameObject.Find("ButtonDeck") ?? GameObject.Find("DeckInventory"));
        // Arena is locked, so the click shows its Locked overlay.
        button("Arena").onClick();
        Assert.NotNull(GameObject.Find("ButtonArena/Locked"));
        button("Quest").onClick();
        step();
        Assert.Equal(2, Application.loadedLevel);
        // The tutorial's lobby event and the locked Arena click both reach the server.
        stepUntil(() => sent("FTUE-LobbyLoaded") && sent("click,Locked-Button-Arena"));
        noExceptions();
    }

    [Fact]
    public void TutorialStepFollowsProceedingAndDeckOpensOnlyOnceCardsFound()
    {
        PlayerPrefs.SetInt("PLAYER_FTUE", 7);
        startScene(1, Build);
        // A saved FTUE value of 7 gives step 6, which points at the summon button.
        Assert.Equal(6, GameSystemControl.checkFTUEProceedings());
        Assert.NotNull(GameObject.Find("InstructionLayer/ButtonSummon(Clone)"));
        GameSystemControl.playerObject.ftueProceeding = 9;
        reload();
        // At proceeding 9 the tutorial has ended and no instruction layer is built.
        Assert.Null(GameObject.Find("InstructionLayer"));
        button("Deck").onPointerIn();
        button("Deck").onClick();
        find<HomeScreenController>("MainBackground").deckButtonClick();
        // Without found cards the deck stays locked: no Locked overlay is shown, no highlight, and
        // the deck does not open.
        Assert.Null(GameObject.Find("ButtonDeck/Locked") ?? GameObject.Find("ButtonDeck/Highlight") ?? GameObject.Find("DeckInventory"));
        stepUntil(() => sent("click,Locked-Button-Deck"));
        noExceptions();
        GameSystemControl.playerObject.foundCards = 1;
        reload();
        // Once a card has been found, the deck button is active after reload, is highlighted on
        // hover and opens the deck.
        Assert.Equal(LobbyButtonController.ACTIVE, button("Deck").state);
        button("Deck").onPointerIn();
        Assert.NotNull(GameObject.Find("ButtonDeck/Highlight"));
        find<HomeScreenController>("MainBackground").deckButtonClick();
        Assert.NotNull(GameObject.Find("DeckInventory/ArmyCards/Slot1/panda4star1"));
        noExceptions();
    }

    [Fact]
    public void MenuAndPressedButtonsSwapTexturesAndMenuQuestLoadsTheMap()
    {
        PlayerPrefs.SetInt("PLAYER_FTUE", 9);
        startScene(1, Build);
        MenuButtonController menu = find<MenuButtonController>("MenuQuest");
        string looks() { return string.Join(",", new[] { "MenuQuest", "MenuQuest/Icon", "MenuQuest/Button" }.Select(p => find<RawImage>(p).texture.name)); }
        menu.onPointerIn();
        find<ButtonController>("MenuQuest").onClick();
        step();
        // One step after the press, the icon, the button and the menu's own image all show the
        // pressed texture.
        Assert.Equal("pressed,pressed,pressed", looks());
        menu.onPointerOut();
        step(4);
        // Four frames after pointer-out the icon and button are back to normal; the menu image
        // follows three frames later.
        Assert.Equal("pressed,normal,normal", looks());
        step(3);
        Assert.Equal("normal,normal,normal", looks());
        // A locked button click reports its name to the server, as seen in the record checked
        // below.
        menu.lockedButtonClick("Team");
        menu.onClick();
        step();
        Assert.Equal(2, Application.loadedLevel);
        stepUntil(() => sent("click,Locked-Button-Team"));
        noExceptions();
    }
}
