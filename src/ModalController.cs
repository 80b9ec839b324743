/*
 * Controls a modal dialog rooted at this GameObject. Start caches the ActionButton and
 * ModalMessage children, then hides the modal. show sets the message and reveals it. hide and
 * onCloseClick deactivate it together with an object named Overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModalController : MonoBehaviour {

    bool closeButtonState;
	bool actionButtonState;
	string actionButtonText;
	string message;

	Button modalActionButton;
	Text modalMessage;
    public Texture onClickTexture;

    AudioSource sourceSound;
    public AudioClip soundCloseClip;
 
	void Start () {
		modalActionButton = gameObject.transform.Find("ActionButton").GetComponent<Button>(); 
		modalMessage = gameObject.transform.Find("ModalMessage").GetComponent<Text>();
		gameObject.SetActive(false);

        Debug.Log("Sound source in MODAL: " + sourceSound);
    }
	
	void Update () {
	}

	public bool isActive() {
		return gameObject.activeInHierarchy;
	}

    // Shows the modal with the given message
	public void show(string message) {
		modalMessage.text = message;
		gameObject.SetActive(true);
	}

    // Hides the modal and its overlay
	public void hide() {
		gameObject.SetActive(false);
		GameObject.Find("Overlay").SetActive(false);
	}

    /// <summary>
    /// Finds the ActionButton by name on each call rather than using the cached modalActionButton,
    /// and gives it the pressed texture.
    /// </summary>
    public void onClick() {
         GameObject button = GameObject.Find("ActionButton");
        button.GetComponent<RawImage>().texture = onClickTexture;
    }

    public void onCloseClick() {
        Debug.Log("MODAL CLOSE BUTTON CLICKED");
        Debug.Log("Sound source in MODAL: " + sourceSound);
        gameObject.SetActive(false);
        GameObject.Find("Overlay").SetActive(false);
    }
}
