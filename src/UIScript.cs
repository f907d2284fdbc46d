/*
 * Runs the in-game UI of the city screen. It switches the on-screen controls among three modes,
 * passes button presses to MainController, MoveCamera and MySound, and drives the menu,
 * train-selection, save and load panels. Start must run before any handler, because it resolves
 * the controller, camera and sound references and looks up the mode buttons under the language
 * child chosen in Awake. Saving is a chain: a delayed flash, a screen capture written to a
 * temporary PNG, a preview read back from it, then a confirmed save that stores files named by a
 * UTC timestamp, optionally uploads them and prunes old saves. The train-select flag and object
 * type persist through PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using MiniJSON;

/// <summary>
/// Start does not look up btn_cameraChange, the panels or the tweeners, so they must be assigned in
/// the Inspector; the other mode buttons are overwritten in Start.
/// </summary>
public class UIScript : MonoBehaviour {

	/// <summary>
	/// Each value selects one fixed set of visible controls in adjustDispOnChangeMode; only DRIVE
	/// shows the speed meter, and only CAMERA shows the camera-number bottom bar.
	/// </summary>
	public enum UI_MODE {
		NORMAL,
		DRIVE,
		CAMERA
	}
	/// <summary>
	/// Also used as a child-object name: every panel lookup builds paths such as "Center/JA" or
	/// "Center/EN", so each panel needs both children.
	/// </summary>
	public string JA_OR_EN = "EN";

	/// <summary>
	/// Runs before Start, so JA_OR_EN and defaultTitle are already set when Start builds its lookup
	/// paths and Update fills the save title.
	/// </summary>
	void Awake()
	{
		// 言語を取得して、初期表示値を変更する
		if(MyUtility.isJP()){
			JA_OR_EN = "JA";
			defaultTitle = "ぼくのまち";
		}else{
			defaultTitle = "My City";
		}
	}
	
	// Use this for initialization
	void Start () {
		// Creates the sound object only when no object with that name exists, and names it so the
		// Find for mySound below resolves it.
		if (GameObject.Find("mySound") == null) {
			GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/mySound"), new Vector3(0,0,0), Quaternion.identity);
			obj.name = "mySound";
		}

		main = GameObject.Find("MainController").GetComponent<MainController>();
		moveCamera = GameObject.Find("cameraTarget").GetComponent<MoveCamera>();
		mySound = GameObject.Find("mySound").GetComponent<MySound>();
		
		GameObject uiPanel;
		if(MyUtility.isJP()){
			uiPanel = BasicPanel.transform.Find(JA_OR_EN).gameObject;
		}else{
			uiPanel = BasicPanel.transform.Find(JA_OR_EN).gameObject;
		}
		
		// Only the current language's children are switched on here; the other language's widgets
		// keep whatever state the scene gives them.
		NGUITools.SetActive(uiPanel,true);
		NGUITools.SetActive(MenuPanel.transform.Find("Center/"+JA_OR_EN).gameObject,true);
		NGUITools.SetActive(SelectPanel.transform.Find("Center/"+JA_OR_EN).gameObject,true);
		NGUITools.SetActive(SavePanel.transform.Find("Center/"+JA_OR_EN).gameObject,true);
		NGUITools.SetActive(SaveDialogPanel.transform.Find("Center/"+JA_OR_EN).gameObject,true);
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+JA_OR_EN).gameObject,true);
		
		
		// These lookups replace any Inspector values with the buttons under the active language
		// child, so adjustDispOnChangeMode toggles the visible copies.
		btn_driveStart = uiPanel.transform.Find("Bottom/btn_driveStart").gameObject;
		btn_obj = uiPanel.transform.Find("Bottom/btn_obj").gameObject;
		btn_driveOrCameraChange = uiPanel.transform.Find("Bottom/btn_driveOrCameraChange").gameObject;
		speedMeter = uiPanel.transform.Find("Bottom/speed_meter").gameObject;
		speedPointer = uiPanel.transform.Find("Bottom/speed_meter/speed_pointer").gameObject;
		btn_driveOrCameraStop = uiPanel.transform.Find("Bottom/btn_driveOrCameraStop").gameObject;
		btn_trash = uiPanel.transform.Find("btn_trash").gameObject;
		
		
		btn_cameraStart = uiPanel.transform.Find("Bottom/btn_cameraStart").gameObject;
		btn_zoomIn = uiPanel.transform.Find("btn_zoomin").gameObject;
		btn_zoomOut = uiPanel.transform.Find("btn_zoomout").gameObject;
		top_bar = uiPanel.transform.Find("Top_bar").gameObject;
		bottom_bar = uiPanel.transform.Find("Bottom/Bottom_bar").gameObject;

		// Free and lite builds raise the bottom group. A pixel offset of 115 on tablets or 65
		// otherwise, times ScreenScale, is converted to UIRoot units by manualHeight /
		// Screen.height. For example, with a scale of 1, 65 × 640 / 1280 = 32.5, which is stored
		// as 32.
		if (Define.app_type == Define.APP_TYPE.FREE || Define.app_type == Define.APP_TYPE.LITE) {
			// 広告表示分、下のボタンを上げる
			float top;
			int manualHeight = GameObject.Find("MyUI").GetComponent<UIRoot>().manualHeight;
			if (MyUtility.IsTablet()) {
				top = 115 * MyUtility.ScreenScale() * manualHeight / Screen.height;
			} else {
				top = 65 * MyUtility.ScreenScale() * manualHeight / Screen.height;
			}
			uiPanel.transform.Find("Bottom").GetComponent<UIWidget>().bottomAnchor.absolute = (int)top;
		}

		// 前回終了時の設定を復元する
		int selectTrain = PlayerPrefs.GetInt("prefKeySelectTrain", 1);
		// Any positive stored value counts as true, and the default of 1 turns train selection on
		// when no value has been saved yet.
		if (selectTrain > 0) {
			isSelectTrain = true;
		} else {
			isSelectTrain = false;
		}
		int objectType = PlayerPrefs.GetInt("prefKeyObjectType", 1);
		// The stored type picks the sprite by name, so type 3 shows "obj3".
		GameObject.Find("obj_type_disp").GetComponent<UISprite>().spriteName = "obj" + objectType;
		
		mySound.playBGM1();
	}

    void Update()
    {

        if (mode == UI_MODE.DRIVE)
        {
            // The speed ratio 0..1 maps linearly to a pointer angle from +90° to −90°. At half
            // speed, −180 × 0.5 + 90 gives 0°.
            float speedp = main.trains[main.cameraTarget].speed / main.trains[main.cameraTarget].speedMax;
            speedPointer.transform.localEulerAngles = new Vector3(0, 0, -180 * speedp + 90);
        }

        // SE 再生　徐行するやつ
        if (mode != UI_MODE.DRIVE && main.trains != null && main.trains.Count > 0)
        {
            // Outside drive mode, the ambient effect is requested every frame while at least one
            // train exists.
            mySound.playSEEnv();
        }
        else  if (mode == UI_MODE.DRIVE)
        {
            // In drive mode, the drive ambient effect is requested only once the target's level
            // reaches 0.25.
            if (main.trains[main.cameraTarget].level >= 0.25f)
            {
                mySound.playSEEnvDriveMode();
            }
        }

        // The Android back key loads the Title scene directly, while the menu's back option goes
        // through the Loading scene.
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
        {
            mySound.stopBGM();
            MyUtility.PostAnalyticsEvent("game", "transition", "backtitle");
            Application.LoadLevel("Title");
        }

        // While the save panel is open, the title label follows the keyboard text every frame. It
        // falls back to defaultTitle when there is no keyboard or its text is empty, and is cut to
        // 15 characters, so a 20-character name shows only its first 15.
        if (SavePanel.activeSelf) {
            string title = defaultTitle;
            if (keyboard != null && keyboard.text != null && ! keyboard.text.Equals(string.Empty)) {
                title = keyboard.text;
            }
            // 15 文字にする
            if (title.Length > 15) {
                title = title.Substring(0, 15);
            }
            SavePanel.transform.Find("Center/"+ JA_OR_EN +"/TextBack/TitleText").GetComponent<UILabel>().text = title;
        }
    }

    public void pressZoomIn()
    {
        moveCamera.ZoomInCamera();
        mySound.playSEBtnZoomIn();

    }

    public void pressZoomOut()
    {
        moveCamera.ZoomOutCamera();
        mySound.playSEBtnZoomOut();

    }
 
	/// <summary>
	/// Returns without changing mode when MainController reports no usable camera target, so no UI
	/// or sound changes happen.
	/// </summary>
	public void actionDriveStart() {
		if (!main.isCameraTargetEnabled()) {
			return;
		}

		// mode must be set before adjustDispOnChangeMode, because that method reads it to choose
		// the controls.
		mode = UI_MODE.DRIVE;
		adjustDispOnChangeMode();

		// カメラターゲットの動作開始
		main.CameraTargetStart();

		mySound.playBGM2();
		// SE
		mySound.playSEBtnCommon();
		mySound.stopSEEnv();
		// Sets the drive ambient timer to 1 on entry; actionDriveAccel raises it to 15 when the
		// train accelerates from level 0.
		mySound.seEnvSoundTimeDriveMode = 1f;

		// drive camera 開始
		moveCamera.ChangeToDriveCamera();
	}

	public void actionCameraStart() {

		if (!main.isCameraTargetEnabled()) {
			return;
		}

		mode = UI_MODE.CAMERA;
		adjustDispOnChangeMode();

		// カメラターゲットの動作開始
		main.CameraTargetStart();

		// SE
		mySound.playSEBtnCommon();

		// direct camera 開始
		moveCamera.ChangeToCameraCamera();
		// cameraIndex is reset to −1 before SelectSequentialCamera picks a camera. The bottom bar
		// shows cameraIndex + 1, so index 0 gives sprite "cam_1".
		moveCamera.cameraIndex = -1;
		moveCamera.SelectSequentialCamera();

		bottom_bar.transform.Find("num").GetComponent<UISprite>().spriteName = "cam_" + (moveCamera.cameraIndex + 1);
	}
	


	/// <summary>
	/// One button serves both modes: in drive mode it moves to the next train, and in camera mode
	/// it moves to the next target and restarts camera numbering. In NORMAL it does nothing.
	/// </summary>
	public void actionDriveOrCameraChange() {
		if (mode == UI_MODE.DRIVE) {
			actionDriveChange();
		} else if (mode == UI_MODE.CAMERA) {
			main.CameraTargetNext();
			moveCamera.cameraIndex = -1;
			actionCameraChange();
		}
	}
	
	/// <summary>
	/// The drive effect is stopped when the target changes, before the click sound plays.
	/// </summary>
	void actionDriveChange() {
		main.CameraTargetNext();

		// SE DRIVE 停止
		mySound.stopSEDrive();

		// SE 再生　
		mySound.playSEBtnCommon();

	}
	
	public void actionCameraChange() {
		moveCamera.SelectSequentialCamera();
		bottom_bar.transform.Find("num").GetComponent<UISprite>().spriteName = "cam_" + (moveCamera.cameraIndex + 1);
		// SE 再生　
		mySound.playSEBtnCommon();
	}
	

	/// <summary>
	/// Does nothing in NORMAL mode.
	/// </summary>
	public void actionDriveOrCameraStop() {
		if (mode == UI_MODE.DRIVE) {
			actionDriveStop();
		} else if (mode == UI_MODE.CAMERA) {
			actionCameraStop();
		}
	}

	/// <summary>
	/// Returns to NORMAL with BGM1. actionCameraStop follows the same steps but leaves the drive
	/// effect and the music alone.
	/// </summary>
	void actionDriveStop() {
		moveCamera.ChangeToMainCamera();
		mode = UI_MODE.NORMAL;
		adjustDispOnChangeMode();

		// SE DRIVE 停止
		mySound.stopSEDrive();
		mySound.playBGM1();
	
		// SE 再生　
		mySound.playSEBtnCommon();

		// drive モード終了
		main.CameraTargetStop();
	}
	
	void actionCameraStop() {
		moveCamera.ChangeToMainCamera();
		mode = UI_MODE.NORMAL;
		adjustDispOnChangeMode();
		
		
		// SE 再生　
		mySound.playSEBtnCommon();
		
		// DirectCameraモード終了
		main.CameraTargetStop();
	}


	/// <summary>
	/// Ignored outside drive mode. When the target's level is exactly 0, the start sound plays and
	/// the drive ambient timer is set to 15 before moveTargetAccel runs.
	/// </summary>
	public void actionDriveAccel() {
		if (mode != UI_MODE.DRIVE) {
			return;
		}
		
		// train の level を正常化
		if(main.trains[main.cameraTarget].level == 0){
			mySound.seEnvSoundTimeDriveMode = 15f;
			mySound.PlaySeDrivemodeStart();
		}
		
		main.trains[main.cameraTarget].moveTargetAccel();
		
		// SE 再生
		mySound.playSEDriveModeAccel();

	}

	public void actionDriveBrake() {
		if (mode != UI_MODE.DRIVE) {
			return;
		}
		
		// SE 再生　徐行するやつ
		if(main.trains[main.cameraTarget].level > 0 && main.trains[main.cameraTarget].level < 0.3f){
			mySound.stopSEEnvDriveMode();
			if(Define.train_setting_types[main.trains[main.cameraTarget].type] == "A"){
				mySound.PlaySeDrivemodeStopBullet();
			}else{
				mySound.PlaySeDrivemodeStopTrain();
			}
		}
		
		main.trains[main.cameraTarget].moveTargetDecel();
		
		// SE 再生　
		mySound.playSEDriveModeBrake();
		
	}

	public void actionTrash() {
		main.trash();
	}


	/// <summary>
	/// Each case sets the same full list of mode-dependent controls, so the result depends only on
	/// mode and not on the previous display. Outside NORMAL, the menu's load and save buttons are
	/// swapped for their _off counterparts. Any other value changes nothing.
	/// </summary>
	public void adjustDispOnChangeMode() {
		switch (mode) {
			
		case UI_MODE.NORMAL :
			NGUITools.SetActive(btn_driveStart, true);
			NGUITools.SetActive(btn_obj, true);
			NGUITools.SetActive(btn_driveOrCameraChange, false);
			NGUITools.SetActive(speedMeter, false);
			NGUITools.SetActive(btn_driveOrCameraStop, false);
			NGUITools.SetActive(btn_trash, true);
			NGUITools.SetActive(btn_cameraStart, true);
			NGUITools.SetActive(btn_cameraChange, false);
			NGUITools.SetActive(btn_zoomIn, true);
			NGUITools.SetActive(btn_zoomOut, true);
			
			NGUITools.SetActive(top_bar, false);
			NGUITools.SetActive(bottom_bar, false);

			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_load").gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_save").gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_load_off").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_save_off").gameObject, false);
			
			break;
			
		case UI_MODE.DRIVE :
			NGUITools.SetActive(btn_driveStart, false);
			NGUITools.SetActive(btn_obj, false);
			NGUITools.SetActive(btn_driveOrCameraChange, true);
			NGUITools.SetActive(speedMeter, true);
			NGUITools.SetActive(btn_driveOrCameraStop, true);
			NGUITools.SetActive(btn_trash, false);
			NGUITools.SetActive(btn_cameraStart, false);
			NGUITools.SetActive(btn_cameraChange, false);
			NGUITools.SetActive(btn_zoomIn, true);
			NGUITools.SetActive(btn_zoomOut, true);
			NGUITools.SetActive(top_bar, true);
			top_bar.transform.Find("txt_mode").GetComponent<UISprite>().spriteName = (JA_OR_EN == "JA")? "img_drive_jp" : "img_drive_en";
			NGUITools.SetActive(bottom_bar, false);

			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_load").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_save").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_load_off").gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_save_off").gameObject, true);
			
			break;
			
		case UI_MODE.CAMERA :
			NGUITools.SetActive(btn_driveStart, false);
			NGUITools.SetActive(btn_obj, false);
			NGUITools.SetActive(btn_driveOrCameraChange, true);
			NGUITools.SetActive(speedMeter, false);
			NGUITools.SetActive(btn_driveOrCameraStop, true);
			NGUITools.SetActive(btn_trash, false);
			NGUITools.SetActive(btn_cameraStart, false);
			NGUITools.SetActive(btn_cameraChange, true);
			NGUITools.SetActive(btn_zoomIn, false);
			NGUITools.SetActive(btn_zoomOut, false);
			NGUITools.SetActive(top_bar, true);
			top_bar.transform.Find("txt_mode").GetComponent<UISprite>().spriteName = (JA_OR_EN == "JA")? "img_camera_jp" : "img_camera_en";
			NGUITools.SetActive(bottom_bar, true);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_load").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_save").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_load_off").gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/btn_menu_save_off").gameObject, true);
			
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Shuffles before the tween plays, so the panel opens already filled. The duration is set back
	/// to 0.2 s here because actionSelectPanelClose sets it to 0.
	/// </summary>
	public void actionSelectPanelOpen() {
		NGUITools.SetActive(SelectPanel, true);
		shuffleTrainPrivate();
		SelectPanelTweener.duration = 0.2f;
		SelectPanelTweener.Play(true);
	}
	
	public void shuffleTrain() {
		shuffleTrainPrivate();
		mySound.playSEBtnCommon();
	}
	
	/// <summary>
	/// Draws random type ids in [0, trainTypeMax) and keeps only new ones until eight are
	/// collected, with the 1000-draw guard capping the loop. Id i goes to the TrainSelecter on
	/// child waku i, and reflesh redraws it.
	/// </summary>
	void shuffleTrainPrivate() {
		List<int> candidateList = new List<int>();
		int loopGuard = 0;
		while (candidateList.Count < 8) {
			int candidate = UnityEngine.Random.Range(0, Define.trainTypeMax);
			if (!candidateList.Contains(candidate)) {
				candidateList.Add(candidate);
				
			}
			loopGuard++;
			if (loopGuard > 1000) {
				break;
			}
		}
		
		for (int i = 0; i < 8; i++) {
			transform.Find("SelectPanel/Center/Grid/waku" + i).GetComponent<TrainSelecter>().trainTypeId = candidateList[i];
			transform.Find("SelectPanel/Center/Grid/waku" + i).GetComponent<TrainSelecter>().reflesh();
		}
	}
	
	public void cancelTrain() {
		main.cancelTrain();
		actionSelectPanelClose();
		mySound.playSEBtnCommon();
	}

	/// <summary>
	/// Builds train i through MainController and closes the panel; unlike cancelTrain, it plays no
	/// click sound.
	/// </summary>
	public void actionSelectTrain(int i) {
		main.makeTrain(i);
		actionSelectPanelClose();
	}
	
	/// <summary>
	/// A zero duration makes the reverse tween jump straight to its start position. Deactivating
	/// the panel is left to actionSelectPanelClose2.
	/// </summary>
	public void actionSelectPanelClose() {
		SelectPanelTweener.duration = 0.0f;
		SelectPanelTweener.Play(false);
	}
	
	public void actionSelectPanelClose2() {
		// Deactivates the panel only when its tweened y position is below −100, so a call made
		// while the panel is raised leaves it active.
		if (SelectPanelTweener.transform.localPosition.y < -100) {
			NGUITools.SetActive(SelectPanel, false);
		}
	}

	/// <summary>
	/// Cycles the stored object type through 1..objectTypeMax, wrapping to 1; with a maximum of 5,
	/// type 5 becomes 1. The value is saved before the sprite is updated, so the choice survives a
	/// restart.
	/// </summary>
	public void actionChangeObject() {
		mySound.playSEBtnCommon();

		int objectType = PlayerPrefs.GetInt("prefKeyObjectType", 1);
		objectType++;
		if (objectType > Define.objectTypeMax) {
			objectType = 1;
		}
		PlayerPrefs.SetInt("prefKeyObjectType", objectType);
		PlayerPrefs.Save();
		
		GameObject.Find("obj_type_disp").GetComponent<UISprite>().spriteName = "obj" + objectType;
	}


	/// <summary>
	/// Each switch snaps to its stored value with duration 0 before the panel appears. A positive
	/// value plays the switch tween backward, and zero or less plays it forward.
	/// </summary>
	public void actionMenuOpen() {
		// 状態に合わせたメニュー表示
		int v = PlayerPrefs.GetInt("prefKeySelectTrain", 1);
		UITweener uit = MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/switch0/switch").GetComponent<UITweener>();
		uit.duration = 0;
		uit.Play(v > 0 ? false : true);

		v = PlayerPrefs.GetInt("prefKeySound", 1);
		uit = MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/switch1/switch").GetComponent<UITweener>();
		uit.duration = 0;
		uit.Play(v > 0 ? false : true);

		v = PlayerPrefs.GetInt("prefKeySE", 1);
		uit = MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/switch2/switch").GetComponent<UITweener>();
		uit.duration = 0;
		uit.Play(v > 0 ? false : true);

		NGUITools.SetActive(MenuPanel, true);
		MenuPanelTweener.Play(true);
		mySound.playSEBtnCommon();
	}
	
	public void actionMenuClose() {
		MenuPanelTweener.Play(false);
		mySound.playSEBtnCommon();
	}
	
	/// <summary>
	/// Same position test as actionSelectPanelClose2: the menu is deactivated only once its tween
	/// has moved it below −100.
	/// </summary>
	public void actionMenuClose2() {
		if (MenuPanelTweener.transform.localPosition.y < -100) {
			NGUITools.SetActive(MenuPanel, false);
		}
	}
	
	public void actionMenuHelp() {
		mySound.playSEBtnCommon();
		NGUITools.SetActive(HelpPanel, true);
	}
	
	
	/// <summary>
	/// Stops the music and goes through the Loading scene, unlike the Android back key, which loads
	/// Title directly.
	/// </summary>
	public void actionMenuBackTitle() {
		mySound.playSEBtnCommon();
		mySound.stopBGM();
		MyUtility.PostAnalyticsEvent("game", "transition", "backtitle");
		Application.LoadLevel("Loading");
	}
	
	/// <summary>
	/// The flag is saved before the switch animates. The switch uses the same direction rule as
	/// actionMenuOpen: it plays forward when train selection is off.
	/// </summary>
	public void actionMenuSwitchTrainMode() {
		setIsSelectTrain(!isSelectTrain);
		mySound.playSEBtnCommon();
		UITweener uit = MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/switch0/switch").GetComponent<UITweener>();
		uit.duration = 0.2f;
		uit.Play(!isSelectTrain);

	}
	
	/// <summary>
	/// Stores 1 or 0 and saves at once, which matches Start's rule that any positive value means
	/// true.
	/// </summary>
	void setIsSelectTrain(bool setValue) {
		isSelectTrain = setValue;
		if (isSelectTrain) {
			// PlayerPrefs 保存
			PlayerPrefs.SetInt("prefKeySelectTrain", 1);
			PlayerPrefs.Save();
		} else {
			PlayerPrefs.SetInt("prefKeySelectTrain", 0);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Turning music on picks BGM2 in any mode other than NORMAL and BGM1 in NORMAL. The switch
	/// plays forward when music ends up off.
	/// </summary>
	public void actionMenuSwitchMusic() {
		mySound.setIsPlayBGM(!mySound.isPlayBGM);
		if (mySound.isPlayBGM) {
			if (mode != UI_MODE.NORMAL) {
				mySound.playBGM2();
			} else {
				mySound.playBGM1();
			}
		} else {
			mySound.stopBGM();
		}
		mySound.playSEBtnCommon();
		UITweener uit = MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/switch1/switch").GetComponent<UITweener>();
		uit.duration = 0.2f;
		uit.Play(!mySound.isPlayBGM);
	}
	/// <summary>
	/// When effects are turned on, the click plays as confirmation. When they are turned off, the
	/// general, ambient and drive effects are stopped so sounds already playing end.
	/// </summary>
	public void actionMenuSwitchSE() {
		mySound.setIsPlaySE(!mySound.isPlaySE);
		if (mySound.isPlaySE) {
			mySound.playSEBtnCommon();
		} else {
			mySound.stopSE();
			mySound.stopSEEnv();
			mySound.stopSEDrive();
		}
		UITweener uit = MenuPanel.transform.Find("Center/"+ JA_OR_EN +"/switch2/switch").GetComponent<UITweener>();
		uit.duration = 0.2f;
		uit.Play(!mySound.isPlaySE);
	}


	/// <summary>
	/// Set in Awake by language. It is used as the save title when nothing has been typed, and
	/// actionShowKeyboard compares against it to tell a default title from a typed one.
	/// </summary>
	string defaultTitle;
	
	/// <summary>
	/// Starts the save chain. actionSaveCity2 plays the shutter and flash after one second;
	/// actionSaveCity3 then hides the flash and starts the capture, which in turn starts
	/// actionSaveCity4 to show the preview. The coroutines are started by name, so renaming them is
	/// not caught by the compiler.
	/// </summary>
	public void actionSaveCity() {
		actionMenuClose();

		StartCoroutine("actionSaveCity2");
	}

	public IEnumerator actionSaveCity2() {
		yield return new WaitForSeconds(1f); // 少し待たないとWidgetの切り替えが動かない気がする
		mySound.playSECameraShutter1();
		FlushPanel.transform.Find("Back").GetComponent<UITweener>().Play(true);
		NGUITools.SetActive (FlushPanel, true);
	}

	public void actionSaveCity3() {
		// Resetting the flash tween lets the next save play it from the beginning.
		FlushPanel.transform.Find("Back").GetComponent<UITweener>().ResetToBeginning();
		NGUITools.SetActive (FlushPanel, false);
		StartCoroutine("SaveScreenCaptureImage");
	}

	/// <summary>
	/// Waits for the end of the frame, because ReadPixels copies the current render target, which
	/// holds the finished frame only then. The capture goes to one fixed temporary file that each
	/// save overwrites.
	/// </summary>
	public IEnumerator SaveScreenCaptureImage() {
		MyDebug.Log("SaveScreenCaptureImage");
		string filePath = Application.temporaryCachePath;
		if(!Directory.Exists(filePath)) { 
            Directory.CreateDirectory(filePath);
        }
		// ScreenShotを取る瞬間をyield returnで待つ

		yield return new WaitForEndOfFrame();

		filePath += "/tmp.png";
		MyDebug.Log("tmpImageFilePath : " + filePath);

		// ScreenShotを取る
		Texture2D screenShotTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
		screenShotTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		// Apply uploads the pixels and builds the mipmap chain that GetPixels(1) reads below.
		screenShotTexture.Apply();


		// Mip level 1 of the full-size capture is exactly half its width and height, so it fills
		// the half-size texture. A 1280×720 screen gives a 640×360 PNG.
		Texture2D screenShotTexture2 = new Texture2D(Screen.width / 2, Screen.height / 2, TextureFormat.RGB24, false);
		screenShotTexture2.SetPixels(screenShotTexture.GetPixels(1));

		byte[] imageBytes = screenShotTexture2.EncodeToPNG();
		File.WriteAllBytes(filePath, imageBytes);
		// Both textures are destroyed explicitly, because Unity texture objects are not freed by
		// garbage collection.
		Destroy (screenShotTexture);
		Destroy (screenShotTexture2);
		MyDebug.Log("Save ScreenShot Task End");
		StartCoroutine("actionSaveCity4");
	}

	/// <summary>
	/// After a short delay, shows the save panel and loads the capture back from the temporary
	/// file. The preview is scaled to a height of 356 with its aspect ratio kept, so 640×360 gives
	/// a width of 640 × 356 / 360 = 632.
	/// </summary>
	public IEnumerator actionSaveCity4() {
		yield return new WaitForSeconds (0.6f); // 少し待たないとWidgetの切り替えが動かない気がする
		NGUITools.SetActive (SavePanel, true);
		
		UITexture uiTex = SavePanel.transform.Find("Center/"+ JA_OR_EN +"/ImageFrame/Image").GetComponent<UITexture>() ;
		string filePath = Application.temporaryCachePath;
		filePath += "/tmp.png";
		MyDebug.Log("tmpImageFilePath : " + filePath);
		
		byte[] image = File.ReadAllBytes(filePath);
		// LoadImage resizes the 0×0 texture to the PNG's own dimensions.
		Texture2D tex = new Texture2D(0,0);
		tex.LoadImage(image);
		MyDebug.Log("w:" + tex.width + "  h:" + tex.height);
		int h = 356;
		int w = tex.width * h / tex.height;
		
		// The previous preview is destroyed before it is replaced, so repeated saves do not pile
		// up textures.
		Destroy (previewTexture);
		previewTexture = tex;
		uiTex.mainTexture = tex;
		uiTex.SetDimensions(w, h);
	}

	// The preview shown last; the next save's preview destroys it.
	Texture2D previewTexture;

	/// <summary>
	/// Set by actionShowKeyboard. Update reads its text every frame, and the cancel and done
	/// handlers clear it.
	/// </summary>
	TouchScreenKeyboard keyboard;

	/// <summary>
	/// Prefills the keyboard with the current title only when that title differs from defaultTitle,
	/// so the default name is never offered as editable text.
	/// </summary>
	public void actionShowKeyboard() {
		string city_name = string.Empty;
		string card_default_title = SavePanel.transform.Find("Center/"+ JA_OR_EN +"/TextBack/TitleText").GetComponent<UILabel>().text;
		if (card_default_title != defaultTitle) {
			city_name = card_default_title;
		}
		keyboard = TouchScreenKeyboard.Open(city_name, TouchScreenKeyboardType.Default, false,false,false,false, (MyUtility.isJP()) ? "街の名前を入力" : "Name of the city:");
	}

	/// <summary>
	/// Shows the Confirm part of the dialog. Yes and No both save locally and then swap Confirm for
	/// OK.
	/// </summary>
	public void actionSaveCityConform() {

		NGUITools.SetActive (SaveDialogPanel, true);
		NGUITools.SetActive (SaveDialogPanel.transform.Find ("Center/" + JA_OR_EN + "/Confirm").gameObject, true);
		NGUITools.SetActive (SaveDialogPanel.transform.Find ("Center/" + JA_OR_EN + "/OK").gameObject, false);
	}

	public void actionSaveCityConformYes() {
		// The format yyyyMMddHHmmssfff gives a fixed 17-digit UTC stamp. It names every file of
		// this save and sorts in time order as plain text.
		DateTime nowUTC = DateTime.UtcNow;
		string utcDateTimeStr = nowUTC.ToString("yyyyMMddHHmmssfff");
		saveLocal(utcDateTimeStr);
		// Only Yes uploads. StartCoroutine runs saveServer up to its first yield at once, so its
		// file reads finish before clearOldData can delete anything.
		StartCoroutine("saveServer", utcDateTimeStr);
		clearOldData();

		NGUITools.SetActive (SaveDialogPanel.transform.Find ("Center/" + JA_OR_EN + "/Confirm").gameObject, false);
		NGUITools.SetActive (SaveDialogPanel.transform.Find ("Center/" + JA_OR_EN + "/OK").gameObject, true);
	}

	public void actionSaveCityConformNO() {
		DateTime nowUTC = DateTime.UtcNow;
		string utcDateTimeStr = nowUTC.ToString("yyyyMMddHHmmssfff");
		saveLocal(utcDateTimeStr);
		clearOldData();

		NGUITools.SetActive (SaveDialogPanel.transform.Find ("Center/" + JA_OR_EN + "/Confirm").gameObject, false);
		NGUITools.SetActive (SaveDialogPanel.transform.Find ("Center/" + JA_OR_EN + "/OK").gameObject, true);
	}

	/// <summary>
	/// An empty title label falls back to defaultTitle before MainController.saveData receives it.
	/// </summary>
	void saveLocal(string utcDateTimeStr) {
		mySound.playSEBtnCommon();
		string title = SavePanel.transform.Find("Center/"+ JA_OR_EN +"/TextBack/TitleText").GetComponent<UILabel>().text;
		if (title == string.Empty) {
			title = defaultTitle;
		}
		main.saveData(title, utcDateTimeStr);

        // テンポラリの画像ファイルを正式フォルダに移動する。テンポラリのファイルは削除する。
		string tmpImageFilePath = Application.temporaryCachePath;
        tmpImageFilePath += "/tmp.png";

        string saveFolder = Application.persistentDataPath;
        string saveImagePath  = saveFolder + "/" + utcDateTimeStr + ".png";
        MyDebug.Log("saveImagePath : " + saveImagePath);
        // The temporary capture is copied next to the save as timestamp.png, overwriting any file
        // of that name.
        File.Copy(tmpImageFilePath, saveImagePath, true);
	}
	
	/// <summary>
	/// Reads the .meta JSON written for this timestamp. MiniJSON returns whole numbers as long and
	/// fractions as double, hence the casts.
	/// </summary>
	IEnumerator saveServer(string utcDateTimeStr) {
		string doc = Application.persistentDataPath;

		string dataFilePath  = doc + "/" + utcDateTimeStr + ".data";
		string metaFilePath  = doc + "/" + utcDateTimeStr + ".meta";
		string imageFilePath = doc + "/" + utcDateTimeStr + ".png";

		var meta = Json.Deserialize(System.IO.File.ReadAllText(metaFilePath, System.Text.Encoding.UTF8)) as Dictionary<string,object>;
		string title = (string)meta["title"];
		int trackLength = (int)(long)meta["trackLength"];
		int objectNumber = (int)(long)meta["objectNumber"];
		object cameraSize = meta["cameraSize"];
		// cameraSize may come back as either type: 5 arrives as long and becomes 5f, and 5.5
		// arrives as double and becomes 5.5f.
		float orthographicSize = (cameraSize is double) ? (float)((double)cameraSize) : (long)cameraSize;

		// Create the Form.
		WWWForm form = new WWWForm();
		// The image and data go as multipart file fields named by the timestamp. The title and
		// numbers go in the query string, with the title URL-escaped.
		form.AddBinaryData("image", System.IO.File.ReadAllBytes(imageFilePath), utcDateTimeStr + ".png");
		form.AddBinaryData("data", System.IO.File.ReadAllBytes(dataFilePath), utcDateTimeStr  + ".data");
		
		string url = "http://cityshare.example/post.php?utcDateTimeStr=" + utcDateTimeStr + "&title=" + WWW.EscapeURL(title) + "&trackLength=" + trackLength + "&objectNumber=" + objectNumber + "&cameraSize=" + orthographicSize + "&ctry=ZZ";
		MyDebug.Log("url:" + url);
		WWW www = new WWW(url, form);
		yield return www;
		// A failed upload is only logged; the local save already exists either way.
		if (www.error != null) {
			MyDebug.Log("WWW Error: " + www.error);
		} else {
			MyDebug.Log("WWW Ok!: " + www.text);
		}
	}

	/// <summary>
	/// Sorts each extension's files newest first (descending text order of their timestamp names)
	/// and deletes everything past the 30 newest .meta files, together with the .data and .png at
	/// the same index. With 32 saves, indexes 30 and 31, the two oldest, are removed.
	/// </summary>
	void clearOldData() {
		string saveFolder = Application.persistentDataPath;
		string[] metaFiles  = System.IO.Directory.GetFiles(saveFolder, "*.meta", System.IO.SearchOption.TopDirectoryOnly);
		System.Array.Sort(metaFiles, delegate(string f1, string f2) { return - String.Compare(f1,f2); });

		string[] dataFiles  = System.IO.Directory.GetFiles(saveFolder, "*.data", System.IO.SearchOption.TopDirectoryOnly);
		System.Array.Sort(dataFiles, delegate(string f1, string f2) { return - String.Compare(f1,f2); });
		string[] imageFiles = System.IO.Directory.GetFiles(saveFolder, "*.png",  System.IO.SearchOption.TopDirectoryOnly);
		System.Array.Sort(imageFiles, delegate(string f1, string f2) { return - String.Compare(f1,f2); });

		// 30 より前のデータは消す
		if(metaFiles.Length > 30){
			for(int i=30; i < metaFiles.Length; i++){
				System.IO.File.Delete(metaFiles[i]);
				System.IO.File.Delete(dataFiles[i]);
				System.IO.File.Delete(imageFiles[i]);
			}
		}
	}

	public void actionSaveCityConformCancel() {
		mySound.playSEBtnCommon();
		SavePanel.transform.Find("Center/"+ JA_OR_EN +"/TextBack/TitleText").GetComponent<UILabel>().text = defaultTitle;
		if (keyboard != null) {
			keyboard.text = string.Empty;
		}
		NGUITools.SetActive(SavePanel, false);
		NGUITools.SetActive(SaveDialogPanel, false);
		NGUITools.SetActive(SaveDialogPanel.transform.Find("Center/"+ JA_OR_EN +"/Confirm").gameObject, true);
		NGUITools.SetActive(SaveDialogPanel.transform.Find("Center/"+ JA_OR_EN +"/OK").gameObject, false);
	}

	public void actionSaveCityCancel() {
		mySound.playSEBtnCommon();
		SavePanel.transform.Find("Center/"+ JA_OR_EN +"/TextBack/TitleText").GetComponent<UILabel>().text = defaultTitle;
		if (keyboard != null) {
			keyboard.text = string.Empty;
		}
		NGUITools.SetActive(SavePanel, false);
	}

	public void actionSaveCityDone() {
		mySound.playSEBtnCommon();
		SavePanel.transform.Find("Center/"+ JA_OR_EN +"/TextBack/TitleText").GetComponent<UILabel>().text = defaultTitle;
		if (keyboard != null) {
			keyboard.text = string.Empty;
		}
		NGUITools.SetActive(SavePanel, false);
		NGUITools.SetActive(SaveDialogPanel, false);
		NGUITools.SetActive(SaveDialogPanel.transform.Find("Center/"+ JA_OR_EN +"/Confirm").gameObject, true);
		NGUITools.SetActive(SaveDialogPanel.transform.Find("Center/"+ JA_OR_EN +"/OK").gameObject, false);
	}
	
	
	public void actionSaveCityLocalError() {
	}

	public void actionLoadCity() {
		NGUITools.SetActive(MenuPanel, false);
		NGUITools.SetActive (LoadPanel, true);
		actionLoadTab1();
	}

	/// <summary>
	/// Fills the grid children in order with the newest local saves, and sets any children beyond
	/// the number of saves to empty.
	/// </summary>
	public void actionLoadTab1() {
		mySound.playSEBtnCommon();
		
		string saveFolder = Application.persistentDataPath;
		string[] metaFiles = System.IO.Directory.GetFiles(saveFolder, "*.meta", System.IO.SearchOption.TopDirectoryOnly);
		System.Array.Sort(metaFiles, delegate(string f1, string f2) { return - String.Compare(f1,f2); });

		Transform grid = LoadPanel.transform.Find("Center/ScrollView/Grid");
		for(int i=0; i < grid.childCount; i++){
			if(metaFiles.Length <= i){
				grid.GetChild(i).GetComponent<LoadButton>().setEmpty();
			}else{
				grid.GetChild(i).GetComponent<LoadButton>().setLocalData(metaFiles[i]);
			}
		}

		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab1on").gameObject, true);
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab1off").gameObject, false);
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab2off").gameObject, true);
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab2on").gameObject, false);
	}

	/// <summary>
	/// Clears every grid slot before the server list arrives, so local entries are not shown while
	/// the request runs.
	/// </summary>
	public void actionLoadTab2() {
		mySound.playSEBtnCommon();

		Transform grid = LoadPanel.transform.Find("Center/ScrollView/Grid");
		for(int i=0; i < grid.childCount; i++){
			grid.GetChild(i).GetComponent<LoadButton>().setEmpty();
		}
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab1on").gameObject, false);
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab1off").gameObject, true);
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab2off").gameObject, false);
		NGUITools.SetActive(LoadPanel.transform.Find("Center/"+ JA_OR_EN +"/tab2on").gameObject, true);

		StartCoroutine("loadServer", 0);
	}

	/// <summary>
	/// Fills the grid from the JSON array in the response, one dictionary per child, and empties
	/// the remaining slots. On a request error, the grid stays empty as actionLoadTab2 left it.
	/// </summary>
	IEnumerator loadServer(int type) {
		string url = "http://cityshare.example/list.php?type=new";
		MyDebug.Log("url:" + url);
		WWW www = new WWW(url);
		yield return www;
		if (www.error != null) {
			MyDebug.Log("WWW Error: " + www.error);
		} else {
			MyDebug.Log("WWW Ok!: " + www.text);
			List<object> list = Json.Deserialize(www.text) as List<object>;
			Transform grid = LoadPanel.transform.Find("Center/ScrollView/Grid");
			for(int i=0; i < grid.childCount; i++){
				if(list.Count <= i){
					grid.GetChild(i).GetComponent<LoadButton>().setEmpty();
				}else{
					grid.GetChild(i).GetComponent<LoadButton>().setServerData(list[i] as Dictionary<string,object>);
				}
			}

		}
	}

	public void actionLoadCityCancel() {
		NGUITools.SetActive(LoadPanel, false);
	}

	/// <summary>
	/// Hides the load panel and passes the timestamp, camera size and source flag to
	/// MainController.loadData.
	/// </summary>
	public void actionLoadButton(string utcDateTimeStr, float orthographicSize, bool isServerData) {
		NGUITools.SetActive(LoadPanel, false);
		main.loadData(utcDateTimeStr, orthographicSize, isServerData);
	}



	// MainController.cs クラスの参照を保持
	MainController main;
	/// <summary>
	/// Resolved in Start from the cameraTarget object, replacing any Inspector value.
	/// </summary>
	public MoveCamera moveCamera;
	private MySound mySound;
	
	// 矛盾してる？ 
	// DRIVE + 電車選択 と 電車選択
	// それと MODEの判別
	// isSelectTrain が電車選択モードのflag
	// mode が モードのflag
	public bool isSelectTrain = false;
	/// <summary>
	/// Changed only by the drive and camera start and stop handlers, each of which then calls
	/// adjustDispOnChangeMode.
	/// </summary>
	public UI_MODE mode = UI_MODE.NORMAL;

	public GameObject BasicPanel;
	public GameObject SelectPanel;
	public UITweener SelectPanelTweener;
	public GameObject MenuPanel;
	public UITweener MenuPanelTweener;
	public GameObject HelpPanel;
	public GameObject SavePanel;
	public GameObject SaveDialogPanel;
	public GameObject FlushPanel;
	public GameObject LoadPanel;

	public GameObject btn_menu;
	
	public GameObject btn_trash;

	public GameObject btn_zoomIn;
	public GameObject btn_zoomOut;

	public GameObject btn_driveStart;
	public GameObject btn_cameraStart;
	public GameObject btn_cameraChange;
	public GameObject btn_obj;
	
	public GameObject speedMeter;
	public GameObject speedPointer;
	
	public GameObject btn_driveOrCameraChange;
	public GameObject btn_driveOrCameraStop;

	public GameObject top_bar;
	public GameObject bottom_bar;
}
