/*
 * Shows a discovered card on a reveal panel and waits for a tap to dismiss it. cardDiscovered
 * looks the card up in GameSystemControl.allCards, fills the panel's texts, image and star row,
 * counts the find, gives the card to the player and plays a sound. A later tap calls
 * exitCardToReward, which plays the hide animation. After one second it sets cardDroppingDone,
 * notifies a CardTappedNCollected handler up the hierarchy and hides the panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CardDroppingController : MonoBehaviour {
	//Resources
	public GameObject starPrefab;
	public AudioClip cardDropSound;

	/// <summary>
	/// Set by cardDiscovered and cleared by exitCardToReward, so each reveal accepts one dismissal.
	/// </summary>
	private bool acceptCardCollection=false;

	public bool cardDroppingDone = false;

	private DeckController deckController;
	private AudioSource audioPlayer;


	void Awake() {
		deckController = GameObject.Find("DeckInventory").GetComponent<DeckController>();
		audioPlayer = GetComponent<AudioSource>();
	}

	// Use this for initialization
	void Start () {
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Replaces the references that Awake found.
	/// </summary>
	public void setDeckController(DeckController dc, AudioSource ap) {
		deckController = dc;
		audioPlayer = ap;
	}

	public void cardDiscovered(string cardname, bool addToDeck) {
		gameObject.SetActive(false);

		GameSystemControl.Card cardInfo;
		if (GameSystemControl.allCards.TryGetValue(cardname, out cardInfo)) {
			// Set card image
			Texture image = (Texture) Resources.Load("soldiers/ei_big_"+cardInfo.imageSrc);

			//Set texts
			Text hpText = transform.Find("CardSpace/Cardv2/Values/HpValue").GetComponent<Text>();
			Text atkText = transform.Find("CardSpace/Cardv2/Values/AttackValue").GetComponent<Text>();

			hpText.text = cardInfo.tiers[0].hp + "";
			atkText.text = cardInfo.tiers[0].atk + "";

			Text manaValue = transform.Find("CardSpace/Cardv2/Mana/Value").GetComponent<Text>();
			manaValue.text = cardInfo.mana + "";

			Transform starsParent = transform.Find("CardSpace/Cardv2/Stars");
			RawImage mainImage = transform.Find("CardSpace/Cardv2/CharacterTexture").GetComponent<RawImage>();

			mainImage.texture = image;
			transform.Find ("CardSpace/Cardv2/Name").GetComponent<Text> ().text = cardInfo.friendlyName;

			foreach (Transform oldStar in starsParent) Destroy(oldStar.gameObject);
			// Stars are placed at (i-1)*60 from the prefab's position; three stars sit at offsets
			// 120, 60 and 0.
			for (int i = cardInfo.stars; i > 0; i--) {
				GameObject star = Instantiate(starPrefab, starPrefab.transform.position, Quaternion.identity) as GameObject;
				star.transform.SetParent(starsParent, false);
				star.transform.localPosition  = new Vector2(star.transform.localPosition.x + (i-1) * 60, star.transform.localPosition.y);
			}

			// Animate show card
			GameSystemControl.playerObject.foundCards++;
			gameObject.SetActive(true);
			Debug.Log("CARD DISCOVERED: "+cardname);

			if (addToDeck) {
				// If deck is full put card in inventory
				if (!GameSystemControl.playerObject.pushCardToArmy(cardname)) {
					GameSystemControl.playerObject.addCardToInventory(cardname);
				}
			}

			// Play show card sound
			audioPlayer.PlayOneShot(cardDropSound, 1);
		}
		// Set even when the card name is not found, so the panel can still be dismissed.
		acceptCardCollection = true;
	}

	public void exitCardToReward() {
		if (acceptCardCollection) {
			GetComponent<Animator>().Play("cardHide",-1,0f);
			StartCoroutine(waitAndSetDone());

			// Cleared at once, so further taps during the one-second wait do nothing.
			acceptCardCollection = false;
		}
	}

	IEnumerator waitAndSetDone() {
 		yield return new WaitForSeconds(1f);

		cardDroppingDone = true;
		ExecuteEvents.ExecuteHierarchy<CardTappedNCollected>(gameObject, null, (x,y)=> x.CardTappedNCollected());
 		gameObject.SetActive(false);
 	}
}
