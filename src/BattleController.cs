/*
 * Runs a turn-based fight between two teams of card panels on a Unity UI layer. setTeams builds
 * panel data from the player's army string and an enemy deck. initBattle then loads leader and
 * soldier images, hides unused panel slots and draws the starting stats. After beginBattle
 * activates the object, Update drives the fight: while animationLock is set it counts time up to
 * attackAnimationTime, then redraws health and calls nextBattleAnimation, which resolves one
 * attack, starts its animations and locks again. When either team has no active panel, Update
 * shows the victory or defeat layer once and stops advancing; switchOffCelebrationLayer then
 * destroys the object.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class BattleController : MonoBehaviour
{
	/// <summary>
	/// setTeams overwrites both defaults; enemyTeam is the deck id looked up in
	/// GameSystemControl.allDecks.
	/// </summary>
	public string playerTeam = "playercity1";
	public string enemyTeam = "c1a1enemy1";
		
	/// <summary>
	/// setMaxCol replaces this with the larger panel count of the two teams; switchActiveTeam wraps
	/// activeCol to 0 on reaching it, and setDefendingCol logs an error when the chosen defender
	/// index exceeds it.
	/// </summary>
	int MAX_COL = 1; // ie. 3 soldiers in a panel will give you 2 animations one if first col is dead otherwise 2nd. Not to be confused with max card shown in the panel.
	/// <summary>
	/// Also groups cards into panels in convertDeckToPanelData: when every card is found, 10 cards
	/// give panels of 4, 4 and 2.
	/// </summary>
	int maxSoldierPerPanel = 4; // max card shown in the panel
	
	/// <summary>
	/// Starts true, so the first Updates only wait; nextBattleAnimation keeps looping while it is
	/// false and sets it once an attack actually happens.
	/// </summary>
	bool animationLock = true;
	float attackAnimationTime = 2.5f;

	GameObject battleLayer;
	GameObject celebrationLayer;
	GameObject defeatLayer;

	GameObject wrapperEAttackAnimation;
	GameObject wrapperPAttackAnimation;
		
	/// <summary>
	/// After initBattle these hold the same list objects as battleInfo.panelsTeamA/B, so health
	/// changes made through them show up in battleInfo.
	/// </summary>
	List<Panel> tempAttackingTeam;
	List<Panel> tempDefendingTeam;

	BattleData battleInfo;
	/// <summary>
	/// Carries the panel killed by the last attack from updateHealthValues to updateChangeHealth,
	/// which shows its dead overlays after the attack animation.
	/// </summary>
	DeathInfo deathInfo;

	/// <summary>
	/// Index into card.tiers; Awake sets it to 0, so each card's first tier supplies its hp and
	/// atk.
	/// </summary>
	int cardTier;
	float stateTime;

	bool celebrationShowed;
	/// <summary>
	/// The attacking panel's attackPoint, subtracted from the defender in updateHealthValues.
	/// </summary>
	int activeAttackValue;
	/// <summary>
	/// Set by skipBattle; when true nextBattleAnimation plays no animations and clears the lock, so
	/// one attack resolves per frame.
	/// </summary>
	public bool skipFullBattle;
	public bool lastBattleDefeat;

	Animator battleLayerAnimator;

	private GameObject skipButtonObject;

	public AudioClip combatTeamDead;
    public AudioClip combatAttackSword;
    public AudioClip combatAttackProjectile;
    public AudioClip victoryMusic;
    private AudioSource questSceneSource;

	/// <summary>
	/// Limits each locked period to a single attack sound; set when an attack is dispatched and
	/// cleared once the sound plays.
	/// </summary>
	private bool shotNotPlayed;

    /// <summary>
    /// Each transform.Find lookup assumes the named child exists; a missing child makes the
    /// following .gameObject throw. The scene-wide GameObject.Find calls run before this object
    /// deactivates itself, because GameObject.Find returns only active objects.
    /// </summary>
    void Awake ()
	{
		Debug.Log("Battle Layer Prefab awake called ");
		battleLayerAnimator = GetComponent<Animator> ();
		celebrationLayer = transform.Find ("Victory").gameObject;
		defeatLayer = transform.Find ("Defeat").gameObject;
		wrapperEAttackAnimation = transform.Find ("WrapperEnemyAttack").gameObject;
		wrapperPAttackAnimation = transform.Find ("WrapperPlayerAttack").gameObject;
		
		wrapperEAttackAnimation.SetActive(false);
		wrapperPAttackAnimation.SetActive(false);

        questSceneSource = GameObject.Find("SceneControllerObject").GetComponent<AudioSource>();
        skipButtonObject = GameObject.Find("SkipButton");
		gameObject.SetActive (false);
		celebrationLayer.SetActive (false);
		defeatLayer.SetActive (false);
	
		cardTier = 0; 

		battleInfo = new BattleData ();
		deathInfo = new DeathInfo ();
		deathInfo.dyingSide = new List<Panel> ();
		battleInfo.panelsTeamA = new List<Panel> ();
		battleInfo.panelsTeamB = new List<Panel> ();

		tempAttackingTeam = new List<Panel> ();
		tempDefendingTeam = new List<Panel> ();
        skipButtonObject.SetActive(true);
    }

	/// <summary>
	/// Inits with the specified player and enemy Id.
	/// </summary>
	/// <param name="playerTeam">Player team argument.</param>
	/// <param name="enemyTeam">Enemy team argument.</param>
	public void setTeams(string playerTeam, string enemyTeam){
		this.playerTeam = playerTeam;
		this.enemyTeam = enemyTeam;
		structureBattleDecksData ();
		initBattle ();
	}

	void Start ()
	{
		Debug.Log("Battle Layer Prefab START called ");
	}

	/// <summary>
	/// Example: cards costing 2 and 3 make manaRequired 5; with 4 mana the method returns false and
	/// charges nothing. With enough mana it charges the cost through changeMana and returns true.
	/// </summary>
	public bool checkMana()
    {
		Debug.Log("********** Mana for this battle is " + battleInfo.manaRequired);
        if (battleInfo.manaRequired > GameSystemControl.playerObject.getMana())
            return false;
        GameSystemControl.playerObject.changeMana(battleInfo.manaRequired, false);
        return true;
    }

    void Update ()
	{
		// The end check runs before any attack, so nothing is resolved once a team is wiped. A
		// team counts as the winner only when team A, the player, is still alive.
		if (!battleInfo.teamAalive || !battleInfo.teamBalive) {
			if (!celebrationShowed) {
				Debug.Log ("CELEBRATION begins."); 
				skipFullBattle = false;
				if (battleInfo.teamAalive) {
					celebrationLayer.SetActive (true);
                    
                    //**** Victory Music ****
                    questSceneSource.clip = victoryMusic;
                    questSceneSource.Play();
				} else {
					defeatLayer.SetActive (true);
					lastBattleDefeat = true;
				}
				celebrationShowed = true;
			}
			return;
		}
		// Damage was already subtracted when the attack started; this branch runs after the
		// animation and only then redraws health and shows any death.
		if (!animationLock) {
			if (wrapperEAttackAnimation.activeSelf) {
				wrapperEAttackAnimation.SetActive (false);
				wrapperEAttackAnimation.GetComponent<Animator>().enabled = false;
			} else if (wrapperPAttackAnimation.activeSelf) {
				wrapperPAttackAnimation.SetActive (false);
				wrapperPAttackAnimation.GetComponent<Animator>().enabled = false;
			}
			updateChangeHealth (true);
			shotNotPlayed = true;
			nextBattleAnimation ();
        } else {
			// When the sound plays, switchActiveTeam has already flipped activeTeam, so a value of
			// 2 means team A was the attacker and gets the projectile sound.
			stateTime += Time.deltaTime;
			if (stateTime > attackAnimationTime) {
				animationLock = false;
				stateTime = 0;
			} else if(stateTime > 1 && shotNotPlayed){
				shotNotPlayed = false;
                if (!skipFullBattle)
                {
                    if (battleInfo.activeTeam == 2)
                    {
                        questSceneSource.PlayOneShot(combatAttackProjectile, 1.0f);
                    }else{
                        questSceneSource.PlayOneShot(combatAttackSword, 1.0f);
                    }
                }
			}
		}
		
	}

	/// <summary>
	/// Nothing calls it. It would also clear both panel lists.
	/// </summary>
	void resetValuesDefault ()
	{
		// Restores BattleData to its starting turn and life values. MAX_COL and deathInfo are left
		// as they are.
		battleInfo.activeCol = 0;
		battleInfo.defendingCol = 0;
		battleInfo.activeTeam = 1;
		battleInfo.teamAalive = true;
		battleInfo.teamBalive = true;
		 
		battleInfo.panelsTeamA.Clear ();
		battleInfo.panelsTeamB.Clear ();
		activeAttackValue = 0;

		tempAttackingTeam.Clear ();
		tempDefendingTeam.Clear ();

		animationLock = true;
		stateTime = 0;
		shotNotPlayed = false;
		celebrationShowed = false;
        skipButtonObject.SetActive(true);
	}

    public void hideSkipButton(){
        skipButtonObject.SetActive(false);
    }

	/// <summary>
	/// These totals are summed once in convertDeckToPanelData and do not drop as panels lose
	/// health.
	/// </summary>
	public int getTotalAttackTeamA()
    {
        return battleInfo.teamASumAttack;
    }

    public int getTotalHpTeamA()
    {
        return battleInfo.teamASumHp;
    }

    public int getTotalAttackTeamB()
    {
        return battleInfo.teamBSumAttack;
    }

    public int getTotalHpTeamB()
    {
        return battleInfo.teamBSumHp;
    }

	/// <summary>
	/// True from the frame Update shows the end layer until switchOffCelebrationLayer clears it.
	/// </summary>
	public bool hasCelebrationBegin(){
		return celebrationShowed;
	}

	/// <summary>
	/// The flag is reset before Destroy, so a later battle uses a new instance instead of this one.
	/// </summary>
	public void switchOffCelebrationLayer(){
		celebrationLayer.SetActive (false);
		defeatLayer.SetActive (false);
		celebrationShowed = false;
		gameObject.SetActive (false);
		Destroy(gameObject);
	}

	/// <summary>
	/// Each pass picks attacker and defender from activeTeam and resolves an attack if the attacker
	/// has a living panel at activeCol; the turn then switches either way. Example: A has 1 panel,
	/// B has 3, activeCol is 1, A's turn: A has no panel at column 1, so the lock stays off, B
	/// attacks from column 1 and activeCol becomes 2.
	/// </summary>
	void nextBattleAnimation ()
	{
		Debug.Log ("Func(nextBattleAnimation) Start : Active TEAM: " + battleInfo.activeTeam + " Active COL: " + battleInfo.activeCol);

		Debug.Log ("Func(nextBattleAnimation) Count=> Count tempAttacking team #" + tempAttackingTeam.Count + " Count tempDefending Team #" + tempDefendingTeam.Count);
		while (!animationLock) {
			Debug.Log ("Looking for next Animation in while. Active team is " + battleInfo.activeTeam);
			if (battleInfo.activeTeam == 1) {
				tempAttackingTeam = battleInfo.panelsTeamA;
				tempDefendingTeam = battleInfo.panelsTeamB;
			} else {
				tempAttackingTeam = battleInfo.panelsTeamB;
				tempDefendingTeam = battleInfo.panelsTeamA;
			} 

			// The defender is chosen again on every pass because the defending team changes with
			// activeTeam.
			setDefendingCol (tempDefendingTeam);

			Debug.Log ("Func(nextBattleAnimation) Before if else statement : Number of panel in attacking team " + tempAttackingTeam.Count + "  Active TEAM: " + battleInfo.activeTeam + " Active COL: " + battleInfo.activeCol);
			if (battleInfo.activeCol < tempAttackingTeam.Count
				&& tempAttackingTeam [battleInfo.activeCol].active) {
				activeAttackValue = tempAttackingTeam [battleInfo.activeCol].attackPoint; 

				updateHealthValues ();

				if (!skipFullBattle && battleInfo.teamAalive && battleInfo.teamBalive) {
					// A normalized time of 0 restarts the attack clip from its beginning, even
					// when the same clip is already playing.
					battleLayerAnimator.Play (getAnimationClip (battleInfo.activeCol, battleInfo.activeTeam), -1, 0);
					showAttackAnimation ();
					dispatchImpactAnimation ();
				}

				animationLock = true;
			} else {
				animationLock = false;
			}

			Debug.Log ("In nextBattleAnimation: about to switch team!");
			switchActiveTeam ();
		}

		// Under skip, clearing the lock lets the next Update resolve the following attack at once,
		// without waiting attackAnimationTime.
		if (skipFullBattle) {
			animationLock = false;
		}

		Debug.Log ("Func(nextBattleAnimation) END");
	}

	/// <summary>
	/// Picks the first panel that is still active. Example: defenders [dead, alive, alive] give
	/// defendingCol 1.
	/// </summary>
	private void setDefendingCol(List<Panel> tempDefendingTeam){
		Debug.Log ("Inside the defending col. TempDefendingTeam count " + tempDefendingTeam.Count);
		int temp = 0; 
		while(temp < tempDefendingTeam.Count && !tempDefendingTeam [temp].active){
			Debug.Log (" >>>>>>>>>>>>>>>>> WHILE : temp value: " + temp + " active " + tempDefendingTeam[temp].active);
			temp++;
		}

		// When every defender is dead temp reaches Count, so it is clamped to the last index.
		if (temp >= tempDefendingTeam.Count) {
			Debug.Log ("Changing the value");
			temp = tempDefendingTeam.Count - 1;
		}

		battleInfo.defendingCol = temp;
		Debug.Log ("Yo ! the temp defending col is : " + battleInfo.defendingCol);

		if (temp > MAX_COL) {
			Debug.LogError ("Check the setDefending Col, exceeded the max col available.");
		}
	}

	/// <summary>
	/// Example: defender hp 5 and attack 8 give -3, which is clamped to 0; the panel is marked
	/// inactive and recorded in deathInfo. Only the data changes here; the UI is updated later in
	/// updateChangeHealth.
	/// </summary>
	private void updateHealthValues(){
		Debug.Log ("Updating the health values... Defending col is " + battleInfo.defendingCol);
		tempDefendingTeam[battleInfo.defendingCol].healthPoint = tempDefendingTeam[battleInfo.defendingCol].healthPoint - activeAttackValue;
		tempDefendingTeam [battleInfo.defendingCol].healthPoint = tempDefendingTeam [battleInfo.defendingCol].healthPoint < 0 ? 0 : tempDefendingTeam [battleInfo.defendingCol].healthPoint;
		if (tempDefendingTeam [battleInfo.defendingCol].healthPoint == 0) {
			Debug.Log (" **** DEAD ***** defendingCol : " + battleInfo.defendingCol); 
			tempDefendingTeam [battleInfo.defendingCol].active = false;
			tempDefendingTeam [battleInfo.defendingCol].healthPoint = 0;
			deathInfo.deathAnimationLeft = true;
			deathInfo.dyingCol = battleInfo.defendingCol;
			deathInfo.dyingSide = tempDefendingTeam;
		}
	}

	/// <summary>
	/// Refreshes the life flags that Update checks, redraws every panel, then plays the pending
	/// death sound and overlays. When initBattle calls it, no death is pending, so it only draws
	/// the starting values; a team with no panels is already marked dead at that point.
	/// </summary>
	private void updateChangeHealth (bool effectAnim)
	{
		Debug.Log ("IN UPDATE CHANGE HEALTH FUNCTION");

		// activeCol is never set negative, so the refresh branch always runs.
		if (battleInfo.activeCol < 0) {
			battleInfo.activeCol = 0;
		} else {

			updateTeamsLifeStatus ();

			assignValuesToPanels ();
			Debug.Log ("Assigned values to panels.");

			tempDefendingTeam [battleInfo.defendingCol].reference.transform.Find ("HealthValue").GetComponent<Text> ().text = tempDefendingTeam [battleInfo.defendingCol].healthPoint.ToString ();

		}

		Debug.Log ("End : Update change health function.");

		if (deathInfo.deathAnimationLeft) {
            questSceneSource.PlayOneShot(combatTeamDead, 1.0f);
			// soldierReferences holds the "Dead" child of each soldier slot, collected in
			// assignTextures.
			foreach (GameObject obj in  deathInfo.dyingSide[deathInfo.dyingCol].soldierReferences) {
				Debug.Log ("Reference to dead images :" + obj);
				obj.SetActive (true);
			}
			deathInfo.deathAnimationLeft = false;
		}

	}

	/// <summary>
	/// Plays "topPanelConcil" on the defending panel when team A attacks and "shakeit" when team B
	/// attacks. If the Animator is not active and enabled, the component is enabled first and the
	/// same clip is played.
	/// </summary>
	void dispatchImpactAnimation ()
	{
		// The impact affects the opponent team ie defending team.
		Debug.Log ("DISPATCHING Impact Animation Defending col is " + battleInfo.defendingCol);
		if (tempDefendingTeam[battleInfo.defendingCol].reference.GetComponent<Animator>().isActiveAndEnabled) {
			if (battleInfo.activeTeam == 1) {
				tempDefendingTeam [battleInfo.defendingCol].reference.GetComponent<Animator> ().Play ("topPanelConcil", -1, 0f);
			} else {
				tempDefendingTeam [battleInfo.defendingCol].reference.GetComponent<Animator> ().Play ("shakeit", -1, 0f);
			}
		} else {
			tempDefendingTeam[battleInfo.defendingCol].reference.GetComponent<Animator>().enabled = true;
			if (battleInfo.activeTeam == 1) {
				tempDefendingTeam [battleInfo.defendingCol].reference.GetComponent<Animator> ().Play ("topPanelConcil", -1, 0f);
			} else {
				tempDefendingTeam [battleInfo.defendingCol].reference.GetComponent<Animator> ().Play ("shakeit", -1, 0f);
			}
		}
	}

	/// <summary>
	/// Places the attack effect over the defender's column. Example: team B attacks defendingCol 2,
	/// so the player wrapper goes to (666, -290); team A attacking column 0 puts the enemy wrapper
	/// at (-666, 340).
	/// </summary>
	void showAttackAnimation ()
	{
		bool showBothAttacks = false;
		if (battleInfo.activeTeam == 1 && battleInfo.teamAalive) {
			showBothAttacks = true;
		} else if (battleInfo.teamBalive && battleInfo.teamAalive) {
			showBothAttacks = true;
		}

		if (showBothAttacks) {
			float yCord;
			if (battleInfo.activeTeam == 1) {
				yCord = 340;
			} else {
				yCord = -290;
			}
			float xCord;
			if (battleInfo.defendingCol == 0) {
				xCord = -666;
			} else if (battleInfo.defendingCol == 1) {
				xCord = 0;
			} else {
				xCord = 666;
			}

			if (battleInfo.activeTeam == 1) {
				wrapperEAttackAnimation.transform.localPosition = new Vector2 (xCord, yCord);
				wrapperEAttackAnimation.SetActive (true);
				wrapperEAttackAnimation.GetComponent<Animator>().Play ("enemyAttack", -1, 0f);
				// Update disables this Animator when it hides the wrapper, so it has to be enabled
				// again on every attack.
				wrapperEAttackAnimation.GetComponent<Animator>().enabled = true;
			} else {
				wrapperPAttackAnimation.transform.localPosition = new Vector2 (xCord, yCord);
				wrapperPAttackAnimation.SetActive (true);
				wrapperPAttackAnimation.GetComponent<Animator>().Play ("playerAttack", -1, 0f);
				wrapperPAttackAnimation.GetComponent<Animator>().enabled = true;
			}
		}
		return;
	}

	/// <summary>
	/// Team A's turn passes to B on the same column; B's turn passes back to A on the next column.
	/// With MAX_COL 3 the order is A0, B0, A1, B1, A2, B2, A0.
	/// </summary>
	void switchActiveTeam ()
	{
		if (battleInfo.activeTeam == 1) {
			battleInfo.activeTeam = 2;
		} else {
			battleInfo.activeTeam = 1;
			battleInfo.activeCol++;
			if (battleInfo.activeCol == MAX_COL) {
				battleInfo.activeCol = 0;
			}
		}
	}

	/// <summary>
	/// Awake deactivated the object, so Update and the battle loop start only from here.
	/// </summary>
	public void beginBattle ()
	{
		gameObject.SetActive (true);
	}

	/// <summary>
	/// Each leader image uses the big image of the first soldier in that team's first panel, as
	/// returned by assignTextures. CardPlayer and CardEnemy must be active for GameObject.Find to
	/// reach them.
	/// </summary>
	public void initBattle ()
	{
		Debug.Log ("INIT BATTLE");
		Texture leaderTexture = Resources.Load ("soldiers/ei_big_" + assignTextures(battleInfo.panelsTeamA)) as Texture;
		RawImage leaderImage = GameObject.Find ("CardPlayer").GetComponent<RawImage> ();
		if (leaderTexture != null) {
			leaderImage.texture = leaderTexture;
		} else {
			Debug.Log (" Failed to load image for Leader card team A");
		}

		leaderTexture = Resources.Load ("soldiers/ei_big_" + assignTextures(battleInfo.panelsTeamB)) as Texture;
		leaderImage = GameObject.Find ("CardEnemy").GetComponent<RawImage> ();
		if (leaderTexture != null) {
			leaderImage.texture = leaderTexture;
		} else {
			Debug.Log (" Failed to load image for Leader card team B");
		}

		setMaxCol ();
		Debug.Log ("Remove the empty panels.");
		// Hides slots past each team's panel count; for example, 2 bottom panels hide only
		// PanelBottomRight.
		removeEmptyPanel ("Bottom", battleInfo.panelsTeamA.Count);
		removeEmptyPanel ("Top", battleInfo.panelsTeamB.Count);

		// first tempAttacking team 
		tempAttackingTeam = battleInfo.panelsTeamA;
		tempDefendingTeam = battleInfo.panelsTeamB;

		Debug.Log ("==>>>>>>> Count memeber tempAttacking team " + tempAttackingTeam.Count + " AND temp defending team " + tempDefendingTeam.Count);

		// Because all initial values will get refresh through nextBattleAnimation
		updateChangeHealth (false);

	}

	/// <summary>
	/// Example: team A with 3 panels and team B with 2 gives MAX_COL 3.
	/// </summary>
	void setMaxCol(){
		if (battleInfo.panelsTeamA.Count >= battleInfo.panelsTeamB.Count) {
			MAX_COL = battleInfo.panelsTeamA.Count;
		} else {
			MAX_COL = battleInfo.panelsTeamB.Count;
		}
	}

	/// <summary>
	/// Binds each panel's soldier ids in order to its children Soldier1 to Soldier4, loads their
	/// small images and hides their "Dead" overlays, then disables the RawImage of each unused
	/// slot. The counter restarts for every panel, so a 2-soldier panel fills Soldier1 and Soldier2
	/// and disables Soldier3 and Soldier4. Overlays are appended to soldierReferences, so repeated
	/// calls add duplicates.
	/// </summary>
	string assignTextures(List<Panel> panels){
		int counter = 0;
		RawImage current;
		Texture tex;
		string panelPrimaryCardSrc = string.Empty;
		foreach (Panel panel in panels) {
			foreach (string panelMember in panel.soldiers) {
				Debug.Log("ASSIGNing TEXTure to PANEL: counter=> "+counter+" name "+panelMember);
				current = panel.reference.transform.Find (getSoldierComponentName (counter++)).GetComponent<RawImage>();
				panel.soldierReferences.Add(current.transform.Find("Dead").gameObject);
				current.transform.Find("Dead").gameObject.SetActive(false);
				// Only the first soldier overall is kept, which makes it the first soldier of the
				// first panel.
				if(panelPrimaryCardSrc.Equals(string.Empty)){
					panelPrimaryCardSrc = GameSystemControl.getImageSrc(panelMember);
				}
				tex = Resources.Load ("soldiers/ei_small_" + GameSystemControl.getImageSrc(panelMember)) as Texture;
				if (tex != null) {
					current.texture = tex;
				} else {
					Debug.Log (" Failed to load image for " + panelMember);
				}
				
			}

			if (counter < maxSoldierPerPanel) {
				while(counter < maxSoldierPerPanel){
					current = panel.reference.transform.Find(getSoldierComponentName(counter++)).GetComponent<RawImage>();
					current.enabled = false;
					current.transform.Find("Dead").gameObject.SetActive(false);
				}
			}

			counter = 0;
		}
		return panelPrimaryCardSrc;
	}

    public void skipBattle(){
		Debug.Log ("Func(skipBattle)/ Click on skip button.");
        skipFullBattle = true; 
        skipButtonObject.SetActive(false);
    }

	public void assignValuesToPanels ()
	{
		Debug.Log ("Func(assignValuesToPanels)/ UPDATING THE VALUES OF PANELS FOR HEALTH!");

		assignValuesToPanelsByTeam (battleInfo.panelsTeamA);
		assignValuesToPanelsByTeam (battleInfo.panelsTeamB);
	}

	/// <summary>
	/// The bar width scales to 1010 at full health: 30 of 60 hp gives 505. DeadBar is hidden first
	/// and shown again only when the resulting bar width is 0.
	/// </summary>
	void assignValuesToPanelsByTeam(List<Panel> team){
		foreach (Panel panel in team) {
			Text current = panel.reference.transform.Find ("AttackValue").GetComponent<Text> ();
			current.text = panel.attackPoint.ToString ();

			current = panel.reference.transform.Find ("HealthValue").GetComponent<Text> ();
			current.text = panel.healthPoint.ToString ();

			panel.reference.transform.Find ("DeadBar").GetComponent<RawImage> ().enabled = false;

			RawImage healthBar = panel.reference.transform.Find ("HealthBar").GetComponent<RawImage> ();
			RectTransform healthBarCount = healthBar.transform.Find ("HealthCount").GetComponent<RectTransform> ();
			float width = (float)panel.healthPoint / panel.initHealthPoint * 1010.0f;
			healthBarCount.sizeDelta = new Vector2 ((int)width, 50f);
			if (healthBarCount.rect.width == 0) {
				panel.reference.transform.Find ("DeadBar").GetComponent<RawImage> ().enabled = true;
			}
		}
	}

	/// <summary>
	/// The player's army is a '|'-separated card list placed at Bottom (team A); the enemy is a
	/// deck id looked up in allDecks and placed at Top (team B).
	/// </summary>
	void structureBattleDecksData(){
		convertDeckToPanelData (GameSystemControl.playerObject.getArmy(0), "Bottom", true);
		convertDeckToPanelData (enemyTeam, "Top", false);
	}

	/// <summary>
	/// Adds each found card's tier hp and attack to the current panel and closes the panel every
	/// fourth card or at the last card. Closed panels take the slots Left, Middle and Right in
	/// order. If the deck id is not in allDecks, no panels are added and the team's sums stay 0.
	/// </summary>
	void convertDeckToPanelData(string deckId, string position, bool isCardList){
		Debug.Log ("Conveting deck to panel: Deckid" + deckId + " Postion:" + position);
		Debug.Log ("============= > COVERTING DECK TO PANEL DATA => DECKID IS " + deckId);

		GameSystemControl.Deck deck = new GameSystemControl.Deck ();
		GameSystemControl.Card card;

		List<string> heroesThisPanel = new List<string> ();

		int temp_hp = 0;
		int temp_attack = 0;
		int total_hp = 0;
		int play_number = 1;
		int total_attack = 0;
		int order = 0; // counting the panels
		int total_mana = 0;

		if (isCardList || GameSystemControl.allDecks.TryGetValue (deckId, out deck)) {
			Debug.Log ("Temp Deck is " + deck);
			if (isCardList) { // card list is provided in the deckId; seperated by '|'. no other info is available
				string[] cardByGroup = deckId.Split('|');
				Debug.Log ("============= > Count of cards for fight is  " + cardByGroup.Length);
				List<string> cardList = new List<string> ();
				foreach (string cardId in cardByGroup) {
					cardList.Add (cardId);
				}
				deck = new GameSystemControl.Deck () {
					friendlyName = "playerTeam",
					deckId = "self",
					cards = cardList
				};
			}
			foreach (string cardId in deck.cards) {
				Debug.Log ("Will serve as soldier : " + cardId);
				// play_number advances only for cards found in allCards, so unknown ids do not
				// count toward panel size.
				if (GameSystemControl.allCards.TryGetValue (cardId, out card)) {
					// hero's health and attack points for the current card and tier level
					temp_hp = temp_hp + card.tiers [cardTier].hp;
					temp_attack = temp_attack + card.tiers [cardTier].atk;
					//Mana for fight
					total_mana += card.mana;

					heroesThisPanel.Add (cardId);
					if ((play_number % maxSoldierPerPanel == 0) || play_number == deck.cards.Count) {
						GameObject panelReference = transform.Find (getPanelName (order++, position)).gameObject;
						Debug.Log ("Panel Reference : " + panelReference);
						// copy content
						List<string> panelMemberOrder = new List<string> (heroesThisPanel);
						List<GameObject> references = new List<GameObject> ();
						Panel pan = new Panel () {
							healthPoint = temp_hp,
							attackPoint = temp_attack,
							soldiers = panelMemberOrder,
							initHealthPoint = temp_hp,
							reference = panelReference,
							soldierReferences = references
						};

						if (position == "Top") {
							battleInfo.panelsTeamB.Add (pan);
						} else {
							battleInfo.panelsTeamA.Add (pan);
						}

						Debug.Log ("Count of panel in team A" + battleInfo.panelsTeamA.Count);
						total_hp += temp_hp;
						total_attack += temp_attack;

						temp_hp = 0;
						temp_attack = 0;
						heroesThisPanel.Clear ();

					}

					//Finished adding the hero to team and setting initial stats.
					play_number++;
				}
			}

		}
        //Sum of stats
        if (position == "Top") {
            // Mana is recorded only for the Bottom team, which is the one checkMana charges.
            battleInfo.teamBSumAttack = total_attack;
            battleInfo.teamBSumHp = total_hp;
        }
        else
        {
            battleInfo.teamASumAttack = total_attack;
            battleInfo.teamASumHp = total_hp;
            battleInfo.manaRequired = total_mana;
        }
	}

	/// <summary>
	/// Hides slots from totalCurrentPanels up to index 2; a team with 0 panels loses all three.
	/// </summary>
	void removeEmptyPanel(string position, int totalCurrentPanels){
		if (totalCurrentPanels < 3) {
			while (totalCurrentPanels < 3) {
				GameObject temp = transform.Find (getPanelName (totalCurrentPanels++, position)).gameObject;
				temp.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Example: col 1 and side 2 give "battleAttack2b"; any col above 2 falls back to "a".
	/// </summary>
	string getAnimationClip (int col, int side)
	{
		// Format 'battleAttack' + side + <col as an alpha number>
		string animationClip = "battleAttack";
		animationClip = animationClip + side;
		switch (col) {
		case 0:
			animationClip += "a";
			break;
		case 1:
			animationClip += "b";
			break;
		case 2:
			animationClip += "c";
			break;
		default:
			animationClip += "a";
			break;
		}
		Debug.Log ("Func(getAnimationClip)/ Animation clip called is " + animationClip + " for col " + col + " and side " + side); 
		return animationClip;
	}

	/// <summary>
	/// A team is alive when any of its panels is active; a team with no panels counts as dead.
	/// </summary>
	public void updateTeamsLifeStatus ()
	{
		battleInfo.teamAalive = false;
		foreach (Panel pan in battleInfo.panelsTeamA) {
			if (pan.active) {
				battleInfo.teamAalive = true;
			}
		}
		battleInfo.teamBalive = false;
		foreach (Panel pan in battleInfo.panelsTeamB) {
			if (pan.active) {
				battleInfo.teamBalive = true;
			}
		}
		Debug.Log ("Func(updateTeamsLifeStatus)/ Team A : " + battleInfo.teamAalive + " Team B" + battleInfo.teamBalive);
	}	

	/// <summary>
	/// Example: (2, "Top") gives "PanelTopRight"; orders above 2 map to Middle.
	/// </summary>
	string getPanelName (int order, string position)
	{
		string panelArrangement;
		switch (order) {
		case 0:
			panelArrangement = "Left";
			break;
		case 1:
			panelArrangement = "Middle";
			break;
		case 2:
			panelArrangement = "Right";
			break;
		default:
			panelArrangement = "Middle";
			break;

		}
		Debug.Log ("Func(getPanelName)/ Returning a name of the panel : " + "Panel" + position + panelArrangement); 
		return "Panel" + position + panelArrangement;
	}

	/// <summary>
	/// Maps 0 to 3 onto Soldier1 to Soldier4; any other index maps to Soldier1.
	/// </summary>
	string getSoldierComponentName (int i)
	{
		string soldierName;
		switch (i) {
		case 0:
			soldierName = "Soldier1";
			break;
		case 1:
			soldierName = "Soldier2";
			break;
		case 2:
			soldierName = "Soldier3";
			break;
		case 3:
			soldierName = "Soldier4";
			break;
		default:
			soldierName = "Soldier1";
			break;
		}
		Debug.Log ("Func(getSoldierComponentName)/ Returning a name of the solider component : " + soldierName);
		return soldierName;
	}

	/// <summary>
	/// Holds at most one pending death; updateChangeHealth consumes the entry and clears
	/// deathAnimationLeft.
	/// </summary>
	public class DeathInfo
	{
		public bool deathAnimationLeft;

		public List<Panel> dyingSide;

		public int dyingCol;
	}

	/// <summary>
	/// A group of up to four cards with summed health and attack, tied to a UI object found by
	/// name. active becomes false once healthPoint reaches 0.
	/// </summary>
	public class Panel
	{

		public GameObject reference;

		public bool active = true;

		public List<string> soldiers{ get; set; }

		public List<GameObject> soldierReferences { get; set; }

		public int healthPoint { get; set; }

		public int initHealthPoint { get; set; }

		public int attackPoint{ get; set; }
	}

	/// <summary>
	/// The battle state shared by all methods: turn pointers, both teams' panels, life flags and
	/// totals computed at setup.
	/// </summary>
	public class BattleData
	{
		public int activeCol;

		public int defendingCol;

		// 1 => team A and 2 => team B
		public int activeTeam = 1;

		public List<Panel> panelsTeamA;

		public List<Panel> panelsTeamB;


		public bool teamAalive = true;

		public bool teamBalive = true;
        
		public int teamASumHp;
        
		public int teamBSumHp;
        
		public int teamASumAttack;

		public int teamBSumAttack;

		public int manaRequired;
	}

}
