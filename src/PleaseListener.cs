/*
 * Responds to three choices by logging each one. PleaseNow and PleaseNever both store
 * prefKeyPleaseNever as 1 and save it, while PleaseRater only logs.
 */
using UnityEngine;

public class PleaseListener : MonoBehaviour
{
	void Start()
	{
		
	}

	void Update()
	{
		
	}

	public void PleaseNow()
	{
		MyDebug.Log("PleaseNow");
		PlayerPrefs.SetInt("prefKeyPleaseNever", 1);
		PlayerPrefs.Save();
	}

	public void PleaseRater()
	{
		MyDebug.Log("PleaseRater");
	}

	public void PleaseNever()
	{
		MyDebug.Log("PleaseNever");
		PlayerPrefs.SetInt("prefKeyPleaseNever", 1);
		PlayerPrefs.Save();
	}
}
