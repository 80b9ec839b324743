/*
 * Loads the game's static data from a JSON text asset into static lookup tables, builds the
 * player's state from PlayerPrefs, and keeps a heads-up display of stamina, mana, level and gold
 * in step with it. Awake must run first: it creates the tables, fills them through
 * populateVariable, and only then creates PlayerData, whose constructor reads allLevels to work
 * out the level. Start finds the display objects, and Update regenerates stamina and mana from
 * elapsed time, redraws the display on a gain and saves on Escape in the quest scene. Static
 * helpers walk allAreas in its enumeration order to step from one quest area to the next.
 */
using UnityEngine;
using System;
using System.Text;
using SimpleJSON;

using System.Collections.Generic;
using Facebook;
using Facebook.Unity;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Analytics;
using LitJson;


public class GameSystemControl : MonoBehaviour {

	//singleton design pattern
	private static GameSystemControl instance;
	/// <summary>
	/// Holds the first component whose Awake ran; later copies destroy themselves, so this stays on
	/// that first one.
	/// </summary>
	public static GameSystemControl Instance{
		get{
			return instance;
		}
	}

	//for analytics
	private static int analyticsReferenceCounter;
	/// <summary>
	/// Adds one to the shared counter and returns the new value, so the first call returns 1.
	/// </summary>
	public static int getAnalyticsRC(){ return analyticsReferenceCounter = analyticsReferenceCounter + 1; }

	//global vars
	public static string selectedQuest = "c1area1";
	/// <summary>
	/// Update compares this with "QuestScene" to decide whether Escape saves and leaves.
	/// </summary>
	public static string scene = string.Empty;
	/// <summary>
	/// Set by playerMoveNextQuest to "newTicket" when the next area is in the same city, or
	/// "newCity" when it is not.
	/// </summary>
	public static string comingBackShow = string.Empty;

	//dictionaries
	public static Dictionary<string, City> availableCities;
	/// <summary>
	/// Keyed by area id and filled in the order areas appear in questVariables; next-area lookups
	/// walk it in enumeration order.
	/// </summary>
	public static Dictionary<string, Area> allAreas;
	/// <summary>
	/// Keyed from 1 by row position in playerXpCurve.
	/// </summary>
	public static Dictionary<int, Level> allLevels;
	public static Dictionary<string, Card> allCards;
	public static Dictionary<string, Story> allStories;
	public static Dictionary<string, Deck> allDecks;
	/// <summary>
	/// Keyed from 1 by row position in the bosses list, not by bossId.
	/// </summary>
	public static Dictionary<int, Boss> allBosses;
	public static Dictionary<string, cardSummonStat> allSummonStats;

	//game persistent objects
	public static PlayerData playerObject;
	public static Config gameConfig;

	//  UI buttons
	private static GameObject profileProgress;
	private static GameObject nextStamina;
	private static GameObject nextMana;

	private static Text goldCountText;
	private static GameObject userProfile;
	private static Text nextStaminaMessage;
	private static Text nextManaMessage;
	private static ProgressController staminaHandler;
	private static ProgressController manaHandler;
	private static Image levelFiller;
	private static Text levelState;

	// fixed
	private int TIER_INDEX_MAX = 1;


