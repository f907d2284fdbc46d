/*
 * Holds PlayerPrefs keys, app-wide tunables and per-train-type tables. The static constructor
 * fills each table from train_setting_types, indexed by train type. howManyCallAdmobInterstitial
 * and nextTrainType are mutable statics shared across scenes.
 */
using UnityEngine;

public class Define {
	// PlayerPrefs
	public const string prefKeySelectTrain = "prefKeySelectTrain";
	public const string prefKeySound = "prefKeySound";
	public const string prefKeySE = "prefKeySE";
	public const string prefKeyObjectType = "prefKeyObjectType";
	public const string prefKeyFirstPlay = "prefKeyFirstPlay";

	// code
	public static APP_TYPE app_type = APP_TYPE.FREE;
	public static int nextTrainType = -1;
	public const int trainTypeMax = 38;
	public const int objectTypeMax = 3; // building/tree/water
	public const int howManyTrains = 8;

	// train_setting_typeがAのときは、speedなど重くなる
	public static string[] train_setting_types = new string[]{"C","C","C","C","C","C","C","C","C","C","C","C","C","B","C","C",
		"C","B","B","B","B","B","B","C","C","C","C","C","C","C","C",
		"A","A","A","A","A","A","A"};
	/// <summary>
	/// These tables are sized trainTypeMax and the constructor reads train_setting_types with the
	/// same index, so that array must keep exactly 38 entries or the constructor throws.
	/// </summary>
	public static int[] trains_width = new int[trainTypeMax];
	public static int[] trains_speed = new int[trainTypeMax];
	public static int[] trains_speed_max = new int[trainTypeMax];
	public static int[] minTrainCount = new int[trainTypeMax];
	public static int[] maxTrainCount = new int[trainTypeMax];
	public static float[] trains_accel = new float[trainTypeMax];
	public static float[] trains_uniformMoveTime = new float[trainTypeMax];
	public static float[] trains_uniformStopTime = new float[trainTypeMax];

	static Define(){
		for (int i = 0; i < trainTypeMax; i++) {
			trains_width[i] = 10;
			// Type "A" gets the heavier values (speed 45, max 90, accel 25, 5 cars). "B" and "C"
			// give identical speeds and acceleration (25, 50, 15) and differ only in car count: 5
			// for B, 4 for C. For example, index 13 is "B" and gets speed 25, while index 31 is
			// "A" and gets speed 45.
			trains_speed[i] = (train_setting_types[i]=="A" ? 45 : (train_setting_types[i]=="B" ? 25 : 25));
			trains_speed_max[i] = (train_setting_types[i]=="A" ? 90 : (train_setting_types[i]=="B" ? 50 : 50));
			minTrainCount[i] = (train_setting_types[i]=="A" ? 5 : (train_setting_types[i]=="B" ? 5 : 4));
			maxTrainCount[i] = (train_setting_types[i]=="A" ? 5 : (train_setting_types[i]=="B" ? 5 : 4));
			trains_accel[i] = (train_setting_types[i]=="A" ? 25f : (train_setting_types[i]=="B" ? 15f : 15f));
			// Every type gets the same move time (15) and stop time (8), whatever its letter.
			trains_uniformMoveTime[i] = (train_setting_types[i]=="A" ? 15 : (train_setting_types[i]=="B" ? 15 : 15));
			trains_uniformStopTime[i] = (train_setting_types[i]=="A" ? 8 : (train_setting_types[i]=="B" ? 8 : 8));
		}

	}
	
	public const float append_distance = 1f;    // [m] 走行中の次列車の追加距離。線路途切れ防止。
	
	public enum APP_TYPE{
		FREE=0,
		PAYMENT=1,
		LITE=2
	}

	public const int dispRatingCount = 2; // 評価ポップアップで内部的な１回とする
	public const int dispAdCount = 3;
	public const int dispAdInterval = 65; // 広告表示のinterval秒
	public const int howManyCallAdmobInterstitialResetSec = 3600; // 呼び出し回数をリセット秒
	/// <summary>
	/// Counts interstitial requests; LoadingScript increments it per request and zeroes it once an
	/// hour has passed since the last stored request.
	/// </summary>
	public static int howManyCallAdmobInterstitial = 0; // 広告呼び出し回数
	// PlayerPrefs key
	public const string prefKeyHowManyGames = "prefKeyHowManyGames"; // プレイ回数
	public const string prefKeyPleaseNever = "prefKeyPleaseNever"; // 評価ダイアログで次回表示しないフラグ
	public const string prefKeyLastPleaseDate = "prefKeyLastPleaseDate"; // 評価ダイアログ最終表示日 yyyyMMddHHmmss
	/// <summary>
	/// LoadingScript writes this key with UtcNow in dateFormat and reads it back with the same
	/// format, so both sides must keep that format.
	/// </summary>
	public const string prefKeyLastInterstitialDate = "prefKeyLastInterstitialDate"; // admobのインタースティシャル最終表示日 yyyyMMddHHmmss
	public static string dateFormat = "yyyyMMddHHmmss";
}
