/*
 * Stores swipe thresholds, at least 50 units within 0.5 seconds, and the start position and time a
 * swipe is measured from.
 */
using UnityEngine;

public class InputController : MonoBehaviour {

    private Vector2 fingerStartPos = Vector2.zero;
    private float fingerStartTime = 0.0f;
    private float minSwipeDist = 50f;
    private float maxSwipeTime = 0.5f;
    private bool isSwipe = false;
    public GameController gameController;
	
	// Update is called once per frame
	void Update () {

    }
}
