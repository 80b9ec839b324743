using UnityEngine;

public class ChevronController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	private float speed = 6f;
	private float amount = 1f;
	
	void Update () {

		// Translates by sin each frame rather than setting an offset, so it moves up to 1 unit per
		// frame. At 6 rad/s, one cycle is about 1.05 seconds.
		transform.Translate(new Vector2(0f, Mathf.Sin(Time.time * speed)));
	}

}
