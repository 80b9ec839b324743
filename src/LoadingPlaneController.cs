/*
 * Scrolls the _MainTexA offset of this plane and its Right child downward for loadingTime seconds.
 * It switches SceneBackground and its Reflection to material2 after half that time and to
 * material3 after three quarters, and state keeps each swap to one time.
 */
using UnityEngine;

public class LoadingPlaneController : MonoBehaviour {
	Renderer rend;
	Renderer rendRight;
	public float loadingTime;
	private float stateTime= 0f;
	float duration ;

	Renderer backgroundObject;
	Renderer backgroundObjectReflection;

	public Material material1;
	public Material material2;
	public Material material3;
	int state=1;
	float speed;
	// Use this for initialization
	void Start () {
		rend = GetComponent<Renderer>();
		rendRight=gameObject.transform.Find("Right").GetComponent<Renderer>();
		backgroundObject=GameObject.Find("SceneBackground").GetComponent<Renderer>();
		Debug.Log(backgroundObject.material+"<============");
		backgroundObjectReflection=backgroundObject.transform.Find("Reflection").GetComponent<Renderer>();
		Debug.Log(backgroundObjectReflection);
		duration =loadingTime*0.5f;
		// Total vertical drift is 0.5, e.g. loadingTime 4 gives 0.125 per second, from 1.55 toward
		// 1.05.
		speed=0.5f/loadingTime;
	}
	
	// Update is called once per frame
	void Update () {
		if(stateTime<loadingTime){
			rend.material.SetTextureOffset("_MainTexA",new Vector2(1.63f,1.55f-speed*stateTime));
			rendRight.material.SetTextureOffset("_MainTexA",new Vector2(1.63f,1.55f-speed*stateTime));
			if(stateTime>loadingTime*0.5f && state<2){
				if(state==1){
					backgroundObject.material=material2;
                    backgroundObjectReflection.material=material2;
					state++;
				}
			}else if(stateTime>loadingTime*0.75f && state==2){
				Debug.Log("====== Applying the third material =======");
				backgroundObject.material=material3;
                    backgroundObjectReflection.material=material3;
				state++;
			}
			
			// The timer stops once loadingTime is reached, leaving the last offset in place.
			stateTime+=Time.deltaTime;
		}
	}
}
