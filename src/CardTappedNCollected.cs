/*
 * Event-system handler with one parameterless message, which SummonController implements.
 */
using UnityEngine.EventSystems;

public interface CardTappedNCollected : IEventSystemHandler {
	void CardTappedNCollected();
}
