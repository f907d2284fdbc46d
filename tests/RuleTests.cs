/*
 * Exercises the game's rules through the GameTest harness. Each fact boots or enters the main
 * scene, then seeds PlayerPrefs or draws and taps on screen. It advances time with scripted Do
 * commands and checks the log, the loaded level, private fields read by reflection, and the live
 * trains and objects. Stamp and Plays build the preference state that the loading and title facts
 * start from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on, related cases together.</summary>
public class RuleTests : GameTest
{
	/// <summary>
	/// Formats a moment `ago` in the past, in UTC, with the game's own date format, so a fact can
	/// set when the last ad or prompt happened; FromSeconds(70) gives a moment 70 s back.
	/// </summary>
	static string Stamp(TimeSpan ago) => DateTime.UtcNow.Subtract(ago).ToString(Define.dateFormat);

	/// <summary>
	/// Boots first and only then writes the play count and, when given, the last-ad date; a null
	/// lastAd leaves that key as Boot left it.
	/// </summary>
	void Plays(int plays, string lastAd = null)
	{
		Boot();
		PlayerPrefs.SetInt(Define.prefKeyHowManyGames, plays);
		if (lastAd != null) PlayerPrefs.SetString(Define.prefKeyLastInterstitialDate, lastAd);
	}

	[Fact]
	public void Loading_asks_for_an_ad_after_3_plays_no_sooner_than_65_s_and_resets_the_count_after_an_hour()
	{
		// With a count of 3 no ad is asked for, and the loading scene moves on to level 1 within
		// 1.1 s.
		Plays(3);
		Do("wait 1.1");
		Assert.Equal(1, Application.loadedLevel);
		Assert.DoesNotContain("interstitial", Log);

		// A count of 4 asks for an ad, and the scene holds level 0 while it waits; the stamp it
		// stores is kept so it can be replayed as "just shown".
		Plays(4);
		Do("wait 1.1");
		Assert.Contains("[native] interstitial requested", Log);
		Assert.Equal(0, Application.loadedLevel);
		Assert.Equal(1, Define.howManyCallAdmobInterstitial);
		string stamp = PlayerPrefs.GetString(Define.prefKeyLastInterstitialDate);
		// With no ad callback, the scene still reaches level 1 after 7 s.
		Do("wait 7");
		Assert.Equal(1, Application.loadedLevel);

		// Replaying the fresh stamp means under 65 s have passed, so no second request is made and
		// the call count stays at 1.
		Plays(5, stamp);
		Do("wait 1.1");
		Assert.Equal(1, Application.loadedLevel);
		Assert.Equal(1, Define.howManyCallAdmobInterstitial);

		// A stamp 70 s old clears the gap, so the counter rises to 2. A stamp two hours old also
		// clears it, but the count resets after the hour, so this request counts as the first
		// again.
		Plays(5, Stamp(TimeSpan.FromSeconds(70)));
		Do("wait 0.1");
		Assert.Equal(2, Define.howManyCallAdmobInterstitial);
		Plays(5, Stamp(TimeSpan.FromHours(2)));
		Do("wait 0.1");
		Assert.Equal(1, Define.howManyCallAdmobInterstitial);
	}

	[Fact]
	public void Loading_goes_to_Title_at_once_when_the_ad_loads_fails_or_closes()
	{
		// Each callback, sent 0.1 s into a play that asks for an ad, must reach level 1 without
		// waiting out the timeout.
		foreach (string call in new[] { "Acceptor AdmobInterstitialLoaded", "MyUI AdmobInterstitialFailed", "MyUI AdmobInterstitialClosed" }) {
			Plays(4);
			Do("wait 0.1", "call " + call);
			Assert.Equal(1, Application.loadedLevel);
		}
	}

	[Fact]
	public void Title_prompts_for_a_rating_on_the_third_play_then_after_a_day_never_after_now_or_never()
	{
		// Holds the running total of expected dialogs. It is compared with every "rating dialog"
		// match in the log, so each prompted case raises the total by one.
		int prompts = 0;
		void Title(int plays, string last, int never, bool prompted)
		{
			Boot();
			PlayerPrefs.SetInt(Define.prefKeyHowManyGames, plays);
			if (last != null) PlayerPrefs.SetString(Define.prefKeyLastPleaseDate, last);
			PlayerPrefs.SetInt(Define.prefKeyPleaseNever, never);
			Do("wait 1.2");
			Assert.Equal(prompted ? ++prompts : prompts, Regex.Matches(Log, "rating dialog").Count);
		}
		// A stored count of 2 prompts and a count of 1 does not.
		Title(1, null, 0, false);
		Title(2, null, 0, true);
		// Replaying the date the prompt just stored blocks a prompt. A date 25 h old allows one,
		// unless the never flag is 1.
		Title(3, PlayerPrefs.GetString(Define.prefKeyLastPleaseDate), 0, false);
		Title(3, Stamp(TimeSpan.FromHours(25)), 0, true);
		Title(3, Stamp(TimeSpan.FromHours(25)), 1, false);
		// The flag is cleared before each answer, so both "now" and "never" are each shown to set
		// it to 1.
		foreach (string answer in new[] { "PleaseNow", "PleaseNever" }) {
			PlayerPrefs.SetInt(Define.prefKeyPleaseNever, 0);
			Do("call PleaseListener " + answer);
			Assert.Equal(1, PlayerPrefs.GetInt(Define.prefKeyPleaseNever));
		}
		// The flag is already 1 here, so this only shows that the rater answer does not clear it.
		Do("call PleaseListener PleaseRater");
		Assert.Equal(1, PlayerPrefs.GetInt(Define.prefKeyPleaseNever));
	}

	[Fact]
	public void Drawing_drops_short_lines_extends_open_ones_ends_when_idle_and_the_picker_shuffles_or_cancels()
	{
		ToMain();
		// A 6-unit line is dropped: no picker opens and no touch list remains.
		Draw(Line(-60, 30, 6));
		Assert.Null(Find("MyUI/SelectPanel"));
		Assert.Null(Field<List<Vector3>>(Main, "myTouchList"));

		// The pointer is held down, and the point count at 0.5 s is kept for comparison once the
		// line ends from idling.
		Draw(Line(-60, 30, 40), release: false);
		Do("wait 0.5");
		int drawn = Field<List<Vector3>>(Main, "myTouchList").Count;
		Do("wait 0.8");
		Assert.NotNull(Find("MyUI/SelectPanel"));
		List<Vector3> points = Field<List<Vector3>>(Main, "myTouchList");
		// Ending adds 300 points, 150 at each end, one unit apart in x: point 0 lies 150 left of
		// point 150, and the last lies 150 right of the one 150 from the end, to one decimal
		// place.
		Assert.Equal(drawn + 300, points.Count);
		Assert.False(Field<bool>(Main, "isLoop"));
		Assert.Equal(points[150].x - 150, points[0].x, 1);
		Assert.Equal(points[^151].x + 150, points[^1].x, 1);

		// A shuffle fills 8 slots with distinct ids in range; slot 0's sprite is "TR" plus the id
		// in two digits, so id 7 gives TR07.
		Do("wait 0.3", "call MyUI shuffleTrain");
		int[] types = Enumerable.Range(0, 8).Select(i => Find("MyUI/SelectPanel/Center/Grid/waku" + i).GetComponent<TrainSelecter>().trainTypeId).ToArray();
		Assert.Equal(8, types.Distinct().Count());
		Assert.All(types, t => Assert.InRange(t, 0, Define.trainTypeMax - 1));
		Assert.Equal(string.Format("TR{0:D2}", types[0]), Find("MyUI/SelectPanel/Center/Grid/waku0/TrainImage").GetComponent<UISprite>().spriteName);
		Do("call MyUI cancelTrain");
		Assert.Null(Find("MyUI/SelectPanel"));
		Assert.Null(Field<List<Vector3>>(Main, "myTouchList"));
		Assert.Single(Main.trains);
	}

	[Fact]
	public void Without_the_picker_each_line_gets_a_train_at_once_and_at_most_8_run()
	{
		ToMain();
		PlayerPrefs.SetInt(Define.prefKeySelectTrain, 0);
		for (int i = 0; i < 9; i++) Draw(Line(-90, 50 - 8 * i, 60));
		Assert.Null(Find("MyUI/SelectPanel"));
		Assert.Equal(8, Main.trains.Count);
		Assert.Equal(8, Main.trainsAndObjects.Count);
		Assert.Equal(8, Engine.roots.Count(r => r.name == "TR"));
		Assert.All(Main.trains, t => Assert.False(t.isLoop));
	}

	[Fact]
	public void Open_lines_shuttle_between_their_ends_and_loops_wrap()
	{
		ToMain();
		PlayerPrefs.SetInt(Define.prefKeySelectTrain, 0);
		Draw(Line(-90, 40, 30));
		// One draw here yields two trains: index 0 shuttles and index 1 loops.
		Train shuttle = Main.trains[0], loop = Main.trains[1];
		bool turned = false;
		// Waits up to 40 half-second steps (20 s) for the shuttle to turn.
		for (int s = 0; s < 40 && !turned; s++) {
			Do("wait 0.5");
			turned = !shuttle.direction;
		}
		Assert.True(turned);
		// Loop positions stay within 0 to the section count, wrapping instead of running off.
		Assert.All(Field<float[]>(loop, "trainsPosIdxFloat"), f => Assert.InRange(f, 0, loop.sections.Length));

		// A slow frame near either end carries the cars more than a section past it: they turn there.
		float[] at = Field<float[]>(shuttle, "trainsPosIdxFloat");
		foreach (bool forward in new[] { false, true }) {
			// Steps frames with no elapsed time, at most 6000 times, until the shuttle heads the
			// given way with its lead car within 3 sections of the far end, or its last car within
			// 2 of the start.
			for (int s = 0; s < 6000 && (shuttle.direction != forward || (forward ? at[0] < shuttle.sections.Length - 3 : at[^1] > 2)); s++) Do("wait 0");
			// One frame of a full second, then back to 60 fps. The shuttle must have turned, and
			// every car must stay within the section range.
			Engine.deltaTime = 1f;
			Do("wait 0");
			Engine.deltaTime = 1f / 60f;
			Do("wait 0.5");
			Assert.Equal(!forward, shuttle.direction);
			Assert.All(at, f => Assert.InRange(f, 0, shuttle.sections.Length - 1));
		}
	}

	[Fact]
	public void Objects_that_overlap_knock_each_other_over_and_ponds_dry_up_under_trains()
	{
		ToMain();
		// Two taps on one spot place two overlapping trees, and both are gone after 5.1 s.
		Tap(-60, 30);
		Tap(-60, 30);
		Do("wait 0.7");
		Assert.Equal(2, Main.trainsAndObjects.OfType<Tree>().Count());
		Do("wait 5.1");
		Assert.Empty(Main.trainsAndObjects.OfType<Tree>());

		// Switching the object tool twice makes the next tap place a pond, as the single Water
		// asserts.
		Do("call MyUI actionChangeObject", "call MyUI actionChangeObject");
		Tap(27, -36);
		Water pond = Assert.Single(Main.trainsAndObjects.OfType<Water>());
		bool splashed = false;
		// Up to 240 half-second steps (120 s). A ToonWater root seen at any step counts as a
		// splash.
		for (int s = 0; s < 240 && Main.trainsAndObjects.Contains(pond); s++) {
			Do("wait 0.5");
			splashed |= Engine.roots.Any(r => r.GetComponent<ToonWater>() != null);
		}
		Assert.True(splashed);
		Assert.False(Main.trainsAndObjects.Contains(pond));
		Assert.DoesNotContain(Engine.roots, r => r.name == "water(Clone)");
	}

	[Fact]
	public void Drive_mode_steps_the_level_in_quarters()
	{
		var train = new Train();
		// Accel adds 0.25, capped at 1. From 0.6, decel drops to the quarter below (0.5), then
		// steps down by 0.25 and stops at 0.
		foreach (float expected in new[] { 0.25f, 0.5f, 0.75f, 1f, 1f }) {
			train.moveTargetAccel();
			Assert.Equal(expected, train.level);
		}
		train.level = 0.6f;
		train.moveTargetDecel();
		Assert.Equal(0.5f, train.level);
		foreach (float expected in new[] { 0.25f, 0f, 0f }) {
			train.moveTargetDecel();
			Assert.Equal(expected, train.level);
		}
	}

	[Fact]
	public void Saving_keeps_the_30_newest_cities_and_names_an_unnamed_one_by_default()
	{
		ToMain();
		string folder = Application.persistentDataPath;
		// Thirty saves, each with .meta, .data and .png files, are made up front. Saving one more
		// without naming it must evict the oldest and keep 30.
		for (int i = 0; i < 30; i++)
			foreach (string ext in new[] { ".meta", ".data", ".png" })
				File.WriteAllText(Path.Combine(folder, "2020010100000" + i.ToString("D4") + ext), "");
		Do("call MyUI actionSaveCity", "wait 2.5", "call MyUI actionSaveCityConform", "call MyUI actionSaveCityConformNO");
		string[] metas = Directory.GetFiles(folder, "*.meta").OrderBy(f => f).ToArray();
		Assert.Equal(30, metas.Length);
		Assert.Equal(30, Directory.GetFiles(folder, "*.png").Length);
		Assert.DoesNotContain(metas, f => f.EndsWith("20200101000000000.meta"));
		// Names sort by their digits, so the last meta is the new save, holding the default title.
		Assert.Contains("\"title\":\"___My City\"", File.ReadAllText(metas[^1]));
	}

	[Fact]
	public void Define_gives_each_class_of_train_its_speeds_and_cars()
	{
		// Class A trains get speed 45, max 90, accel 25 and 5 cars. Other classes get 25, 50 and
		// 15, with 5 cars for B and 4 otherwise. Every class shares a 15 s move, an 8 s stop and a
		// width of 10.
		Assert.Equal(Define.trainTypeMax, Define.train_setting_types.Length);
		for (int i = 0; i < Define.trainTypeMax; i++) {
			string c = Define.train_setting_types[i];
			Assert.Equal(c == "A" ? (45, 90, 25f, 5) : (25, 50, 15f, c == "B" ? 5 : 4),
				(Define.trains_speed[i], Define.trains_speed_max[i], Define.trains_accel[i], Define.maxTrainCount[i]));
			Assert.Equal((15f, 8f, 10), (Define.trains_uniformMoveTime[i], Define.trains_uniformStopTime[i], Define.trains_width[i]));
		}
	}

	[Fact]
	public void The_smoother_averages_the_filled_slots_then_the_last_ten()
	{
		var smoother = new MousePositionSmoother();
		smoother.create();
		// Averages the filled slots: 3, then (3+6)/2 = 4.5. Once ten slots hold 10 the result is
		// 10, and after reset the next value comes back alone.
		Assert.Equal(new Vector3(3, 0, 0), smoother.append(new Vector3(3, 0, 0)));
		Assert.Equal(new Vector3(4.5f, 0, 0), smoother.append(new Vector3(6, 0, 0)));
		for (int i = 0; i < 10; i++) smoother.append(new Vector3(10, 0, 0));
		Assert.Equal(new Vector3(10, 0, 0), smoother.append(new Vector3(10, 0, 0)));
		smoother.reset();
		Assert.Equal(new Vector3(0, 0, 2), smoother.append(new Vector3(0, 0, 2)));
	}
}
