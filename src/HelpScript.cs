/*
 * Pages through the help panels. helps holds the pages in order, and page is a 1-based position
 * into it. changePage shows only the matching page and hides the prev button on page 1 and the
 * next button on the last page. Enabling the object always resets it to page 1.
 */
using UnityEngine;

public class HelpScript : MonoBehaviour {

	public GameObject[] helps;
	public GameObject prevBtnGO;
	public GameObject nextBtnGO;
	private int page;
	private MySound mySound;

	// Use this for initialization
	void Start () {
		MyDebug.Log("Help Start");
		mySound = GameObject.Find("mySound").GetComponent<MySound>();
	}

	void OnEnable() {
		MyDebug.Log("Help OnEnable");
		page = 1;
		changePage();
	}

	void OnDisable() {
		MyDebug.Log("Help OnDisable");
	}

	// Update is called once per frame
	void Update () {
	
	}

	public void nextBtn() {
		// Stops at helps.Length, so pressing next on the last page just redraws it.
		if (page < (helps.Length)) {
			page++;
		}
		changePage();
		mySound.playSEBtnCommon();
	}

	public void prevBtn() {
		if (page > 0) {
			page--;
		}
		changePage();
		mySound.playSEBtnCommon();
	}

	private void changePage() {
		// i runs from 1 to Length so that helps[i-1] maps the 1-based page to its array slot.
		for (int i = 1; i <= helps.Length; i++) {
			if (i == page) {
				NGUITools.SetActive(helps[i-1], true);
			}else{
				NGUITools.SetActive(helps[i-1], false);
			}
		}
		if (page == 1) {
			NGUITools.SetActive(prevBtnGO, false);
		}else{
			NGUITools.SetActive(prevBtnGO, true);
		}
		if (page == helps.Length) {
			NGUITools.SetActive(nextBtnGO, false);
		}else{
			NGUITools.SetActive(nextBtnGO, true);
		}

	}

	/// <summary>
	/// Hiding the panel means the next activation goes through OnEnable and starts again at page 1.
	/// </summary>
	public void closeBtn() {
		NGUITools.SetActive(this.gameObject, false);
		mySound.playSEBtnCommon();
	}
}
