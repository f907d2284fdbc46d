// The engine's part of the start: each scene's objects and the prefabs, built as the scene and prefab
// files would hold them, with the fields the inspector would set. Art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds each scene and the prefabs as trees of named GameObjects addressed by slash paths; Build
/// and Prefab both empty the shared path cache first, so one build's paths never reach into the
/// next.
/// </summary>
public static class Scenes
{
	static readonly string[] languages = { "JA", "EN" };
	/// <summary>
	/// Path-to-object cache: a repeated path yields the same object, which lets several Add calls
	/// stack components on one object and lets Off switch off an object made earlier.
	/// </summary>
	static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();

	/// <summary>The object at a path of names, made with any missing parents.</summary>
	static GameObject Make(string path)
	{
		if (made.TryGetValue(path, out GameObject go)) return go;
		// For "A/B/C" the cut is at 3, so the object is named "C" and its parent "A/B" is made or
		// found first, recursively; with no slash the cut is -1 and the object is a root.
		int cut = path.LastIndexOf('/');
		go = new GameObject(path.Substring(cut + 1));
		if (cut >= 0) go.transform.parent = Make(path.Substring(0, cut)).transform;
		// Keyed by the full path, not the last name, so the two Bottom objects under JA and EN
		// stay apart.
		return made[path] = go;
	}

	static T Add<T>(string path) where T : Component, new() => Make(path).AddComponent<T>();

	static GameObject Off(string path)
	{
		GameObject go = Make(path);
		go.SetActive(false);
		return go;
	}

	static BoxCollider Box(string path, Vector3 center, Vector3 size, bool trigger = false)
	{
		BoxCollider box = Add<BoxCollider>(path);
		box.center = center;
		box.size = size;
		box.isTrigger = trigger;
		return box;
	}

	/// <summary>A panel that slides up from y = -1000 when played forward.</summary>
	static TweenPosition Slide(string path, Action onFinished)
	{
		TweenPosition tween = Add<TweenPosition>(path);
		tween.from = new Vector3(0, -1000, 0);
		tween.duration = 0.3f;
		// Disabled until played, and the localPosition set below holds the panel 1000 below its
		// place until then; the to point is not set here.
		tween.enabled = false;
		tween.onFinished = onFinished;
		tween.transform.localPosition = tween.from;
		return tween;
	}

	static GameObject HelpPanel(string path)
	{
		HelpScript help = Add<HelpScript>(path);
		// Range(1, 4) counts 1 to 4, so the pages help1 to help4 sit in the array in order.
		help.helps = Enumerable.Range(1, 4).Select(i => Make(path + "/help" + i)).ToArray();
		help.prevBtnGO = Make(path + "/btn_prev");
		help.nextBtnGO = Make(path + "/btn_next");
		return Off(path);
	}

	public static void Build(string scene)
	{
		// An unknown scene name only empties the cache and builds nothing.
		made.Clear();
		switch (scene) {
		case "Loading": BuildLoading(); break;
		case "Title": BuildTitle(); break;
		case "Main": BuildMain(); break;
		}
	}

	static void BuildLoading()
	{
		Add<UIRoot>("MyUI");
		LoadingScript loading = Add<LoadingScript>("MyUI");
		loading.LoadingPanel = Make("MyUI/LoadingPanel");
		Add<UIWidget>("MyUI/LoadingPanel/Container/Bottom");
		loading.txt_ja = Off("MyUI/LoadingPanel/txt_ja");
		// Both trains start just right of the hit area; the one the script picks runs through it.
		foreach (string train in new[] { "train1", "train2" }) {
			string path = "MyUI/LoadingPanel/" + train;
			Add<UISprite>(path);
			Box(path, Vector3.zero, new Vector3(0.5f, 0.2f, 0.2f));
			Add<Rigidbody>(path).isKinematic = true;
			// At x = 0.5 a box 0.5 wide spans 0.25 to 0.75; train1 runs at y = 0 and train2 at y =
			// -0.3, both inside the hit area's height.
			Make(path).transform.localPosition = new Vector3(0.5f, train == "train1" ? 0 : -0.3f, 0);
		}
		loading.train1 = Make("MyUI/LoadingPanel/train1");
		loading.train2 = Make("MyUI/LoadingPanel/train2");
		LoadingHitArea hit = Add<LoadingHitArea>("MyUI/LoadingPanel/LoadingHitArea");
		// Centre -1 and size 2 make the trigger span x = -2 to 0 and y = -0.5 to 0.5.
		Box("MyUI/LoadingPanel/LoadingHitArea", new Vector3(-1, 0, 0), new Vector3(2, 1, 1), true);
		hit.targetStar = Add<UISprite>("MyUI/LoadingPanel/LoadingHitArea/star").gameObject;
		Add<Acceptor>("Acceptor");
	}

