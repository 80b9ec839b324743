/*
 * Reveals a Text's content a few characters per frame, once replayAnimation has captured the text
 * and cleared the field.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Types out the Text on this object, RATE_TYPING characters a second.
/// </summary>
public class TextTypeController : MonoBehaviour {

	public bool activeTextAnimation = false;

	private Text content;
	private string targetText = string.Empty;
	private float typeTime;
	private float RATE_TYPING = 80f;

	void Update() {
		if(activeTextAnimation) {
			// At 80 characters a second, 0.1 s of typeTime shows 8 characters; a count past the
			// text's length is clamped and ends the animation, so the last frame shows the full
			// text.
			int startPos = (int)Mathf.Floor(typeTime * RATE_TYPING);
			if(startPos > targetText.Length) {
				startPos = targetText.Length;
				activeTextAnimation = false;
			} else {
				typeTime += Time.deltaTime;
			}

			content.text = targetText.Substring(0, startPos);
		}
	}

	public void replayAnimation() {
		content = GetComponent<Text>();
		targetText = content.text;
		content.text = string.Empty;
		typeTime = 0f;
		activeTextAnimation = true;
	}
}
