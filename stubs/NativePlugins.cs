// Stand-in for the phone's native plugins: interstitial ads, the rating dialog, analytics and the
// "more apps" page. Each request is only logged. No interstitial ever loads, and the rating dialog's
// answers come only through PleaseListener's methods (the start's "call" command).
using UnityEngine;

public static class NativePlugins
{
	public static void PostAnalyticsEvent(string category, string action, string label) =>
		Debug.Log("[native] analytics " + category + "/" + action + "/" + label);

	public static void ShowInterstitial() => Debug.Log("[native] interstitial requested");

	public static void ShowRatingDialog() => Debug.Log("[native] rating dialog");

	public static void ShowMoreApps() => Debug.Log("[native] more apps");
}
