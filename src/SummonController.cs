/*
 * Drives the summon layer: it hides on Start and reopens through open(). A champion summon charges
 * gold, draws a card weighted by probChampionSummon and hands it to the card-dropping controller.
 * At FTUE steps 6 and 7 it shows and clears instructions and advances the step, so setIC must run
 * before open or a summon reaches those steps.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lobby summon layer. A champion summon spends gold and drops one card drawn by summon odds.
/// </summary>
public class SummonController : MonoBehaviour, CardTappedNCollected {
	public ModalController modal;
	public OverlayController overlay;
	public GameController gameController;
	public CardDroppingController cardDropping;

	IntructionController instructControl;

	void Start () {
		gameObject.SetActive(false);
	}

	public void setIC(IntructionController ic, GameController gc) {
		instructControl = ic;
		gameController = gc;
	}

	public void open() {
		gameObject.SetActive(true);
		int ftue = GameSystemControl.checkFTUEProceedings();
		if(ftue == 6 || ftue == 7) {
			instructControl.hide();
			instructControl.playInstruction("SummonButton", new Vector3(0, -300, 0), true, new Vector2(-264, -124), new Vector2(850, 250), "Summon a champion warrior with your Coins. ");
			instructControl.addListenerFromSummonController(this);
		}
	}

	public void championSummon() {
		int cost = GameSystemControl.gameConfig.costHero;
		if(GameSystemControl.playerObject.getGold() < cost) {
			overlay.show();
			modal.show("Not enough gold.");
			return;
		}
		GameSystemControl.playerObject.changeGold(cost, false);

		int total = 0;
		foreach(KeyValuePair<string, GameSystemControl.cardSummonStat> stat in GameSystemControl.allSummonStats) {
			total += stat.Value.probChampionSummon;
		}
		// Range(0, total) gives 0 to total - 1, and subtracting weights in enumeration order picks
		// the first card that takes roll below 0. With weights 70 and 30, roll 85 leaves 15, then
		// -15, so the second card is drawn; if all weights are 0, card stays empty.
		int roll = UnityEngine.Random.Range(0, total);
		string card = string.Empty;
		foreach(KeyValuePair<string, GameSystemControl.cardSummonStat> stat in GameSystemControl.allSummonStats) {
			roll -= stat.Value.probChampionSummon;
			if(roll < 0) {
				card = stat.Key;
				break;
			}
		}

		Debug.Log("Champion summoned: " + card);
		cardDropping.setDeckController(null, GetComponent<AudioSource>());
		cardDropping.cardDiscovered(card, true);
		gameController.pushEvent("ChampionSummon-" + card);
		GameSystemControl.updateProfileProgress();

		if(GameSystemControl.checkFTUEProceedings() == 6) {
			GameSystemControl.incrementProcedding();
			instructControl.hide();
		}
	}

	/// <summary>
	/// At FTUE step 7 the step advances and level 1 loads; otherwise the layer hides. Both paths
	/// save proceedings and PlayerPrefs first.
	/// </summary>
	public void CardTappedNCollected() {
		if(GameSystemControl.checkFTUEProceedings() == 7) {
			GameSystemControl.incrementProcedding();
			GameSystemControl.playerObject.savePlayerProceedings();
			PlayerPrefs.Save();
			Application.LoadLevel(1);
		} else {
			gameObject.SetActive(false);
			GameSystemControl.playerObject.savePlayerProceedings();
			PlayerPrefs.Save();
		}
	}
}
