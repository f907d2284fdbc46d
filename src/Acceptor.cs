/*
 * Survives scene loads and, when the interstitial-loaded callback arrives while scene index 0 is
 * active, loads the Title scene.
 */
using UnityEngine;

public class Acceptor : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		DontDestroyOnLoad(this);
	}

	public void AdmobInterstitialLoaded() {
		MyDebug.Log ("AdmobInterstitialLoaded");
		if (Application.loadedLevel == 0) {
			MyDebug.Log ("LoadTitle");
			Application.LoadLevel("Title");
		}
	}
}