	static void BuildTitle()
	{
		Add<UIRoot>("MyUI");
		TitleScript title = Add<TitleScript>("MyUI");
		title.TitlePanel = Make("MyUI/TitlePanel");
		foreach (string lang in languages) {
			string p = "MyUI/TitlePanel/" + lang;
			Add<UIWidget>(p + "/Bottom");
			Make(p + "/Bottom/monoisBtn/BG");
			Make(p + "/Bottom/monoisBtn/FG");
			Make(p + "/Bottom/btn_more_apps");
			Make(p + "/btn_promotion");
			Make(p + "/title");
			Off(p + "/title2");
			Off(p);
		}
		title.HelpPanel = HelpPanel("MyUI/HelpPanel");
		Add<PleaseListener>("PleaseListener");
	}

	static void BuildMain()
	{
		Add<UIRoot>("MyUI");
		UIScript ui = Add<UIScript>("MyUI");
		ui.BasicPanel = Make("MyUI/BasicPanel");
		foreach (string lang in languages) {
			string b = "MyUI/BasicPanel/" + lang;
			Add<UIWidget>(b + "/Bottom");
			Make(b + "/Bottom/btn_driveStart");
			Make(b + "/Bottom/btn_cameraStart");
			Add<UISprite>(b + "/Bottom/btn_obj/obj_type_disp");
			Off(b + "/Bottom/btn_driveOrCameraChange");
			Off(b + "/Bottom/btn_driveOrCameraStop");
			Make(b + "/Bottom/speed_meter/speed_pointer");
			Off(b + "/Bottom/speed_meter");
			Add<UISprite>(b + "/Bottom/Bottom_bar/num");
			Off(b + "/Bottom/Bottom_bar");
			Add<UISprite>(b + "/Top_bar/txt_mode");
			Off(b + "/Top_bar");
			Make(b + "/btn_trash");
			Make(b + "/btn_zoomin");
			Make(b + "/btn_zoomout");
			Make(b + "/btn_menu");
			Off(b);
		}

		ui.SelectPanel = Make("MyUI/SelectPanel");
		ui.SelectPanelTweener = Slide("MyUI/SelectPanel/Center", ui.actionSelectPanelClose2);
		for (int i = 0; i < 8; i++) {
			Add<TrainSelecter>("MyUI/SelectPanel/Center/Grid/waku" + i);
			Add<UISprite>("MyUI/SelectPanel/Center/Grid/waku" + i + "/TrainImage");
		}

		ui.MenuPanel = Make("MyUI/MenuPanel");
		ui.MenuPanelTweener = Slide("MyUI/MenuPanel/Center", ui.actionMenuClose2);
		foreach (string lang in languages) {
			string c = "MyUI/MenuPanel/Center/" + lang;
			// A switch stands at x = 40 when on and slides to -40 when turned off.
			for (int k = 0; k < 3; k++) {
				TweenPosition sw = Add<TweenPosition>(c + "/switch" + k + "/switch");
				sw.from = new Vector3(40, 0, 0);
				sw.to = new Vector3(-40, 0, 0);
				sw.enabled = false;
				sw.transform.localPosition = sw.from;
			}
			Make(c + "/btn_menu_load");
			Make(c + "/btn_menu_save");
			Off(c + "/btn_menu_load_off");
			Off(c + "/btn_menu_save_off");
		}

		ui.HelpPanel = HelpPanel("MyUI/HelpPanel");
		ui.SavePanel = Make("MyUI/SavePanel");
		ui.SaveDialogPanel = Make("MyUI/SaveDialogPanel");
		ui.LoadPanel = Make("MyUI/LoadPanel");
		foreach (string lang in languages) {
			Add<UILabel>("MyUI/SavePanel/Center/" + lang + "/TextBack/TitleText");
			Add<UITexture>("MyUI/SavePanel/Center/" + lang + "/ImageFrame/Image");
			Make("MyUI/SaveDialogPanel/Center/" + lang + "/Confirm");
			Off("MyUI/SaveDialogPanel/Center/" + lang + "/OK");
			foreach (string tab in new[] { "tab1on", "tab1off", "tab2on", "tab2off" })
				Make("MyUI/LoadPanel/Center/" + lang + "/" + tab);
		}
		for (int i = 0; i < 30; i++) {
			// D2 pads to two digits, so i = 7 gives slot07 and the names run from slot00 to
			// slot29.
			string g = "MyUI/LoadPanel/Center/ScrollView/Grid/slot" + i.ToString("D2");
			Add<LoadButton>(g);
			Add<UIButton>(g + "/Button");
			Add<UISprite>(g + "/Button");
			Add<UILabel>(g + "/Button/Empty");
			foreach (string label in new[] { "title", "info", "datetime" }) Add<UILabel>(g + "/Button/ButtonInner/" + label);
			Add<UITexture>(g + "/Button/ButtonInner/image_bg/image");
		}

		ui.FlushPanel = Make("MyUI/FlushPanel");
		UITweener flash = Add<UITweener>("MyUI/FlushPanel/Back");
		flash.duration = 0.3f;
		flash.enabled = false;
		flash.onFinished = ui.actionSaveCity3;

		foreach (string panel in new[] { "SelectPanel", "MenuPanel", "SavePanel", "SaveDialogPanel", "LoadPanel" }) {
			// Off makes any path still missing, so SelectPanel's Center gets empty JA and EN
			// children here; each panel and its language branches start inactive.
			foreach (string lang in languages) Off("MyUI/" + panel + "/Center/" + lang);
			Off("MyUI/" + panel);
		}
		Off("MyUI/FlushPanel");

		Add<MainController>("MainController");

		MoveCamera move = Add<MoveCamera>("cameraTarget");
		move.mainCamera = Add<Camera>("MainCamera");
		move.mainCamera.gameObject.tag = "MainCamera";
		move.mainCamera.orthographic = true;
		// Orthographic with a half-height of 55, set 100 above the origin and pitched 90° to look
		// straight down.
		move.mainCamera.orthographicSize = 55;
		move.mainCamera.transform.position = new Vector3(0, 100, 0);
		move.mainCamera.transform.eulerAngles = new Vector3(90, 0, 0);
		move.driveModeCamera = Add<Camera>("DriveCamera");
		move.driveModeCamera.enabled = false;
		move.cameraModeCamera = Add<Camera>("SceneCamera");
		move.cameraModeCamera.enabled = false;

		// Centre y = -0.5 and height 1 put the board's top face at y = 0, 2000 across each way, on
		// layer 8.
		Box("board", new Vector3(0, -0.5f, 0), new Vector3(2000, 1, 2000)).gameObject.layer = 8;
	}

