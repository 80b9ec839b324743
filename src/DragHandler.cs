/*
 * Lets a UI card be dragged between deck slots. When a drag begins, the card records the slot it
 * started in, moves under the shared focusParent and shrinks. While dragging, it follows the mouse
 * and marks the slot held in potentialExchangeSlot. When the drag ends, it swaps with a card in
 * that slot, drops into the slot if it is empty, leaves the team, or snaps back to where it
 * started. Each result goes up the hierarchy through ExecuteEvents.ExecuteHierarchy to handlers
 * such as FtueDeckController. All three drag callbacks do nothing while
 * DeckController.DETAIL_LAYER_VISIBLE is true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragHandler : MonoBehaviour ,
                                IBeginDragHandler,
                                IDragHandler, 
                                IEndDragHandler {

	/// <summary>
	/// Non-null only between OnBeginDrag and OnEndDrag; FtueDeckController.Update polls it to hide
	/// its overlay during a drag.
	/// </summary>
	public static GameObject itemBeingDragged = null;
	/// <summary>
	/// Static and not assigned in this class, so it must be set before any drag begins.
	/// </summary>
	public static Transform focusParent;
	/// <summary>
	/// Only ever cleared in this class. Its child 0 is the marker dot, and a child 1 means the slot
	/// already holds a card.
	/// </summary>
	public static GameObject potentialExchangeSlot; 
	public static bool itemMoveOutFromArmy;
	/// <summary>
	/// True during a drag so that enlargeCard does not open the detail view for the card being
	/// moved.
	/// </summary>
	public static bool checkMouseOver;
	bool partOfArmy;
	Vector3 startPosition;
	Transform startParent;
	public int myOrder;

	public void setMyOrder(int i) {
		myOrder = i;
	}

	public void OnBeginDrag(PointerEventData eventData){
		if(!DeckController.DETAIL_LAYER_VISIBLE ){
			Debug.Log("BEGIN DRAG");
			// partOfArmy is set afresh from where each drag starts, so a card that has left the
			// army drags as an inventory card.
			partOfArmy = this.transform.parent.tag.Equals("CardSlot");
			itemBeingDragged = this.gameObject;
			startPosition = transform.position;
			startParent = transform.parent;
			this.transform.localScale = new Vector2(0.85f,0.85f);
			// Passing false keeps the card's local values rather than its world position; OnDrag
			// then places it at the mouse each frame.
			transform.SetParent(focusParent, false);
			checkMouseOver = true;
		}
	}

	public void OnDrag(PointerEventData data){
		if(!DeckController.DETAIL_LAYER_VISIBLE ){
			Debug.Log("ON DRAG");
			transform.position = Input.mousePosition;
			if(potentialExchangeSlot != null){
				Debug.Log("Potential slot is not equal to null");
				potentialExchangeSlot.transform.GetChild(0).gameObject.SetActive(true);//Little dot to indicate which slot the transferred card is potentially going to.
				// The slot holds a card besides its dot, so that card shrinks slightly as a swap
				// hint.
				if(potentialExchangeSlot.transform.childCount > 1){
					potentialExchangeSlot.transform.GetChild(1).transform.localScale = new Vector2(0.95f,0.95f);
				}
			}else if(FtueDeckController.cardMovingOut){
				Debug.Log("Ftue deckcontroller card moving out ...");
				itemMoveOutFromArmy = true; // move out from Party Army
				potentialExchangeSlot = null;
				partOfArmy = true;
			}
		}
	}

	public void OnEndDrag(PointerEventData eventData){
		if(!DeckController.DETAIL_LAYER_VISIBLE ){
			Debug.Log("END DRAG");
			if(FtueDeckController.cardMovingIn){
				Debug.Log("Card Moving In.");
				// FtueDeckController.Update hid the tutorial layer during the drag, so step 2 is
				// shown again here.
				ExecuteEvents.ExecuteHierarchy<ShowFtueStepAgain>(this.gameObject, null, (x,y) => x.ShowFtueStepAgain(2));
			}
			if(potentialExchangeSlot != null){
				Debug.Log("Swapping ========= About potential Exhange slot: "+potentialExchangeSlot.transform.childCount);
				if(potentialExchangeSlot.transform.childCount > 1){
					Debug.Log("FUCK YOI~!");
					GameObject potentialCard = potentialExchangeSlot.transform.GetChild(1).gameObject;
					// The displaced card goes back to the dragged card's starting slot, and both
					// cards are reset to the local origin at full scale.
					potentialCard.transform.SetParent(startParent, false);
					potentialCard.transform.localPosition = new Vector2(0,0);
					potentialCard.transform.localScale = new Vector2(1,1);

					this.transform.SetParent(potentialExchangeSlot.transform, false);
					this.transform.localPosition = new Vector2(0,0);
					this.transform.localScale = new Vector2(1,1);

					// A drag counts as within the team only if both the target slot and the
					// starting slot belong to the team; any other swap is reported as
					// CardExchanged, with partOfArmy giving the direction.
					if(potentialExchangeSlot.tag.Equals("CardSlot") && partOfArmy){ //exchange occurs within army 
						Debug.Log("EXchange within army.");
						ExecuteEvents.ExecuteHierarchy<CardExchangedWithinArmy>(this.gameObject, null, (x,y) => x.CardExchangedWithinArmy(this.gameObject,potentialCard));
					}else{
						Debug.Log("EXchange between inventory & army.");
						ExecuteEvents.ExecuteHierarchy<CardExchanged>(this.gameObject, null, (x,y) => x.CardExchanged(this.gameObject,potentialCard, partOfArmy));
					}
				}else{ //exchange occurs from army out to an empty slot
					this.transform.SetParent(potentialExchangeSlot.transform, false);
					this.transform.localPosition = new Vector2(0,0);
					this.transform.localScale = new Vector2(1,1);
					Debug.Log("Exchange to an empty slot in army by an army card.");
					ExecuteEvents.ExecuteHierarchy<CardExchanged>(this.gameObject, null, (x,y) => x.CardExchanged(this.gameObject,null, partOfArmy));
				}
			}else if(itemMoveOutFromArmy && partOfArmy){
				Debug.Log("Move out of army !");
				partOfArmy = false;
				// itemBeingDragged still refers to this card here, because it is cleared only
				// after the branches run; the object is destroyed after handlers are notified.
				ExecuteEvents.ExecuteHierarchy<CardOutOfArmy>(this.gameObject, null, (x,y) => x.CardOutOfArmy(itemBeingDragged));
				Destroy(this.gameObject);
			}else{
				Debug.Log("Reset to same old pos");
				transform.SetParent(startParent, false);
				transform.localPosition = new Vector2(0,0);
				transform.localScale = new Vector2(1,1);
			}
			// Resetting the shared static state after every branch means the next drag starts with
			// no leftover target or move-out flag.
			itemBeingDragged = null;
			checkMouseOver = false;
			potentialExchangeSlot = null;
			itemMoveOutFromArmy = false;
		}
	}

	public void enlargeCard() {

		if(!checkMouseOver){
			DeckController.showDetailLayer(this);
		}
		
	}

}
