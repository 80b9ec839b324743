using UnityEngine;

public class ChevronController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	private float speed = 6f;
	private float amount = 1f;
	
	void Update () {

		// Translates by the frame's share of the swing rather than setting an offset, so it bobs
		// over 2 * amount units whatever the frame rate. At 6 rad/s, one cycle is about 1.05 seconds.
		transform.Translate(new Vector2(0f, Mathf.Sin(Time.time * speed) * speed * amount * Time.deltaTime));
	}

}