	/// <summary>
	/// A second copy destroys its own GameObject and returns before any static is touched, so the
	/// data is loaded only once. The tables are created before populateVariable fills them, and
	/// playerObject comes last because its constructor reads allLevels.
	/// </summary>
	void Awake (){

		// Singleton check
		if ((instance != null) && (instance != this)){
			Destroy (gameObject);
			return;
		}

		// intializing variables
		instance = this;
		TextAsset dataAsset=(TextAsset)Resources.Load("Data/systemData", typeof(TextAsset));
		JSONNode gameData  = JSONNode.Parse (dataAsset.text);

		allAreas = new Dictionary<string, Area> ();
		allLevels = new Dictionary<int, Level> ();
		allDecks = new Dictionary<string, Deck> ();
		allCards = new Dictionary<string, Card> ();
		allStories = new Dictionary<string, Story> ();
		allBosses = new Dictionary<int, Boss> ();
		allSummonStats = new Dictionary<string, cardSummonStat> ();
		Input.multiTouchEnabled = false;

		availableCities = new Dictionary<string, City>();
		gameConfig = new Config ();
		populateVariable (gameData);

		// creating player object from the data in PlayerPref
		playerObject = new PlayerData ();

		// Keeps this object and its children, which Start looks up, alive across scene loads.
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so the display objects must be active when
	/// Start runs; the progress bars are looked up as children of this object.
	/// </summary>
	void Start (){

		// don't sleep
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// player profile
		userProfile = GameObject.Find ("UserProfile");
		nextStamina = GameObject.Find ("RegenerateStamina");
		nextStaminaMessage = GameObject.Find ("RegenerateStamina/Message").GetComponent<Text>();
		nextMana = GameObject.Find ("RegenerateMana");
		nextManaMessage = GameObject.Find ("RegenerateMana/Message").GetComponent<Text> ();
		goldCountText = GameObject.Find ("GoldStorage/Value").GetComponent<Text>();

		staminaHandler = transform.Find ("ProgressStamina").GetComponent<ProgressController> ();
		manaHandler = transform.Find ("ProgressMana").GetComponent<ProgressController> ();

		staminaHandler.setBounds (5, 250, 52);
		manaHandler.setBounds (5, 250, 52);

		levelState = transform.Find ("Profile/Level").GetComponent<Text> ();
		levelFiller = transform.Find ("Profile/LevelFiller").GetComponent<Image> ();

		// First draw of the display with the values loaded from PlayerPrefs.
		updateProfileProgress ();
	}

	void Update(){

		// The || stops early: if stamina gains this frame, calculateManaGain is skipped until a
		// later frame, which loses no mana because its timer keeps the unspent time.
		if (playerObject.calculateStaminaGain() || playerObject.calculateManaGain()) {
			updateProfileProgress ();
		}
		// The countdown is shown only while below the limit, and its text is rebuilt every frame.
		if (playerObject.getStamina () < playerObject.getStaminaLimit ()) {
			if (!nextStamina.activeInHierarchy) {
				nextStamina.SetActive (true);
			} 

			nextStaminaMessage.text = "in "+playerObject.nextStaminaIn()+" secs";
		} else {
			nextStamina.SetActive (false);
		}
		if (playerObject.getMana () < playerObject.getManaLimit ()) {
			if (!nextMana.activeInHierarchy) {
				nextMana.SetActive (true);
			} 

			nextManaMessage.text = "in "+playerObject.nextManaIn()+" secs";
		} else {
			nextMana.SetActive (false);
		}

		// Saves the player and flushes PlayerPrefs before loading build index 2, so progress made
		// in the quest scene is kept.
		if (Input.GetKeyDown(KeyCode.Escape) && scene.Equals("QuestScene"))
		{
			playerObject.savePlayerProceedings ();
			PlayerPrefs.Save ();
			Application.LoadLevel (2);
		}
	}

	public static void updateProfileProgress(){
		// The cast to float comes before the division so integer division does not give 0; for
		// example 30 of 65 stamina gives about 0.46.
		staminaHandler.updateLength ((float)playerObject.getStamina () / playerObject.getStaminaLimit ());
		manaHandler.updateLength ((float)playerObject.getMana() / playerObject.getManaLimit());

		staminaHandler.updateText (playerObject.getStamina () + "/" + playerObject.getStaminaLimit ());
		manaHandler.updateText (playerObject.getMana () + "/" + playerObject.getManaLimit ());

		// Uses the progress within the current level, not lifetime xp.
		levelFiller.fillAmount = (float)playerObject.getXp() / playerObject.getXpMax ();
		levelState.text =  playerObject.getLevel()+"";

		goldCountText.text = playerObject.getGold () + "";
	}

	public static void showUserProfile(){
		// Only ever shows the profile; nothing here hides it.
		if (!userProfile.activeInHierarchy) {
			userProfile.SetActive (true);
		}
	}

	//******************************************************************
	//*** DATA LOADING

	private void populateVariable(JSONNode N){
		// Reads the sections in a fixed order: playerXpCurve, config, questVariables with
		// questEvents, decks, cards, summonStats, story and bosses. Dictionary.Add throws on a
		// duplicate key, so a repeated id in any section stops loading.
		JSONNode node;

		// levels
		int levelCount = N ["playerXpCurve"].Count;
		for (int i = 0; i < levelCount; i++) {
			node = N ["playerXpCurve"] [i];
			// Row i becomes level i + 1.
			allLevels.Add (i + 1, new Level () { xpMax = node ["xpperlevel"].AsInt, totalXp = node ["totalxp"].AsInt });
		}

		// config
		node = N ["config"];
		// Only the first config row is used.
		gameConfig.costBasic = node [0] ["costbasic"].AsInt;
		gameConfig.costHero = node [0] ["costhero"].AsInt;

		// cities and their areas
		int questCount = N ["questVariables"].Count;
		// questVariables is one flat list in which a city header row is followed by its area rows;
		// a row counts as an area while it has more than 7 fields, so the next short row ends the
		// city. Each area takes the next questEvents row, matched by position alone.
		int questIndex = 0;
		int eventIndex = 0;
		int areaCount = 0;
		while (questIndex < questCount) {
			// The first row of each group is the city header, giving its friendly name and code.
			JSONNode row = N ["questVariables"] [questIndex++];
			string cityName = row ["friendlyname"];
			string cityCode = row ["id"];
			// Moves to the first row that may be an area.
			row = N ["questVariables"] [questIndex++];
			while (row.Count > 7) {
				JSONNode eventRow = N ["questEvents"] [eventIndex++];
				// Each event uses two fields, eventN and outcomesN, after 9 fixed fields; for
				// example 15 fields give (15 - 9) / 2 = 3 events.
				int eventCount = (eventRow.Count - 9) / 2;
				areaCount++;
				List<Event> events = new List<Event> ();
				for (int e = 0; e < eventCount; e++) {
					events.Add (new Event () { type = eventRow ["event" + (e + 1)], outcome = eventRow ["outcomes" + (e + 1)] });
				}

				Area area = new Area ();
				area.goldPerTap = row ["goldpertap"].AsInt;
				area.staminaConsumedPerTap = row ["staminaconsumedpertap"].AsInt;
				area.totalXp = row ["totalxp"].AsInt;
				area.xpPerBattle = row ["xpperbattle"].AsInt;
				area.xpPerTap = row ["xppertap"].AsInt;
				area.numOfBattles = row ["numberofbattles"].AsInt;
				area.numOfCardDrops = eventRow ["noofcarddrops"].AsInt;
				area.totalXpFromTaps = row ["totalxpfromtaps"].AsInt;
				area.cardBattleRewardOptions = eventRow ["cardreward"];
				area.goldBattleReward = eventRow ["goldreward"].AsInt;
				area.numOfTaps = row ["numberoftaps"].AsInt;
				// ToString on a string node yields it in quotes, so each quote becomes a space;
				// "Forest" is stored as " Forest " with a space at each end.
				area.friendlyName = row ["friendlyname"].ToString ().Replace ('"', ' ');
				area.cityName = cityName;
				area.events = events;
				allAreas.Add (row ["id"], area);

				// The row read here is either the next area or the next city's header.
				row = N ["questVariables"] [questIndex++];
			}
			// Cities are keyed by friendly name, and countQuests is the number of area rows read
			// for this city.
			availableCities.Add (cityName, new City () { cityCode = cityCode, countQuests = areaCount });
			// Steps back one so that the short row that ended the inner loop is read as the next
			// city header.
			questIndex--;
			// Resets the count so that each city counts only its own areas.
			areaCount = 0;
		}

		// decks
		int deckCount = N ["decks"].Count;
		JSONNode deckNode;
		// Card names are read from card1name, card2name and so on until the first missing key, so
		// a gap in the numbering ends the list.
		bool hasMoreCards = true;
		int cardNumber = 1;
		for (int i = 0; i < deckCount; i++) {
			deckNode = N ["decks"] [i];
			List<string> deckCards = new List<string> ();
			while (hasMoreCards) {
				if (deckNode ["card" + cardNumber + "name"] != null) {
					deckCards.Add (deckNode ["card" + cardNumber++ + "name"]);
				} else {
					hasMoreCards = false;
				}
			}
			allDecks.Add (deckNode ["deckid"], new Deck () { friendlyName = deckNode ["deckname"], deckId = deckNode ["deckid"], cards = deckCards });
			// Resets the loop state for the next deck.
			hasMoreCards = true;
			cardNumber = 1;
		}

		// cards
		int count = N ["cards"].Count;
		Debug.Log ("POPULATING CARDS. COUNT => " + N ["cards"].Count);
		JSONNode cardNode;
		for (int i = 0; i < count; i++) {
			cardNode = N ["cards"] [i];
			List<Tier> tiers = new List<Tier> ();
			// TIER_INDEX_MAX is 1, so the loop runs once and only the tier1 fields are read.
			for (int t = 0; t < TIER_INDEX_MAX; t++) {
				Tier tier = new Tier ();
				tier.hp = cardNode ["tier" + (t + 1) + "hp"].AsInt;
				tier.atk = cardNode ["tier" + (t + 1) + "atk"].AsInt;
				tier.maxLevel = cardNode ["tier" + (t + 1) + "maxlevel"].AsInt;
				tier.maxHp = cardNode ["tier" + (t + 1) + "maxhp"].AsFloat;
				tier.maxAtk = cardNode ["tier" + (t + 1) + "maxatk"].AsFloat;
				tiers.Add (tier);
			}

			Card card = new Card ();
			card.faction = cardNode ["faction"];
			card.friendlyName = cardNode ["friendlyname"];
			card.imageSrc = cardNode ["image"];
			card.stars = cardNode ["star"].AsInt;
			card.mana = cardNode ["mana"].AsInt;
			card.tiers = tiers;
			allCards.Add (cardNode ["cardid"], card);
		}

		// summon stats
		count = N ["summonStats"].Count;
		for (int i = 0; i < count; i++) {
			cardNode = N ["summonStats"] [i];
			cardSummonStat stat = new cardSummonStat ();
			// Turns fractions into whole percentages; for example 0.4 becomes 40.
			stat.probChampionSummon = Mathf.RoundToInt (cardNode ["herosummon"].AsFloat * 100f);
			stat.probBasicSummon = Mathf.RoundToInt (cardNode ["basicsummon"].AsFloat * 100f);
			allSummonStats.Add (cardNode ["id"], stat);
		}

		// story
		int storyCount = N ["story"].Count;
		JSONNode storyNode;
		for (int i = 0; i < storyCount; i++) {
			storyNode = N ["story"] [i];
			Story story = new Story ();
			story.did = storyNode ["did"];
			story.friendlyName = storyNode ["friendlyname"];
			story.characterImage = storyNode ["charactername"];
			story.dialogue = storyNode ["dialogue"];
			// Keyed by the same did value that is stored on the story.
			allStories.Add (storyNode ["did"], story);
		}

		// bosses
		int bossCount = N ["bosses"].Count;
		JSONNode bossNode;
		for (int i = 0; i < bossCount; i++) {
			bossNode = N ["bosses"] [i];
			Boss boss = new Boss ();
			boss.friendlyName = bossNode ["friendlyname"];
			boss.imageSrc = bossNode ["image"];
			boss.hp = bossNode ["hp"].AsInt;
			boss.atk = bossNode ["atk"].AsInt;
			boss.bossId = bossNode ["bossid"].AsInt;
			// Keyed by position; the bossId from the data is kept only on the object.
			allBosses.Add (i + 1, boss);
		}
	}


	//******************************************************************
	//*** CARD OBJECT

	public class Card{
		public string faction { get; set; }
		public string friendlyName { get; set; }
		public int stars { get; set; }
		public int mana { get; set; }
		public string imageSrc { get; set; }
		/// <summary>
		/// One Tier per pass of the tier loop in populateVariable.
		/// </summary>
		public List<Tier> tiers {get; set;}

		public Card(){}
	}

	public class Tier{
		public int hp { get; set; }
		public int atk { get; set; }
		public int maxLevel { get; set; }
		public float maxHp { get; set; }
		public float maxAtk { get; set; }

		public Tier(){}
	}

	//******************************************************************
	//*** DECK OBJECT

	public class Deck{
		public string friendlyName { get; set; }
		public string deckId { get; set; }
		/// <summary>
		/// Card names in the order of their cardNname fields.
		/// </summary>
		public List<string> cards { get; set; }

		public Deck(){}
	}


	//******************************************************************
	//*** STORY OBJECT
	public class Story{
		public string did { get; set; }
		public string friendlyName { get; set; }
		public string characterImage { get; set; }
		public string dialogue { get; set; }

		public Story(){}
	}

	//******************************************************************
	//*** BOSS OBJECT
	public class Boss{
		public string friendlyName { get; set; }
		public string imageSrc { get; set; }
		public int bossId { get; set; }
		public int hp { get; set;}
		public int atk {get; set;}

		public Boss(){}
	}

	//******************************************************************
	//*** AREA OBJECT
	public class Area{
		public int staminaConsumedPerTap { get; set; }
		public int totalXp { get; set; } 	
		public int xpPerBattle { get; set; }
		public int xpPerTap { get; set; }
		public int goldPerTap { get; set; }
		public int numOfBattles { get; set; }
		public int numOfCardDrops { get; set; }
		public int totalXpFromTaps { get; set; }
		public int numOfTaps { get; set; }
		public string friendlyName { get; set; }
		public string cityName {get; set;}
		/// <summary>
		/// Taken as the raw string from the matching questEvents row.
		/// </summary>
		public string cardBattleRewardOptions { get; set; }
		public int goldBattleReward { get; set;}
		/// <summary>
		/// One entry per eventN and outcomesN pair in the matching questEvents row.
		/// </summary>
		public List<Event> events { get; set; }


		public Area(){}

	}

	//******************************************************************
	//***CITIES ARRAY
	public class City{
		public string cityCode {get; set;}
		/// <summary>
		/// populateVariable does not set this; the city's name is its dictionary key.
		/// </summary>
		public string friendlyName {get; set;}
		public int countQuests { get; set; }

		public City(){}
	}

	//******************************************************************
	//*** EVENTS OBJECT

	public class Event{
		public string type {get; set;}
		public string outcome {get; set;}

		public Event(){}
	}

	//******************************************************************
	//*** LEVELS OBJECT 
	public class Level{
		/// <summary>
		/// xpMax is the xp width of this level, and totalXp is the lifetime xp at which the level
		/// ends.
		/// </summary>
		public int xpMax { get; set; }
		public int totalXp { get; set; }

		public Level(){}
	}

	//******************************************************************
	//*** PLAYER OBJECT

	public class PlayerData{
		/// <summary>
		/// lifeTimeXp is the stored total; level, xpMax and xpShow are worked out from it by
		/// calculateLevel.
		/// </summary>
		private int lifeTimeXp;
		private int xpMax;
		private int xpShow;
		private int stamina;
		private int mana;
		private int level;
		private int goldCount;

		/// <summary>
		/// Timestamps in seconds of the last whole regeneration step, on the same time base that
		/// calculateStaminaGain and calculateManaGain use.
		/// </summary>
		private int lastStaminaGainTime;
		private int lastManaGainTime;

		public string currentQuest;
		public int currentQuestCompletions;
		public int currentQuestEventsComplete;
		public int visitNumber;
		public int ftueProceeding;
		public string activeCity = "c1";
		/// <summary>
		/// The constructor overwrites this from PlayerPrefs, which gives 0 when the key is missing.
		/// </summary>
		public int foundCards = 18;

		private int STAMINA_RATE = 30; // 30 seconds
		private int MANA_RATE = 30; // 30 seconds

		public string army1;
		public string army2;
		public string army3;
		public string cardInventoryList;

		public PlayerData(){
			// Missing keys read as 0 or as an empty string, which is the state of a first run.
			lifeTimeXp = PlayerPrefs.GetInt ("PLAYER_XP");
			stamina = PlayerPrefs.GetInt ("PLAYER_STAMINA");
			mana = PlayerPrefs.GetInt ("PLAYER_MANA"); 
			goldCount = PlayerPrefs.GetInt ("PLAYER_GOLD");
			foundCards = PlayerPrefs.GetInt ("PLAYER_CARDS_FOUND");
			currentQuestCompletions = PlayerPrefs.GetInt("PLAYER_PROGRESS");
			currentQuestEventsComplete = PlayerPrefs.GetInt("PLAYER_PROGRESS_EVENTS");
			currentQuest = PlayerPrefs.GetString ("PLAYER_CURRENT_QUEST");
			ftueProceeding = PlayerPrefs.GetInt ("PLAYER_FTUE");
			visitNumber = PlayerPrefs.GetInt ("PLAYER_VISIT");
			army1 = PlayerPrefs.GetString ("PLAYER_ACTIVE_TEAM_1");
			army2 = PlayerPrefs.GetString ("PLAYER_ACTIVE_TEAM_2");
			army3 = PlayerPrefs.GetString ("PLAYER_ACTIVE_TEAM_3");
			cardInventoryList = PlayerPrefs.GetString ("PLAYER_CARD_INVENTORY");

			lastStaminaGainTime = PlayerPrefs.GetInt ("PLAYER_LAST_STAMINA_GAIN");
			lastManaGainTime = PlayerPrefs.GetInt ("PLAYER_LAST_MANA_GAIN");

			// An empty first team gets a default card id.
			if (army1.Equals (string.Empty)) {
				army1 = "panda4star1";
			}

			// calculateLevel needs allLevels filled already, which Awake ensures.
			calculateLevel ();
			findActiveCity ();

			Debug.Log ("========= ACTIVE TEAM ==========");
			Debug.Log ("ARMY 1 :::::::::::: " + army1);
			Debug.Log ("ARMY 2 :::::::::::: " + army2);
			Debug.Log ("ARMY 3 :::::::::::: " + army3);
			Debug.Log ("========= CARD INVENTORY LIST ==========");
			Debug.Log (cardInventoryList);

			// A level 1 player with no gold starts with 800; this reaches PlayerPrefs only at the
			// next save.
			if (getLevel () == 1 && goldCount == 0) {
				goldCount = 800;
			}
		}

		public bool findActiveCity(){
			// Splits the quest id on 'a' and takes the first piece as the city code, so "c1area1"
			// gives "c1", and a city code must not contain 'a'. Returns true if the city is
			// unchanged; otherwise it stores the new city and returns false.
			if (currentQuest.Equals (string.Empty)) {
				currentQuest = "c1area1";
			}
			string[] c = currentQuest.Split ('a');
			if (activeCity.Equals (c [0]))
				return true;
			else {
				activeCity = c [0];
				return false;
			}
		}

		private void calculateLevel(){
			// Picks the first level, in enumeration order, whose totalXp is greater than
			// lifeTimeXp. For example, with level 2 having totalXp 250 and xpMax 150, and 180
			// lifetime xp, xpShow = 180 - (250 - 150) = 80 of 150. If no level matches, the fields
			// keep their earlier values.
			foreach (KeyValuePair<int, Level> item in allLevels) {
				if (item.Value.totalXp > lifeTimeXp) {
					level = item.Key;
					xpMax = item.Value.xpMax;
					xpShow = lifeTimeXp - (item.Value.totalXp - item.Value.xpMax);
					break;
				}
			}
		}

		public bool calculateManaGain(){
			// Seconds since a fixed base time; every regeneration method uses the same base, so
			// only the differences matter.
			int currentTime = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;

			if (currentTime > lastManaGainTime) {
				int timePassed = currentTime - lastManaGainTime;
				// Strictly greater, so exactly 30 seconds gains nothing yet. With 75 seconds
				// passed, 2 points are gained and the timestamp moves 60, leaving 15 seconds
				// toward the next point.
				if (timePassed > MANA_RATE) {
					// full increments only
					int manaGain = timePassed / MANA_RATE;

					this.mana += manaGain;
					// Moving the timestamp by whole steps rather than to now keeps the remainder
					// of a partly elapsed step.
					lastManaGainTime = lastManaGainTime + (manaGain * MANA_RATE);

					// At the limit the timestamp still moves on, so time spent full does not build
					// up a store of mana.
					if (this.mana > getManaLimit ()) {
						this.mana = getManaLimit ();
					} 

					return true;
				}
			}

			return false;
		}

		public int getManaLimit(){
			// Grows by 2 per level: level 1 gives 84, level 5 gives 92.
			return 84 + ((level - 1) * 2);
		}

		public int getStaminaLimit(){
			// Grows by 2 per level: level 1 gives 65, level 5 gives 73.
			return 65 + ((level - 1) * 2);
		}

		public bool calculateStaminaGain(){
			int currentTime = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;

			if (currentTime > lastStaminaGainTime) {
				int timePassed = currentTime - lastStaminaGainTime;
				if (timePassed > STAMINA_RATE) {
					// full increments only
					int staminaGain = timePassed / STAMINA_RATE;

					this.stamina += staminaGain;
					lastStaminaGainTime = lastStaminaGainTime + (staminaGain * STAMINA_RATE);

					if (this.stamina > getStaminaLimit ()) {
						this.stamina = getStaminaLimit ();
					} 

					return true;
				}
			}

			return false;
		}

		public int nextStaminaIn (){
			int currentTime = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
			// Seconds left in the current step; for example, 12 seconds after the last gain it
			// returns 18.
			return STAMINA_RATE - (currentTime - lastStaminaGainTime);
		}

		public int nextManaIn (){
			int currentTime = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
			return MANA_RATE - (currentTime - lastManaGainTime);
		}

		// GETTERS

		public int getXp(){
			// Progress within the current level, not lifetime xp.
			return xpShow;
		}

		public int getXpMax(){
			return xpMax;
		}

		public int getStamina(){
			return stamina;
		}

		public int getGold(){
			return goldCount;
		}

		public int getMana(){
			return mana;
		}

		public int getLevel(){
			return level;
		}

		// SETTERS
		public void setArmy(string team, int num){
			// Any number outside 1 to 3 writes army1.
			switch (num) {
			case 1:
				this.army1 = team;
				break;
			case 2:
				this.army2 = team;
				break;
			case 3:
				this.army3 = team;
				break;
			default:
				this.army1 = team;
				break;
			}
		}

		public string getArmy(int num){
			string army = string.Empty;
			switch (num) {
			case 1:
				army = this.army1;
				break;
			case 2:
				army = this.army2;
				break;
			case 3:
				army = this.army3;
				break;
			default:
				// Joins every non-empty team with '|', starting with army1; teams "a", "" and "c"
				// give "a|c".
				army = this.army1;
				if (this.army2 != string.Empty) {
					army = army + "|" + this.army2;
				}
				if (this.army3 != string.Empty) {
					army = army + "|" + this.army3;
				}
				break;
			}

			return army;
		}

		// the current value of an army, (army1, army2 or army3)
		public string getArmyByNum(int num){
			string army = string.Empty;
			switch (num) {
			case 1:
				army = this.army1;
				break;
			case 2:
				army = this.army2;
				break;
			case 3:
				army = this.army3;
				break;
			default:
				army = this.army1;
				break;
			}

			return army;
		}

		// INVENTORY OPERATIONS
		public void addCardToInventory(string card){
			// The inventory is one '|'-separated string; the first card has no separator before
			// it.
			if (!cardInventoryList.Equals (string.Empty)) {
				cardInventoryList = cardInventoryList + "|" + card;
			} else {
				cardInventoryList = card;
			}
		}

		public bool pushCardToArmy(string card){
			bool status = false;
			// Only army1 is used. Splitting an empty string gives one piece, and cards are
			// appended while there are fewer than 4 pieces, so this method stops adding once army1
			// holds 4 cards and then returns false.
			string[] armyArray = army1.Split ('|');
			if (armyArray.Length < 4) {
				if (!army1.Equals (string.Empty)) {
					army1 = army1 + "|" + card;
				} else {
					army1 = card;
				}

				status = true;
			}

			return status;
		}
		public int updateXpByX(int x){
			// Returns the amount added, not the new total; the level is worked out again right
			// away.
			this.lifeTimeXp += x;
			calculateLevel ();
			return x;
		}

		public int changeStamina(int x, bool increase){
			// The result is kept between 0 and the limit; for example, 10 stamina minus 15 gives
			// 0.
			this.stamina = (increase) ? this.stamina + x : this.stamina - x;
			if (this.stamina > getStaminaLimit ()) {
				this.stamina = getStaminaLimit ();
			} else if (this.stamina < 0) {
				this.stamina = 0;
			}
			return this.stamina;
		}

		public int changeGold(int x, bool increase){
			// Gold has a floor of 0 but no upper limit.
			this.goldCount = (increase) ? this.goldCount + x : this.goldCount - x;
			if (this.goldCount < 0) {
				this.goldCount = 0;
			}
			return this.goldCount;
		}

		public int changeMana(int x, bool increase){
			this.mana = (increase) ? this.mana + x : this.mana - x;
			if (this.mana > getManaLimit ()) {
				this.mana = getManaLimit ();
			} else if (this.mana < 0) {
				this.mana = 0;
			}
			return this.mana;
		}

		/// <summary>
		/// Only sets PlayerPrefs values; the Escape handler in Update calls PlayerPrefs.Save
		/// afterwards. Each call also adds one to visitNumber before storing it.
		/// </summary>
		public void savePlayerProceedings(){
			PlayerPrefs.SetInt ("PLAYER_XP", this.lifeTimeXp);
			PlayerPrefs.SetInt ("PLAYER_STAMINA", this.stamina);
			PlayerPrefs.SetInt ("PLAYER_GOLD", this.goldCount);
			PlayerPrefs.SetString ("PLAYER_CURRENT_QUEST", currentQuest);
			PlayerPrefs.SetInt ("PLAYER_LAST_STAMINA_GAIN", lastStaminaGainTime);
			PlayerPrefs.SetInt ("PLAYER_LAST_MANA_GAIN", lastManaGainTime);
			PlayerPrefs.SetInt ("PLAYER_PROGRESS", currentQuestCompletions);
			PlayerPrefs.SetInt ("PLAYER_PROGRESS_EVENTS", currentQuestEventsComplete);
			PlayerPrefs.SetString ("PLAYER_ACTIVE_TEAM_1", army1);
			PlayerPrefs.SetString ("PLAYER_ACTIVE_TEAM_2", army2);
			PlayerPrefs.SetString ("PLAYER_ACTIVE_TEAM_3", army3);
			PlayerPrefs.SetString ("PLAYER_CARD_INVENTORY", cardInventoryList);
			PlayerPrefs.SetInt ("PLAYER_CARDS_FOUND", foundCards);
			PlayerPrefs.SetInt ("PLAYER_MANA", mana);

			// increment visit number
			visitNumber = visitNumber + 1;
			PlayerPrefs.SetInt ("PLAYER_VISIT", visitNumber);
			PlayerPrefs.SetInt ("PLAYER_FTUE", ftueProceeding);

			PlayerPrefs.SetString("PLAYER_ID", StatsClientUnity.USER_ID);
			PlayerPrefs.SetString("PLAYER_APP_V", StatsClientUnity.APP_V);

		}
	}

	//******************************************************************
	//*** config object
	
	public class Config{
		/// <summary>
		/// Read from the first config row.
		/// </summary>
		public int costHero { get; set; }
		public int costBasic { get; set; }

		public Config(){}
	}



	//******************************************************************
	//*** CARD SUMMON STATS object
		
	public class cardSummonStat{
		/// <summary>
		/// Whole percentages, scaled by populateVariable.
		/// </summary>
		public int probChampionSummon { get; set; }
		public int probBasicSummon { get; set;}

		public cardSummonStat(){}
	}

	//******************************************************************

	//*** FUNCTIONS

	public static string getImageSrc(string soldierName){
		Card card;
		// Returns an empty string when the card id is unknown.
		if (allCards.TryGetValue (soldierName, out card)) {
			return card.imageSrc;
		}
		return string.Empty;
	}

	public static void playerMoveNextQuest(){
		// Finds the current quest in allAreas and moves to the key that follows it, resetting both
		// progress counters. If the current quest is the last one or is absent, nothing changes,
		// including comingBackShow.
		bool previous = false;
		foreach (KeyValuePair <string, Area> item in allAreas) {
			if(previous){
				playerObject.currentQuest = item.Key;
				playerObject.currentQuestCompletions = 0;
				playerObject.currentQuestEventsComplete = 0;
				if (playerObject.findActiveCity ()) {
					comingBackShow = "newTicket";
				} else {
					comingBackShow = "newCity";
				}
				break;
			}
			if(item.Key.Equals(playerObject.currentQuest)){
				previous = true;
			}
		} 
	}

	public static string getNextAreaCode(string code){
		// Same walk as playerMoveNextQuest, but it only returns the following key; it logs an
		// error and returns null when the code is the last one or absent.
		bool previous = false;
		foreach (KeyValuePair <string, Area> item in allAreas) {
			if(previous){
				return item.Key;
			}
			if(item.Key.Equals(code)){
				previous = true;
			}
		} 

		Debug.LogError("Next Quest area not found. GameSystemControl");
		return null;
	}

	public static string getCityCodeByName(string name){
		City city;
		// Looks the city up by its friendly name, the dictionary key.
		if (availableCities.TryGetValue (name, out city)) {
			return city.cityCode;
		}

		return string.Empty;
	}

	public static City getCity(string name){
		Debug.Log ("Searching for the city in the list of available cities : " + name);
		City city;
		if (availableCities.TryGetValue (name, out city)) {
			return city;
		} else {
			return null;
		}
	}

	public static int checkFTUEProceedings(){
		Debug.Log ("============>>>>    Checking for Proceedings: The VALUE is : " + playerObject.ftueProceeding);
		return playerObject.ftueProceeding;
	}

	public static void incrementProcedding(){
		// Changes only the value in memory; savePlayerProceedings writes it to PlayerPrefs.
		playerObject.ftueProceeding = playerObject.ftueProceeding + 1;
	}

	public static string getCityNameByCode(string code){
		// Linear search over every city by code, returning its friendly name, or an empty string
		// if none matches.
		foreach (KeyValuePair<string, City> item in availableCities) {
			Debug.Log("Comparing : " + code + " with " + item.Value.cityCode);
			if (item.Value.cityCode.Equals (code)) {
				return item.Key;
			}
		}
		return string.Empty;
	}
}
