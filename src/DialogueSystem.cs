/*
 * Runs a Unity dialogue panel that plays a list of narrated lines, alternating two portrait
 * objects and typing each line out over time. A narration starts either from '|'-separated story
 * ids resolved through GameSystemControl.allStories or from a ready list. nextDialoguePlay paints
 * the current portrait, reports a "loaded" event to the GameController, advances activeDialogue
 * and starts typing. Update reveals the text frame by frame and then shows the Next button.
 * nextDialogue reports an "ok" event and then either swaps portraits and plays on, or closes the
 * panel, sets endReached and resets activeDialogue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogueSystem : MonoBehaviour {

	/// <summary>
	/// activeNarration is only ever set true here; endReached becomes true only in
	/// closeNarrationLayer, so callers can poll it to learn the sequence finished.
	/// </summary>
	public bool activeNarration = false;
	public bool endReached = false;

	// gameobjects we have to modify
	private GameObject narratorFirst;
	private GameObject narratorSecond;
	/// <summary>
	/// currentNarrator is the portrait that receives the next texture; nextNarrator is the other
	/// one, and swapNarrators trades the two.
	/// </summary>
	private GameObject currentNarrator;
	private GameObject nextNarrator;
	private GameController gameController;
	private Text narrationText;
	private Text narratorName;
	/// <summary>
	/// A non-empty eventTagBase switches both event names to the "tag-okBtn-N" and
	/// "tag-dialogueN-loaded" forms instead of the questCode forms.
	/// </summary>
	private string eventTagBase=string.Empty;

	// used in animating the narration text
	private float typeTime;
	private GameObject nextButton;
	private bool activeTextAnimation = false;
	private string targetText = string.Empty;

	// setting dialogues
	private int activeDialogue;
	private List<Dialogue> allDialogues;
	private String questCode=string.Empty;

	/// <summary>
	/// Typing speed in characters per second, and the longest narration chunk setDialogueList puts
	/// in one entry.
	/// </summary>
	private float RATE_TYPING = 80f;
	private int TEXT_LIMIT = 180;

	public class Dialogue{
		public String narratorName { get; set; }
		public String narratorImage{ get; set; }
		public String narration { get; set; }
	}

	void Awake() {
		Debug.Log ("Dialogue system AWAKE called.");

		// getting narrators
		narratorFirst = transform.Find ("Narrator1").gameObject;
		narratorSecond = transform.Find ("Narrator2").gameObject;

		// getting all other texts and buttons
		narrationText = transform.Find ("Narration").GetComponent<Text> ();
		narratorName = transform.Find ("DialogueContentWrapper/NarratorName").GetComponent<Text> ();

		// setting default narrators
		currentNarrator = narratorFirst;
		nextNarrator = narratorSecond;

		// setting the next button
		nextButton = transform.Find ("Next").gameObject;
		nextButton.SetActive (false);
	}

	void Start () {
		Debug.Log ("Dialogue system START called.");
	}

	/// <summary>
	/// Does not touch activeDialogue, which returns to 0 only in closeNarrationLayer.
	/// </summary>
	private void initNarration() {
		allDialogues = new List<Dialogue> ();

		nextButton.SetActive (false);
		endReached = false;
		currentNarrator = narratorFirst;
		nextNarrator = narratorSecond;
	}

	private void clear() {
		narrationText.text = string.Empty;
		typeTime = 0;
		activeTextAnimation=false;
	}

	void Update() {
		if(activeTextAnimation) {
			// Characters to show so far: after 0.5 s, floor(0.5 * 80) = 40. Typing stops only once
			// this passes the text length, so a 180-character line ends when typeTime reaches
			// 2.2625 s (181 > 180), then is clamped to the full length.
			int startPos = (int)Mathf.Floor (typeTime * RATE_TYPING);
			if (startPos > targetText.Length) {
				startPos = targetText.Length;
				endTyping ();
				nextButton.SetActive (true);
			} else {
				typeTime += Time.deltaTime;
			}

			// text to be printed.
			narrationText.text=targetText.Substring(0,startPos);
		}
	}


	public void startNarration(string dialogues, GameController gc, string currentQuestCode) {
		this.gameObject.SetActive (true);
		Debug.Log("Starting a new narration.");

		activeNarration = true;
		initNarration ();

		gameController = gc;
		questCode = currentQuestCode;
		eventTagBase = string.Empty;
		// Sends the second portrait out, so only the first one is on screen when the first line
		// plays.
		nextNarrator.GetComponent<Animator>().Play ("narratorExit", -1, 0f);

		setDialogueList (dialogues);
		// assignTextureToNarrator indexes the list at once, so at least one story id must resolve
		// to an entry.
		nextDialoguePlay ();
	}


	/********************************************
	 *  Variant that takes a List<> as argument.
	 *  Does its job in the similar way as the above method.
	 ********************************************/

	public void startNarrationWithDictionary(List<Dialogue> newDialogues, GameController gc, string etb) {
		this.gameObject.SetActive (true);

		gameController = gc;
		eventTagBase = etb;

		Debug.Log ("Starting a new narration with a DICTIONARY");

		activeNarration = true;
		initNarration ();

		nextNarrator.GetComponent<Animator> ().Play ("narratorExit", -1, 0f);

		// Replaces the empty list from initNarration with the caller's own list object rather than
		// a copy.
		allDialogues = newDialogues;
		nextDialoguePlay ();
	}


	public void nextDialogue() {
		Debug.Log("Button Pressed -> next dialogue. Count of dialogues: "+allDialogues.Count);

		// log events
		if(!eventTagBase.Equals(string.Empty)) {
			// current dialogue number
			gameController.pushEvent(eventTagBase + "-okBtn-" + this.activeDialogue);
		}
		else{
			// activeDialogue was already incremented, so this number matches the one in the line's
			// "loaded" event.
			gameController.pushEvent("Dialogue"+this.activeDialogue+"-"+questCode+"-ok");
		}
			

		// More entries remain when the post-incremented index is still inside the list; e.g. with
		// 3 entries, pressing Next on the third line closes the layer.
		if (this.activeDialogue < allDialogues.Count) {
			swapNarrators ();
			nextDialoguePlay ();
		} else {
			// code to close
			closeNarrationLayer();
		}
	}


	public void hide() {
		this.gameObject.SetActive (false);
	}

	private void assignTextureToNarrator() {
		Dialogue nextDialogue = allDialogues [activeDialogue];
		Debug.Log ("Assigning texture to narrator: " + nextDialogue.narratorName);

		currentNarrator.GetComponent<RawImage>().texture
			= (Texture) Resources.Load("Characters/character_" + nextDialogue.narratorImage);
     }

	/// <summary>
	/// Runs before nextDialoguePlay, while activeDialogue already points at the upcoming entry,
	/// so the entry just shown is the one before it. Portraits trade roles only when the two
	/// compared entries use different images, so assignTextureToNarrator paints whichever is current.
	/// </summary>
	private void swapNarrators() {
		if (activeDialogue < allDialogues.Count) {
			Dialogue current = allDialogues [activeDialogue - 1];
			Dialogue next = allDialogues [activeDialogue];

			if (!current.narratorImage.Equals (next.narratorImage)) {
				currentNarrator.GetComponent<Animator>().Play ("narratorExit", -1, 0f);
				nextNarrator.GetComponent<Animator>().Play ("characterEntryDialogue", -1, 0f);

				GameObject tempNarr = currentNarrator;
				currentNarrator = nextNarrator;
				nextNarrator = tempNarr;
			} 
		}
	}

	private void nextDialoguePlay() {
		// assigning image source to the incoming narrator
		assignTextureToNarrator ();

		// log events
		if(!eventTagBase.Equals(string.Empty)) {
			gameController.pushEvent(eventTagBase + "-dialogue"+(this.activeDialogue+1)+"-loaded");
		}
		else{
			gameController.pushEvent("Dialogue"+(this.activeDialogue+1)+"-"+questCode+"-loaded");
		}

		// updating the dialogue text
		Dialogue next = allDialogues [activeDialogue++];
		this.narratorName.text=next.narratorName;
		startTextTyping (next.narration);
	}

	private void setDialogueList(string dialogues) {
		// Ids with no matching story are skipped without adding anything.
		string[] s_dialogueIds = dialogues.Split ('|');
		Debug.Log ("Count of diagloue ids : "+s_dialogueIds.Length);

		foreach (string did in s_dialogueIds) {
			Debug.Log ("Adding story with did #"+did);

			if (GameSystemControl.allStories.ContainsKey (did)) {
				GameSystemControl.Story story;

				GameSystemControl.allStories.TryGetValue (did, out story);

				Debug.Log ("adding the story :" + story.did + " by image: " + story.characterImage + " with name "
				+ story.friendlyName +"  => Story length is "+story.dialogue.Length);
					
				// now, splitting
				string content = story.dialogue;
				Debug.Log ("The content of the story is ==> "+content);
					
				// Longer stories become TEXT_LIMIT-sized chunks sharing one name and image: 400
				// characters give 0–180, 180–360 and a last chunk of 40. Exactly 180 characters
				// stay in one entry.
				if (content.Length > TEXT_LIMIT) {
					Debug.Log ("The text length is more than the allowed content.");
						
					for (int startPos = 0; startPos < content.Length; ) {
						allDialogues.Add (new Dialogue () {
							narration = content.Substring (startPos, Mathf.Min (TEXT_LIMIT, content.Length - startPos)),
							narratorName = story.friendlyName,
							narratorImage = story.characterImage
						});

						startPos += TEXT_LIMIT;
						Debug.Log ("We are in while and startPos is" + startPos);
					}
				} else {
					Debug.Log ("Adding a dialogue in the list.");

					Dialogue newDialogue = new Dialogue () {
							narration = content,
							narratorName = story.friendlyName,
							narratorImage = story.characterImage
						};

					Debug.Log (newDialogue.narration);
					allDialogues.Add (newDialogue);

					Debug.Log ("ADDED a new Dialogue ----------");
				}

				Debug.Log("Moving for the next did.");
			}
		}

		Debug.Log("Count of dialogues: "+allDialogues.Count);
	}

	/// <summary>
	/// Restarts the reveal from zero and hides Next until Update finishes typing.
	/// </summary>
	private void startTextTyping(string targetDialogue) {
		activeTextAnimation = true;
		targetText = targetDialogue;

		typeTime = 0f;
		nextButton.SetActive (false);
	}

	private void endTyping(){
		activeTextAnimation = false;
		typeTime = 0f;
	}

	private void closeNarrationLayer() {

		clear ();
		this.gameObject.SetActive (false);
		endReached = true;
		// Resetting here makes the next start begin at the first entry.
		activeDialogue = 0;
	}

}
