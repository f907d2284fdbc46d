/*
 * Hands every message unchanged to Debug.Log.
 */
using UnityEngine;

public class MyDebug {
	public static void Log(object message) {
		Debug.Log(message);
	}
}
