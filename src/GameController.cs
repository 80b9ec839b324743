/*
 * Sends game events to the stats client. Start initialises the client and logs install and load
 * events, then each public method packs its arguments into one counted record through send.
 */
using UnityEngine;

/// <summary>
/// Scene camera component that starts the stats client and sends each game event as one counter.
/// </summary>
public class GameController : MonoBehaviour {

	void Start () {
		StatsClientUnity.Instance.init(StatsClientUnity.USER_ID, StatsClientUnity.OS, true, 2f);
		StatsClientUnity.Instance.installEvent();
		StatsClientUnity.Instance.loadEvent();
	}

	public void pushEvent(string eventName) {
		send(eventName, string.Empty, string.Empty);
	}

	public void clickEvent(string buttonName) {
		send("click", buttonName, string.Empty);
	}

	public void openedDeck() {
		send("openedDeck", string.Empty, string.Empty);
	}

	public void closedDeck() {
		send("closedDeck", string.Empty, string.Empty);
	}

	public void changeInDeck() {
		send("changeInDeck", string.Empty, string.Empty);
	}

	public void editSlot(int army, int xp, int level) {
		send("editSlot", "army" + army, "xp" + xp + "-level" + level);
	}

	public void Progression(string status, string world, string city, string area) {
		send("progression", status, world + "-" + city + "-" + area);
	}

	public void questProgress(string area, int taps) {
		send("questProgress", area, taps + string.Empty);
	}

	/// <summary>
	/// Each event counts 1 under "kalyug" with three name levels plus app version and session id;
	/// editSlot(2, 150, 3) sends "editSlot", "army2" and "xp150-level3".
	/// </summary>
	private void send(string kingdom, string phylum, string classs) {
		StatsClientUnity.Instance.count("kalyug", 1, kingdom, phylum, classs, StatsClientUnity.APP_V, StatsClientUnity.SESSION_ID);
	}
}
