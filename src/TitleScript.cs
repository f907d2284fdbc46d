/*
 * Runs the title screen: Awake fixes the frame rate at 60 and picks the language key, which Start
 * then uses as the name of the TitlePanel child to show. Start makes sure a sound object named
 * mySound exists, adjusts the visible elements and the bottom anchor by app type, and may show a
 * rating request based on counters kept in PlayerPrefs. Update quits on the back key on Android
 * and WP8 and spins two parts of a button. The public action methods play the button sound before
 * acting.
 */
using System;
using UnityEngine;

public class TitleScript : MonoBehaviour {

	
	public GameObject TitlePanel;
	public GameObject HelpPanel;

	private MySound mySound;

	private GameObject monoisBtn;

	public string JA_OR_EN = "EN";

	
	void Awake(){
		// Awake runs before Start, so JA_OR_EN is final before Start uses it to find the panel
		// child.
		Application.targetFrameRate = 60;

		if(MyUtility.isJP()){
			this.JA_OR_EN = "JA";
		}

	}

	// Use this for initialization
	void Start () {

		// GameObject.Find returns null when no active object has this name, so the prefab is made
		// only then; renaming it drops the "(Clone)" suffix so that the Find below succeeds.
		if(GameObject.Find("mySound") == null){
			GameObject myMySound = (GameObject)GameObject.Instantiate(
				Resources.Load ("Prefabs/mySound"), new Vector3(0f, 0f, 0f), Quaternion.identity);
			myMySound.name = "mySound";
		}

		mySound = GameObject.Find("mySound").GetComponent<MySound>();

		GameObject TitlePanelChild = TitlePanel.transform.FindChild(this.JA_OR_EN).gameObject;
		NGUITools.SetActive(TitlePanelChild, true);
		

		monoisBtn = TitlePanelChild.transform.FindChild("Bottom/monoisBtn").gameObject;

		GameObject btn_promotion = TitlePanelChild.transform.FindChild("btn_promotion").gameObject;
		NGUITools.SetActive(btn_promotion, false);
		
		GameObject title = TitlePanelChild.transform.FindChild("title").gameObject;
		GameObject title2 = TitlePanelChild.transform.FindChild("title2").gameObject;
		NGUITools.SetActive(title, false);
		NGUITools.SetActive(title2, true);

		if(Define.app_type == Define.APP_TYPE.PAYMENT){
			GameObject btn_more_apps = TitlePanelChild.transform.FindChild("Bottom/btn_more_apps").gameObject;
			NGUITools.SetActive(btn_more_apps, false);			
		}

		if(Define.app_type == Define.APP_TYPE.FREE || Define.app_type == Define.APP_TYPE.LITE){
			
			float bottomAnchorAbsute = 65f;
			float manualHeight = GameObject.Find("MyUI").GetComponent<UIRoot>().manualHeight;
			
			if(MyUtility.IsTablet()){
				// This turns a margin in screen pixels into UI units. For example, if ScreenScale
				// returned 1, with manualHeight 1136 on a 2272-pixel screen, 65 becomes 32.5, and
				// the cast below truncates it to 32.
				bottomAnchorAbsute = 115f * MyUtility.ScreenScale() * manualHeight / Screen.height;
			}else{
				bottomAnchorAbsute = 65f * MyUtility.ScreenScale() * manualHeight / Screen.height;
			}
			
			UIWidget bottomUIWidget = TitlePanelChild.transform.FindChild("Bottom").GetComponent<UIWidget>();
			bottomUIWidget.bottomAnchor.absolute = (int)bottomAnchorAbsute;
			
		}
		
		// No request is ever shown once prefKeyPleaseNever is nonzero. At exactly dispRatingCount
		// plays it is shown at once. Past that count it is shown again only after
		// getPleaseRateInterval minutes. If the stored date fails to parse, lastPleaseDate stays
		// DateTime.MinValue, the elapsed span becomes huge, and the request is shown.
		if (PlayerPrefs.GetInt("prefKeyPleaseNever", 0) == 0) {
			
			int playCount = PlayerPrefs.GetInt("prefKeyHowManyGames", 0);
			
			if (playCount == Define.dispRatingCount) {
				
				PlayerPrefs.SetString("prefKeyLastPleaseDate", DateTime.UtcNow.ToString(Define.dateFormat));
				PlayerPrefs.Save();
				
				MyDebug.Log("KickPleaseDialog");
				MyUtility.KickPleaseDialog();

			} else if(playCount > Define.dispRatingCount) {
				
				String lastPleaseDateString = PlayerPrefs.GetString("prefKeyLastPleaseDate", null);
				DateTime lastPleaseDate;
				
				DateTime.TryParseExact (lastPleaseDateString, Define.dateFormat, null, System.Globalization.DateTimeStyles.None, out lastPleaseDate);
				
				TimeSpan ts = DateTime.UtcNow - lastPleaseDate;
				
				if (ts.TotalMinutes >= MyUtility.getPleaseRateInterval ()) {
					
					PlayerPrefs.SetString("prefKeyLastPleaseDate", DateTime.UtcNow.ToString(Define.dateFormat));
					PlayerPrefs.Save();
					
					MyDebug.Log("KickPleaseDialog");
					MyUtility.KickPleaseDialog();
				}
			}		
		}

	}
	
	// Update is called once per frame
	void Update () {

		if (Application.platform == RuntimePlatform.Android) {
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Application.Quit();
			}
		}else if (Application.platform == RuntimePlatform.WP8Player){
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Application.Quit();
			}
		}

	    // Both layers turn 30 degrees per second about the Z axis, whatever the frame rate.
	    monoisBtn.transform.Find("BG").Rotate(Vector3.forward, Time.deltaTime*30f);
		monoisBtn.transform.Find("FG").Rotate(Vector3.forward, Time.deltaTime*30f);
	}
	
	public void actionGameStart(){
		
		mySound.playSEBtnCommon();
		
		MyUtility.PostAnalyticsEvent("game", "transition", "start");

		var lastInterstitialDate = PlayerPrefs.GetString("prefKeyLastInterstitialDate", string.Empty);
		MyDebug.Log("lastInterstitialDate:" + lastInterstitialDate);

		Application.LoadLevel("Main");
	}

	public void actionPromotion(){
	}

	public void actionMoreApps(){

		mySound.playSEBtnCommon();
		
		MyUtility.PostAnalyticsEvent("game", "transition", "moreapps");
		
		MyUtility.KickMoreApps();
	}

	public void actionHelp(){

		mySound.playSEBtnCommon();
		
		NGUITools.SetActive(this.HelpPanel, true);
		
		// The flag is written only while it is still positive, so opening help again does not save
		// again.
		if(PlayerPrefs.GetInt("prefKeyFirstPlay", 1) > 0){
			PlayerPrefs.SetInt("prefKeyFirstPlay", 0);
			PlayerPrefs.Save();
		}		
	}


}
