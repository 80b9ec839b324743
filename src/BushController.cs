/*
 * Keeps a bush turned toward a tagged reference object. Once the main camera passes it in z, the
 * bush's rotation is reset and it moves 75 units along its own z axis.
 */
using UnityEngine;

public class BushController : MonoBehaviour {

	// Use this for initialization
	private Transform cameraPosition;
	private GameObject reference;

	void Start () {

		reference = GameObject.FindGameObjectWithTag ("CameraReference");
	}
	
	// Update is called once per frame
	void Update () {

		cameraPosition = Camera.main.transform;

		if (transform.position.z < cameraPosition.position.z) {

			transform.rotation = Quaternion.identity;
			transform.Translate (new Vector3 (0, 0, 75));

		} else
			transform.LookAt(reference.transform.position,Vector3.up);


	}
}
