/*
 * Swaps a button's icon and background textures between normal and pressed looks, using a state
 * flag that the pointer and click handlers set and Update applies each frame. A click plays a
 * sound and, for the button named "Quest", loads scene index 2. A locked-button click reports an
 * event to gameController and plays its own sound.
 */
using UnityEngine;
using UnityEngine.UI;


public class MenuButtonController : MonoBehaviour {

	public Texture IconNormal;
	public Texture IconPressed;
	public Texture ButtonNormal;
	public Texture ButtonPressed;

	private RawImage button;
	private RawImage icon;

	public AudioClip SoundQuestClick;
	public AudioClip SoundLockedClick;
	private AudioSource SoundSource;

	private GameObject highlight;

	public GameController gameController;
	public string buttonName;

	//states 1-normal, 2-clicked
	private int state = 1;

	// Use this for initialization
	void Start () {
		// Needs child objects named "Icon" and "Button" that have RawImage components.
		icon = transform.Find("Icon").GetComponent<RawImage>();
		button = transform.Find("Button").GetComponent<RawImage>();
		SoundSource = this.gameObject.GetComponent<AudioSource> ();
	}

	// Update is called once per frame
	void Update () {

		// Textures are set again every frame, so a state change shows on the next Update.
		if(state == 2)
		{
			icon.texture = IconPressed;
			button.texture = ButtonPressed;
		}else if (state == 1) {
			icon.texture = IconNormal;
			button.texture = ButtonNormal;
		}

	}

	public void onClick()
	{
		state = 2;
		SoundSource.PlayOneShot (SoundQuestClick,0.6f);

		if (buttonName.Equals ("Quest")) {
			Application.LoadLevel(2);
		}

	}

	public void onNormal()
	{
		state = 1;
	}

	public void lockedButtonClick(string name)
	{
		// For example, name "Shop" sends "Locked-Button-Shop".
		gameController.clickEvent ("Locked-Button-"+name);
		SoundSource.PlayOneShot (SoundLockedClick,1);
	}

	public void onPointerIn()
	{
		state = 2;
	}

	public void onPointerOut()
	{
		state = 1;
	}
		
}
