using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the quest ticket's completion and arrival animations.
/// </summary>
public class QuestTicketController : MonoBehaviour {

	public const int COMPLETED_ANIM = 0;
	public const int ARRIVAL_ANIM = 1;

	public void run(int anim, string questName) {
		if(anim == ARRIVAL_ANIM) {
			transform.Find("Name").GetComponent<Text>().text = questName;
			GetComponent<Animator>().Play("ticketArrival", -1, 0f);
		} else {
			GetComponent<Animator>().Play("ticketCompleted", -1, 0f);
		}
	}
}
