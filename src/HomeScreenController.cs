/*
 * Runs the lobby scene. Start enables the deck button once cards are found and shows the profile.
 * It then reads the first-time-user progress counter from GameSystemControl to choose which guided
 * step the instruction overlay plays. The overlay's spawned button is wired back to openSummon or
 * openDeck, which move the flow into the summon and deck panels. Awake must run before Start,
 * because Start uses every reference Awake looks up. The remaining handlers load the quest scene,
 * forward modal clicks to the game controller and close the overlay.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Facebook;

public class HomeScreenController : MonoBehaviour {
	public ModalController modal;
	public OverlayController overlay;
    public GameController gameController;
    public IntructionController instructControl;
	LobbyButtonController deckButton;
    SummonController summonController;
	DeckController deckController;
    GameObject userProfile;


	/// <summary>
	/// Looks up scene objects by path. If an object is missing, Find returns null and the chained
	/// GetComponent throws here.
	/// </summary>
	void Awake(){
		deckButton = GameObject.Find("ButtonLayer/ButtonDeck").GetComponent<LobbyButtonController>();
		deckController = GameObject.Find("DeckInventory").GetComponent<DeckController>();
        userProfile = GameObject.Find("UserProfile");
        summonController = GameObject.Find("SummonLayer").GetComponent<SummonController>();

	}

	// Use this for initialization
	void Start () {
		// Any found card unlocks the deck button. With zero cards, the button keeps whatever state
		// it was given in the inspector.
		if(GameSystemControl.playerObject.foundCards > 0){
			deckButton.changeType(LobbyButtonController.ACTIVE);
		}

        if(!userProfile.activeInHierarchy){
            userProfile.SetActive(true);
        }

        //home scene's ftue tutorial

        if(GameSystemControl.checkFTUEProceedings() == 0) {
            string descriptionContent = "To find more warriors, let's go on an adventure. ";
            instructControl.playInstruction("QuestIcon", new Vector3(-570, 219, 0), true,  new Vector2(94, -346),new Vector2(800,150), descriptionContent);
            instructControl.setChevronPos(true, new Vector2(-353, 240));
            GameSystemControl.incrementProcedding();
            gameController.pushEvent("FTUE-LobbyLoaded");
            
        }
        else if(GameSystemControl.checkFTUEProceedings() >= 5 && GameSystemControl.checkFTUEProceedings() < 8) {
            instructControl.hide();
            instructControl.playInstruction("ButtonSummon", new Vector3(1324, 203, 0), false, new Vector2(-264,-124), new Vector2(850,250), "You won! But it won't be so easy next time. Use Coins to get more warriors. ");
            instructControl.addListenerHomeScene(this, "openSummon");
            instructControl.setChevronPos(true, new Vector2(650, 206));
            instructControl.rotateChevron(90);
            // Example: at 5 the counter is incremented to 6. At 6 or 7 it is written as 6
            // directly, so a counter of 7 goes back to 6.
            if(GameSystemControl.checkFTUEProceedings() != 5) {
                GameSystemControl.playerObject.ftueProceeding = 6;  //force setter: if isNottutorial, proceeding should be always ge 6
            }
            else {
                GameSystemControl.incrementProcedding();
            }
            gameController.pushEvent("FTUE-BackToHome");
            gameController.pushEvent("FTUE-BtnSummonLoaded");
        }
        else if(GameSystemControl.checkFTUEProceedings() == 8) {
            instructControl.hide();
            instructControl.playInstruction("DeckButton", new Vector3(1834, 447, 0), false, new Vector2(-264, -124), new Vector2(850, 250), "A powerful warrior has joined us. Improve your team strategy by rearranging your warriors. ");
            instructControl.addListenerHomeScene(this, "openDeck");
            instructControl.setChevronPos(true, new Vector2(630,-84));
            instructControl.rotateChevron(90);
            gameController.pushEvent("FTUE-loadedDeckButton");
        }
       

        
        // Both buttons are hidden below 5. The inner test (< 6) is always true inside this block,
        // so the deck button is hidden too; Find returns null for a button that is already
        // inactive, which is left as it is.
        if(GameSystemControl.checkFTUEProceedings() < 5) {
            GameObject lockedButton = GameObject.Find("ButtonSummon");
            if(lockedButton != null) {
                lockedButton.SetActive(false);
            }
            if(GameSystemControl.checkFTUEProceedings() < 6) {
                lockedButton = GameObject.Find("ButtonDeck");
                if(lockedButton != null) {
                    lockedButton.SetActive(false);
                }
            }
        }

        // The deck panel starts hidden whichever branch ran, including none.
        deckController.hide();
		
	}

    /// <summary>
    /// Invoked by the overlay's spawned button. The summon controller receives the overlay and game
    /// controller so it can continue the guided flow itself.
    /// </summary>
    public void openSummon() {
        Debug.Log("Open Summon Called from home scene controller");
        userProfile.SetActive(true);
        instructControl.rotateChevron(0);
        gameController.pushEvent("FTUE-BtnSummon-clicked");
        summonController.setIC(instructControl, gameController);
        summonController.open();
    }

    /// <summary>
    /// Logs the click and straightens the chevron before advancing the counter, which keeps the
    /// deck step from replaying on the next lobby load.
    /// </summary>
    public void openDeck() {
        gameController.pushEvent("FTUE-DeckButton-clicked");
        instructControl.rotateChevron(0);
        GameSystemControl.incrementProcedding();
        instructControl.hide();
        deckController.ftueOpener(instructControl);
    }


	public void onQuestButtonClick(){
		// Loads scene build index 2, so reordering the build list changes the target.
		Application.LoadLevel(2) ;
	}

	/// <summary>
	/// Both ACTIVE and HIGHLIGHTED open the deck; only INACTIVE blocks it.
	/// </summary>
	public void deckButtonClick(){
		if(deckButton.state != LobbyButtonController.INACTIVE)
			deckController.open();
	}

	public void onCloseModalClick(){
		gameController.clickEvent("Close-Modal-Button");
	}

	public void closeOverlay(){
		modal.hide();
		overlay.hide();
	}
}
