/*
 * Runs one battle screen between the player's three army panels and either an enemy deck spread
 * over up to three top panels or a single boss, then pays out gold, xp and a random card. A caller
 * is expected to call activate, then setEnemy or setBoss, then startBattle, and to poll isDone for
 * the end. In long mode Update drives a turn loop: each turn one panel hits the first living
 * opposing panel, and the next turn waits on animationLock until every panel's animation ends. In
 * short mode automaticBattleResolve decides the outcome at once from the static HP and attack
 * sums. On victory both paths reach showBattleReport, and the static sums are zeroed by
 * cleanTeamRecords when the object is destroyed or the report is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewBattleController : MonoBehaviour {

    /// <summary>
    /// Selects the mode. Only the value BATTLE_LONG is tested, so any other value runs the short,
    /// automatic battle; being public, it can be set per prefab in the Inspector.
    /// </summary>
    public int battleImplementation = BATTLE_LONG;
    /// <summary>
    /// Starts as a normal enemy battle, and setBoss switches it to BOSS_BATTLE. BOSS_BATTLE and
    /// BATTLE_LONG share the value 1, but each is only compared against its own field.
    /// </summary>
    int battleType = BATTLE_SHORT;
    /// <summary>
    /// 1-based column of the panel whose turn it is, cycling from 1 to COL_LIMIT; battleActiveTeam
    /// says which side that column belongs to.
    /// </summary>
    int battleActiveCol = 1;
    int battleActiveTeam = 1; //1 -> player | 2 -> enemy
    /// <summary>
    /// Recomputed by checkTeamsAlive after every turn; Update calls postBattle once either of them
    /// turns false.
    /// </summary>
    bool teamAalive = true, teamBalive = true;
    /// <summary>
    /// Number of columns in one round: the larger panel count of the two sides for deck battles, or
    /// the player's panel count for boss battles and after resetSides.
    /// </summary>
    private int COL_LIMIT = 3;

    public static int BOSS_BATTLE = 1, BATTLE_LONG = 1, BATTLE_SHORT = 2;

    private GameController gameController;
    private IntructionController instructControl;
    private string questCode;
    private int battleIdentifier;

    private GameObject armyLayer, statsLayer, celebrationLayer, cardAsRewardLayer, shortBattleLayer, battleResolveLayer;
    private bool battleActive, skipAnimation, battleVictory, cardCollected;
    public bool battleRetreated;

    /// <summary>
    /// Static so the static play methods can reach them without an instance; each Awake overwrites
    /// them with the children of the newest battle object.
    /// </summary>
    public static GameObject effectPanelHitting, effectPanelDamage;

    public static AudioSource soundSource;
    public AudioClip combatAttack, defeatBattleClip, victoryClip;

    private int defenderIndex, attackerIndex;
    /// <summary>
    /// animationLock stops continueBattle from starting another turn until checkAllAnimationLocks
    /// finds no panel still animating. battleDone is what isDone reports to the caller.
    /// </summary>
    private bool animationLock, battleDone;
    /// <summary>
    /// Static, so the values outlive a battle object until cleanTeamRecords zeroes them. They feed
    /// the compare layer text and the short-mode verdict.
    /// </summary>
    public static int teamASumHp = 0, teamBSumHp = 0, teamASumAtk = 0, teamBSumAtk = 0;

    /// <summary>
    /// Plain data holder for a boss's stats; alive starts true.
    /// </summary>
    public class Boss
    {
        // Getters
        public int healthPoint { get; set; }
        public string imageSrc { get; set; }
        public int initHealthPoint { get; set; }
        public bool alive = true;
        public int attackPoint { get; set; }
        public BossController controller;
    }

    BossController bossController;
    List<PanelController> playerPanels, enemyPanels;

    //Reward representation.
    public class Reward
    {
        // Getters
        public int goldReward { get; set; }
        /// <summary>
        /// Card codes separated by '|', e.g. "c1|c2|c3"; cardRewardShow picks one of them at
        /// random.
        /// </summary>
        public string cardReward { get; set; }
        public int xpReward { get; set; }
        /// <summary>
        /// Stays null until cardRewardShow stores the drawn code here, whether or not that code is
        /// found in allCards.
        /// </summary>
        public string cardPicked = null;
    }

    //Celebration layer prefabs.
    Animator celebrationAnim;
    Reward battleRewards;
    GameObject starPrefab;
    DeckController deckController;
    /// <summary>
    /// When true, activate hides the short layer's DeckButton and startBattle leaves the long-mode
    /// SkipButton hidden.
    /// </summary>
    public bool hideSkipButton;
    GameObject skipButton, reportLayer;

    #region Unity Methods

    /// <summary>
    /// Looks up every child layer by name; a missing child makes transform.Find return null, and
    /// the .gameObject access then throws. Doing this in Awake means the references are ready for
    /// setup calls made right after Instantiate, which run before Start.
    /// </summary>
    private void Awake(){
        Debug.Log("Battle Layer Prefab AWAKE called ");
        this.statsLayer = transform.Find("StatsLayer").gameObject;
        this.armyLayer = transform.Find("ArmyLayer").gameObject;
        this.reportLayer = transform.Find("BattleRewardLayer").gameObject;
        this.cardAsRewardLayer = transform.Find("CardRewardLayer").gameObject;
        this.celebrationLayer = transform.Find("CelebrationLayer").gameObject;
        this.celebrationAnim = celebrationLayer.GetComponent<Animator>();
        NewBattleController.effectPanelHitting = transform.Find("EffectPanelHitting").gameObject;
        NewBattleController.effectPanelDamage = transform.Find("EffectPanelDamage").gameObject;
        this.shortBattleLayer = transform.Find("StatsLayerShortBattle").gameObject;
        battleResolveLayer = transform.Find("BattleResolveResultLayer").gameObject;
        this.playerPanels = new List<PanelController>();
        this.enemyPanels = new List<PanelController>();
        skipButton = transform.Find("SkipButton").gameObject;
    }

    /// <summary>
    /// Hides every overlay. Of the two stats layers it hides only the one for the other mode, so
    /// the layer activate showed for this mode stays visible.
    /// </summary>
    private void Start(){
        Debug.Log("Battle Layer Prefab START called ");
        this.armyLayer.SetActive(false);
        NewBattleController.effectPanelHitting.SetActive(false);
        NewBattleController.effectPanelDamage.SetActive(false);
        this.celebrationLayer.SetActive(false);
        skipButton.SetActive(false);
        reportLayer.SetActive(false);
        cardAsRewardLayer.SetActive(false);
        battleResolveLayer.SetActive(false);
        if(battleImplementation == BATTLE_LONG){
            shortBattleLayer.SetActive(false);
        }else{ //STATS_LAYER
            statsLayer.SetActive(false);
        }
    }

    /// <summary>
    /// Only long mode is driven per frame. A frame may pass over several skipped turns but plays at
    /// most one hit before the lock pauses it. Once a team is dead, postBattle clears battleActive,
    /// so it runs a single time.
    /// </summary>
    private void Update(){ 
        if(battleImplementation == BATTLE_LONG){
            if(battleActive){
                if(teamAalive && teamBalive){
                    continueBattle();
                    checkAllAnimationLocks();
                }else{
                    postBattle();
                }
            }
        }
    } //Called per frame.

    #endregion

    #region Battle Methods
    /// <summary>
    /// Stores the battle's context and logs a "prepScreen" event. Event names are "Battle" + id +
    /// "-" + quest + "-step-", plus "bb" for boss battles: id 3 and quest "q1" give
    /// "Battle3-q1-prepScreen-bb". battleType is read at call time, so "bb" appears here only if
    /// setBoss ran first.
    /// </summary>
    public void activate(GameController gc, int bi, string qc, AudioSource source, Reward br, GameObject sp, DeckController dc, IntructionController ic){
        Debug.Log("Battle Activated.");
        battleRewards = br;
        gameController = gc;
        starPrefab = sp;
        deckController = dc;
        battleIdentifier = bi;
        questCode = qc;
        soundSource = source;
        instructControl = ic;
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-prepScreen-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        if(battleImplementation == BATTLE_LONG){
            statsLayer.SetActive(true);
        }else{
            shortBattleLayer.SetActive(true);
            if(hideSkipButton) shortBattleLayer.transform.Find("DeckButton").gameObject.SetActive(false);
            // Each call adds one more click listener to the DeckButton.
            shortBattleLayer.transform.Find("DeckButton").GetComponent<Button>().onClick.AddListener(() => {openDeck();});
        }
    } 

    /// <summary>
    /// In long mode, setting battleActive hands control to Update. In short mode, enabling the
    /// layer's Animator and starting automaticBattleResolve decides the outcome without any
    /// per-frame turns.
    /// </summary>
    public void startBattle(){
        if(battleImplementation == BATTLE_LONG){
            statsLayer.SetActive(false);
            armyLayer.SetActive(true);
            battleActive = true;
            if(!hideSkipButton) skipButton.SetActive(true);
        }else{
            shortBattleLayer.GetComponent<Animator>().enabled = true;
            StartCoroutine(automaticBattleResolve());
        }
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-startClicked-" + (battleType==BOSS_BATTLE?"bb":string.Empty));
    }

    public bool isDone(){ 
        return battleDone;
    }

    /// <summary>
    /// Recentres the shared hit effect on its current parent and shows it; nothing here hides it
    /// again.
    /// </summary>
    public static void playEffectOnImage(){
        effectPanelHitting.transform.localPosition = Vector3.zero;
        NewBattleController.effectPanelHitting.SetActive(true);
    }
    /// <summary>
    /// Reparents the shared damage effect with worldPositionStays false, so position is read in the
    /// new parent's local space, and enlarges it to 1.5; playDamageHide hides it and restores scale
    /// 1.
    /// </summary>
    public static void playDamageEffect(Transform parent, Vector2 position, bool scale){
        effectPanelDamage.transform.SetParent(parent, false);
		effectPanelDamage.transform.localPosition = position;
        NewBattleController.effectPanelDamage.GetComponent<RectTransform>().localScale = new Vector2(1.5f,1.5f);
        NewBattleController.effectPanelDamage.SetActive(true);
    }
    public static void playDamageHide(){
        NewBattleController.effectPanelDamage.SetActive(false);
        NewBattleController.effectPanelDamage.GetComponent<RectTransform>().localScale = new Vector2(1.0f,1.0f);
    }

    /// <summary>
    /// Splits the enemy deck into batches of up to four card codes joined by '|' and gives each
    /// batch to the next top panel. With six cards a to f, "a|b|c|d" goes to PanelTopLeft at the
    /// fourth card and "e|f" to PanelTopMiddle at the last card, which leaves counter at 3. The
    /// deck must exist and hold at least one card, since later code reads enemyPanels[0].
    /// </summary>
    public void setEnemy(string deckCode){
        GameSystemControl.Deck deckE;
        string currentBatch = string.Empty;
        int cardController = 1;
        int counter = 1;
        if(GameSystemControl.allDecks.TryGetValue(deckCode, out deckE)){
            int totalDeckCount = deckE.cards.Count;
            foreach(var cardCode in deckE.cards){
                currentBatch = currentBatch + cardCode;
                if(cardController % 4 == 0 || cardController == totalDeckCount){
                    PanelController pc = transform.Find("ArmyLayer/" + getPanelName(false, counter++)).GetComponent<PanelController>();
                    enemyPanels.Add(pc);
                    pc.init(currentBatch);
                    currentBatch = string.Empty;
                }else{
                    currentBatch += "|";
                }
                cardController++;
            }
        }
        // Removes the top panels that received no batch; counter is the next unused panel number.
        while(counter < 4){
            Destroy(transform.Find("ArmyLayer/" + getPanelName(false,counter++)).gameObject);
        }
        // Deck battles have no boss, so its object is removed.
        Destroy(transform.Find("ArmyLayer/Boss").gameObject);

        setPlayerTeam();

        // COL_LIMIT takes the larger side, and findDefenderAndAttacker skips the turns for columns
        // the smaller side lacks.
        if(enemyPanels.Count > playerPanels.Count){
            this.COL_LIMIT = enemyPanels.Count;
        }else{
            this.COL_LIMIT = playerPanels.Count;
        }
        setCompareValues();
    } 
    /// <summary>
    /// The boss takes the enemy side alone, so all three top panels are destroyed and the enemy
    /// sums come straight from the boss's atk and hp. bossId must be in allBosses, because later
    /// turns use bossController without a null check.
    /// </summary>
    public void setBoss(int bossId){
        battleType = BOSS_BATTLE;
        GameSystemControl.Boss boss;
        if(GameSystemControl.allBosses.TryGetValue(bossId, out boss)){
            bossController = transform.Find("ArmyLayer/Boss").GetComponent<BossController>();
            bossController.init(boss);
            teamBSumAtk = boss.atk;
            teamBSumHp = boss.hp;
        }
        int counter = 1;
        while(counter < 4){
            Destroy(transform.Find("ArmyLayer/" + getPanelName(false,counter++)).gameObject);
        }

        setPlayerTeam();

        // The boss has no columns, so a round covers the player's panels only.
        this.COL_LIMIT = playerPanels.Count;
        setCompareValues();
    } 

    /// <summary>
    /// Also true before the battle ends, since battleVictory starts false.
    /// </summary>
    public bool isDefeat(){
        return !battleVictory;
    }

    public void passGameControl(GameController gc){
        this.gameController = gc;
    }

    /// <summary>
    /// Only sets the public flag and logs the event; nothing in this class reads battleRetreated or
    /// stops the battle.
    /// </summary>
    public void retreatBattle(){
        battleRetreated = true;
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-retreat-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
    }

    /// <summary>
    /// Player sums are always cleared, enemy sums only when both is true. resetSides passes false
    /// because the enemy side is unchanged.
    /// </summary>
    private void cleanTeamRecords(bool both){
        teamASumAtk = 0;
        teamASumHp = 0;
        if(both){
            teamBSumAtk = 0;
            teamBSumHp = 0;
        }
    }

    /// <summary>
    /// The static sums outlive this object, so they are zeroed first to keep them out of the next
    /// battle.
    /// </summary>
    public void destroy(){
        this.cleanTeamRecords(true);
        Destroy(gameObject);
    }

    #endregion

    #region DuringBattle methods

    public void openDeck(){
        Debug.Log(this);
        deckController.openDuringBattle(this);
    }

    /// <summary>
    /// Rebuilds the player side after the army has changed: it clears the panels and player sums,
    /// reloads the three army slots and refreshes the compare layer. COL_LIMIT is set to the player
    /// count even in deck battles.
    /// </summary>
    public void resetSides(){
        Debug.Log("Called Reset Sides.");
        playerPanels.Clear();
        this.cleanTeamRecords(false);
        setPlayerTeam();
        this.COL_LIMIT = playerPanels.Count;
        setCompareValues();
    }

    #endregion

    #region PostBattle methods
    /// <summary>
    /// Bound to NextButton by automaticBattleResolve. A victory leads to the report; a defeat ends
    /// the battle at once.
    /// </summary>
    public void battleResultDisplayed(bool victory){
        battleResolveLayer.SetActive(false);
        if(victory){
            showBattleReport();
        }else{
            battleDone = true;
        }
    }

    /// <summary>
    /// Each call credits gold and xp to the player and draws another reward card. It is reached
    /// from resultDisplay in long mode and from battleResultDisplayed in short mode.
    /// </summary>
    public void showBattleReport(){
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-battleReportLoaded-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        reportLayer.transform.Find("Result/GoldIcon/Value").GetComponent<Text>().text = battleRewards.goldReward + string.Empty;
        reportLayer.transform.Find("Result/XpIcon/Value").GetComponent<Text>().text = battleRewards.xpReward + string.Empty;
        GameSystemControl.playerObject.changeGold(battleRewards.goldReward, true);
        GameSystemControl.playerObject.updateXpByX(battleRewards.xpReward);
        reportLayer.SetActive(true);
        cardRewardShow();
    }

    /// <summary>
    /// cardCollected makes repeated taps do nothing. The animation restarts from time 0, and
    /// disappearCard moves the card after it has played for a second.
    /// </summary>
    public void collectCardReward(){
        if(!cardCollected){
            gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-battleCardCollected-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
            cardAsRewardLayer.GetComponent<Animator>().Play("cardDisappear", -1, 0.0f);
            cardCollected = true;
            StartCoroutine(disappearCard());
        }
    }

    public void battleReportSeen(){
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-battleReportSeen-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        battleDone = true;
    }

    #endregion

    #region Skip animation
    /// <summary>
    /// skipAnimation mutes combat sounds in continueBattle and drops the 3-second wait in
    /// resultDisplay; every player panel, and the boss or each enemy panel, is told to skip too.
    /// </summary>
    public void skipWholeBattle(){
        skipAnimation = true;
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-skipPressed-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        skipButton.SetActive(false);
        if(battleType == BOSS_BATTLE){
            bossController.skipAnimation();
        }else{
            foreach(var pc in enemyPanels){
                pc.skipAnimation();
            }
        }
        foreach(var pc in playerPanels){
            pc.skipAnimation();
        }
    }

    #endregion

    #region Private methods.
    private void cardRewardShow(){
        // Random.Range with ints excludes the upper bound, so for "c1|c2|c3" the index is 0, 1 or
        // 2 with equal chance.
        string[] pickableCards = battleRewards.cardReward.Split('|');
        int randomIndex = UnityEngine.Random.Range(0, pickableCards.Length);
        battleRewards.cardPicked = pickableCards[randomIndex];
        GameSystemControl.Card card;
        // An unknown code shows no card and grants nothing, though cardPicked still holds it.
        if(GameSystemControl.allCards.TryGetValue(battleRewards.cardPicked, out card)){
            Texture mainTexture = (Texture)Resources.Load("soldiers/ei_big_" + card.imageSrc);
            // The stats shown come from the card's first tier.
            cardAsRewardLayer.transform.Find("CardSpace/Cardv2/Values/HpValue").GetComponent<Text>().text = card.tiers[0].hp.ToString();
            cardAsRewardLayer.transform.Find("CardSpace/Cardv2/Values/AttackValue").GetComponent<Text>().text = card.tiers[0].atk.ToString();
            cardAsRewardLayer.transform.Find("CardSpace/Cardv2/Mana/Value").GetComponent<Text>().text = card.mana.ToString();	
            Transform starsTransform = cardAsRewardLayer.transform.Find("CardSpace/Cardv2/Stars");
            cardAsRewardLayer.transform.Find("CardSpace/Cardv2/CharacterTexture").GetComponent<RawImage>().texture = mainTexture;	
            cardAsRewardLayer.transform.Find("CardSpace/Cardv2/Name").GetComponent<Text>().text = card.friendlyName;	
            // Spawns one star per card star, each shifted 60 units per step from the prefab's
            // local x, so three stars sit at offsets 120, 60 and 0.
            for(int i = card.stars ; i > 0 ; i--){
                GameObject instantiatedStar = (GameObject) Instantiate(starPrefab, starPrefab.transform.position, Quaternion.identity);
                instantiatedStar.transform.SetParent(starsTransform, false);
                instantiatedStar.transform.localPosition = new Vector2(instantiatedStar.transform.localPosition.x + (i-1)*60, instantiatedStar.transform.localPosition.y);
            }
            GameSystemControl.playerObject.foundCards++;
            cardAsRewardLayer.SetActive(true);
            Debug.Log("CARD WON: " +battleRewards.cardPicked);
            // The card joins the army when pushCardToArmy accepts it and goes to the inventory
            // otherwise.
            if(!GameSystemControl.playerObject.pushCardToArmy(battleRewards.cardPicked)){
                GameSystemControl.playerObject.addCardToInventory(battleRewards.cardPicked);
            }
        }
    }

	/// <summary>
	/// Short mode also fills the soldier stamps and gives both the Defeat and Victory result
	/// variants the player leader's texture, before automaticBattleResolve hides one of them.
	/// </summary>
	private void setCompareValues(){
        if(battleImplementation == BATTLE_LONG){ 
            this.setTextureAndValuesCompareLayer(statsLayer);
        }else{
            this.setTextureAndValuesCompareLayer(shortBattleLayer);
            fillTeamSides();
            battleResolveLayer.transform.Find("Defeat/CardPlayer").GetComponent<RawImage>().texture = (Texture)Resources.Load("soldiers/ei_big_" + playerPanels[0].leaderImage);
            battleResolveLayer.transform.Find("Victory/CardPlayer").GetComponent<RawImage>().texture = (Texture)Resources.Load("soldiers/ei_big_" + playerPanels[0].leaderImage);
        }
    }
    /// <summary>
    /// Plays turns until a hit sets animationLock or a side is dead. A turn that finds no valid
    /// pair does not lock, so skipped turns pass within the same frame. In deck battles the sides
    /// alternate; with COL_LIMIT 3 the order is player col 1, enemy col 1, player col 2, enemy col
    /// 2, player col 3, enemy col 3, then back to col 1.
    /// </summary>
    private void continueBattle(){
        //If defender and attacker did not fight yet.
        while(!animationLock && teamAalive && teamBalive){
            if(findDefenderAndAttacker()){
                if(!skipAnimation){
                    StartCoroutine (playCombatSound());
                }
                animationLock = true;
            }
            Debug.Log("Inside contrinue battle : Active Col " + battleActiveCol + ", battleActiveTeam " + battleActiveTeam + " <== ");
            checkTeamsAlive();
            // Boss trace with COL_LIMIT 3: the player turns at cols 1 and 2 call moveCol. At col
            // 3, switchTeam hands the turn to the boss with the column unchanged. After the boss,
            // switchTeam returns to the player and, since col equals COL_LIMIT, wraps the column
            // to 1.
            if((battleType == BOSS_BATTLE && battleActiveTeam == 2) || (battleType == BOSS_BATTLE && battleActiveCol == COL_LIMIT) || (battleType != BOSS_BATTLE)){
                switchTeam();
            }else{
                moveCol();
            }
        }
    }
    /// <summary>
    /// Rebuilds both flags from scratch: a side lives while any of its panels lives. A dead enemy
    /// side counts as victory even if the player side died in the same check, and a dead side sets
    /// animationLock to end the loop in continueBattle.
    /// </summary>
    private void checkTeamsAlive(){
        teamAalive = false;
        teamBalive = false;
        foreach(PanelController pc in playerPanels){
            if(pc.isAlive()) teamAalive = true;
        }
        if(battleType == BOSS_BATTLE){
            if(bossController.isAlive()) teamBalive = true;
        }else{
            foreach(PanelController pc in enemyPanels){
                if(pc.isAlive()) teamBalive = true;
            }
        }
        if(!teamBalive) battleVictory = true;
        if(!teamAalive || !teamBalive) animationLock = true;
    }

    /// <summary>
    /// Plays one hit for the current turn and returns whether it happened. Despite the names,
    /// defenderPanel is the acting side's panel at the active column and supplies attack(), while
    /// attackerPanel is the first living panel of the other side and receives the hit. The boss
    /// branch follows the same pattern: a player column hits the boss, or the boss hits the first
    /// living player panel.
    /// </summary>
    private bool findDefenderAndAttacker(){
        bool changed = false;
        if(battleType == BOSS_BATTLE){
            PanelController playerPanel;
            if(battleActiveTeam == 1){
                playerPanel = playerPanels[this.battleActiveCol-1];
                if(playerPanel.isAlive() && bossController.isAlive()){
                    bossController.hitWithValue(playerPanel.attack());
                    this.squeezePanels(true,this.battleActiveCol-1);
                    changed = true;
                }
            }else{
                int index = 0;
                // Walks from the first panel to the first living one. If none lives, the last
                // panel is kept and the isAlive check below blocks the hit; at least one player
                // panel must exist.
                playerPanel = playerPanels[index++];
                while(!playerPanel.isAlive() && index < playerPanels.Count){
                    playerPanel = playerPanels[index++];
                }
                if(playerPanel.isAlive() && bossController.isAlive()){
                    playerPanel.hitWithValue(bossController.attack());
                    changed = true;
                }
            }
        }else{
            Debug.Log("Finding defender and attacker.");
            PanelController defenderPanel = new PanelController();
            PanelController attackerPanel = new PanelController();
            List<PanelController> opposition = new List<PanelController>();

            bool refreshLine = false;
            if(battleActiveTeam == 1){
                // A side with fewer panels than the active column loses that turn; for example, an
                // enemy with two panels skips col 3 when COL_LIMIT is 3.
                if(this.playerPanels.Count >= this.battleActiveCol){
                    opposition = enemyPanels;
                    defenderPanel = this.playerPanels[this.battleActiveCol-1];
                }else{
                    refreshLine = true;
                }
            }else{
                if(this.enemyPanels.Count >= this.battleActiveCol){
                    defenderPanel = this.enemyPanels[this.battleActiveCol-1];
                    opposition = playerPanels;
                }else{
                    refreshLine = true;
                }
            }
            if(!refreshLine && defenderPanel.isAlive()){
                int index = 0;
                attackerPanel = opposition[index++];
                while(!attackerPanel.isAlive() && index < opposition.Count){
                    attackerPanel = opposition[index++];
                }
                if(attackerPanel.isAlive() && defenderPanel.isAlive()){
                    attackerPanel.hitWithValue(defenderPanel.attack()); 
                    // The row squeezed is the acting side's, so it is the player's row on the
                    // player's turn.
                    this.squeezePanels(battleActiveTeam == 1,this.battleActiveCol-1);
                    changed = true;
                }
            }
        }
        return changed;
    }

    /// <summary>
    /// Calls squeeze on the other panels of a row, given the 0-based index of the panel that just
    /// acted; the flag pairs depend only on that index. Counts are checked where a panel may be
    /// missing, and index 2 implies three panels.
    /// </summary>
    void squeezePanels(bool isBottom, int indexAttacker){
        List<PanelController> panelsToSqueeze;
        if(isBottom){
            panelsToSqueeze = playerPanels;
        }else{
            panelsToSqueeze = enemyPanels;
        }
        if(indexAttacker == 0){
            if(panelsToSqueeze.Count > 1) panelsToSqueeze[1].squeeze(false, true);
            if(panelsToSqueeze.Count > 2) panelsToSqueeze[2].squeeze(false, false);
        }else if(indexAttacker == 1){
            panelsToSqueeze[0].squeeze(false, false);
            if(panelsToSqueeze.Count > 2) panelsToSqueeze[2].squeeze(false, false);
        }else if(indexAttacker == 2){
            panelsToSqueeze[0].squeeze(false, false);
            panelsToSqueeze[1].squeeze(true, false);
        }
    }

    /// <summary>
    /// Wraps past COL_LIMIT back to 1, e.g. from 3 to 1 when COL_LIMIT is 3.
    /// </summary>
    private void moveCol(){
        Debug.Log("MOVING THE COLUMN !!");
        battleActiveCol++;
        if(battleActiveCol > COL_LIMIT){
            battleActiveCol = 1;
        }
    }

    /// <summary>
    /// Going from the enemy back to the player ends a pair of turns, so the column advances. In
    /// boss battles this happens only when the player's round has reached its last column.
    /// </summary>
    private void switchTeam(){
        if(battleActiveTeam == 1){
            battleActiveTeam = 2;
        }else{
            battleActiveTeam = 1;
            if((battleType == BOSS_BATTLE && battleActiveCol == COL_LIMIT) || (battleType != BOSS_BATTLE)){
                moveCol();
            }
        }
    }

    /// <summary>
    /// battleActive is cleared first so that Update does not run this again.
    /// </summary>
    private void postBattle(){
        battleActive = false;
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-completed-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        StartCoroutine(resultDisplay());
        if(battleVictory){
            gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-victory-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        }else{
            gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-defeat-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        }
    }

    private void setPlayerTeam(){
                string currentBatch;
                // Army slots 1 to 3 map to PanelBottomLeft, Middle and Right, but filled slots are
                // appended in order, so list positions can differ from slots. With slot 1 empty,
                // playerPanels[0] is PanelBottomMiddle and column 1 refers to it.
                for(int index = 0; index < 3; index ++){ //Player has always 3 panels
                    currentBatch = GameSystemControl.playerObject.getArmyByNum(index+1);
                    // An empty army slot hides its panel, so a deck change mid-battle can fill it
                    // again. Later code reads playerPanels[0], so at least one army slot must be filled.
                    if(!currentBatch.Equals(string.Empty)){
                        PanelController pc = transform.Find("ArmyLayer/" + getPanelName(true, index+1)).GetComponent<PanelController>();
                        pc.gameObject.SetActive(true);
                        playerPanels.Add(pc);
                        pc.init(currentBatch);
                    }else{
                        Transform t = transform.Find("ArmyLayer/" + getPanelName(true, index+1));
                        if(t != null){
                            t.gameObject.SetActive(false);
                        }
                    }
                }
    }

	/// <summary>
	/// Unless skipping, waits 3 seconds before showing the celebration. It then plays the victory
	/// or defeat animation and sound and, 2 seconds later, opens the report on victory or marks the
	/// battle done on defeat.
	/// </summary>
	private IEnumerator resultDisplay(){
        if(!celebrationAnim.isActiveAndEnabled) celebrationAnim.enabled = true; 
        if(!skipAnimation) yield return new WaitForSeconds(3.0f);
		celebrationLayer.SetActive(true);
        if(battleVictory){
            celebrationAnim.Play("newBattleVictory", -1, 0f);
            soundSource.PlayOneShot(victoryClip, 1.0f);
            yield return new WaitForSeconds(2.0f);
            showBattleReport();
        }else{
            celebrationAnim.Play("newBattleDefeat", -1, 0f);
            soundSource.PlayOneShot(defeatBattleClip, 1.0f);
            yield return new WaitForSeconds(2.0f);
            battleDone = true;
        }
	}

    /// <summary>
    /// Compares how long each side survives the other's attack: player HP over enemy attack against
    /// enemy HP over player attack. With player hp 300, atk 50 and enemy hp 200, atk 40, 7.5 beats
    /// 4, so it is a victory. A tie counts as defeat because the test is strict; a zero divisor
    /// gives infinity, and 0/0 gives NaN, which makes the test false.
    /// </summary>
    private IEnumerator automaticBattleResolve(){
        battleVictory = (float)teamASumHp/teamBSumAtk > (float)teamBSumHp/teamASumAtk;
        if(battleVictory){
            // Only the result variant that matches the verdict stays visible.
            battleResolveLayer.transform.Find("Defeat").gameObject.SetActive(false);
        }else{
            battleResolveLayer.transform.Find("Victory").gameObject.SetActive(false);
        }
        // Each run adds a handler that reports the stored verdict when NextButton is pressed.
        battleResolveLayer.transform.Find("NextButton").GetComponent<Button>().onClick.AddListener(() => {battleResultDisplayed(battleVictory);});
        yield return new WaitForSeconds(2.4f);
        battleActive = false;
        if(battleVictory){
            celebrationAnim.Play("newBattleVictory", -1, 0f);
            soundSource.PlayOneShot(victoryClip, 1.0f);
        }else{
            celebrationAnim.Play("newBattleDefeat", -1, 0f);
            soundSource.PlayOneShot(defeatBattleClip, 1.0f);
        }
        gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-completed-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        if(battleVictory){
            gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-victory-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        }else{
            gameController.pushEvent("Battle" + battleIdentifier + "-" + questCode + "-defeat-"+ (battleType==BOSS_BATTLE?"bb":string.Empty));
        }
        battleResolveLayer.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        soundSource.clip = null;
	}

    /// <summary>
    /// Waits one second for the cardDisappear animation, then moves the card under the report's
    /// CardReward slot in that slot's local space and hides the card layer.
    /// </summary>
    private IEnumerator disappearCard(){
        yield return new WaitForSeconds(1.0f);
        Transform cardWon = cardAsRewardLayer.transform.Find("CardSpace").GetChild(0); 
        cardWon.SetParent(reportLayer.transform.Find("CardReward"), false); 
        cardAsRewardLayer.SetActive(false);
        // When checkFTUEProceedings returns 4, a tutorial pointer is placed on the report's OK
        // control with this object registered as listener, and incrementProcedding is called.
        if(GameSystemControl.checkFTUEProceedings() == 4){
            instructControl.hide();
            instructControl.playInstruction("ReportOk", new Vector3(-131,129,0), false, new Vector2(1358f,-245f), new Vector2(850f, 250f), "Blank");
            instructControl.addListenerFromBattleLayer(this);
            instructControl.hideArjun();
            instructControl.setChevronPos(true, new Vector2(823, -180));
            GameSystemControl.incrementProcedding();
            gameController.pushEvent("FTUE-reportOkBtn");
        }
    }

    /// <summary>
    /// Zeroes the static sums, advances the player to the next quest and loads the scene at build
    /// index 1.
    /// </summary>
    public void reportOk(){
        this.cleanTeamRecords(true);
        GameSystemControl.showUserProfile();
		GameSystemControl.playerMoveNextQuest();
		Application.LoadLevel(1);
    }

    /// <summary>
    /// Writes the four static sums as text and loads leader textures from Resources under
    /// "soldiers/ei_big_" plus the image name; leader names are written only in long mode. Needs
    /// playerPanels[0], and enemyPanels[0] in deck battles.
    /// </summary>
    private void setTextureAndValuesCompareLayer(GameObject layer){
        layer.transform.Find("BackgroundSumsPlayer/Hp").GetComponent<Text>().text = string.Empty + NewBattleController.teamASumHp;
        layer.transform.Find("BackgroundSumsPlayer/Attack").GetComponent<Text>().text = string.Empty + NewBattleController.teamASumAtk;
        layer.transform.Find("BackgroundSumsEnemy/Hp").GetComponent<Text>().text = string.Empty + NewBattleController.teamBSumHp;
        layer.transform.Find("BackgroundSumsEnemy/Attack").GetComponent<Text>().text = string.Empty + NewBattleController.teamBSumAtk;
        layer.transform.Find("CardPlayer").GetComponent<RawImage>().texture = (Texture)Resources.Load("soldiers/ei_big_" + playerPanels[0].leaderImage);
        if(battleImplementation == BATTLE_LONG) layer.transform.Find("CardBorderPlayer/PlayerName").GetComponent<Text>().text = playerPanels[0].leaderName;
        if(battleType == BOSS_BATTLE){
            layer.transform.Find("CardEnemy").GetComponent<RawImage>().texture = (Texture)Resources.Load("soldiers/ei_big_" + bossController.leaderImage);
            if(battleImplementation == BATTLE_LONG) layer.transform.Find("CardBorderEnemy/EnemyName").GetComponent<Text>().text = bossController.leaderName;
        }else{
            layer.transform.Find("CardEnemy").GetComponent<RawImage>().texture = (Texture)Resources.Load("soldiers/ei_big_" + enemyPanels[0].leaderImage);
            if(battleImplementation == BATTLE_LONG) layer.transform.Find("CardBorderEnemy/EnemyName").GetComponent<Text>().text = enemyPanels[0].leaderName;
        }
    }

    /// <summary>
    /// Boss battles have no enemy soldiers, so the short layer's EnemySide is destroyed.
    /// </summary>
    private void fillTeamSides(){
        setSoldiersTextureForShortBattle(playerPanels[0], "PlayerSide");
        if(battleType == BOSS_BATTLE){
            Transform enemySoldiersTransform = shortBattleLayer.transform.Find("EnemySide");
            if(enemySoldiersTransform != null)
            Destroy(enemySoldiersTransform.gameObject); 
        }else{
            setSoldiersTextureForShortBattle(enemyPanels[0], "EnemySide");
        }
    }
    /// <summary>
    /// Fills StampCards1 to StampCardsN, N being the side's child count, with soldiersImages from
    /// index 1 on; element 0 is never shown here. With three images and four stamps, stamps 1 and 2
    /// get images 1 and 2, and stamps 3 and 4 are hidden.
    /// </summary>
    private void setSoldiersTextureForShortBattle(PanelController selectedPanel, string side){
        int childCount = shortBattleLayer.transform.Find(side).childCount;
        for(int index = 0; index < childCount ; index++){
            GameObject soldierCard = shortBattleLayer.transform.Find(side + "/StampCards" + (index+1)).gameObject;
            if(index+1 < selectedPanel.soldiersImages.Count){
                soldierCard.transform.Find("CharacterTexture").GetComponent<RawImage>().texture = (Texture)Resources.Load("soldiers/ei_small_" + selectedPanel.soldiersImages[index+1]);
                soldierCard.SetActive(true);
            }else{
                soldierCard.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Overwrites animationLock with whether any panel or the boss is still animating, so the lock
    /// set by a hit in continueBattle lasts as long as the animations.
    /// </summary>
    private void checkAllAnimationLocks(){
        bool furtherAnimation = false;
        foreach(PanelController pc in playerPanels){
            if(pc.liveAnimation()){
                furtherAnimation = true;
                break;
            }
        }
        if(battleType == BOSS_BATTLE){
            if(bossController.liveAnimation()) furtherAnimation = true; 
        }else{
            foreach(PanelController pc in enemyPanels){
                if(pc.liveAnimation()){
                    furtherAnimation = true;
                    break;
                }
            }
        }
        animationLock = furtherAnimation;
    }

    /// <summary>
    /// For example, (true, 2) gives "PanelBottomMiddle" and (false, 1) gives "PanelTopLeft"; any
    /// number outside 1 to 3 maps to Left.
    /// </summary>
    private string getPanelName(bool playerPanel, int num){
        string panelName = "Panel";
        if(playerPanel){
            panelName += "Bottom";
        }else{
            panelName += "Top";
        }
        switch(num){
            case 1: panelName += "Left"; break;
            case 2: panelName += "Middle"; break;
            case 3: panelName += "Right"; break;
            default: panelName += "Left"; break;
        }
        Debug.Log("Name of panel is " + panelName);
        return panelName;
    }

    /// <summary>
    /// Plays the attack sound one second after the hit starts.
    /// </summary>
    private IEnumerator playCombatSound(){
        yield return new WaitForSeconds(1.0f);
        soundSource.PlayOneShot(combatAttack, 1.0f);
    }
    #endregion
}
