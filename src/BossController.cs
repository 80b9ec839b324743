/*
 * Shows a boss's health bar, HP text, name and portrait, and tracks its HP and alive state during
 * a battle. Awake caches the child UI objects, and init must then be called with the boss data
 * before any attack or hit. Unless skipAnimation has been called, attack and hitWithValue start
 * coroutines that play Animator states and tween the HP bar. Otherwise hitWithValue changes HP at
 * once. The coroutines set liveAnim while they run, so callers can poll liveAnimation to wait for
 * them.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;

public class BossController : MonoBehaviour {

	private int hp;
	private int atk;
	private int initialHp;
	/// <summary>
	/// Used both as the delay before the HP tween starts and as the tween's length, so an animated
	/// hit takes about two of these to settle.
	/// </summary>
	private float HP_REDUCTION_TIME=1.0f;

	private Image hpFiller;

	private Text hpValue;
	private Text floaterValue;
	private Animator animControl;
	private GameObject hitFloater;

	private bool alive=true;
	private bool liveAnim=false;

	private bool showAnimation=true;


	public string leaderImage=string.Empty;
	public string leaderName=string.Empty;



	void Awake(){

		Debug.Log ("BossController AWAKE called ");
		hpFiller = transform.Find ("BossHp/BossFiller").GetComponent<Image> ();
		hpValue = transform.Find ("BossHp/Value").GetComponent<Text> ();
		hitFloater=transform.Find("FloaterHp").gameObject;
		floaterValue = hitFloater.GetComponent<Text> ();

		animControl = gameObject.GetComponent<Animator> ();

		hitFloater.SetActive (false);
	}

	// Use this for initialization
	void Start () {

		Debug.Log ("BossController START called ");

	}

	public void init(GameSystemControl.Boss boss){

		this.hp = boss.hp;
		// Kept as the full-bar reference for fillAmount = hp / initialHp; for example, 300 of 1200
		// gives 0.25.
		initialHp = hp;
		this.atk = boss.atk;


		//CALCULATING THE HP VALUE;
		hpFiller.fillAmount = 1;
		hpValue.text = "HP: " + hp;

		leaderImage = boss.imageSrc;
		leaderName = boss.friendlyName;

		Debug.Log ("Texture for boss is :" + boss.imageSrc);
		// Loaded from a Resources folder, so an imageSrc of "x" needs the asset at
		// Characters/character_x.
		Texture texture = (Texture)Resources.Load ("Characters/character_" + boss.imageSrc);

		if (texture != null) {
			transform.Find ("BossTexture").GetComponent<RawImage> ().texture = texture;
		} else
			Debug.LogError ("Failed to load image for Boss.");


		transform.Find ("BossName").GetComponent<Text> ().text=boss.friendlyName;



	}

	//Method used to skip the animation feature
	public void skipAnimation(){
		showAnimation = false;
	}

	public bool isAlive(){
		return alive;
	}

	public int attackPower(){
		return atk;
	}

	public bool liveAnimation(){
		return liveAnim;
	}

	public int attack(){

		if (showAnimation) {
			StartCoroutine (attackAnimationShow ());
		}

		return atk;
	}

	public void hitWithValue(int value){


		if (showAnimation) {
			StartCoroutine (hitAnimationShow (value));

			// The target is worked out from hp before the hit, but hp itself is not lowered here;
			// the coroutine lowers it after its delay.
			StartCoroutine (hpReduceAnimation (hp - value));

			// Set now so isAlive reflects the hit before the bar finishes moving.
			if (hp - value <= 0)
				alive = false;
		} else {
			//SKIPPING THE ANIMATION 
			hp-=value;
			if (hp <= 0) {
				hp = 0;
				alive = false;
			}
			// The cast to float keeps the integer division from truncating to 0.
			hpFiller.fillAmount = (float)hp / initialHp;

			hpValue.text="HP: "+hp;

		}

	}

	private void playAnimation(string name){

		if (!animControl.isActiveAndEnabled) {
			animControl.enabled = true;
		}

		// Layer -1 and normalized time 0 restart the state from its start, even if it is already
		// playing.
		animControl.Play (name, -1, 0f);
	}

	IEnumerator attackAnimationShow (){

		liveAnim=true;

		playAnimation ("bossAttacking");

		yield return new WaitForSeconds (2);

		liveAnim=false;

	}



	IEnumerator hitAnimationShow(int hit){

		floaterValue.text="- "+hit;
		liveAnim = true;

		NewBattleController.playDamageEffect (transform, new Vector2 (300, 0), true);
		playAnimation ("bossBeingAttacked");
	
	
		yield return new WaitForSeconds (2);

		liveAnim = false;

		NewBattleController.playDamageHide ();


	}

	IEnumerator hpReduceAnimation(int targetHp){

		if (targetHp < 0)
			targetHp = 0;

		liveAnim = true;


		float elapsedTime = 0.0f;

		hpFiller.fillAmount = (float)hp / initialHp;



		yield return new WaitForSeconds (HP_REDUCTION_TIME);

		while (elapsedTime < HP_REDUCTION_TIME) {
			// Time is advanced first, so the last frame's t reaches 1 and hp lands on the target.
			elapsedTime += Time.deltaTime;

			// Lerps from the current hp rather than the start value, so the steps are large at
			// first. For example, hp 1000 toward 600 with t = 0.02 floors to 992.
			hp =Mathf.FloorToInt( Mathf.Lerp (hp, targetHp, elapsedTime / HP_REDUCTION_TIME));

			hpValue.text = "HP: " + hp;

			hpFiller.fillAmount = (float)hp / initialHp;


			yield return new WaitForEndOfFrame ();
		}

		// Only the animated path plays bossDie; the skip path just sets alive.
		if (hp <= 0) {
			playAnimation ("bossDie");
			alive = false;
		}


		liveAnim = false;

	}

}
