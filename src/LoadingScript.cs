/*
 * Drives the loading scene. It picks one of two trains at random to scroll left and anchors the
 * bottom container to the screen size. It then decides whether to request an interstitial ad
 * before moving on to Title. Without a request, a 1-second timer loads Title; with one, an
 * 8-second timer loads Title unless AdmobInterstitialLoaded has set isLoadAdmob first, after which
 * the failed or closed callbacks load Title.
 */
using UnityEngine;
using System.Collections;

public class LoadingScript : MonoBehaviour {
	public GameObject LoadingPanel;

	public GameObject train1;
	public GameObject train2;
	public GameObject train;
	public GameObject txt_ja;
	
	private float speed;
	private float speed1 = 1;
	private float speed2 = 0.7f;
	private int type;

	public bool isLoadAdmob;

	// Use this for initialization
	void Awake () {
		Application.targetFrameRate = 60;
	}
	
	void Start () {
		if (MyUtility.isJP ()) {
			NGUITools.SetActive (txt_ja, true);
		}

		// Integer Random.Range excludes its max, so type is 0 or 1.
		type = Random.Range (0, 2);
		if (type == 0) {
			train = train1;
			speed = speed1;
		} else {
			train = train2;
			speed = speed2;
		}
		GameObject goContainer = LoadingPanel.transform.Find ("Container").gameObject;
		float bottomAnchor = 65f;
		int uirootHeight = GameObject.Find("MyUI").GetComponent<UIRoot>().manualHeight;
		if (MyUtility.IsTablet ()) {
			// Converts a base offset to UIRoot units; for example, if ScreenScale returned 1 with
			// manualHeight 640 on a 1280-pixel screen, 65*640/1280 gives 32.5, truncated to 32 by
			// the int cast below.
			bottomAnchor = 115f*MyUtility.ScreenScale()*uirootHeight/Screen.height;
		} else {
			bottomAnchor = 65f*MyUtility.ScreenScale()*uirootHeight/Screen.height;
		}
		goContainer.transform.Find ("Bottom").GetComponent<UIWidget> ().bottomAnchor.absolute = (int)bottomAnchor;
		
		// プレイ回数取得
		int howManyGames = PlayerPrefs.GetInt (Define.prefKeyHowManyGames, 0);

		// 全画面広告表示
		if (howManyGames > Define.dispAdCount) {
			// 広告呼び出し未実施の場合はOKにしておく
			string lastInterstitialDate = PlayerPrefs.GetString (Define.prefKeyLastInterstitialDate, string.Empty);
			Debug.Log ("lastInterstitialDate:" + lastInterstitialDate);
			// With no stored date, an ad is requested straight away.
			if (lastInterstitialDate == string.Empty) {
				callAd ();
			} else {
				System.DateTime dt;
				// If parsing fails, dt stays DateTime.MinValue, so the elapsed time is huge and
				// both the ad and the hourly counter reset follow.
				System.DateTime.TryParseExact (lastInterstitialDate, Define.dateFormat, null, System.Globalization.DateTimeStyles.None, out dt);
				// 前回から65s以上経過していれば広告を出す
				if ((System.DateTime.UtcNow - dt).TotalSeconds >= Define.dispAdInterval) {
					// 1h経過で広告呼び出し回数リセット
					if ((System.DateTime.UtcNow - dt).TotalSeconds >= Define.howManyCallAdmobInterstitialResetSec) {
						// Zeroing the counter restarts the numbering used in the analytics label.
						Define.howManyCallAdmobInterstitial = 0;
					}
					callAd ();
				} else { // 65s経過しない場合は広告出さずに終了
					skipAd ();
				}
			}
		} else { // プレイ回数が少ない場合は広告を出さずに終了
			skipAd ();
		}
	}

	void callAd() {
		// The count numbers the analytics label; for example, the third request in a session sends
		// "admob_inter3".
		Define.howManyCallAdmobInterstitial++;
		MyUtility.PostAnalyticsEvent("ad","admob_inter","admob_inter"+Define.howManyCallAdmobInterstitial);
		
		StartCoroutine(WaitTimeOut(8));
		
		// The timestamp is stored in UTC so the UtcNow comparisons in Start measure real elapsed
		// time.
		PlayerPrefs.SetString (Define.prefKeyLastInterstitialDate, System.DateTime.UtcNow.ToString (Define.dateFormat));
		PlayerPrefs.Save ();
		MyUtility.KickSplash ();
	}
	void skipAd() {
		StartCoroutine(WaitTimeOut(1));
	}

	// Update is called once per frame
	void Update () {
		train.transform.Translate (Vector3.left * Time.deltaTime * speed);
		
		// On Android the back key quits from this scene.
		if(Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit();
		}
	}

	private IEnumerator WaitTimeOut(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		// Once the ad has loaded, the timer does nothing and the scene waits for the closed or
		// failed callback.
		if(!isLoadAdmob){
			MyDebug.Log ("WaitTimeOut");
			Application.LoadLevel("Title");
		}
	}

	public void AdmobInterstitialLoaded() {
		MyDebug.Log ("MyUI AdmobInterstitialLoaded");
		isLoadAdmob = true;
	}
	public void AdmobInterstitialFailed() {
		MyDebug.Log ("MyUI AdmobInterstitialFailed");
		Application.LoadLevel("Title");
	}
	public void AdmobInterstitialClosed() {
		MyDebug.Log ("MyUI AdmobInterstitialClosed");
		Application.LoadLevel("Title");
	}
	public void ActionTitle() {
		MyDebug.Log ("ActionTitle");
		// Loads the Main scene.
		Application.LoadLevel("Main");
	}
}
