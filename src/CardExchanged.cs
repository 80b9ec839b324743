/*
 * Event-system handler for a card swap: picked card, replaced card, partOfArmy flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface CardExchanged : IEventSystemHandler {
	void CardExchanged(GameObject cardPicked, GameObject cardReplaced, bool partOfArmy);
}
