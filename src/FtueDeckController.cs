/*
 * Runs a two-step deck tutorial: first drag a warrior out of the team, then drag a new warrior in.
 * It handles the drop events that DragHandler raises through ExecuteHierarchy. The static flags
 * cardMovingOut and cardMovingIn tell DragHandler which step is live. Awake looks up the scene
 * objects and init starts the tutorial, so init needs Awake to have run. Finishing step one starts
 * prepareSecondStep, and finishing step two shows the back button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FtueDeckController : MonoBehaviour, CardExchangedWithinArmy, CardExchanged, CardOutOfArmy, ShowFtueStepAgain {

	public static bool isDone;
	/// <summary>
	/// The step callbacks ignore events until init sets this.
	/// </summary>
	public static bool active = false;
	public static bool cardMovingOut;
	/// <summary>
	/// Set by prepareSecondStep; DragHandler reads it on drop to show the layer again.
	/// </summary>
	public static bool cardMovingIn;

	IntructionController instructControl;
	GameObject ftuelayer;
	GameObject dragStep1;
	GameObject dragStep2;
	GameObject emptySlotInventory;
	GameObject backButton; //back button supportive one, launch when action is completed successfully.
	GameObject emptySlotArmy;
	Text content;

	GameController gameController;

	/// <summary>
	/// GameObject.Find skips inactive objects, so FtueLayerDeck and both empty slots must be active
	/// when this runs; transform.Find, used for the children, also finds inactive ones.
	/// </summary>
	void Awake(){
		// Find Speech Box and change the text accordingly
		content = GameObject.Find("FtueLayerDeck/SpeechBox/Content").GetComponent<Text>();
		content.text = "You can have a maximum of 4 warriors in one team. Drag a warrior out of your team. ";
		ftuelayer = GameObject.Find("FtueLayerDeck");
		emptySlotInventory = GameObject.Find("EmptySlotInventory");
		emptySlotArmy = GameObject.Find("EmptySlotArmy");

		//Find drag Guidance
		dragStep1 = ftuelayer.transform.Find("DragDeckFtue1").gameObject;
		dragStep2 = ftuelayer.transform.Find("DragDeckFtue2").gameObject;

		backButton = ftuelayer.transform.Find("BackButton").gameObject;
		ftuelayer.SetActive(false);
	}

	void Start(){
		backButton.SetActive(false);
	}

	/// <summary>
	/// Hides the overlay whenever any card is being dragged. ShowFtueStepAgain or a step callback
	/// brings it back.
	/// </summary>
	void Update(){
		if(DragHandler.itemBeingDragged){
			ftuelayer.SetActive(false);
		}
	}

	public void hideLayer(){
		ftuelayer.SetActive(false);
	}

	//called when Instruct controller runs this script, as this scripts is attached to a layer
	public void init(IntructionController ic){
		instructControl = ic;
		active = true;
		dragStep2.SetActive(false);
		Debug.Log("init of ftudeckcontroller: "+content.text);
		ftuelayer.SetActive(true);
		cardMovingOut = true;

		gameController = GameObject.Find("Camera").GetComponent<GameController>();
		gameController.pushEvent("FTUE-deckFtuestarts");

		// Child 1 is taken because child 0 of a slot is its marker dot, so Slot4's card moves into
		// EmptySlotArmy.
		Transform firstArmyCard = GameObject.Find("DeckInventory/ArmyCards/Slot4").transform.GetChild(1);
		firstArmyCard.SetParent(emptySlotArmy.transform, false);
	}

	//ftue based callbacks
	public void CardExchangedWithinArmy(GameObject cardPicked, GameObject cardReplaced){
		if(active){
			Debug.Log("FTUEDeckController: CardExchangedWithinArmy");
			
		}

		// A swap inside the team also ends step one, and starts step two as a card out does.
		if(cardMovingOut){
			cardMovingOut = false;
			StartCoroutine(prepareSecondStep());
		}
	}


	public void CardExchanged(GameObject cardPicked, GameObject cardReplaced, bool partOfArmy){
		Debug.Log("FTUEDeckController: CardExchanged");
		if(active){
			if(cardMovingOut){
				gameController.pushEvent("FTUE-cardOutOfArmy");
				cardMovingOut = false;
				StartCoroutine(prepareSecondStep());
			}else{
				Debug.Log("FTUEDeckController: Card Exchanged");
				cardMovingIn = false;
				dragStep1.SetActive(false);
				dragStep2.SetActive(false);
				content.text = "Excellent! Changes are auto-saved. \nNew Teams are unlocked as you level up.";
				emptySlotInventory.SetActive(false);
				emptySlotArmy.SetActive(false);
				if(gameController != null){
					gameController.pushEvent("FTUE-cardAddedInArmy");
				}
				backButton.SetActive(true);

				//fire back the instructions ------------------------------------------------------
				ftuelayer.SetActive(true);
				content.GetComponent<TextTypeController>().replayAnimation();
				//---------------------------------------------------------------------------------  
			}
		}
	}

	public void CardOutOfArmy(GameObject movedCard){
		if(active){
			Debug.Log("FTUEDeckController: Card out of army");
			gameController.pushEvent("FTUE-cardOutOfArmy");
			cardMovingOut = false;
			StartCoroutine(prepareSecondStep());
		}
	}

	//Implements Handler
	public void ShowFtueStepAgain(int stepNumber){
		if(active){
			switch (stepNumber){
			case 2:
				ftuelayer.SetActive(true);
				break;
			}
		}
	}

	/// <summary>
	/// After half a second, moves the first inventory card into the inventory placeholder, switches
	/// the guidance to step two, and sets cardMovingIn.
	/// </summary>
	IEnumerator prepareSecondStep(){
		yield return new WaitForSeconds(0.5f);
		content.text = "We have a new warrior. Let's add him to the army. ";


		// Shifts the placeholder 320 units left each time this runs. It runs once, because
		// cardMovingOut is cleared before the coroutine starts.
		emptySlotInventory.transform.localPosition = new Vector2(emptySlotInventory.transform.localPosition.x - 320f,
		                                                               emptySlotInventory.transform.localPosition.y);
		Transform firstCarousel =  this.transform.Find("CardsCarousel").GetChild(0);
		Transform firstInventoryCard = firstCarousel.Find("CardSlot1/SlotCard").GetChild(0);
		firstInventoryCard.SetParent(emptySlotInventory.transform, false);


		//Fire back instructions
		content.GetComponent<TextTypeController>().replayAnimation();
		dragStep1.SetActive(false);
		dragStep2.SetActive(true);
		ftuelayer.SetActive(true);

		emptySlotArmy.SetActive(false);

		//switch to the round where player inserts the new card
		cardMovingIn = true;
	}

}
