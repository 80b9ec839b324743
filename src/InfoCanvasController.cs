/*
 * Shows an info panel that, while active, cycles the Dots text through zero to three dots,
 * advancing one step each time more than dotLagTime seconds have passed.
 */
using UnityEngine;
using UnityEngine.UI;
public class InfoCanvasController : MonoBehaviour {
	private Text dots;
	private int countDots=0;
	public float dotLagTime;
	private float stateTime=0f;
	// Use this for initialization
	void Start () {
		dots=GameObject.Find("Dots").GetComponent<Text>();
		// Dots is looked up before the panel hides itself.
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
		if(gameObject.activeSelf){
			if(stateTime>dotLagTime){

				countDots++;
				// The counter wraps from 3 to 0, so the text runs "", ".", "..", "..." and
				// repeats.
				if(countDots>3)
					countDots=0;
				stateTime=0f;
				int i=0;

				string dots_="";
				while(!(i==countDots)){
					dots_+=".";
					i++;
				}
				dots.text=dots_;
			}
			stateTime+=Time.deltaTime;
		}
	}
	public void show(){
		gameObject.SetActive(true);
	}
	public void hide(){
		gameObject.SetActive(false);
	}
}
