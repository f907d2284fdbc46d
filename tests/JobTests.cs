/*
 * Plays the game's jobs end to end, one xUnit fact each: a test starts the game with Boot or
 * ToMain, optionally under a locale such as ja_JP.UTF-8, runs step strings such as "call MyUI
 * actionHelp", "wait 0.5" or "key escape", and checks scene objects, PlayerPrefs, saved files and
 * the running trains. Paths passed to Find are the ones Scenes builds, and the asserts treat an
 * object switched off there as null from Find. PlayerPrefs carry over from one start to the next
 * within a test, which is how play counts and first-play help are checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test a job of the design, through the start's scenes and the game's own code.</summary>
public class JobTests : GameTest
{
	/// <summary>
	/// The first save slot is Grid + "00", matching the slotNN names Scenes builds.
	/// </summary>
	const string Grid = "MyUI/LoadPanel/Center/ScrollView/Grid/slot";

	static AudioSource Music => Find("mySound").GetComponent<AudioSource>();

	/// <summary>
	/// The 2.5 s wait outlasts the flash, which Job13 sees gone by 2.3 s; share picks the Yes
	/// answer to the confirm dialog, otherwise NO.
	/// </summary>
	static void SaveCity(string name, bool share) => Do("call MyUI actionSaveCity", "wait 2.5", "call MyUI actionShowKeyboard",
		"type " + name, "call MyUI actionSaveCityConform", share ? "call MyUI actionSaveCityConformYes" : "call MyUI actionSaveCityConformNO",
		"call MyUI actionSaveCityDone");

	[Fact]
	public void Job01_Loading_runs_its_train_and_goes_to_Title_a_tap_to_Main_and_back_quits()
	{
		Boot();
		Do("wait 0.8");
		// Level 0 is Loading; by 0.8 s one train has moved left of its start x of 0.5 and the star
		// has turned.
		Assert.Equal(0, Application.loadedLevel);
		Assert.True(Find("MyUI/LoadingPanel/train1").transform.position.x < 0.5f || Find("MyUI/LoadingPanel/train2").transform.position.x < 0.5f);
		Assert.NotEqual(0f, Find("MyUI/LoadingPanel/LoadingHitArea/star").transform.eulerAngles.z);
		Do("wait 0.3");
		Assert.Equal(1, Application.loadedLevel);

		Boot();
		Do("call MyUI ActionTitle");
		Assert.Equal(2, Application.loadedLevel);
		Boot();
		// Escape 0.1 s into Loading, before Title loads at about 1.1 s, quits.
		Do("wait 0.1", "key escape");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void Job02_Title_shows_its_panel_and_buttons()
	{
		Boot();
		Do("wait 1.2");
		Assert.NotNull(Find("MyUI/TitlePanel/EN/title2"));
		// With no locale the English branch shows, not the Japanese one.
		Assert.Null(Find("MyUI/TitlePanel/JA"));
		Assert.Null(Find("MyUI/TitlePanel/EN/btn_promotion"));
		// 65 px lifted at 320 dpi (scale 2) on a 1080 px high screen of 640 UI units.
		Assert.Equal(77, Find("MyUI/TitlePanel/EN/Bottom").GetComponent<UIWidget>().bottomAnchor.absolute);
		Do("call MyUI actionMoreApps");
		Assert.Contains("[native] more apps", Log);
		Do("call MyUI actionHelp");
		Assert.NotNull(Find("MyUI/HelpPanel"));
		// Opening help writes 0 to the first-play flag; the default of 1 would show if it were
		// unset.
		Assert.Equal(0, PlayerPrefs.GetInt(Define.prefKeyFirstPlay, 1));
		Do("call MyUI actionGameStart");
		Assert.Equal(2, Application.loadedLevel);

		Boot("ja_JP.UTF-8");
		Do("wait 1.2");
		Assert.NotNull(Find("MyUI/TitlePanel/JA"));
		Do("key escape");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void Job03_Help_pages_forward_and_back_with_the_end_buttons_hidden()
	{
		Boot();
		Do("wait 1.2", "call MyUI actionHelp");
		HelpScript help = Find("MyUI/HelpPanel").GetComponent<HelpScript>();
		// The first active page counted from 1; with none active it gives 0.
		int Page() => Array.FindIndex(help.helps, h => h.activeSelf) + 1;
		Assert.Equal(1, Page());
		Assert.False(help.prevBtnGO.activeSelf);
		Do("call MyUI/HelpPanel nextBtn", "call MyUI/HelpPanel nextBtn", "call MyUI/HelpPanel nextBtn");
		Assert.Equal(4, Page());
		Assert.False(help.nextBtnGO.activeSelf);
		Assert.True(help.prevBtnGO.activeSelf);
		Do("call MyUI/HelpPanel nextBtn");
		Assert.Equal(4, Page());
		Do("call MyUI/HelpPanel prevBtn");
		Assert.Equal(3, Page());
		Assert.True(help.nextBtnGO.activeSelf);
		Do("call MyUI/HelpPanel closeBtn");
		Assert.Null(Find("MyUI/HelpPanel"));
		Do("call MyUI actionHelp");
		Assert.Equal(1, Page());
	}

	[Fact]
	public void Job04_Main_counts_the_play_shows_help_on_the_first_in_Japanese_and_runs_the_first_train()
	{
		ToMain("ja_JP.UTF-8");
		// The first Main counts one play and, being the first, shows help by 0.6 s; the second
		// start below counts 2 and shows none.
		Assert.Equal(1, PlayerPrefs.GetInt(Define.prefKeyHowManyGames));
		Assert.NotNull(Find("MyUI/BasicPanel/JA"));
		Train train = Assert.Single(Main.trains);
		Assert.True(train.isLoop);
		Vector3 start = train.trainBoxes[0].transform.position;
		Do("wait 0.6");
		Assert.NotNull(Find("MyUI/HelpPanel"));
		Assert.NotEqual(start, train.trainBoxes[0].transform.position);
		Assert.True(Music.isPlaying);
		Assert.Equal("bgm1", Music.clip.name);

		ToMain("ja_JP.UTF-8");
		Do("wait 0.6");
		Assert.Equal(2, PlayerPrefs.GetInt(Define.prefKeyHowManyGames));
		Assert.Null(Find("MyUI/HelpPanel"));
	}

	[Fact]
	public void Job05_a_closed_line_becomes_a_loop_with_the_picked_train()
	{
		ToMain();
		// release: false keeps the touch down so the touch points and the red line can be checked.
		Draw(Circle(-50, 20, 22), release: false);
		List<Vector3> points = Field<List<Vector3>>(Main, "myTouchList");
		Assert.All(points.Zip(points.Skip(1)), p => Assert.Equal(1f, Vector3.Distance(p.First, p.Second), 3));
		Assert.Equal(Color.red, Find("touchLine").GetComponent<LineRenderer>().material.color);
		Do("release", "wait 0.3");
		int[] types = Enumerable.Range(0, 8).Select(i => Find("MyUI/SelectPanel/Center/Grid/waku" + i).GetComponent<TrainSelecter>().trainTypeId).ToArray();
		Do("call MyUI/SelectPanel/Center/Grid/waku3 actionClick");
		Assert.Null(Find("MyUI/SelectPanel"));
		// The picked train goes first, ahead of the scene's own, so trains[0] is the new one; its
		// closed line makes first and last points equal, with one section per point.
		Assert.Equal(2, Main.trains.Count);
		Assert.Equal(types[3], Main.trains[0].type);
		Assert.True(Main.trains[0].isLoop);
		Assert.Equal(points[0], points[^1]);
		Assert.Equal(points.Count, Main.trains[0].sections.Length);
	}

	[Fact]
	public void Job06_taps_place_a_tree_a_building_and_a_pond_by_the_chosen_type_and_they_grow()
	{
		ToMain();
		Tap(-60, 30);
		Tree tree = Assert.Single(Main.trainsAndObjects.OfType<Tree>());
		Assert.Equal(-60f, tree.transform.position.x, 1);
		Assert.Equal(30f, tree.transform.position.z, 1);
		// Each change steps the type: the first gives obj2 and a building, the second a pond, and
		// a third wraps round, stored as 1.
		Do("call MyUI actionChangeObject");
		Assert.Equal("obj2", Find("obj_type_disp").GetComponent<UISprite>().spriteName);
		Tap(-30, 30);
		Do("call MyUI actionChangeObject");
		Tap(0, 30);
		Water pond = Assert.Single(Main.trainsAndObjects.OfType<Water>());
		// By 0.7 s all have grown: a full-size tree with its collider on, a building under
		// gravity, a pond scaled to its r.
		Do("wait 0.7");
		Assert.Equal(Vector3.one, tree.transform.localScale);
		Assert.True(tree.transform.Find("tree").GetComponent<BoxCollider>().enabled);
		Assert.True(Assert.Single(Main.trainsAndObjects.OfType<Building>()).GetComponent<Rigidbody>().useGravity);
		Assert.Equal(Vector3.one * pond.r, pond.transform.localScale);
		Do("call MyUI actionChangeObject");
		Assert.Equal(1, PlayerPrefs.GetInt(Define.prefKeyObjectType));
	}

	[Fact]
	public void Job07_trains_accelerate_cruise_and_stop_and_knock_over_a_tree_in_their_way()
	{
		ToMain();
		Train train = Main.trains[0];
		Do("wait 3");
		Assert.Equal(Define.trains_speed[train.type], train.speed, 0);
		// (27, -36) is on the first train's circle.
		Tap(27, -36);
		Tree tree = Assert.Single(Main.trainsAndObjects.OfType<Tree>());
		bool leaves = false, stopped = false, restarted = false;
		// It cruises for 15 s, brakes, stands for 8 s and starts again. Each car that hits the tree
		// restarts its 5 s, so the tree goes once the train has left it long enough.
		for (int s = 0; s < 60; s++) {
			Do("wait 0.5");
			leaves |= Engine.roots.Any(r => r.name == "3D Leaves Explosion 01 PS(Clone)" && r.GetComponent<LeafParticle>() != null);
			// Restart is tested before stopped is updated, so the sample that first sees speed 0
			// cannot count as a restart as well.
			restarted |= stopped && train.speed > 0;
			stopped |= train.speed == 0;
		}
		Assert.True(stopped && restarted);
		Assert.False(Main.trainsAndObjects.Contains(tree));
		Assert.False(tree.gameObject.activeInHierarchy);
		Assert.True(leaves);
	}

	[Fact]
	public void Job08_trash_takes_the_newest_run_of_one_kind_then_the_newest_train()
	{
		ToMain();
		Tap(-60, 30);
		Tap(-50, 30);
		Do("call MyUI actionChangeObject");
		Tap(-40, 30);
		// Two trees then one building: the first trash takes the lone building, the second both
		// trees, leaving the scene's train, which the third takes along with the root named TR.
		Do("call MyUI actionTrash");
		Assert.Empty(Main.trainsAndObjects.OfType<Building>());
		Assert.Equal(2, Main.trainsAndObjects.OfType<Tree>().Count());
		Do("call MyUI actionTrash");
		Assert.Single(Main.trainsAndObjects);
		Do("call MyUI actionTrash");
		Assert.Empty(Main.trains);
		Assert.DoesNotContain(Engine.roots, r => r.name == "TR");
	}

	[Fact]
	public void Job09_drive_mode_rides_the_newest_train()
	{
		ToMain();
		// With this pref at 0 the line drawn next gets its train without a pick on the select
		// panel.
		PlayerPrefs.SetInt(Define.prefKeySelectTrain, 0);
		Draw(Line(-80, 30, 60));
		Do("call MyUI actionDriveStart");
		Assert.Equal(UIScript.UI_MODE.DRIVE, UI.mode);
		Assert.Equal(0, Main.cameraTarget);
		Assert.True(Cameras.driveModeCamera.enabled);
		Assert.Null(Camera.main);
		Assert.Equal("bgm2", Music.clip.name);
		Assert.NotNull(Find("MyUI/BasicPanel/EN/Bottom/speed_meter"));
		Train train = Main.trains[0];
		Do("call MyUI actionDriveAccel", "call MyUI actionDriveAccel", "call MyUI actionDriveBrake");
		// Two accelerations and one brake leave level 0.25, so each step is 0.25; after 3 s the
		// speed reaches 0.25 of speedMax and the needle 45°.
		Assert.Equal(0.25f, train.level);
		Do("wait 3");
		Assert.Equal(0.25f * train.speedMax, train.speed, 1);
		Assert.Equal(45f, Find("MyUI/BasicPanel/EN/Bottom/speed_meter/speed_pointer").transform.localEulerAngles.z, 0);
		Vector3 camera = Cameras.driveModeCamera.transform.position - train.trainBoxes[0].transform.position;
		Do("press 960 540", "move 1060 540");
		// A 100 px drag to the right reads as a move of 1 along x.
		Assert.Equal(1f, Main.movePosition.x);
		Do("release");
		Assert.NotEqual(camera, Cameras.driveModeCamera.transform.position - train.trainBoxes[0].transform.position);
		Do("call MyUI pressZoomOut", "wait 0.5");
		Assert.Equal(120f, Field<Vector3>(Cameras, "driveModeCameraLocalTargetPosition").magnitude, 1);
		Do("call MyUI actionDriveOrCameraChange");
		// A change moves to trains[1], the scene's own train; stopping restores target -1 and the
		// main camera.
		Assert.Equal(1, Main.cameraTarget);
		Do("call MyUI actionDriveOrCameraStop");
		Assert.Equal(UIScript.UI_MODE.NORMAL, UI.mode);
		Assert.Equal(-1, Main.cameraTarget);
		Assert.Same(Cameras.mainCamera, Camera.main);
	}

	[Fact]
	public void Job10_camera_mode_takes_the_scenic_presets_in_turn()
	{
		ToMain();
		Do("call MyUI actionCameraStart");
		Assert.Equal(UIScript.UI_MODE.CAMERA, UI.mode);
		UISprite num = Find("MyUI/BasicPanel/EN/Bottom/Bottom_bar/num").GetComponent<UISprite>();
		Assert.Equal("cam_1", num.spriteName);
		// cam_1 holds the scene camera 1 above the ground; cam_2 lifts it to 150 and brings the
		// camera target within 5 of the first car; the next change wraps back to cam_1.
		Assert.Equal(1f, Cameras.cameraModeCamera.transform.position.y);
		Do("call MyUI actionCameraChange", "wait 1");
		Assert.Equal("cam_2", num.spriteName);
		Assert.Equal(150f, Cameras.cameraModeCamera.transform.position.y);
		Assert.True(Vector3.Distance(Cameras.transform.position, Main.trains[0].trainBoxes[0].transform.position) < 5);
		Do("call MyUI actionDriveOrCameraChange");
		Assert.Equal("cam_1", num.spriteName);
		Do("call MyUI actionDriveOrCameraStop");
		Assert.Equal(UIScript.UI_MODE.NORMAL, UI.mode);
		Assert.True(Cameras.mainCamera.enabled);
	}

	[Fact]
	public void Job11_zoom_steps_through_55_100_160_230()
	{
		ToMain();
		// Each press steps once and the 0.5 s wait lets the size settle; a fourth press at either
		// end changes nothing.
		foreach (float size in new[] { 100f, 160f, 230f, 230f }) {
			Do("call MyUI pressZoomOut", "wait 0.5");
			Assert.Equal(size, Cameras.mainCamera.orthographicSize, 3);
		}
		foreach (float size in new[] { 160f, 100f, 55f, 55f }) {
			Do("call MyUI pressZoomIn", "wait 0.5");
			Assert.Equal(size, Cameras.mainCamera.orthographicSize, 3);
		}
	}

	[Fact]
	public void Job12_the_menu_opens_with_the_saved_switches_and_turns_them()
	{
		Boot();
		// Set before Main starts, so the sound-effect switch opens off at -40 while the
		// train-select switch opens on at 40.
		PlayerPrefs.SetInt(Define.prefKeySE, 0);
		Do("wait 1.1", "call MyUI actionGameStart", "wait 0.6", "call MyUI actionMenuOpen", "wait 0.4");
		Assert.Equal(0f, Find("MyUI/MenuPanel/Center").transform.localPosition.y);
		float Switch(int k) => Find("MyUI/MenuPanel/Center/EN/switch" + k + "/switch").transform.localPosition.x;
		Assert.Equal(40f, Switch(0));
		Assert.Equal(-40f, Switch(2));
		// Each toggle flips its pref and, after 0.3 s, its switch: train select and music go to 0,
		// stopping the music, and SE goes to 1.
		Do("call MyUI actionMenuSwitchTrainMode", "call MyUI actionMenuSwitchMusic", "call MyUI actionMenuSwitchSE", "wait 0.3");
		Assert.Equal(0, PlayerPrefs.GetInt(Define.prefKeySelectTrain));
		Assert.Equal(0, PlayerPrefs.GetInt(Define.prefKeySound));
		Assert.Equal(1, PlayerPrefs.GetInt(Define.prefKeySE));
		Assert.False(Music.isPlaying);
		Assert.Equal(-40f, Switch(0));
		Assert.Equal(40f, Switch(2));
		Do("call MyUI actionMenuHelp");
		Assert.NotNull(Find("MyUI/HelpPanel"));
		Do("call MyUI actionMenuClose", "wait 0.4");
		Assert.Null(Find("MyUI/MenuPanel"));
		Do("call MyUI actionMenuBackTitle");
		Assert.Equal(0, Application.loadedLevel);
		Do("wait 1.2");
		Assert.Equal(1, Application.loadedLevel);

		ToMain();
		// Escape in Main returns to Title rather than quitting as in Loading and Title.
		Do("key escape");
		Assert.Equal(1, Application.loadedLevel);
	}

	[Fact]
	public void Job13_saving_captures_the_screen_and_keeps_the_named_city_on_the_phone()
	{
		ToMain();
		Tap(-60, 30);
		Do("call MyUI actionSaveCity", "wait 1.1");
		// The flash shows at 1.1 s and is gone by 2.3 s; the preview then holds a 960-wide capture
		// in a 632 by 356 frame.
		Assert.NotNull(Find("MyUI/FlushPanel"));
		Do("wait 1.2");
		Assert.Null(Find("MyUI/FlushPanel"));
		UITexture preview = Find("MyUI/SavePanel/Center/EN/ImageFrame/Image").GetComponent<UITexture>();
		Assert.Equal((632, 356), (preview.width, preview.height));
		Assert.Equal(960, preview.mainTexture.width);
		UILabel title = Find("MyUI/SavePanel/Center/EN/TextBack/TitleText").GetComponent<UILabel>();
		Assert.Equal("My City", title.text);
		Do("call MyUI actionShowKeyboard", "type Railway town by the sea", "wait 0.1");
		// The typed title keeps 15 characters: "Railway town by" is 7 + 1 + 4 + 1 + 2.
		Assert.Equal("Railway town by", title.text);
		Do("call MyUI actionSaveCityConform", "call MyUI actionSaveCityConformNO");
		Assert.NotNull(Find("MyUI/SaveDialogPanel/Center/EN/OK"));
		string meta = Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*.meta"));
		// The save is a .meta file whose title carries the ___ prefix, beside .data and .png files
		// of the same name, the PNG opening with byte 137.
		Assert.Contains("\"title\":\"___Railway town by\"", File.ReadAllText(meta));
		Assert.True(File.Exists(Path.ChangeExtension(meta, ".data")));
		Assert.Equal(137, File.ReadAllBytes(Path.ChangeExtension(meta, ".png"))[0]);
		Do("call MyUI actionSaveCityDone");
		Assert.Null(Find("MyUI/SavePanel"));
		Assert.Equal("My City", title.text);
	}

	[Fact]
	public void Job14_the_phone_tab_lists_saves_newest_first_and_a_pick_rebuilds_that_city()
	{
		ToMain();
		Tap(-60, 30);
		// Old is saved at zoom 100 with one tree and New with a building added; three trashes
		// clear both and the train, and the zoom returns to 55.
		Do("call MyUI pressZoomOut", "wait 0.5");
		SaveCity("Old", false);
		Do("call MyUI actionChangeObject");
		Tap(-30, 30);
		SaveCity("New", false);
		Do("call MyUI actionTrash", "call MyUI actionTrash", "call MyUI actionTrash", "call MyUI pressZoomIn", "wait 0.5");
		Do("call MyUI actionLoadCity");
		Assert.Equal("New", Find(Grid + "00/Button/ButtonInner/title").GetComponent<UILabel>().text);
		Assert.Equal("Old", Find(Grid + "01/Button/ButtonInner/title").GetComponent<UILabel>().text);
		// New lists before Old, and the third slot, holding no save, reads No data; each listed
		// picture is 180 high.
		Assert.Equal("No data", Find(Grid + "02/Button/Empty").GetComponent<UILabel>().text);
		Assert.Equal(180, Find(Grid + "00/Button/ButtonInner/image_bg/image").GetComponent<UITexture>().height);
		Do("call " + Grid + "01 actionButton", "wait 1");
		Assert.Null(Find("MyUI/LoadPanel"));
		Assert.True(Assert.Single(Main.trains).isLoop);
		Assert.Single(Main.trainsAndObjects.OfType<Tree>());
		Assert.Empty(Main.trainsAndObjects.OfType<Building>());
		// Loading Old brings back its looping train, its lone tree and its zoom of 100.
		Assert.Equal(100f, Cameras.mainCamera.orthographicSize);
		Do("call MyUI actionLoadCity", "call MyUI actionLoadCityCancel");
		Assert.Null(Find("MyUI/LoadPanel"));
	}
}
