using UnityEngine;
using UnityEngine.UI;

public class ButtonController : MonoBehaviour {

	public Texture normal;
	public Texture pressed;

	private float stateTime; //used to calculate the time of the button
	private bool statePressed;

	private RawImage reference;
	// Use this for initialization
	void Start () {

		reference = gameObject.GetComponent<RawImage> ();
	}
	
	// Update is called once per frame
	void Update () {

		if (statePressed) {
			// The pressed texture is set only on the first frame of a press; stateTime then grows
			// until it passes 0.6 seconds.
			if (stateTime == 0) {
				reference.texture = pressed;
			}
			stateTime+=Time.deltaTime;

			if(stateTime>.6f){
				statePressed=false;
				stateTime=0;
			}


		}else{
			reference.texture = normal;
		}

	}

	public void onClick(){
		// A click during an active press does not restart the 0.6 second timer.
		statePressed = true;
	}

	public void onHover(){
	}

	public void onMouseExit(){
	}


}
