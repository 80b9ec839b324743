/*
 * Event-system handler for a card moved out of the army.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface CardOutOfArmy : IEventSystemHandler {
	void CardOutOfArmy(GameObject movedCard);
}
