/*
 * Event-system handler for a swap of two cards within the army.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface CardExchangedWithinArmy : IEventSystemHandler {
	void CardExchangedWithinArmy(GameObject cardPicked, GameObject cardReplaced);
}
