using UnityEngine;

/// <summary>
/// Loading music player kept across scenes; later copies destroy themselves.
/// </summary>
public class SingletonObject : MonoBehaviour {

	private static SingletonObject instance;

	void Awake() {
		if(instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public static void loadingMusicMute() {
		if(instance != null) {
			instance.GetComponent<AudioSource>().mute = true;
		}
	}
}
