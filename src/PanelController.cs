/*
 * Builds and runs one side's battle panel. init takes a '|'-separated list of card ids and looks
 * each one up in GameSystemControl.allCards. It adds each card's first-tier hp and atk to this
 * panel and to NewBattleController's team totals, and lays the cards out under the "Cards" child.
 * During a fight, attack, squeeze and hitWithValue start coroutines that play Animator states
 * named after location plus a suffix; after skipAnimation they change hp and the HP text at once
 * instead. liveAnim stays true while the attack, hit or drain coroutines run, so callers can poll
 * liveAnimation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class PanelController : MonoBehaviour
{
	private bool alive = true;
	private bool enemyPanel = false; // represents if is first or second panel

	public string location;

	private bool showAnimation = true;
	private GameObject starPrefab;
	private GameObject cardPrefab;
	private GameObject stampCardPrefab;

	public string leaderImage = string.Empty;
	public string leaderName = string.Empty;

	int hp;
	int atk;
	int initialHp;
	Image hpFiller;
	string cards;
	Text hpValue;
	Text floaterValue;
	Text atkValue;
	Animator animControl;
	GameObject hitFloater;
	/// <summary>
	/// Used twice in hpReduceAnimation, as the pause before draining and as the drain length, so a
	/// drain takes about two seconds.
	/// </summary>
	private float HP_REDUCTION_TIME = 1f;

	public List<string> soldiersImages;

	private bool liveAnim = false;


	void Awake()
	{
		Debug.Log("PanelController AWAKE called ");
		hpFiller = transform.Find("HpPanel/ProgressFiller").GetComponent<Image>();
		hpValue = transform.Find("HpPanel/Value").GetComponent<Text>();
		atkValue = transform.Find("Attack/Value").GetComponent<Text>();
		hitFloater = transform.Find("HpPanel/FloaterHp").gameObject;
		floaterValue = hitFloater.GetComponent<Text>();
		animControl = gameObject.GetComponent<Animator>();
		
		// load prefabs
		cardPrefab = Resources.Load("Prefabs/NormalCardPrefab") as GameObject;
		starPrefab = Resources.Load("Prefabs/Star")  as GameObject;
		stampCardPrefab = Resources.Load("Prefabs/StampCards")  as GameObject;
		
		
		// A location starting with 'T' marks the enemy side. That choice selects the stamp prefab,
		// the small textures, the lower card row and the team B totals. location must be set and
		// non-empty before Awake runs.
		if(location[0].Equals('T'))
		{
			enemyPanel = true;
		}
		
		Debug.Log(cardPrefab);
		Debug.Log(starPrefab);
		Debug.Log(stampCardPrefab);
		
		hitFloater.SetActive(false);
	}
	
	// Use this for initialization
	void Start()
	{
		Debug.Log("PanelController START called ");
	}
	

	
	public void init(string army)
	{
		cards = army;
		soldiersImages.Clear();
		hp = 0;
		atk = 0;
		foreach (Transform oldCard in transform.Find("Cards")) Destroy(oldCard.gameObject);
		assignTexturesAndSetValues();
		// Taken after summing, so hp/initialHp starts at 1 and later fills are relative to the
		// full army.
		initialHp = hp;
		hpFiller.fillAmount = 1;
	}
	
	public void skipAnimation()
	{
		showAnimation = false;
	}
	
	public bool isAlive()
	{
		return this.alive;
	}
	
	public int attackPower()
	{
		return atk;
	}
	
	public bool liveAnimation()
	{
		return liveAnim;
	}
	
	public int attack()
	{
		if (showAnimation)
		{
			StartCoroutine(attackAnimationShow());
		}
		return atk;
	}
	
	public void squeeze(bool left,bool right)
	{
		if (showAnimation) {
			StartCoroutine (squeezeAnimation(left,right));
		}
	}
	
	public void hitWithValue(int value)
	{
		if (showAnimation)
		{
			StartCoroutine(hitAnimationShow(value));
			// In the animated path hp is not changed here; hpReduceAnimation lowers it over time.
			// alive is cleared at once if this hit would reach zero.
			StartCoroutine(hpReduceAnimation(hp - value));
			
			if(hp-value <=0)
			{
				alive = false;
			}
		}
		else
		{
			// Instant path: with hp 30 and a hit of 45, hp is clamped to 0, alive becomes false
			// and the bar fill is 0.
			hp = hp-value;
			if(hp <= 0 )
			{
				hp = 0;
				alive = false;
			}
			
			hpFiller.fillAmount = (float)hp/initialHp;
			hpValue.text = "HP: " + hp;
		}
	}
	

	
	
	private void assignTexturesAndSetValues()
	{
		// Ids with no match are skipped, but cardCount still advances at the end of the loop. With
		// ids x|y|z and y unknown, z keeps slot 2 and x stays the leader.
		string[] cardIds = cards.Split('|');
		GameSystemControl.Card thisCard;
		Transform cardPanel = transform.Find("Cards");

		int cardCount = 0;
		foreach (string id in cardIds)
		{
			if (GameSystemControl.allCards.TryGetValue(id, out thisCard))
			{
				// Only the first tier's stats count toward the panel and team totals.
				hp = hp + thisCard.tiers[0].hp;
				atk = atk + thisCard.tiers[0].atk;

				// The first card's info is the leader's card
				if (cardCount == 0)
				{
					leaderImage = thisCard.imageSrc;
					leaderName = thisCard.friendlyName;
				}

				soldiersImages.Add(thisCard.imageSrc);
				if (enemyPanel)
				{
					NewBattleController.teamBSumHp += thisCard.tiers[0].hp;
					NewBattleController.teamBSumAtk += thisCard.tiers[0].atk;
				}
				else
				{
					NewBattleController.teamASumHp += thisCard.tiers[0].hp;
					NewBattleController.teamASumAtk += thisCard.tiers[0].atk;
				}


				GameObject card = createCardFromPrefab(thisCard, enemyPanel);
				card.transform.SetParent(cardPanel, false);
				if (!enemyPanel)
				{
					// The offset is added to the prefab's own local x. Player slots step 110 from
					// -175 (-175, -65, 45) at y 103; enemy slots step 150 from -210 (-210, -60,
					// 90) at y -160.
					card.transform.localPosition = new Vector2(card.transform.localPosition.x + (-175 + cardCount * 110), 103);
				}
				else
				{
					card.transform.localPosition = new Vector2(card.transform.localPosition.x + (-210 + cardCount * 150), -160);
				}
			}
			cardCount++;
		}
		hpValue.text = "HP: " + hp;
		hpFiller.fillAmount = 1;
		atkValue.text = "" + atk;
	}
	
	private void playAnimation(string name)
	{
		
		
		if (!animControl.isActiveAndEnabled) {
			animControl.enabled = true;
		}
		
		// Layer -1 with normalized time 0 restarts the state from its start, even if it is already
		// playing.
		animControl.Play(name, -1, 0f);
	}
	
	IEnumerator attackAnimationShow()
	{
		this.liveAnim = true;
		// The hit effect is one shared static object. Each attack moves it under this panel, and
		// it is hidden again after two seconds.
		NewBattleController.effectPanelHitting.transform.SetParent(this.transform, false);
		NewBattleController.playEffectOnImage();
		
		
		playAnimation(location + "-enlarge");
		
		yield return new WaitForSeconds(2f);
		
		
		this.liveAnim = false;
		NewBattleController.effectPanelHitting.SetActive(false);
	}
	
	IEnumerator squeezeAnimation(bool left,bool right)
	{
		
		if (left) {
			playAnimation(location + "-leftSqueeze");
			
			
		} else if (right) {
			playAnimation(location + "-rightSqueeze");
			
			
		} else {
			playAnimation(location + "-squeeze");
		}
		
		// playAnimation already ran on the coroutine's first step, so this yield only ends it.
		yield return true;
	}
	
	IEnumerator hitAnimationShow(int hit)
	{
		
		this.liveAnim = true;
		
		floaterValue.text = "- " + hit;
		
		playAnimation(location + "-Hit");

		// The damage effect sits below an enemy panel (-150) and above a player panel (120).
		NewBattleController.playDamageEffect(this.transform,new Vector2(0f,enemyPanel?-150:120),false);
		
		
		yield return new WaitForSeconds(2f);
		this.liveAnim = false;
		NewBattleController.playDamageHide();
	}
	
	
	
	IEnumerator hpReduceAnimation(int targetHp)
	{
		if(targetHp < 0 )
		{
			targetHp = 0;
		}
		
		this.liveAnim = true;
		float targetFill = targetHp / initialHp;
		float elapsedTime = 0f;
		
		
		hpFiller.fillAmount = (float)hp /initialHp;
		// The bar holds for HP_REDUCTION_TIME before draining, in step with the hit animation.
		yield return new WaitForSeconds(HP_REDUCTION_TIME);
		
		while( elapsedTime <  HP_REDUCTION_TIME)
		{
			// Time is advanced first, so the last frame's t reaches 1 and hp lands on the target.
			elapsedTime = elapsedTime + Time.deltaTime;
			// Each frame lerps from the current hp, not the starting hp, so most of the drop comes
			// early. With hp 100, target 40 and t 0.5, hp floors to 70.
			hp = Mathf.FloorToInt(Mathf.Lerp(hp,targetHp, elapsedTime/HP_REDUCTION_TIME));
			hpValue.text = "HP: " + hp;
			hpFiller.fillAmount = (float)hp/initialHp;
			
			yield return new WaitForEndOfFrame();
		}
		
		
		// targetHp was clamped to 0 earlier, so a lethal hit drains to exactly 0.
		if(hp == 0)
		{
			alive  = false;
		}
		
		this.liveAnim = false;
	}
	
	/**
	 * 
	 * Create the card from the prefab with respective texture and stars
	 * 
	 */
	private GameObject createCardFromPrefab(GameSystemControl.Card cardInfo, bool enemyCard)
	{
		GameObject newCard;
		
		GameObject prefab = enemyCard?stampCardPrefab:cardPrefab;
		
		
		
		Debug.Log(prefab);
		
		newCard = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		
		
		// Enemy cards load "soldiers/ei_small_" plus imageSrc; player cards load
		// "soldiers/ei_big_" plus imageSrc.
		Texture charaTexture = enemyCard?Resources.Load("soldiers/ei_small_" + cardInfo.imageSrc) as Texture:Resources.Load("soldiers/ei_big_" + cardInfo.imageSrc) as Texture;
		newCard.transform.Find("CharacterTexture").GetComponent<RawImage>().texture = charaTexture;
		
		Transform starsPanel = newCard.transform.Find("Stars");
		// Stars are placed from the highest index down, each at (j-1)*50, so three stars sit at
		// offsets 100, 50 and 0.
		for(int j = cardInfo.stars; j > 0; j--)
		{
			
			
			GameObject newStar = Instantiate(starPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			newStar.transform.SetParent(starsPanel, false);
			newStar.transform.localPosition = new Vector2(newStar.transform.localPosition.x + ((j-1) * 50), newStar.transform.localPosition.y);
		}
		
		newCard.name = cardInfo.imageSrc;
		return newCard;
	}
	
	
}