	/// <summary>The prefab behind a Resources.Load path, or null where there is none.</summary>
	public static GameObject Prefab(string path)
	{
		made.Clear();
		// Everything after the first slash: "a/tree1" gives "tree1", and with no slash IndexOf
		// gives -1, so -1 + 1 = 0 keeps the whole path.
		string name = path.Substring(path.IndexOf('/') + 1);
		if (name == "mySound") {
			Add<AudioSource>(name);
			MySound sound = Add<MySound>(name);
			// Each public AudioClip field gets a clip named after it, and each AudioClip[] field
			// two clips with 0 and 1 added, so a field bgm would get bgm0 and bgm1.
			foreach (FieldInfo f in typeof(MySound).GetFields()) {
				if (f.FieldType == typeof(AudioClip)) f.SetValue(sound, new AudioClip { name = f.Name });
				if (f.FieldType == typeof(AudioClip[])) f.SetValue(sound, new[] { new AudioClip { name = f.Name + "0" }, new AudioClip { name = f.Name + "1" } });
			}
		} else if (name.StartsWith("tree")) {
			Add<Tree>(name);
			Add<Rigidbody>(name);
			// The solid trunk box spans y = 0 to 6 and is 2 wide; the leaf trigger below has the
			// same height but is 4 wide.
			Box(name + "/tree", new Vector3(0, 3, 0), new Vector3(2, 6, 2));
			Add<Leaf>(name + "/leaf");
			Box(name + "/leaf", new Vector3(0, 3, 0), new Vector3(4, 6, 4), true);
		} else if (name.StartsWith("building")) {
			// The models stand on their Z axis, which Building turns upright.
			string b = name + "/b" + name.Substring(8);
			Add<Building>(b);
			Add<Rigidbody>(b);
			if (b.EndsWith("b4")) {
				// A placeholder mesh: a box the size of the other buildings' colliders.
				Add<MeshFilter>(b).mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) * 4 - 2, (i & 2) * 2 - 2, i & 4)).ToArray();
				Add<MeshCollider>(b);
			} else {
				Box(b, new Vector3(0, 0, 2), new Vector3(4, 4, 4));
			}
		} else if (name == "water") {
			Add<Water>(name + "/water");
			Box(name + "/water", new Vector3(0, 0.5f, 0), Vector3.one, true);
		} else if (name == "EmptyPrefabForRail") {
			Add<MeshFilter>(name);
		} else if (name == "3D Leaves Explosion 01 PS") {
			Add<ParticleSystem>(name);
			Add<LeafParticle>(name);
		} else if (name == "ToonWater - PS - Splash") {
			Add<ParticleSystem>(name);
			Add<ToonWater>(name);
		} else if (name.Length == 6 && name.StartsWith("TR") && name.All(char.IsLetterOrDigit)) {
			Make(name);
		} else {
			return null;
		}
		// The object at the name's own path, the root of what the branch built, is what comes
		// back.
		return made[name];
	}
}
