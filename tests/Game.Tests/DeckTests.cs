/*
 * Builds the deck screen by hand and tests DeckController together with DragHandler's drag
 * callbacks and the tutorial's FtueDeckController. A drag is simulated by setting DragHandler's
 * static drop-target fields between OnBeginDrag and OnEndDrag. The tests then read card names from
 * the army slots and the carousel packs, and check the stat totals text. Saved state is checked
 * afterwards, either in the player object's pipe-separated army and inventory strings or in
 * PlayerPrefs once the deck closes. Several of these controllers keep their flags in static
 * fields, so start clears them before each scene and no earlier test can leak into the next.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class DeckTests : GameTest
{
    DeckController deck;
    IntructionController ic;
    GameSystemControl.PlayerData p;

    // Lobby: the camera, the instruction overlay and the deck layer.
    void build()
    {
        // The GameController lives on the camera object, and buildDeck gets it so the deck can
        // refer to it.
        GameController gc = add("Camera", null, typeof(GameController)).GetComponent<GameController>();
        GameObject ins = add("Instruction", null);
        // The instruction overlay needs these named children before IntructionController is added,
        // and the tutorial test hands it to ftueOpener.
        foreach (string n in new[] { "EmptySlot", "Darken", "Arjun" }) add(n, ins);
        ic = ins.AddComponent<IntructionController>();
        deck = buildDeck(gc);
    }

    /// <summary>The deck layer with its tutorial layer; card, pack and star prefabs.</summary>
    internal static DeckController buildDeck(GameController gc)
    {
        // Registered as a resource because the deck loads its star prefab by path instead of
        // holding a reference to it.
        EngineHost.RegisterResource("Prefabs/Star", EngineHost.BuildAsset(() => add("Star", null)));
        GameObject d = add("DeckInventory", null);
        add("CardsCarousel", d);
        GameObject m = add("MovementButton", d);
        add("NextInList", m);
        add("PreviousInList", m);
        GameObject a = add("ArmyCards", d);
        // Each army slot is tagged CardSlot and gets a Dot as its first child, so a placed card is
        // always child 1 of its slot (see armyCard).
        for (int i = 1; i <= 4; i++) add("Dot", add("Slot" + i, a)).transform.parent.tag = "CardSlot";
        GameObject t = add("Tab", a);
        // Three tabs with RawImages; the active tab's image is swapped to activeTabTexture, which
        // the tab test compares by reference.
        for (int i = 1; i <= 3; i++) add("Tab" + i, t, typeof(RawImage)).tag = "Tab";
        add("ExpandSlot", add("CardDetailLayer", d));
        foreach (string n in new[] { "UnlockMessage", "TotalArmyManaCost", "TotalArmyHp", "TotalArmyAttack" }) add(n, d, typeof(Text));
        foreach (string n in new[] { "FocusParent", "EmptySlotInventory", "EmptySlotArmy" }) add(n, d);
        // The tutorial layer, with its speech box, drag hints and a back button that the tutorial
        // tests wait for.
        GameObject f = add("FtueLayerDeck", d);
        add("Content", add("SpeechBox", f), typeof(Text), typeof(TextTypeController));
        foreach (string n in new[] { "DragDeckFtue1", "DragDeckFtue2", "BackButton" }) add(n, f);
        DeckController deck = d.AddComponent<DeckController>();
        d.AddComponent<FtueDeckController>();
        deck.activeTabTexture = new Texture();
        deck.gameController = gc;
        deck.cardPrefab = EngineHost.BuildAsset(() =>
        {
            // Card prefab: the DragHandler gives each card drag callbacks, and the named children
            // hold its picture, name, stars, hp, attack and mana.
            GameObject c = add("Card", null, typeof(DragHandler));
            c.tag = "Card";
            add("CharacterTexture", c, typeof(RawImage));
            add("Name", c, typeof(Text));
            add("Stars", c);
            GameObject v = add("Values", c);
            add("HpValue", v, typeof(Text));
            add("AttackValue", v, typeof(Text));
            add("Value", add("Mana", c), typeof(Text));
            return c;
        });
        deck.carouselPackPrefab = EngineHost.BuildAsset(() =>
        {
            GameObject pack = add("Pack", null);
            // Each carousel page holds six card slots, so a seventh inventory card goes onto a
            // second page.
            for (int i = 1; i <= 6; i++) add("SlotCard", add("CardSlot" + i, pack));
            return pack;
        });
        return deck;
    }

    void start(string army, string inventory)
    {
        // These static flags would otherwise carry over from a previous test's scene and change
        // how drags and the tutorial behave.
        DeckController.activeFTUE = DeckController.DETAIL_LAYER_VISIBLE = false;
        FtueDeckController.active = FtueDeckController.cardMovingIn = FtueDeckController.cardMovingOut = false;
        DragHandler.potentialExchangeSlot = null;
        DragHandler.checkMouseOver = DragHandler.itemMoveOutFromArmy = false;
        startScene(1, build);
        // The army and inventory strings are set after the scene starts and before open, which is
        // when the deck reads them.
        p = GameSystemControl.playerObject;
        p.army1 = army;
        p.cardInventoryList = inventory;
    }

    Transform slot(int i) { return deck.transform.Find("ArmyCards/Slot" + i); }
    /// <summary>
    /// Child 0 of a slot is its Dot, so the card is child 1; an empty slot has only the Dot.
    /// </summary>
    GameObject armyCard(int i) { return slot(i).GetChild(1).gameObject; }
    /// <summary>
    /// Path from a carousel page (pack index) through a card slot's SlotCard holder down to the
    /// card itself.
    /// </summary>
    GameObject packCard(int i, int pack = 0) { return deck.transform.Find("CardsCarousel").GetChild(pack).Find("CardSlot" + i + "/SlotCard").GetChild(0).gameObject; }
    /// <summary>
    /// Reads "hp attack mana", where the mana part is shown as used/limit, for example "290 100
    /// 9/84".
    /// </summary>
    string totals() { return find<Text>("TotalArmyHp").text + " " + find<Text>("TotalArmyAttack").text + " " + find<Text>("TotalArmyManaCost").text; }

    internal static void drag(GameObject card, Transform target)
    {
        DragHandler h = card.GetComponent<DragHandler>();
        h.OnBeginDrag(new PointerEventData());
        // The drop target is held in a static field: a slot means drop or swap there, and a null
        // target means the card was dragged out of the army.
        DragHandler.potentialExchangeSlot = target ? target.gameObject : null;
        DragHandler.itemMoveOutFromArmy = !target;
        h.OnDrag(new PointerEventData());
        h.OnEndDrag(new PointerEventData());
        // One step lets the deck rearrange its cards and refresh the totals before the test reads
        // them.
        step();
    }

    [Fact]
    public void DeckShowsTheArmySwapsMovesCardsOutAndInShowsDetailAndSavesOnClose()
    {
        start("panda4star1|tiger3star1|owl2star1", "fox2star1|wolf2star1");
        deck.open();
        step();
        Assert.Equal("290 100 9/84", totals());
        Assert.Equal("owl2star1 fox2star1", armyCard(3).name + " " + packCard(1).name);
        // Dropping army card 1 onto slot 2 swaps the two cards, so panda and tiger change places.
        drag(armyCard(1), slot(2));
        Assert.Equal("tiger3star1 panda4star1", armyCard(1).name + " " + armyCard(2).name);
        drag(armyCard(3), null);
        // Only the Dot is left in slot 3, and owl now sits in the third pack slot, after fox and
        // wolf.
        Assert.Equal(1, slot(3).childCount);
        Assert.Equal("owl2star1", packCard(3).name);
        drag(packCard(1), slot(1));
        // Fox takes slot 1 and the tiger it replaced goes to the front of the pack; with owl
        // already gone the totals drop to 190 70 6/84.
        Assert.Equal("fox2star1 tiger3star1 190 70 6/84", armyCard(1).name + " " + packCard(1).name + " " + totals());
        deck.switchEditingArmy(2);
        // The second army tab is locked for this level-1 player, so only the unlock message is
        // shown.
        Assert.Equal("Unlocks at Level 5", find<Text>("UnlockMessage").text);
        armyCard(2).GetComponent<DragHandler>().enlargeCard();
        // enlargeCard puts a clone of the card into the detail layer's ExpandSlot.
        Assert.Equal("panda4star1(Clone)", GameObject.Find("DeckInventory/CardDetailLayer/ExpandSlot").transform.GetChild(0).name);
        deck.closeDetailLayer();
        deck.close();
        Assert.False(deck.gameObject.activeSelf);
        // Closing saves the army and inventory into PlayerPrefs in their current order.
        Assert.Equal("fox2star1|panda4star1", PlayerPrefs.GetString("PLAYER_ACTIVE_TEAM_1"));
        Assert.Equal("tiger3star1|wolf2star1|owl2star1", PlayerPrefs.GetString("PLAYER_CARD_INVENTORY"));
        noExceptions();
    }

    /// An empty army fills and swaps, then an out-and-back drag with an empty inventory leaves it empty.
    [Fact]
    public void AnEmptyArmyOrInventoryDuplicatesNoCard()
    {
        start("", "fox2star1|wolf2star1");
        deck.open();
        // Each drag onto an empty slot takes pack card 1, so fox goes in first and then wolf; the
        // third drag swaps them.
        drag(packCard(1), slot(1));
        drag(packCard(1), slot(2));
        drag(armyCard(1), slot(2));
        deck.close();
        // Every inventory card has moved into the army, so the inventory string is empty.
        Assert.Equal("wolf2star1|fox2star1 ", p.army1 + " " + p.cardInventoryList);
        deck.open();
        drag(armyCard(2), null);
        drag(packCard(1), slot(2));
        deck.close();
        // The army and the empty inventory are unchanged after the out-and-back drag, and no card
        // was duplicated.
        Assert.Equal("wolf2star1|fox2star1 ", p.army1 + " " + p.cardInventoryList);
        noExceptions();
    }

    [Fact]
    public void DeckTutorialTakesOneCardOutAndOneIn()
    {
        start("panda4star1|tiger3star1|owl2star1|fox2star1", "wolf2star1");
        // ftueOpener starts the tutorial by putting the last army card into EmptySlotArmy for the
        // player to drag out.
        deck.ftueOpener(ic);
        GameObject card = GameObject.Find("EmptySlotArmy").transform.GetChild(0).gameObject;
        Assert.Equal("fox2star1", card.name);
        drag(card, null);
        // Six frames after the card leaves, the tutorial moves on to the step where a card is
        // added, and the inventory's wolf card appears in EmptySlotInventory.
        step(6);
        Assert.True(FtueDeckController.cardMovingIn);
        card = GameObject.Find("EmptySlotInventory").transform.GetChild(0).gameObject;
        Assert.Equal("wolf2star1", card.name);
        drag(card, slot(1));
        // Adding the card ends the card-in step and shows the tutorial's back button.
        Assert.True(!FtueDeckController.cardMovingIn && GameObject.Find("FtueLayerDeck/BackButton") != null);
        // The proceeding value is raised before closeWhenFtue is called, which ends the tutorial.
        p.ftueProceeding = 9;
        deck.closeWhenFtue();
        Assert.False(FtueDeckController.active);
        // Wolf replaced panda in slot 1, fox left the army, and both removed cards are now in the
        // inventory.
        Assert.Equal("wolf2star1|tiger3star1|owl2star1", p.army1);
        Assert.Equal("panda4star1|fox2star1", p.cardInventoryList);
        noExceptions();
    }

    [Fact]
    public void ASwapInsideTheTeamDuringTheTutorialStillLeadsToTheAddStep()
    {
        start("panda4star1|tiger3star1|owl2star1|fox2star1", "wolf2star1");
        deck.ftueOpener(ic);
        // A swap inside the army in place of a drag-out must still lead, after the same six
        // frames, to the add step.
        drag(armyCard(1), slot(2));
        step(6);
        Assert.True(FtueDeckController.cardMovingIn);
        drag(GameObject.Find("EmptySlotInventory").transform.GetChild(0).gameObject, slot(1));
        Assert.NotNull(GameObject.Find("FtueLayerDeck/BackButton"));
        noExceptions();
    }

    [Fact]
    public void AFoundCardJoinsTheArmyWhileItHasRoomElseTheInventory()
    {
        // PlayerPrefs is set to hold the same inventory as the player object.
        PlayerPrefs.SetString("PLAYER_CARD_INVENTORY", "fox2star1");
        start("panda4star1|tiger3star1|owl2star1", "fox2star1");
        deck.NewCardFound("crow1star1");
        deck.NewCardFound("wolf2star1");
        // Crow fills the fourth army slot; once the army is full, wolf is appended to the
        // inventory.
        Assert.Equal("panda4star1|tiger3star1|owl2star1|crow1star1 fox2star1|wolf2star1", p.army1 + " " + p.cardInventoryList);
        noExceptions();
    }

    [Fact]
    public void TabsSwitchArmiesFromLevel5AndTheInventoryPages()
    {
        start("panda4star1", "fox2star1|wolf2star1|crow1star1|owl2star1|tiger3star1|panda4star1|fox2star1");
        p.army2 = "crow1star1";
        // After this much xp the second army tab unlocks, but the third still needs level 10.
        p.updateXpByX(140);
        deck.open();
        deck.switchEditingArmy(3);
        Assert.Equal("Unlocks at Level 10", find<Text>("UnlockMessage").text);
        deck.switchEditingArmy(2);
        step();
        // The second army shows crow alone, and the mana limit reads 92 here against 84 for the
        // new player above.
        Assert.Equal("crow1star1 40 15 1/92", armyCard(1).name + " " + totals());
        Assert.True(find<RawImage>("Tab/Tab2").texture == deck.activeTabTexture && find<RawImage>("Tab/Tab1").texture == null);
        GameObject next = GameObject.Find("NextInList"), prev = deck.transform.Find("MovementButton/PreviousInList").gameObject;
        Assert.True(next.activeSelf && !prev.activeSelf);
        deck.nextCarousel();
        step(6);
        Transform carousel = deck.transform.Find("CardsCarousel");
        // Six frames after nextCarousel the carousel sits one page left, at -1000; the next button
        // is hidden and the previous button is shown.
        Assert.True(carousel.localPosition.x == -1000 && !next.activeSelf && prev.activeSelf);
        // The seventh inventory card (the second fox) is on page two; dropping it into army 2
        // sends the carousel back to 100.
        drag(packCard(1, 1), slot(2));
        Assert.Equal(100, carousel.localPosition.x);
        deck.close();
        deck.open();
        // A second open and close must save the same result again.
        deck.close();
        Assert.Equal("panda4star1 crow1star1|fox2star1", PlayerPrefs.GetString("PLAYER_ACTIVE_TEAM_1") + " " + PlayerPrefs.GetString("PLAYER_ACTIVE_TEAM_2"));
        // The inventory loses only the fox that moved to army 2, and the first fox stays.
        Assert.Equal("fox2star1|wolf2star1|crow1star1|owl2star1|tiger3star1|panda4star1", p.cardInventoryList);
        noExceptions();
    }

    [Fact]
    public void DropsOnNothingWhileDetailShowsOrOfTheLastCardLeaveTheDeckAsItWas()
    {
        start("panda4star1", "fox2star1");
        deck.open();
        // The last army card cannot leave: the drop on nothing leaves it in slot 1.
        drag(armyCard(1), null);
        DragHandler h = armyCard(1).GetComponent<DragHandler>();
        h.OnBeginDrag(new PointerEventData());
        // With the move-out flag cleared and the detail layer opened mid-drag, ending the drag
        // must return the card to its slot and close the layer.
        DragHandler.itemMoveOutFromArmy = false;
        h.enlargeCard();
        h.OnEndDrag(new PointerEventData());
        Assert.True(h.transform.parent == slot(1) && !DeckController.DETAIL_LAYER_VISIBLE);
        h.enlargeCard();
        // While the detail layer is open, a pack card dropped on slot 1 swaps nothing.
        drag(packCard(1), slot(1));
        Assert.True(DeckController.DETAIL_LAYER_VISIBLE && packCard(1).name == "fox2star1");
        deck.closeDetailLayer();
        deck.close();
        Assert.Equal("panda4star1 fox2star1", p.army1 + " " + p.cardInventoryList);
        noExceptions();
    }
}
