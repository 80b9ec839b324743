/*
 * Runs one quest area scene by turning the area's ordered event list into a queue of timed
 * callbacks and playing them one at a time. The callbacks walk the camera, show reward panels,
 * drop cards, start narrations and battles, and finish the quest. A quest button tap
 * (onClickQuest) charges stamina and calls progressInQuest, which consumes events up to the next
 * "tap" event and enqueues QuestEvent entries; runQueue then invokes them in order, waiting each
 * entry's delay. Steps that wait on the player (battle, narration, card pickup, level-up) set
 * pausePendingCall, which stops runQueue, and Update or a UI callback later resumes it through
 * revivePendingCalls. Unless the area is a revisit, progress is written back to the player object
 * so a later load resumes mid-quest.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class QuestSceneController : MonoBehaviour , CardTappedNCollected {
	public GameController gameController;
	public DeckController deckController;
	public ModalController modal;
    public OverlayController overlay;
	public AudioClip questClick;
	public AudioClip battleMusic;
	public AudioClip battleAnnouncement;
	public AudioClip questResourceDiscovery;
	public AudioClip defeatBattleSound;
	public AudioClip cardDropSound;
	public AudioClip combatAttack;
	public AudioClip questMusic;
	public AudioSource questSoundSource;
	/// <summary>
	/// Index of the next unconsumed entry in activeArea.events; progressInQuest moves it past every
	/// event it enqueues before any queued call has played.
	/// </summary>
	int questProgression;
	/// <summary>
	/// Number of accepted quest button taps; the ticket percentage is this value divided by
	/// activeArea.numOfTaps.
	/// </summary>
	int questTap;
	GameSystemControl.Area activeArea;
	GameSystemControl.Event activeEvent = null;
	GameSystemControl.Event nextEvent;
	/// <summary>
	/// Created by battleFound; Update polls it each frame for retreat, defeat or completion.
	/// </summary>
	NewBattleController activeBattlecontroller = null;
	/// <summary>
	/// When true, runQueue stops before dequeuing another call; only revivePendingCalls clears it.
	/// </summary>
	bool pausePendingCall = false;
	public NewBattleController battleLayerPrefab;
	public DialogueSystem narrationSystem;
	public GameObject starPrefab;
	delegate void EventDelegate(string outcome);
	/// <summary>
	/// Calls waiting to run, in order; filled by progressInQuest, pushEndEvent and the battle
	/// handling in Update.
	/// </summary>
	Queue<QuestEvent> pendingCalls = new Queue<QuestEvent> ();
	/// <summary>
	/// Incremented per battle started and decremented on defeat or retreat, so a retried battle
	/// gets the same number; reset when moving to a next quest in the same city.
	/// </summary>
	int relativeBattleNum = 0;
	/// <summary>
	/// Seconds runQueue waits after battleFound's call before it checks the pause flag.
	/// </summary>
	int BATTLE_LENGTH = 2;
	bool watchSkipEvent = true;
	RectTransform ticketProgress;
	Text ticketProgressPercentage;
	int safetyQuestProgressionCounter = 0;
	public IntructionController instructControl;
	ProgressController questProgressHandler;
	QuestTicketController questTicketController;
	string activeAreaCode;
	int cardFound;
	public GameObject questionFramePrefab;
	List<string> allCardsFound;
	GameObject question1;
	GameObject question2;
	/// <summary>
	/// True when the opened area is not the player's current quest; rewards are then halved,
	/// progress starts from zero and is not saved to the player.
	/// </summary>
	bool reVisit = false;
	/// <summary>
	/// Set by cardDiscovery so CardTappedNCollected acts only once per dropped card.
	/// </summary>
	bool acceptCardCollection = false;
	/// <summary>
	/// Update mirrors this flag into the visibility of the quest, back and deck buttons on every
	/// frame.
	/// </summary>
	bool blockQuestClick = false;

	GameObject discoverXpStamina;
	GameObject cardDiscoveryLayer;
	GameObject deckButton;
	GameObject discoverMana;
	GameObject levelUpLayer;
	GameObject battleButtonForDefeat;
	GameObject completionQuestLayer;
	GameObject discoverXp;
	GameObject nonFunctionalUI;
	GameObject userProfile;
	GameObject enemyAttackLayer;
	GameObject questButtonComp;
	GameObject backButton;

	/// <summary>
	/// Pending rewards set by showOutcome and manaDiscovery, applied and zeroed by
	/// updateProfileProgressValues; static, so shared by all instances.
	/// </summary>
	static class Discovery {
		public static int xp;
		public static int stamina;
		public static int mana;
		public static int gold;
	}

	/// <summary>
	/// Holds the value of questProgression just after a battle event was consumed, so
	/// revertQuestProgression can step back onto that battle.
	/// </summary>
	public static class BattleExtraInfo {
		public static int progressCountBackup = 0;
	}



    /// <summary>
    /// One queued step: the handler to invoke, the string passed to it, and the seconds runQueue
    /// waits after invoking it.
    /// </summary>
    private class QuestEvent {
            EventDelegate _eventDelegate;
            int _delay;
            string _param;
        public QuestEvent () {
            }
            public EventDelegate eventDelegate {
                get {
                    return _eventDelegate;
                }
                set {
                    _eventDelegate = value;
                }
            }
            public int delay {
                get {
                    return _delay;
                }
                set {
                    _delay = value;
                }
            }
            public string param {
                get {
                    return _param;
                }
                set {
                    _param = value;
                }
            }
    }

    /// <summary>
    /// Registers the scene name and sets up the ticket progress bar before Start runs
    /// initQuestScene.
    /// </summary>
    void Awake(){
        GameSystemControl.scene = "QuestScene";
        questProgressHandler = GameObject.Find("CurrentQuestProgression").GetComponent<ProgressController>();
        questTicketController = GameObject.Find("CurrentQuestProgression").GetComponent<QuestTicketController>();
        questProgressHandler.setBounds(0, 600, 60);
    }

    void OnDestroy(){
        GameSystemControl.scene = string.Empty;
    }

	/// <summary>
	/// Every layer is looked up before it is deactivated, because GameObject.Find does not return
	/// inactive objects.
	/// </summary>
	void Start () {
		discoverXpStamina = GameObject.Find("DiscoverXpStamina");
		discoverXp = GameObject.Find("DiscoverXp");
		discoverMana = GameObject.Find("DiscoverMana");
		nonFunctionalUI = GameObject.Find("NonFunctionUI");
		userProfile = GameObject.Find("UserProfile");
		enemyAttackLayer = GameObject.Find("EnemyAttack");
		cardDiscoveryLayer = GameObject.Find("CardDropping");
		deckButton = GameObject.Find("DeckButton");
		backButton = GameObject.Find("NonFunctionUI/BackButton");
		completionQuestLayer = GameObject.Find("CompletionQuestLayer");
		levelUpLayer = GameObject.Find("LevelUp");

		discoverXpStamina.SetActive(false);
		discoverMana.SetActive(false);
		discoverXp.SetActive(false);
		narrationSystem.hide();
		enemyAttackLayer.SetActive(false);


		allCardsFound = new List<string>();
		question1 = nonFunctionalUI.transform.Find("CardsDiscovered/questionMark1").gameObject;
		question2 = nonFunctionalUI.transform.Find("CardsDiscovered/questionMark2").gameObject;
		cameraTransform = Camera.main.transform;
		SingletonObject.loadingMusicMute();

        questButtonComp = GameObject.Find("QuestButton");
        deckButton.SetActive(false);
        completionQuestLayer.SetActive(false);
		levelUpLayer.SetActive(false);
        cardDroppingController = cardDiscoveryLayer.GetComponent<CardDroppingController>();
		GameSystemControl.updateProfileProgress();

        battleButtonForDefeat = GameObject.Find("BattleButtonAfterDefeat");
        battleButtonForDefeat.SetActive(false);
		
		Debug.Log("The quest that should be run on the screen is : " + GameSystemControl.selectedQuest);
		initQuestScene(GameSystemControl.selectedQuest);
	}


	
	private void resetValues(){
		cardFound = 0;
	}
	
	/// <summary>
	/// An unknown quest code leaves the scene untouched. Otherwise loads the area, restores saved
	/// counters (or zero on a revisit), sizes the camera walk, and either waits for a tap or
	/// immediately runs leading non-tap events.
	/// </summary>
	private void initQuestScene(string questCode){
		if(GameSystemControl.allAreas.TryGetValue(questCode, out activeArea)) {
			resetValues();
			activeAreaCode = questCode;

			if(!GameSystemControl.playerObject.currentQuest.Equals("c1area1") && !deckButton.activeInHierarchy){
				deckButton.GetComponent<Animator>().enabled = true;
				deckButton.SetActive(true);
			}
			reVisit = false;
			// A quest other than the player's current one counts as a revisit.
			if(!GameSystemControl.playerObject.currentQuest.Equals(questCode)){
				Debug.Log("It's a revisit to this quest.");
				reVisit = true;
			}
			if(!reVisit){
				questTap = GameSystemControl.playerObject.currentQuestCompletions;
				questProgression = GameSystemControl.playerObject.currentQuestEventsComplete;
			}
			else{
				questTap = 0;
				questProgression = 0;
			}

			if(questTap == 0 && !reVisit){
				gameController.Progression("start", "World01", GameSystemControl.getCityNameByCode(GameSystemControl.playerObject.activeCity), activeArea.friendlyName);
			}

			
			Debug.Log("The active area's name " + activeArea.friendlyName + " Count of Events :"+ activeArea.events.Count);
			Debug.Log("Check on values@start of quest : ===> questProgression = " + questProgression + " QuestTap " + questTap);
			// The camera covers about 20 units over the whole area; with numOfTaps 10 each walk
			// moves speed 2 units per second for about one second.
			eachWalkLength = 20f / activeArea.numOfTaps;
			speed = eachWalkLength;

			GameObject.Find("CurrentQuestProgression/Name").GetComponent<Text>().text = activeArea.friendlyName; // Set the ticket's city name;
			
			// If the next event is not a tap, it and the following non-tap events play at once
			// without waiting for the button.
			if(questProgression < activeArea.events.Count)
			{
				activeEvent = activeArea.events[questProgression];
				if (activeEvent.type.Equals ("tap")) {

				} else {
					progressInQuest();
					if(!liveCall){
						StartCoroutine(runQueue());
					}
				}
			}
			else{
				// All events are already consumed, so the quest completes directly; on a revisit
				// nothing is triggered here.
				Debug.Log("Quest Progression has just exceeded the index in start of quest scene. IMPORTANT");
				if(!reVisit)
					questComplete("questEnd");
			}

			Debug.Log("Quest Button ftue value is " + GameSystemControl.checkFTUEProceedings());
			// First-time tutorial step 3 points the player at the quest button and advances the
			// tutorial counter.
			if(GameSystemControl.checkFTUEProceedings() == 3){
				instructControl.hide();
				instructControl.playInstruction("QuestButton", new Vector3(-166.0f, 171.0f ,0.0f), false, new Vector2(-358,-245), new Vector2(850, 250), "Each step in an adventure means losing Energy and winning XP, Coins and New Cards. " );
				instructControl.addListenerFromQuestScene(this, "FirstTap");
				instructControl.setChevronPos(true, new Vector2(786, -125));
				GameSystemControl.incrementProcedding();
				gameController.pushEvent("FTUE-quest1TicketClicked");
				gameController.pushEvent("FTUE-firstCity");
			}
			updateTicketProgress();
			questionFrameManage(true);
		}
	}

	bool startWalking = false;
	float eachWalkLength;
	float stateWalkTime = 0.0f;
	float speed;
	CardDroppingController cardDroppingController; 
	Transform cameraTransform;
	/// <summary>
	/// Per frame: advances the camera walk, syncs the button state, and watches battle and
	/// narration state to resume the paused queue.
	/// </summary>
	void Update(){
		if(startWalking){
			stateWalkTime += Time.deltaTime;

			cameraTransform.position = new Vector3(cameraTransform.position.x, cameraTransform.position.y, cameraTransform.position.z + Time.deltaTime*speed);
			
			// A walk ends after just over one second of accumulated frame time; the ticket is
			// refreshed then.
			if(stateWalkTime > 1.0f){
				stateWalkTime = 0.0f;
				startWalking = false;
				updateTicketProgress();
			}
		}

		if(!blockQuestClick && !questButtonComp.activeInHierarchy){
			showQuestButton();
		}
		else if(blockQuestClick && questButtonComp.activeInHierarchy)
		{
			hideQuestButton();
		}

		// A retreat drops all remaining queued calls and replaces them with a single
		// resumeGame("retreat").
		if(activeBattlecontroller != null && activeBattlecontroller.battleRetreated){
			pendingCalls.Clear();
			pendingCalls.Enqueue(new QuestEvent(){eventDelegate = resumeGame, delay = 0, param = "retreat"});
			revivePendingCalls();
		}
		
		// Resumes only after the battle reports done and no narration is active; a defeat discards
		// the remaining calls.
		if(pausePendingCall && !narrationSystem.activeNarration && activeBattlecontroller != null && activeBattlecontroller.isDone()){
			if(activeBattlecontroller.isDefeat()){
				pendingCalls.Clear();
				pendingCalls.Enqueue(new QuestEvent(){eventDelegate = resumeGame, delay = 0, param = "defeat"});
				revivePendingCalls();
			}
			else{
				// On a win, resumeGame("") is placed ahead of the calls already waiting, so music
				// and UI are restored before the rest of the events play.
				Queue<QuestEvent> savedCalls = new Queue<QuestEvent>();
				if(pendingCalls.Count > 0){
					foreach(QuestEvent call in pendingCalls){
						savedCalls.Enqueue(call);
					}
					pendingCalls.Clear();
				}
				pendingCalls.Enqueue(new QuestEvent(){eventDelegate = resumeGame, delay = 0, param = ""});

				if(savedCalls.Count > 0){
					foreach (QuestEvent call in savedCalls){
						pendingCalls.Enqueue(call);
					}
					savedCalls.Clear();
				}
				revivePendingCalls();
			}
		}

		// Narration end: hide the overlay, restore the UI hidden by narrationTrigger, and resume
		// the queue.
		if(narrationSystem.activeNarration && narrationSystem.endReached){
			Debug.Log("REVIVING PENDING CALLS.");
			narrationSystem.activeNarration = false;
			overlay.hide();
			switchUI();
			revivePendingCalls();
		}
	}
	
    /// <summary>
    /// Toggles rather than sets, so every hide must be matched by one later call: prepareToBattle
    /// with resumeGame, narrationTrigger with narration end, levelUpOccured with okLevelUp.
    /// </summary>
    private void switchUI(){
        if(nonFunctionalUI.activeSelf){
            nonFunctionalUI.SetActive(false);
            userProfile.SetActive(false);
        }
        else{
            nonFunctionalUI.SetActive(true);
            userProfile.SetActive(true);
        }
    }

    private void showQuestButton(){
        questButtonComp.SetActive(true);
        backButton.SetActive(true);
        if(!GameSystemControl.playerObject.currentQuest.Equals("c1area1") && !deckButton.activeInHierarchy){
            deckButton.GetComponent<Animator>().enabled = true;
            deckButton.SetActive(true);
        }
        blockQuestClick = false;
    }

    private void hideQuestButton(){
        questButtonComp.SetActive(false);
        backButton.SetActive(false);
        deckButton.SetActive(false);
        blockQuestClick = true;
    }

	private void dummyWait(string message){

	}

	/// <summary>
	/// Pauses the queue and shows the level-up layer; okLevelUp undoes the UI change and resumes.
	/// </summary>
	private void levelUpOccured(int newLevel){
		Debug.Log("New LEVEL is " + newLevel);
		switchUI();
		overlay.show();
		levelUpLayer.transform.Find("LevelNumber").GetComponent<Text>().text = newLevel + "";
		GameSystemControl.playerObject.changeMana(GameSystemControl.playerObject.getManaLimit(), true);
		GameSystemControl.playerObject.changeStamina(GameSystemControl.playerObject.getStaminaLimit(), true);
		pausePendingCall = true;
		gameController.pushEvent("LevelUpTo-" + newLevel);
		levelUpLayer.SetActive(true);
	}

	public void okLevelUp(){
		switchUI();
		levelUpLayer.SetActive(false);
		overlay.hide();
		revivePendingCalls();
	}

	/// <summary>
	/// Runs as the first queued call after a battle. On defeat or retreat the progression is
	/// stepped back onto the battle event, the battle button is shown and the quest button hidden.
	/// </summary>
	private void resumeGame(string message){
		Debug.Log("CALLED Resume Game..... questProgression value is :"+  questProgression);
		switchUI ();
		questSoundSource.clip = questMusic;
		questSoundSource.Play();
		battleButtonForDefeat.SetActive (false);
		activeBattlecontroller.destroy();
		if(message.Equals("defeat")){
            hideQuestButton();
			revertQuestProgression();
			battleButtonForDefeat.SetActive (true);
			relativeBattleNum--;
		}
		else if(message.Equals("retreat")){
			relativeBattleNum--;
			battleButtonForDefeat.SetActive(true);
			revertQuestProgression();
            hideQuestButton();
		}
	}

	private void walkQuest(string outcome){
		Debug.Log("Walking through the quest!");
		startWalking = true;
	}

	/// <summary>
	/// Pauses the queue, then spawns the battle layer; Update resumes once the battle is done.
	/// </summary>
	private void battleFound(string outcome){
		pausePendingCall = true;
		enemyAttackLayer.SetActive(false);
		relativeBattleNum++;
		activeBattlecontroller = Instantiate(battleLayerPrefab, transform.position, transform.rotation) as NewBattleController;
		// A value containing '|' sets a normal enemy from the part after the first '|'; otherwise
		// the whole value must parse as an integer for setBoss, or int.Parse throws.
		string[] splitDecision = outcome.Split(new char[] {'|'});
		if(splitDecision.Length > 1){
			activeBattlecontroller.setEnemy(splitDecision[1]);
		}
		else{
			activeBattlecontroller.setBoss(int.Parse(outcome));
		}

		if(activeArea.cityName.Equals("Anga")){
			activeBattlecontroller.hideSkipButton = true;
		}

		questSoundSource.clip = battleMusic;
		questSoundSource.Play();
		NewBattleController.Reward battleReward = new NewBattleController.Reward(){xpReward = activeArea.xpPerBattle, goldReward = activeArea.goldBattleReward, cardReward = activeArea.cardBattleRewardOptions};
		activeBattlecontroller.activate(gameController, relativeBattleNum, activeAreaCode, questSoundSource, battleReward, starPrefab, deckController, instructControl);
	}
	
	/// <summary>
	/// eventNum is questProgression after the battle event was consumed; for a battle at index 4 it
	/// is "5", and revertQuestProgression later sets 4 back.
	/// </summary>
	private void prepareToBattle(string eventNum){
		Debug.Log("The value of quest progress for this battle was:" + eventNum);
		BattleExtraInfo.progressCountBackup = int.Parse(eventNum);
		switchUI();
		questSoundSource.PlayOneShot(battleAnnouncement, 1.0f);
		enemyAttackLayer.SetActive(true);
	}


	/**
	 * This call back function is attached to the button placed in the card dropping layer on OKAY button. The function just changes the UI
	 * and commands the Card Dropping assistant script which was running the animation of card drop/Question mark tap to put back pertinent things.
	 **/
	public void CardTappedNCollected() {
		// Resumes the queue paused by cardDiscovery; the event name reuses cardFound, so the first
		// card gives "Card1Collected" plus the area code.
		if(acceptCardCollection){
			Debug.Log("Event occured : Card Tapped and collected");

			gameController.pushEvent("Card" + cardFound + "Collected" + activeAreaCode);
			revivePendingCalls();
			if(!deckButton.activeSelf && !GameSystemControl.playerObject.currentQuest.Equals("c1area1")){
				deckButton.SetActive(true);
				deckButton.GetComponent<Animator>().enabled = false;
			}
			acceptCardCollection = false;
		}
	}

	/**
	 * This function checks if all the cards present in this quest is already found by the user or not. If he is, it just reveals the visible cards.
	 * Else, it does whatever is needed.
	 **/
	private void questionFrameManage(bool reset){
		// Resetting puts the question-frame texture back on both slots before any found cards are
		// filled in.
		if(reset){
			Texture questImage = (Texture) Resources.Load("questionFrame");
			question1.GetComponent<RawImage>().texture = questImage;
			question2.GetComponent<RawImage>().texture = questImage;
			question1.SetActive(true);
			question2.SetActive(true);
		}
		Debug.LogWarning("In Quest Frame Manager. The count of card drops is " + activeArea.numOfCardDrops);
		// progCount is the 1-based position of each event; an event at index i counts once
		// questProgression is at least i + 1.
		int progCount = 1;
		int cardDiscoveredAlready = 0;
		if(activeArea.numOfCardDrops == 1){
			question2.SetActive(false);
		}
		foreach(GameSystemControl.Event ev in activeArea.events){
			if(ev.type.Equals("auto")){
				string[] outcomeSplit = ev.outcome.Split(':');
				if(outcomeSplit[0].Equals("card")){
					string cardsCode = outcomeSplit[1];
					GameSystemControl.Card foundCard;
					// Card events already consumed (or every card event on a revisit) fill the
					// question slots in event order, first questionMark1, then questionMark2.
					if(questProgression >= progCount || reVisit){
						if(GameSystemControl.allCards.TryGetValue(cardsCode, out foundCard)){
							cardDiscoveredAlready++;
							Texture tx = (Texture) Resources.Load("soldiers/ei_small_" +foundCard.imageSrc);
							nonFunctionalUI.transform.Find("CardsDiscovered/questionMark" + cardDiscoveredAlready).GetComponent<RawImage>().texture = tx;
						}
					}
				}
			}
			progCount++;
		}
	}

	
	/// <summary>
	/// Saves the player's progress and returns to the scene at build index 2.
	/// </summary>
	public void moveBackFromQuest() {
		GameSystemControl.playerObject.savePlayerProceedings();
		PlayerPrefs.Save(); 
		Application.LoadLevel(2);
	}


    /// <summary>
    /// Restarts the "cardToDeck" animation from its first frame.
    /// </summary>
    void exitFoundCard(string outcome){
        cardDiscoveryLayer.GetComponent<Animator>().Play("cardToDeck", -1, 0);
		Debug.Log ("Found cards : " + GameSystemControl.playerObject.foundCards);
    }
	
	/// <summary>
	/// Pauses the queue and hides the UI; Update revives both when the narration reaches its end.
	/// </summary>
	void narrationTrigger(string outcome){
		Debug.Log("A narration has been triggered with outcome: " + outcome);
        overlay.show();
		pausePendingCall = true;
		narrationSystem.startNarration(outcome, gameController, activeAreaCode);
		switchUI();
	}
	
	void manaDiscovery(string outcome){
		// Revisits give half, using integer division, so 5 becomes 2.
		Discovery.mana = int.Parse(outcome);
		Discovery.mana = reVisit ?  Discovery.mana/2 : Discovery.mana ;
		discoverMana.transform.Find("ManaImage/ValueMana").GetComponent<Text>().text = "+ " + outcome;
		discoverMana.SetActive (true);
		questSoundSource.PlayOneShot(questResourceDiscovery, 1.0F);
		
	}

	/// <summary>
	/// Pauses the queue until the player confirms the card; cardFound is pre-incremented, so the
	/// first card logs "Card1Found" plus the area code.
	/// </summary>
	void cardDiscovery(string outcome){
		pausePendingCall = true;
        cardDroppingController.setDeckController(deckController, questSoundSource);
        cardDiscoveryLayer.GetComponent<CardDroppingController>().cardDiscovered(outcome, false);
		gameController.pushEvent("Card" + (cardFound += 1) + "Found" + activeAreaCode);
		questionFrameManage(false);

		acceptCardCollection = true;
    }

	void showOutcome(string outcome){
		Debug.Log("Outcome! => " + outcome);
		// The outcome is read as key:value pairs; only "stamina" pairs are used, and "nothing"
		// skips the parsing.
		string[] outcomeVals = outcome.Split (':');
		string discoveryKey = "Xp";
		// XP and gold per tap are set on every call and halved on a revisit, for example 15
		// becomes 7.
		Discovery.xp = reVisit ? activeArea.xpPerTap/2 : activeArea.xpPerTap ;
		Discovery.gold = reVisit ? activeArea.goldPerTap/2 : activeArea.goldPerTap ;
		int loopLength = outcomeVals.Length;

		if (outcome.Equals ("nothing")){
			
		}
		else {
			for (int i = 0; i < loopLength; i += 2) {
				if (outcomeVals [i].Equals ("stamina")) {
					discoveryKey += outcomeVals[i];
					Discovery.stamina = int.Parse(outcomeVals [i + 1]);
					Discovery.stamina = reVisit ? Discovery.stamina/2 : Discovery.stamina;
					Debug.Log("Discovered Stamina => " + outcomeVals [i + 1]);
				}
			}
		}
		
		// A single stamina pair makes the key "Xpstamina" and shows the XP and stamina panel;
		// otherwise the XP-only panel is shown.
		switch (discoveryKey) {
			case "Xpstamina":
				xpAndStaminaDiscovered();
				break;
			default:
				xpDiscovered();
				break;
		}
	}

	/// <summary>
	/// Applies each pending reward once and zeroes it, so a value shown by a panel is granted by
	/// the following queued call only.
	/// </summary>
	private void updateProfileProgressValues(string outcome){
		if(Discovery.xp > 0){
			// A level change is detected by comparing levels before and after; the announced level
			// is one above the old one.
			int tempLvl = GameSystemControl.playerObject.getLevel();
			GameSystemControl.playerObject.updateXpByX(Discovery.xp);
			if(tempLvl != GameSystemControl.playerObject.getLevel())
				levelUpOccured(tempLvl + 1);
			
			Discovery.xp = 0;
		}
		if(Discovery.stamina > 0){
			GameSystemControl.playerObject.changeStamina(Discovery.stamina, true);
			Discovery.stamina = 0;
		}
		if(Discovery.mana > 0){
			GameSystemControl.playerObject.changeMana(Discovery.mana, true);
			Discovery.mana = 0;
		}
		if(Discovery.gold > 0){
			GameSystemControl.playerObject.changeGold(Discovery.gold, true);
			Discovery.gold = 0;
		}
		GameSystemControl.updateProfileProgress();
	}

	private void xpAndStaminaDiscovered(){
		discoverXpStamina.transform.Find("XpImage/ValueXp").GetComponent<Text>().text = "+ " + Discovery.xp;
		discoverXpStamina.transform.Find("goldImage/ValueGold").GetComponent<Text>().text = "+ " + Discovery.gold;
		discoverXpStamina.transform.Find("StaminaImage/ValueStamina").GetComponent<Text>().text = "+ " + Discovery.stamina;
		discoverXpStamina.SetActive(true);
		questSoundSource.PlayOneShot(questResourceDiscovery, 1.0F);
	}

	private void xpDiscovered(){
		questSoundSource.PlayOneShot(questResourceDiscovery, 1.0F);
		discoverXp.transform.Find("XpImage/ValueXp").GetComponent<Text>().text = "+ " + Discovery.xp;
		discoverXp.transform.Find("goldImage/ValueGold").GetComponent<Text>().text = "+ " + Discovery.gold;
		discoverXp.SetActive(true);
	}

	/// <summary>
	/// Plays the ticket completion animation, reports completion and blocks the quest button; only
	/// a first visit advances the player's quest.
	/// </summary>
	private void questComplete(string outcome){
        GameObject.Find("CurrentQuestProgression").GetComponent<Animator>().enabled = true;
        completionQuestLayer.SetActive(true);
        questTicketController.run(QuestTicketController.COMPLETED_ANIM, "Fake Quest name");

        gameController.Progression("complete", "World01", GameSystemControl.getCityNameByCode(GameSystemControl.playerObject.activeCity), activeArea.friendlyName);
		hideQuestButton();
		if(!reVisit)
			GameSystemControl.playerMoveNextQuest();
	}

	public void moveToNextQuest(){
		Debug.Log("Inside moveTo next Quest : activeAreaCode: " + activeAreaCode + " Revisit is " + reVisit);
		string nextAreaCode = GameSystemControl.getNextAreaCode(activeAreaCode);
		Debug.Log("Just after next area code : Next area code:" + nextAreaCode + " vs ActiveAreaCode: " + activeAreaCode);
		// On a first visit the target is the player's current quest rather than the area after the
		// active one.
		if(!reVisit){
			nextAreaCode = GameSystemControl.playerObject.currentQuest;
		}

		if(checkSameCity(nextAreaCode, activeAreaCode)){
			GameSystemControl.Area tempArea;
			if(GameSystemControl.allAreas.TryGetValue(nextAreaCode, out tempArea)){
				questTicketController.run(QuestTicketController.ARRIVAL_ANIM, tempArea.friendlyName);
				StartCoroutine(launchNewQuest(nextAreaCode));
				relativeBattleNum = 0;
			}
			else{
				Debug.LogError("Super Error, next area's info not available.");
			}
		}
		else{
			Application.LoadLevel(2);
		}
	}

	private bool checkSameCity(string nextAreaCode, string activeAreaCode){
		Debug.Log("CHECK Same CIty : Next area code:" + nextAreaCode + " vs ActiveAreaCode: " + activeAreaCode);
		// Two codes are in the same city when their second characters match, for example "c1area1"
		// and "c1area2"; codes shorter than two characters throw.
		if(nextAreaCode[1] == activeAreaCode[1]){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reloads this scene in place: waits, re-initialises with the new code, hides the completion
	/// layer, moves the camera back to z 11, then unblocks the button.
	/// </summary>
	private IEnumerator launchNewQuest(string questCode){
		gameController.pushEvent("NextStage" + activeAreaCode +"Clicked");
		yield return new WaitForSeconds(0.5f);
		initQuestScene(questCode);
		completionQuestLayer.SetActive(false);
		
		Debug.LogError("We are clearing the events of active area.: " + activeArea.friendlyName);
		cameraTransform.position = new Vector3(cameraTransform.position.x, cameraTransform.position.y, 11.0f);
		yield return new WaitForSeconds(0.5f);
		Debug.Log("=========* Making quest button visible *==========");
		blockQuestClick = false;
		gameController.pushEvent("NewQuestStarted-" + activeAreaCode);
	}

	/// <summary>
	/// Hides the reward panels; runQueue calls this after each call's delay, so a panel stays up
	/// for that delay.
	/// </summary>
	private void resetGameObjects(){
		discoverXp.SetActive(false);
		discoverXpStamina.SetActive(false);
		discoverMana.SetActive(false);
	}

	private void revertQuestProgression(){
		Debug.Log("** Yeahh!!!! The progress count backup is : " + BattleExtraInfo.progressCountBackup);
		// Steps back onto the battle event itself, so the next tap or retry consumes the battle
		// again.
		questProgression = BattleExtraInfo.progressCountBackup - 1;
		Debug.Log("and the quest progression is  : " + questProgression);
		if(!reVisit)
			GameSystemControl.playerObject.currentQuestEventsComplete = questProgression; // Super important line of code ** // DO NOT DELETE THIS LINE OR ELSE..  YOU WILL HAVE TO REWRITE IT!!
		
		BattleExtraInfo.progressCountBackup = 0;
	}

	/*
	 * This method is called by the manaProblem Layer TakeBackButton inside ManaNotice object.
	 * A last level of security to make the quest progression safe.
	 **/
	public void manaProblemTakeBack(){
		// Steps back to the saved battle event and restores the UI before leaving the scene.
		revertQuestProgression();
		switchUI();
        takeBack();
		
	}

	public void takeBack(){
		Debug.Log("TAKING BACK!!!!! ****");
		Application.LoadLevel(2);
	}

	/// <summary>
	/// Consumes the current event, whatever its type, then keeps going while the following event is
	/// not a tap. With events tap, card, narration, tap and questProgression 0, three events are
	/// consumed and it stops at 3.
	/// </summary>
	public void progressInQuest(){
		bool goNext = true;
		while(goNext){
			blockQuestClick = true;
			if(questProgression < activeArea.events.Count)
			{
				// The post-increment means questProgression already points past this event while
				// its calls are being built.
				activeEvent = activeArea.events[questProgression++];
				
				if (activeEvent.type.Equals ("tap")) {
					Debug.Log("~~~  Adding a walk! ~~~~~~");
					// This is a Tap event. It's just going to walk to the next step. Nothing so interesting. ... ... ... ... 
					pendingCalls.Enqueue(new QuestEvent(){eventDelegate = walkQuest, delay = 1, param = activeEvent.outcome});
					
					pendingCalls.Enqueue(new QuestEvent(){eventDelegate = showOutcome, delay = 1, param = activeEvent.outcome});
					
					pendingCalls.Enqueue(new QuestEvent(){eventDelegate = updateProfileProgressValues, delay = 0, param = activeEvent.outcome});
				}
				else if (activeEvent.type.Equals ("auto")) {

					// It can either be just a narration, a card find or a battle. 
					string[] splitOutcome = activeEvent.outcome.Split(':');
					if (splitOutcome[0].Equals("battle") || splitOutcome[0].Equals("bossbattle")) {
						
						// The battle gets a warning step, then the battle itself, which pauses the
						// queue.
						pendingCalls.Enqueue(new QuestEvent(){eventDelegate = prepareToBattle, delay = 2, param = questProgression + ""});

						pendingCalls.Enqueue(new QuestEvent(){eventDelegate = battleFound, delay = BATTLE_LENGTH, param = splitOutcome[1]});
					}
					else if(splitOutcome[0].Equals("did")){
						Debug.Log(" ~~~~~~  New Narration coming up! ~~~~~~ with messages : " + splitOutcome[1]);
						pendingCalls.Enqueue(new QuestEvent(){eventDelegate = narrationTrigger, delay = 2, param = splitOutcome[1]});
					}
					else if (splitOutcome[0].Equals("card")) {
                        // The drop animation and the card-to-deck animation play one second apart;
                        // the second runs only after CardTappedNCollected resumes the queue.
                        pendingCalls.Enqueue(new QuestEvent() { eventDelegate = cardDiscovery, delay = 1, param = splitOutcome[1] });
                        pendingCalls.Enqueue(new QuestEvent() { eventDelegate = exitFoundCard, delay = 1, param = splitOutcome[1] });
                        // The card is granted as soon as the event is consumed, before its drop
                        // animation plays. It goes to the army when pushCardToArmy succeeds; when
                        // it returns false, the card goes to the inventory instead.
                        if (!GameSystemControl.playerObject.pushCardToArmy(splitOutcome[1])) {
                            GameSystemControl.playerObject.addCardToInventory(splitOutcome[1]);
                        }
                    }
					else if (splitOutcome[0].Equals("mana")){
						pendingCalls.Enqueue(new QuestEvent(){eventDelegate = manaDiscovery, delay = 1, param = splitOutcome[1]});
						
						pendingCalls.Enqueue(new QuestEvent(){eventDelegate = updateProfileProgressValues, delay = 0, param = activeEvent.outcome});
					}
                }
				// Looks ahead only to decide whether to stop; the next event is consumed on the
				// following loop pass.
				if(questProgression < activeArea.events.Count)
				{
					Debug.Log(questProgression + " <= QuestProgression. but the active area events count : " + activeArea.events.Count);
					activeEvent = activeArea.events[questProgression];
					
					if(activeEvent.type.Equals("tap")){
						goNext = false;
					}
					else{
						goNext = true;
					}
				}
				else{
					pushEndEvent();
					goNext = false;
				}
				
				
			}
			else{
				pushEndEvent();
				goNext = false;
			}
		}
		// Progress is saved to the player only on a first visit.
		Debug.Log("============== -------------------    Quest Progression now: " + questProgression);
		if(!reVisit)
			GameSystemControl.playerObject.currentQuestEventsComplete = questProgression; // Super important line of code ** // DO NOT DELETE THIS LINE OR ELSE..  YOU WILL HAVE TO REWRITE IT!!
	}

	/// <summary>
	/// The completion step runs like any other queued call, after every call queued before it.
	/// </summary>
	public void pushEndEvent(){
		Debug.Log("=====>>>>   EVENT PUSHED END =========== ");
		pendingCalls.Enqueue(new QuestEvent(){eventDelegate = questComplete, delay = 1, param = ""});
	}

	public void retryBattle(){
		Debug.Log("Check on values : ===> questProgression = " + questProgression + " against active area count = " + activeArea.events.Count);
		// Same guards as a quest tap, but no stamina is charged and no tap is counted.
		if(!blockQuestClick && questProgression < activeArea.events.Count && GameSystemControl.playerObject.getStamina() >= activeArea.staminaConsumedPerTap){
			questSoundSource.PlayOneShot(questClick, 1.0F);
			progressInQuest();
			if(!liveCall){
				StartCoroutine(runQueue());
			}
		}
		
		else if(GameSystemControl.playerObject.getStamina() < activeArea.staminaConsumedPerTap){
            overlay.show();
			modal.show("Not enough stamina. Come back later.");
		}
	}

	public void onClickQuest(bool isFtue){

		Debug.Log("Check on values : ===> questProgression = " + questProgression + " against active area count = " + activeArea.events.Count);
		// Clicks are ignored while blocked or after all events are consumed; a modal is shown only
		// when stamina is short.
		if(!blockQuestClick && questProgression < activeArea.events.Count && GameSystemControl.playerObject.getStamina() >= activeArea.staminaConsumedPerTap){
			questTap++;
			GameSystemControl.playerObject.changeStamina(activeArea.staminaConsumedPerTap, false);
			questSoundSource.PlayOneShot(questClick, 1.0F);
			// The percentage is taken after the tap is counted; with numOfTaps 3 the first tap
			// sends "ExploreBtn33PCT" plus the area code.
			gameController.pushEvent("ExploreBtn" + getQuestProgressPCT() + "PCT" + activeAreaCode);
			if(!reVisit){
				GameSystemControl.updateProfileProgress();
				GameSystemControl.playerObject.currentQuestCompletions++;
			}

			progressInQuest();
			if(!liveCall){
				StartCoroutine(runQueue());
			}
		}
		else if(GameSystemControl.playerObject.getStamina() < activeArea.staminaConsumedPerTap){
			overlay.show();
			modal.show("Not enough stamina. Come back later.");
		}
	}

	/// <summary>
	/// Sends the tutorial event, then acts as an ordinary quest tap.
	/// </summary>
	public void ftueQuestButtonClick(){
		instructControl.hide();
		gameController.pushEvent("FTUE-exploreBtn33PCT");
		onClickQuest(true);
	}

	public void ftueDeckOpen(){
		instructControl.hide();
		deckController.ftueOpener(instructControl);
	}

	bool liveCall = false;
	QuestEvent currentCall;

	private IEnumerator runQueue(){
		Debug.Log("RUNNING QUEUE");
		// liveCall keeps a second coroutine from starting while one is running.
		liveCall = true;
		//pendingCalls is declared private var.
		while(pendingCalls.Count > 0 && !pausePendingCall){
			Debug.Log("PENDING CALL COUNT:" + pendingCalls.Count);
			currentCall = pendingCalls.Dequeue ();
			currentCall.eventDelegate(currentCall.param);
			// A call that sets the pause flag still gets its full delay before the loop exits.
			yield return new WaitForSeconds (currentCall.delay);
			resetGameObjects ();
		}
		if(pausePendingCall)
			Debug.Log("!!!!! Calls paused !!!!");
		// Always unblocks clicks on exit, then blocks them again when all events are consumed and
		// nothing is paused.
		blockQuestClick = false;
		liveCall = false;
		GameSystemControl.playerObject.savePlayerProceedings();
		if(questProgression >=activeArea.events.Count && !pausePendingCall)
			blockQuestClick = true;
	}

	/// <summary>
	/// Clears the pause and starts the queue only if no run is active.
	/// </summary>
	void revivePendingCalls(){
		pausePendingCall = false;
		if(!liveCall){
			StartCoroutine (runQueue ());
		}
	}

	void updateTicketProgress(){
		float pct;
		// A revisit always shows a full ticket; otherwise 2 taps of 5 gives 0.4, shown as "40%".
		if(reVisit){
			pct = 1;
		}
		else
			pct = (float)questTap/activeArea.numOfTaps;

		questProgressHandler.updateLength(pct);

		questProgressHandler.updateText((int)(pct * 100) + "%");
        gameController.questProgress(activeArea.friendlyName, questTap);
	}

	/*
	 * This pct is used to keep track of event pushes via game-controller to the serve-end. It is a simple integer value which is calculated once
	 * and is taken to any method where it is needed to afix with an event name.
	 * */
	int getQuestProgressPCT(){
		// Floored, so 1 tap of 3 gives 33; a revisit gives 100.
		float pct;
		if(reVisit){
			pct = 100;
		}
		else{
			pct = (float)questTap/activeArea.numOfTaps;
			pct *= 100;
		}
		return Mathf.FloorToInt(pct);
	}
}
