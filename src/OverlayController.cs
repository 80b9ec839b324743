using UnityEngine;

/// <summary>
/// Dark backdrop shown behind modals and narrations.
/// </summary>
public class OverlayController : MonoBehaviour {

	public void show() {
		gameObject.SetActive(true);
	}

	public void hide() {
		gameObject.SetActive(false);
	}
}
