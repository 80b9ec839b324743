/*
 * Event-system handler whose message carries the number of a step to show again.
 */
using UnityEngine.EventSystems;

public interface ShowFtueStepAgain : IEventSystemHandler {
	void ShowFtueStepAgain(int stepNumber);
}
