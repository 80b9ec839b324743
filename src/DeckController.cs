/*
 * Runs a deck-editing screen where the player's cards are split between an active army, shown in
 * named army slots, and an inventory, shown as a carousel of six-card packs. Card ids live on the
 * player object as '|'-separated strings. This class splits them into string arrays, changes those
 * arrays when drag events arrive, and joins them back in saveArmy and close. Every edit ends in
 * refreshUI, which rebuilds the Card lists from GameSystemControl.allCards and re-creates the card
 * objects, and then in updateArmyStats. open must run first because it loads the arrays for the
 * current tab. Update animates the carousel and tracks what lies under the pointer during a drag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The three interfaces are the drag-event callbacks. They arrive with card GameObjects whose names
/// are card ids and whose DragHandler.myOrder is an index into one of the two id arrays.
/// </summary>
public class DeckController : MonoBehaviour, IEventSystemHandler, CardExchangedWithinArmy, CardExchanged, CardOutOfArmy
{

    //=========================================
    //----------CLASS ATTRIBUTES---------------
    public class Card
    {
        /// <summary>
        /// Key into GameSystemControl.allCards. It also becomes the card GameObject's name, which
        /// the exchange handlers read back as the id.
        /// </summary>
        public string id { get; set; }
        public string faction { get; set; }
        public int stars { get; set; }
        public string name { get; set; }
        public int mana { get; set; }
        public string imageSrc { get; set; }
        public int hp { get; set; }
        public int attack { get; set; }
        /// <summary>
        /// Index of this card among the found ids of its source array, counted in assembleDecks. It
        /// is copied to DragHandler.myOrder, and the exchange handlers use it to index
        /// activeTeamList or cardInventoryList.
        /// </summary>
        public int orderInArray { get; set; }
    }

    public class Carousel
    {
        /// <summary>
        /// 1-based index of the pack currently in view; nextPrevButtonDisplay compares it with
        /// countCarouselSets.
        /// </summary>
        public int currentActive = 1;
        public bool activeAnimation = false;
        public int targetPosition;
        /// <summary>
        /// Seconds spent in the current slide; Update ends the slide once this passes 0.5.
        /// </summary>
        public float stateTime;
        /// <summary>
        /// Number of six-card packs built by instantiateInventoryUI; at least 1, even with an empty
        /// inventory.
        /// </summary>
        public int countCarouselSets = 1;
    }

    IntructionController instructControl;
    FtueDeckController ftueControl;


    GameObject[] allTabs;
    public Texture activeTabTexture;
    public Texture inactiveTabTexture;
    /// <summary>
    /// While true, the next successful exchange clears it and advances the tutorial through
    /// showPostDragFtue.
    /// </summary>
    public static bool activeFTUE = false;


    public GameController gameController;
    public GameObject carouselPackPrefab;
    public GameObject cardPrefab;


    private List<Card> activeTeamCards;
    private List<Card> inventoryCards;
    /// <summary>
    /// Working copy of the open tab's army ids. Edits reach the player object only through
    /// saveArmy.
    /// </summary>
    private string[] activeTeamList;
    /// <summary>
    /// Working copy of inventory ids. Drag edits are written back in close; NewCardFound writes
    /// back at once.
    /// </summary>
    private string[] cardInventoryList;

    //Gameobject references to important UI objects working in DECK
    private GameObject cardsCorousel;
    private GameObject nextButton;
    private GameObject prevButton;
    private Text totalMannaCount;
    private Text totalHpCount;
    private Text totalAttackCount;
    private Carousel carouselObject;
    /// <summary>
    /// Which army, 1 to 3, activeTeamList belongs to; saveArmy chooses the target field by this
    /// value.
    /// </summary>
    private int activeArmyTabNum = 1;
    private bool decksPrepared = false;
    /// <summary>
    /// Its sign sets the slide direction: negative after nextCarousel moves the packs left,
    /// positive after prevCarousel moves them right. Its absolute value spaces the packs and sets
    /// snap positions.
    /// </summary>
    private int CAR_MOVEMENT = 1100;    //Width of each card pack a game object.

    public static bool DETAIL_LAYER_VISIBLE = false;

    /// <summary>
    /// Static so that the static showDetailLayer can reach it; assigned in Awake.
    /// </summary>
    private static GameObject detailLayer;  //Gameobject for reference to the detail layer.
    private static GameObject clonedCard;   //For showing a clone of our card in Detail Layer.


    private static DeckController instance = null;
    public static DeckController Instance { get { return instance; } }

    private GameObject starPrefab;
    private GameObject unLockMessageObject;

    private NewBattleController battleListener;

    private void Awake()
    {
        // The star prefab is loaded once here and used for every card built in
        // createCardFromPrefab.
        starPrefab = Resources.Load("Prefabs/Star") as GameObject;

        //Declaring animation related objects
        carouselObject = new Carousel();
        cardsCorousel = transform.Find("CardsCarousel").gameObject;

        //Declaring buttons and navigators
        nextButton = transform.Find("MovementButton/NextInList").gameObject;
        prevButton = transform.Find("MovementButton/PreviousInList").gameObject;

        // These lookups need the named objects to exist in the scene when Awake runs.
        DragHandler.focusParent = GameObject.Find("FocusParent").transform;
        unLockMessageObject = GameObject.Find("UnlockMessage");
        //Deck Stat UI references
        totalMannaCount = GameObject.Find("TotalArmyManaCost").GetComponent<Text>();
        totalHpCount = GameObject.Find("TotalArmyHp").GetComponent<Text>();
        totalAttackCount = GameObject.Find("TotalArmyAttack").GetComponent<Text>();
        // GameObject.Find returns only active objects, so the detail layer and unlock message are
        // found first and deactivated afterwards. showDetailLayer can still use the cached
        // reference later.
        detailLayer = GameObject.Find("CardDetailLayer");
        detailLayer.SetActive(false);
        unLockMessageObject.SetActive(false);

        allTabs = GameObject.FindGameObjectsWithTag("Tab");

        ftueControl = GetComponent<FtueDeckController>();

        activeTeamCards = new List<Card>();
        inventoryCards = new List<Card>();


        // Army 1 is loaded here; open reloads both lists for the current tab.
        string activeTeam = GameSystemControl.playerObject.getArmy(1);
        string cardInventory = GameSystemControl.playerObject.cardInventoryList;

        // RemoveEmptyEntries drops empty pieces, so a trailing or doubled '|' adds no id, and an
        // empty string gives a zero-length array.
        cardInventoryList = cardInventory.Split(new char[] {'|'}, System.StringSplitOptions.RemoveEmptyEntries);
        activeTeamList = activeTeam.Split(new char[] {'|'}, System.StringSplitOptions.RemoveEmptyEntries);

    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // A slide runs for 0.5 seconds at twice CAR_MOVEMENT per second, which comes to about one
        // pack width.
        if (carouselObject.activeAnimation)
        {


            cardsCorousel.transform.localPosition = new Vector2(cardsCorousel.transform.localPosition.x + CAR_MOVEMENT * 2 * Time.deltaTime, 0);
            carouselObject.stateTime += Time.deltaTime;
            if (carouselObject.stateTime > 0.5f)
            {


                carouselObject.activeAnimation = false;
                carouselObject.stateTime = 0;
                // Frame timing makes the sliding overshoot or undershoot, so the carousel snaps to
                // its exact resting x of 100 - (currentActive - 1) * 1100. For pack 3 that is
                // -2100.
                cardsCorousel.transform.localPosition = new Vector2(100 - (carouselObject.currentActive - 1) * Mathf.Abs(CAR_MOVEMENT), 0);
            }
        }

        // While a drag is in progress, a 2D raycast from the pointer picks what the dragged card
        // is over. That choice decides how DragHandler resolves the drop.
        if (DragHandler.checkMouseOver == true)
        {
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(Input.mousePosition.x, Input.mousePosition.y), -Vector2.up);

            if (hit.collider != null && hit.collider.tag.Equals("CardSlot"))
            {

                Debug.Log("Collider hit.");
                // An army slot is recorded as the exchange target, and the move-out flag is
                // cleared.
                DragHandler.potentialExchangeSlot = hit.collider.gameObject;
                DragHandler.itemMoveOutFromArmy = false;
                Debug.Log(hit.collider.gameObject);
            }
            else if (hit.collider != null && hit.collider.tag.Equals("InventoryRegion"))
            {
                // Over the inventory the card would leave the army. potentialExchangeSlot keeps
                // its last value here.
                DragHandler.itemMoveOutFromArmy = true;
            }
            else
            {

                // Over anything else, both the target and the move-out flag are cleared.
                DragHandler.potentialExchangeSlot = null;
                DragHandler.itemMoveOutFromArmy = false;


            }


            // instructControl is assigned only in ftueOpener, so this branch relies on the
            // tutorial having opened the deck.
            if(activeFTUE){
                instructControl.hideTempObject();
                instructControl.setChevronPos(true, new Vector2(-537,357));
            }

        }

    }

    public void unLockMessage(int unlockLevel)
    {
        // The message is turned off and then on, so that anything reacting to activation runs
        // again even when the message is already visible.
        unLockMessageObject.GetComponent<Text>().text = "Unlocks at Level " + unlockLevel;
        unLockMessageObject.SetActive(false);
        unLockMessageObject.SetActive(true);
    }

    /// <summary>
    /// Player level needed before tab 2 or tab 3 can be edited; switchEditingArmy checks these.
    /// </summary>
    int UNLOCK_LEVEL_ARMY_2 = 5;
    int UNLOCK_LEVEL_ARMY_3 = 10;
    public void openDuringBattle(NewBattleController bl)
    {
        // Kept so that close can call resetSides on the battle after the deck is edited
        // mid-battle.
        battleListener = bl;
        Debug.Log(battleListener);
        open();
    }

    public void open()
    {
        this.gameObject.SetActive(true);

        // The tutorial layer is hidden on every open; ftueOpener initialises it afterwards when
        // needed.
        ftueControl.hideLayer();

        // Reopening reloads both lists from the player object. Only the open tab's army is loaded here.
        cardInventoryList = GameSystemControl.playerObject.cardInventoryList.Split(new char[] {'|'}, System.StringSplitOptions.RemoveEmptyEntries);
        activeTeamList = GameSystemControl.playerObject.getArmy(activeArmyTabNum).Split(new char[] {'|'}, System.StringSplitOptions.RemoveEmptyEntries);

        Debug.Log("Opening Deck Count of card is inventory is " + cardInventoryList.Length + " and in army is " + activeTeamList.Length);

        Debug.Log(GameSystemControl.playerObject.cardInventoryList);
        Debug.Log(GameSystemControl.playerObject.getArmy(1));
        // The game controller is told before the UI is rebuilt.
        gameController.openedDeck();

        // The component is re-enabled so that Update, which drives the carousel and the drag hover
        // checks, runs again.
        if (!enabled)
        {
            enabled = true;
        }

        // refreshUI builds activeTeamCards, which updateArmyStats sums, so the stats must come
        // after it.
        refreshUI(true, true);
        updateArmyStats();
    }

    public void ftueOpener(IntructionController instructControl){

        // open must run first, so the lists and UI exist before the tutorial controller is set up
        // and instructControl is stored.
        open();

        ftueControl.init(instructControl);
        this.instructControl = instructControl;
    }

    public void showPostDragFtue(){
        // Runs only while tutorial progress is below 7. Incrementing it makes this step show once.
        if (GameSystemControl.checkFTUEProceedings() < 7){
            instructControl.hide();
			instructControl.showTempObject();
            GameSystemControl.incrementProcedding();
            instructControl.playInstruction("BackButton", new Vector3(-853, -490, 0), true, new Vector2(-336,-74), new Vector2(850,350), "As long as he is a part of your army, he will join you in all the battles.\nDiscover more cards to make your army stronger. ");
            instructControl.setChevronPos(true, new Vector2(-855,-327));
            // Registers this deck with the instruction controller, so the tutorial can call back
            // into it.
            instructControl.addListenerFromDeckController(this);

            // Records the tutorial step with the game controller under a fixed event name.
            gameController.pushEvent("FTUE-cardDraggedTeam1");
        }
    }

    //Close deck button pressed..
    public void close()
    {
        gameController.closedDeck();
        // The inventory and the open tab's army are written to the player object before
        // savePlayerProceedings, so the save includes the edits.
        GameSystemControl.playerObject.cardInventoryList = flattenStringArray(cardInventoryList);
        saveArmy();

        this.gameObject.SetActive(false);

        // The deck tutorial flag is cleared only once tutorial progress is past 8.
        if(GameSystemControl.checkFTUEProceedings() > 8 && FtueDeckController.active == true){
            FtueDeckController.active= false;
        }

        GameSystemControl.playerObject.savePlayerProceedings();
        Debug.Log("DECK CLOSED! --------------");

        // Set only by openDuringBattle; null when the deck was opened outside a battle.
        if (battleListener != null)
        {
            battleListener.resetSides();
        }



    }

    public void hide()
    {
        this.gameObject.SetActive(false);
    }

    public void closeWhenFtue(){
        // Saves and closes as usual, then hides the tutorial instructions.
        close();
        instructControl.hide();
    }
    public void onDrop()
    {
        Debug.Log("ON DROP");
    }

    public void nextCarousel()
    {
        Debug.Log("Next button click");
        // There is no bounds check; nextPrevButtonDisplay hides the button on the last pack, so a
        // further click cannot be made from the UI.
        carouselObject.currentActive++;
        carouselObject.activeAnimation = true;
        nextPrevButtonDisplay();

        // Forces CAR_MOVEMENT negative so Update slides the packs left.
        if (CAR_MOVEMENT > 0)
        {
            CAR_MOVEMENT *= -1;
        }

    }

    public void prevCarousel()
    {
        Debug.Log("Previous button click");
        carouselObject.currentActive--;
        carouselObject.activeAnimation = true;
        nextPrevButtonDisplay();
        // Forces CAR_MOVEMENT positive so Update slides the packs right.
        if (CAR_MOVEMENT < 0)
        {
            CAR_MOVEMENT *= -1;
        }
    }

    //========================EVENT-RELATED METHODS================================
    public void NewCardFound(string cardName)
    {
        Debug.Log("Discovered new card: " + cardName + " Card inventory list: " + cardInventoryList);

        //Try to add to player army
        if (!GameSystemControl.playerObject.pushCardToArmy(cardName))
        {
            // The inventory grows, and takes the new id, only when the army did not take the card.
            if (cardInventoryList != null)
            {
                // Grows the array by one; ResizeStringArray leaves the new last entry null until
                // the id is written below.
                cardInventoryList = ResizeStringArray(cardInventoryList, cardInventoryList.Length + 1);
            }
            else
            {
                cardInventoryList = new string[1];
            }
            Debug.Log("Resized the array.");
            cardInventoryList[cardInventoryList.Length - 1] = cardName;
            // Unlike drag edits, the new card is written to the player object straight away.
            GameSystemControl.playerObject.cardInventoryList = flattenStringArray(cardInventoryList);
        }
        Debug.Log(GameSystemControl.playerObject.cardInventoryList);
    }

    public void CardExchangedWithinArmy(GameObject cardPicked, GameObject cardReplaced)
    {

        Debug.Log("Event: Within Army ");
        DragHandler picked = cardPicked.GetComponent<DragHandler>();
        DragHandler replaced = cardReplaced.GetComponent<DragHandler>();

        // Both indexes point into activeTeamList.
        int cardPickedIndex = picked.myOrder;
        int cardReplacedIndex = replaced.myOrder;

        // The handlers swap orders so they agree with the array before refreshUI rebuilds the
        // cards anyway.
        picked.setMyOrder(cardReplacedIndex);
        replaced.setMyOrder(cardPickedIndex);

        // For example, with army [a,b,c], picking a at 0 and dropping it on c at 2 gives [c,b,a].
        activeTeamList[cardPickedIndex] = cardReplaced.name;
        activeTeamList[cardReplacedIndex] = cardPicked.name;
        Debug.Log("New Army: " + flattenStringArray(activeTeamList));
        Debug.Log("New Inventory: " + flattenStringArray(cardInventoryList));

        // refreshUI then rebuilds army and inventory, and updateArmyStats recomputes the totals.
        gameController.changeInDeck();
        refreshUI(true, true);
        updateArmyStats();

        // The first exchange during the tutorial clears the flag and advances to the next
        // instruction.
        if(activeFTUE){

            activeFTUE = false;

            showPostDragFtue();
        }



    }
    public void CardExchanged(GameObject cardPicked, GameObject cardReplaced, bool partOfArmy)
    {
        Debug.Log("CardExchanged=> Army: " + flattenStringArray(activeTeamList));
        Debug.Log("CardExchanged=> Inventory: " + flattenStringArray(cardInventoryList));
        DragHandler picked = cardPicked.GetComponent<DragHandler>(), replaced;
        // Indexes activeTeamList or cardInventoryList depending on where the card came from.
        int cardPickedIndex = picked.myOrder;

        if (cardReplaced == null)
        {
            Debug.Log("Event: CardintoEmptySlot ");
            // An army card dropped on an empty army slot moves to the end of the army. It is
            // appended and its old position removed: [a,b,c] with a at 0 becomes [a,b,c,a], then
            // [b,c,a].
            if (partOfArmy)
            {
                activeTeamList = ResizeStringArray(activeTeamList, activeTeamList.Length + 1);
                activeTeamList[activeTeamList.Length - 1] = cardPicked.name;
                activeTeamList = RemoveFromArray(activeTeamList, cardPickedIndex);
                Debug.Log("Event: empty exchange within army ");
            }
            else
            {
                // An inventory card dropped on an empty army slot is appended to the army and
                // removed from the inventory at its index.
                activeTeamList = ResizeStringArray(activeTeamList, activeTeamList.Length + 1);
                activeTeamList[activeTeamList.Length - 1] = cardPicked.name;
                cardInventoryList = RemoveFromArray(cardInventoryList, cardPickedIndex);

            }
        }
        else
        {
            Debug.Log("Event: Card from inventory to army ");
            // An inventory card dropped on an army card swaps them. The picked index is an
            // inventory position, and the replaced index is an army position.
            replaced = cardReplaced.GetComponent<DragHandler>();
            int cardReplacedIndex = replaced.myOrder;
            Debug.Log("CardReplacedIndex:" + cardReplacedIndex);
            Debug.Log("cardPickedIndex:" + cardPickedIndex);
            picked.setMyOrder(cardReplacedIndex);
            replaced.setMyOrder(cardPickedIndex);
            // The army slot takes the picked id, and the inventory position takes the replaced id.
            activeTeamList[cardReplacedIndex] = cardPicked.name;
            cardInventoryList[cardPickedIndex] = cardReplaced.name;
        }
        Debug.Log("CardExchanged => New Army: " + flattenStringArray(activeTeamList));
        Debug.Log("CardExchanged => New Inventory: " + flattenStringArray(cardInventoryList));

        gameController.changeInDeck();

        refreshUI(true, true);
        updateArmyStats();

        if(activeFTUE){

            activeFTUE = false;

            showPostDragFtue();
        }

    }


    public void CardOutOfArmy(GameObject movedCard)
    {
        // Only runs when more than one card is in the army, so dragging out cannot empty it. The
        // refresh below runs in both cases, so a rejected card is redrawn in its slot.
        if (activeTeamList.Length > 1)
        {
            Debug.Log("Event: CardOutOfArmy ");

            int movedCardIndex = movedCard.GetComponent<DragHandler>().myOrder;
            // The card leaves its army position and is appended to the end of the inventory.
            activeTeamList = RemoveFromArray(activeTeamList, movedCardIndex);
            Debug.Log("old length : " + cardInventoryList.Length);
            if (cardInventoryList != null)
            {
                cardInventoryList = ResizeStringArray(cardInventoryList, cardInventoryList.Length + 1);
            }
            else
            {
                cardInventoryList = new string[1];
            }
            cardInventoryList[cardInventoryList.Length - 1] = movedCard.name; ;
            Debug.Log("New length : " + cardInventoryList.Length);
            Debug.Log("New Army: " + flattenStringArray(activeTeamList));
            Debug.Log("New Inventory: " + flattenStringArray(cardInventoryList));
            gameController.changeInDeck();
        }

        refreshUI(true, true);
        updateArmyStats();
    }

    public void switchEditingArmy(int team)
    {
        // Locked tabs only show the unlock message; the current tab and lists stay as they are.
        if (team == 2 && GameSystemControl.playerObject.getLevel() < UNLOCK_LEVEL_ARMY_2)
        {
            unLockMessage(UNLOCK_LEVEL_ARMY_2);
        }
        else if (team == 3 && GameSystemControl.playerObject.getLevel() < UNLOCK_LEVEL_ARMY_3)
        {
            unLockMessage(UNLOCK_LEVEL_ARMY_3);
        }
        else
        {
            // Selecting the tab already open does nothing.
            if (activeArmyTabNum != team)
            {
                for (int i = 0; i < allTabs.Length; i++)
                {
                    // Every tab is reset to the inactive texture before the chosen one is
                    // highlighted.
                    allTabs[i].GetComponent<RawImage>().texture = inactiveTabTexture;
                }

                GameObject.Find("ArmyCards/Tab/Tab" + team).GetComponent<RawImage>().texture = activeTabTexture;
                // saveArmy writes by activeArmyTabNum, so it must run before the tab number
                // changes. Otherwise the old tab's edits would be stored under the new tab.
                saveArmy();
                activeTeamList = GameSystemControl.playerObject.getArmy(team).Split(new char[] {'|'}, System.StringSplitOptions.RemoveEmptyEntries);
                activeArmyTabNum = team;
                // Only the army is redrawn; the inventory is shared by all tabs and has not
                // changed.
                refreshUI(true, false);
                gameController.editSlot(activeArmyTabNum, GameSystemControl.playerObject.getXp(), GameSystemControl.playerObject.getLevel());
                updateArmyStats();
            }
        }
    }


    private void saveArmy()
    {
        // Any number other than 2 or 3 writes to army1.
        switch (activeArmyTabNum)
        {
            case 1: GameSystemControl.playerObject.army1 = flattenStringArray(activeTeamList); break;
            case 2: GameSystemControl.playerObject.army2 = flattenStringArray(activeTeamList); break;
            case 3: GameSystemControl.playerObject.army3 = flattenStringArray(activeTeamList); break;
            default: GameSystemControl.playerObject.army1 = flattenStringArray(activeTeamList); break;
        }
    }

    //=========================================================================
    //=========================UI Functions && dependent functions=============
    private void instantiateArmyUI()
    {
        Debug.Log("instantiateArmyUI CALLED");
        // Slots are found by name from Slot1 upward, one per card in activeTeamCards order.
        int slotCounter = 1;
        Transform slotTransform;



        GameObject activeArmy = transform.Find("ArmyCards").gameObject;
        Debug.Log("ARMY CARD: ******* " + activeArmy);
        foreach (Card eachCard in activeTeamCards)
        {

            Debug.Log("Looking for ----------------- slot" + slotCounter);
            slotTransform = activeArmy.transform.Find("Slot" + slotCounter); //Find slot child using Slot transform in army

            Debug.Log("Originally child count: " + slotTransform.childCount);
            Debug.Log("We are under parent : " + slotTransform);

            foreach (Transform child in slotTransform)
            {
                Debug.Log("Current Child : " + child.gameObject);
                if (child.tag.Equals("Card"))
                {
                    // Destroy is deferred to the end of the frame, so the child-count logs still
                    // include the old card.
                    Destroy(child.gameObject);
                    Debug.Log("Inside- Child : " + child.gameObject);
                }
            }
            Debug.Log("Final Child Count:" + slotTransform.childCount);
            GameObject newCard = createCardFromPrefab(eachCard);
            newCard.transform.SetParent(slotTransform, false);
            Debug.Log("AFTER ADDITION Child Count:" + slotTransform.childCount);
            slotCounter++;

        }
        // Army slots left after the last card, up to Slot4, lose their second child; the first
        // child is kept.
        for (; slotCounter <= 4; slotCounter++)
        {
            slotTransform = activeArmy.transform.Find("Slot" + slotCounter);
            Debug.Log("Removing something! has count of child as :" + slotTransform.childCount);
            if (slotTransform.childCount > 1)
            {
                Destroy(slotTransform.GetChild(1).gameObject);
            }
        }

    }

    private void instantiateInventoryUI()
    {
        Debug.Log("instantiateInventoryUI CALLED");
        // All existing packs are destroyed and rebuilt from inventoryCards.
        foreach (Transform child in cardsCorousel.transform)
        {
            Destroy(child.gameObject);
        }

        GameObject carouselParent = Instantiate(carouselPackPrefab, carouselPackPrefab.transform.position, Quaternion.identity) as GameObject;
        carouselParent.transform.SetParent(cardsCorousel.transform, false);
        Transform slotTransform;

        GameObject currentCarouselPack = carouselParent;
        int packCounter = 1;
        int setOfCarousel = 1;
        // Made positive so that extra packs are placed to the right of the first.
        CAR_MOVEMENT = Mathf.Abs(CAR_MOVEMENT);
        foreach (Card cardInfo in inventoryCards)
        {
            // Each pack holds six slots, CardSlot1 to CardSlot6.
            slotTransform = currentCarouselPack.transform.Find("CardSlot" + packCounter + "/SlotCard");

            GameObject newCard = createCardFromPrefab(cardInfo);
            newCard.transform.SetParent(slotTransform, false);

            packCounter++;
            // A new pack is made only when cards remain. With 13 cards, packs start after the 6th
            // and 12th cards, giving 3 sets. With exactly 6 cards, 6 > 6 fails, so no empty pack
            // is made.
            if (packCounter > 6 && inventoryCards.Count > setOfCarousel * 6)
            {
                setOfCarousel++;
                GameObject mySet = Instantiate(carouselPackPrefab, carouselPackPrefab.transform.position, Quaternion.identity) as GameObject;
                mySet.transform.SetParent(cardsCorousel.transform, false);
                // Pack n sits at (n - 1) * 1100 from the first, matching the snap positions in
                // Update.
                mySet.transform.localPosition = new Vector2(mySet.transform.localPosition.x + (setOfCarousel - 1) * CAR_MOVEMENT, mySet.transform.localPosition.y);
                currentCarouselPack = mySet;
                packCounter = 1;
            }
        }

        carouselObject.countCarouselSets = setOfCarousel;

        // If the inventory shrank below the visible pack, the view is clamped to the last pack.
        // For example, being on pack 3 with 2 sets left moves the carousel to 100 - 1100 = -1000.
        if (carouselObject.currentActive > carouselObject.countCarouselSets)
        {
            carouselObject.currentActive = carouselObject.countCarouselSets;
            cardsCorousel.transform.localPosition = new Vector2(100 - (carouselObject.currentActive - 1) * Mathf.Abs(CAR_MOVEMENT), 0);
        }

        nextPrevButtonDisplay();
    }




    /// <summary>
    /// Static so card drag handlers can open it. It relies on detailLayer having been cached in
    /// Awake.
    /// </summary>
    public static void showDetailLayer(DragHandler draghandler)
    {

        Debug.Log("Enlarging the card.");
        detailLayer.SetActive(true);
        DETAIL_LAYER_VISIBLE = true;
        // The shown card is a copy; the original stays in its slot.
        clonedCard = Instantiate(draghandler.gameObject);
        // This lookup runs after SetActive(true), because GameObject.Find does not see objects
        // under an inactive layer.
        clonedCard.transform.SetParent(GameObject.Find("DeckInventory/CardDetailLayer/ExpandSlot").transform, false);
    }

    public void closeDetailLayer()
    {
        DETAIL_LAYER_VISIBLE = false;
        Destroy(clonedCard);
        detailLayer.SetActive(false);
    }
    private GameObject createCardFromPrefab(Card cardInfo)
    {
        GameObject newCardObject = Instantiate(cardPrefab, cardPrefab.transform.position, Quaternion.identity) as GameObject;
        // The texture comes from Resources as "soldiers/ei_big_" plus imageSrc.
        var tex = (Texture)Resources.Load("soldiers/ei_big_" + cardInfo.imageSrc);

        newCardObject.transform.Find("CharacterTexture").GetComponent<RawImage>().texture = tex;
        newCardObject.transform.Find("Values/HpValue").GetComponent<Text>().text = cardInfo.hp.ToString();
        newCardObject.transform.Find("Values/AttackValue").GetComponent<Text>().text = cardInfo.attack.ToString();
        newCardObject.transform.Find("Mana/Value").GetComponent<Text>().text = cardInfo.mana.ToString();
        newCardObject.transform.Find("Name").GetComponent<Text>().text = cardInfo.name;
        Transform starsTransf = newCardObject.transform.Find("Stars");

        // Stars are spaced 50 units apart from right to left. For 3 stars the offsets are 100, 50
        // and 0; for 0 stars none are made.
        for (int i = cardInfo.stars; i > 0; i--)
        {
            GameObject star = Instantiate(starPrefab, starPrefab.transform.position, Quaternion.identity) as GameObject;
            star.transform.SetParent(starsTransf, false);
            star.transform.localPosition = new Vector2(star.transform.localPosition.x + (i - 1) * 50, star.transform.localPosition.y);

        }
        // The object name is the card id, which the exchange handlers read back.
        newCardObject.name = cardInfo.id;
        newCardObject.GetComponent<DragHandler>().setMyOrder(cardInfo.orderInArray);

        return newCardObject;
    }

    /// <summary>
    /// Rebuilds both Card lists from the id arrays. Stats come from each card's first tier.
    /// </summary>
    private void assembleDecks()
    {
        if (activeTeamCards.Count > 0)
        {
            activeTeamCards.Clear();
        }
        if (inventoryCards.Count > 0)
        {
            inventoryCards.Clear();
        }

        GameSystemControl.Card gameControlCard;
        int orderCounter = 0;
        if (activeTeamList.Length > 0)
        {
            foreach (string cardIDInfo in activeTeamList)
            {

                // Ids missing from allCards are skipped, and orderCounter advances only for ids
                // that are found.
                if (GameSystemControl.allCards.TryGetValue(cardIDInfo, out gameControlCard))
                {
                    activeTeamCards.Add(new Card
                    {
                        id = cardIDInfo,
                        orderInArray = orderCounter++,
                        faction = gameControlCard.faction,
                        name = gameControlCard.friendlyName,
                        stars = gameControlCard.stars,
                        mana = gameControlCard.mana,
                        imageSrc = gameControlCard.imageSrc,
                        attack = gameControlCard.tiers[0].atk,
                        hp = gameControlCard.tiers[0].hp
                    });

                }

            }
        }

        // Inventory order restarts at 0, so army and inventory indexes are independent.
        orderCounter = 0;
        if (cardInventoryList.Length > 0)
        {
            foreach (string cardIDInfo in cardInventoryList)
            {

                if (GameSystemControl.allCards.TryGetValue(cardIDInfo, out gameControlCard))
                {
                    inventoryCards.Add(new Card
                    {
                        id = cardIDInfo,
                        orderInArray = orderCounter++,
                        faction = gameControlCard.faction,
                        name = gameControlCard.friendlyName,
                        stars = gameControlCard.stars,
                        mana = gameControlCard.mana,
                        imageSrc = gameControlCard.imageSrc,
                        attack = gameControlCard.tiers[0].atk,
                        hp = gameControlCard.tiers[0].hp
                    });
                }

            }
        }
        Debug.Log("Assembled Decks, cards in inventory : " + inventoryCards.Count + " in team : " + activeTeamCards.Count);
    }

    /// <summary>
    /// Decks are always reassembled first, so the drawn cards match the current id arrays.
    /// </summary>
    private void refreshUI(bool refreshArmyUI, bool refreshInventoryUI)
    {

        assembleDecks();
        if (refreshArmyUI) { instantiateArmyUI(); }
        if (refreshInventoryUI) { instantiateInventoryUI(); }
    }

    private void updateArmyStats()
    {
        // Sums only activeTeamCards, so refreshUI must have run since the last array change.
        int attack = 0, hp = 0, mana = 0;
        foreach (Card eachCard in activeTeamCards)
        {
            attack += eachCard.attack;
            hp += eachCard.hp;
            mana += eachCard.mana;
        }
        totalHpCount.text = string.Empty + hp;
        totalAttackCount.text = string.Empty + attack;
        // Mana is shown against the player's limit, as in "7/10".
        totalMannaCount.text = string.Empty + mana + "/" + GameSystemControl.playerObject.getManaLimit();

    }

    private void nextPrevButtonDisplay()
    {
        // Both buttons are shown first and then hidden at the ends. With a single pack both are
        // hidden.
        nextButton.SetActive(true);
        prevButton.SetActive(true);
        if (carouselObject.currentActive == carouselObject.countCarouselSets)
        {
            nextButton.SetActive(false);
        }
        if (carouselObject.currentActive == 1)
        {
            prevButton.SetActive(false);
        }

    }


    //=========================================================================
    //=================Array Manipulation Functions========================
    private string flattenStringArray(string[] array)
    {
        string temp = string.Empty;
        int arrayLength = 0;
        foreach (string id in array)
        {
            temp += id;
            arrayLength++;
            if (temp != string.Empty && arrayLength < array.Length && !array[arrayLength].Equals(string.Empty))
            {
                temp += "|";
            }
        }
        return temp;
    }

    /// <summary>
    /// When growing, copies every id and leaves the new positions null for the caller to fill. When
    /// shrinking, keeps only the first length ids.
    /// </summary>
    private string[] ResizeStringArray(string[] array, int length)
    {
        Debug.Log("Before Resizing from array :" + flattenStringArray(array));
        Debug.Log("New length is : " + length);
        string[] tempString = new string[length];

        if (length > array.Length)
        {
            for (int i = 0; i < array.Length; i++)
            {
                tempString[i] = array[i];
            }
        }
        else if (length < array.Length)
        {
            for (int i = 0; i < length; i++)
            {
                tempString[i] = array[i];
            }
        }
        Debug.Log("modified length is : " + tempString.Length);
        return tempString;
    }
    /// <summary>
    /// Returns a new array without the entry at index, so [a,b,c] with index 1 gives [a,c]. Arrays
    /// of length 0 or 1 give an empty array.
    /// </summary>
    private string[] RemoveFromArray(string[] array, int index)
    {
        Debug.Log("Before removing from array :" + flattenStringArray(array));
        Debug.Log("Index is : " + index);
        if (array.Length > 1)
        {
            string[] modifiedArray = new string[array.Length - 1];
            int count = 0;
            for (int i = 0; i < array.Length; i++)
            {
                Debug.Log(i);
                if (index != i)
                {
                    modifiedArray[count++] = array[i];
                }
            }
            Debug.Log("After removing from array :" + flattenStringArray(modifiedArray));

            return modifiedArray;
        }

        return new string[0];
    }





}
