using UnityEngine;

public class MyUtility {
	public static bool isJP() {
		return Application.systemLanguage == SystemLanguage.Japanese;
	}

	/// <summary>
	/// 1 at 160 dpi, the screen's size class that the layout offsets are given for.
	/// </summary>
	public static float ScreenScale() {
		return Screen.dpi / 160f;
	}

	/// <summary>
	/// A screen of 7 inches or more across its diagonal.
	/// </summary>
	public static bool IsTablet() {
		float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
		return inches >= 7f;
	}

	/// <summary>
	/// Minutes between two rating prompts.
	/// </summary>
	public static int getPleaseRateInterval() {
		return 60 * 24;
	}

	public static void PostAnalyticsEvent(string category, string action, string label) {
		NativePlugins.PostAnalyticsEvent(category, action, label);
	}

	public static void KickSplash() {
		NativePlugins.ShowInterstitial();
	}

	public static void KickPleaseDialog() {
		NativePlugins.ShowRatingDialog();
	}

	public static void KickMoreApps() {
		NativePlugins.ShowMoreApps();
	}
}
