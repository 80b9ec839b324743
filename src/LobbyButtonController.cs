/*
 * Runs a lobby button whose state is one of three ints. INACTIVE shows the inactive texture and
 * treats clicks as locked. ACTIVE and HIGHLIGHTED show the active texture, and pointer events
 * toggle the highlight between them. Start resolves children and controllers by name. A click on
 * an unlocked button plays a sound and, for the "Quest" tag, asks the home screen controller to
 * open the quest scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyButtonController : MonoBehaviour {
    
	/// <summary>
	/// Plain int codes compared against state; HIGHLIGHTED is only reached through pointer and
	/// click handlers.
	/// </summary>
	public static int INACTIVE = 0, ACTIVE = 1, HIGHLIGHTED = 2;
	public int state;
	public Texture inactiveState,  activeState;
	GameObject highlight;
	RawImage buttonTexture;
	GameObject lockedMessage;
	private GameController gameController;
	public string ButtonTag;
    public HomeScreenController homeSceneController;

    public AudioClip SoundQuestClick;
    public AudioClip SoundLockedClick;
    private AudioSource SoundSource;

	// Use this for initialization
	void Start () {
        SoundSource = this.gameObject.GetComponent<AudioSource>();
		highlight = this.transform.Find("Highlight").gameObject;
		lockedMessage = this.transform.Find ("Locked").gameObject;
		buttonTexture = this.transform.Find ("ButtonTexture").GetComponent<RawImage> ();
		gameController = GameObject.Find ("Camera").GetComponent<GameController> ();

        // An inspector-assigned controller takes priority; otherwise the one on MainBackground is
        // used.
        if(homeSceneController == null) {
            homeSceneController = GameObject.Find("MainBackground").GetComponent<HomeScreenController>();
        }

		if(state == INACTIVE){
			buttonTexture.texture = inactiveState;
		}else{
			buttonTexture.texture = activeState;
		}
		highlight.SetActive (false);
		lockedMessage.SetActive (false);
	}

	/// <summary>
	/// Only ACTIVE and INACTIVE are handled. HIGHLIGHTED or any other value leaves state and
	/// texture unchanged.
	/// </summary>
	public void changeType(int type){
		if (type == ACTIVE) {
			state = ACTIVE;
			buttonTexture.texture = activeState;
		}else if (type == INACTIVE) {
            state = INACTIVE;
			buttonTexture.texture = inactiveState;
		}
	}

	/// <summary>
	/// Pointer handlers act only on unlocked buttons. Leaving the button returns it to ACTIVE.
	/// </summary>
	public void onPointerIn(){ 
		if (state != INACTIVE) {
						state = HIGHLIGHTED;
						highlight.SetActive (true);
						buttonTexture.texture = activeState;
				}
	}
	public void onPointerOut(){
		if (state != INACTIVE) {
			state = ACTIVE;
			highlight.SetActive (false);
			buttonTexture.texture = activeState;
		}
	}

	public void onClick(){
        if(state == INACTIVE) {
            lockedButtonClick();
        }
        else {
            // A click leaves the button highlighted until the pointer moves out.
            state = HIGHLIGHTED;
            SoundSource.PlayOneShot(SoundQuestClick, 0.6f);
            highlight.SetActive(true);
            buttonTexture.texture = activeState;
            if(ButtonTag.Equals("Quest")) {
                homeSceneController.onQuestButtonClick();
            }
        }
	}

	private void lockedButtonClick(){
		gameController.clickEvent("Locked-Button-"+ButtonTag);
		// Only the Arena tag shows the locked message; other locked buttons just report the event
		// and play the sound.
		if (ButtonTag.Equals("Arena")) {
						lockedMessage.SetActive (true);
				}
        SoundSource.PlayOneShot(SoundLockedClick, 1f);
    }
}
